// Stand-in for the maker's separate WELROBEXLogging library, which no registry serves: only the
// members the data library calls, each entry written as one line through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace WELROBEXLogging
{
    public enum VerbosityLevel
    {
        Production,
        Critical,
        Verbose,
        FullDebug
    }

    public static class WELROBEXLog
    {
        public static void Error(string message, string source = null, VerbosityLevel isLev = VerbosityLevel.Production, string category = null)
        {
            Write("Error", isLev, source, category, message, null);
        }

        public static void Exception(string message, string source, Exception exception, VerbosityLevel isLev = VerbosityLevel.Production, string category = null)
        {
            Write("Exception", isLev, source, category, message, exception);
        }

        public static void Debug(string message, string source = null, VerbosityLevel isLev = VerbosityLevel.Verbose, string category = null)
        {
            Write("Debug", isLev, source, category, message, null);
        }

        public static void DataDebug(string message, string source = null, VerbosityLevel isLev = VerbosityLevel.FullDebug, string category = null)
        {
            Write("DataDebug", isLev, source, category, message, null);
        }

        private static void Write(string kind, VerbosityLevel level, string source, string category, string message, Exception exception)
        {
            string line = string.Format("{0} [{1}] {2}{3}: {4}", kind, level, category == null ? "" : category + "/", source, message);
            if (exception != null)
            {
                line += " | " + exception.GetType().Name + ": " + exception.Message;
            }
            Trace.WriteLine(line.Replace(Environment.NewLine, " "));
        }
    }
}
