/*
 * Keeps a process-wide list of per-type mapping entries, each holding a table name, a primary key
 * name and the mapped members with their column names and attributes, and looks entries up by
 * name. If a search throws, both lookups write the list as XML to the log, drop null entries and
 * search once more, returning null if that search also fails.
 */
namespace welrobex.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using WELROBEXLogging;

    public static class ReflectionCache
    {
        /// <summary>
        /// Entries are matched on Type.Name without its namespace, so for two types with equal
        /// short names Find returns whichever entry comes first.
        /// </summary>
        public static List<ReflectionCacheObject> ReflectionTables = new List<ReflectionCacheObject>();

        public static ReflectionCacheObject GetCacheObject(Type type)
        {
            ReflectionCacheObject rco;
            try
            {
                // A null entry in the list makes the predicate throw, which is the case the catch
                // handles; an absent type gives null without throwing.
                rco = ReflectionTables.Find(x => x.ObjectName == type.Name);
            }
            catch (Exception ex)
            {
                var stringwriter = new System.IO.StringWriter();
                var serializer = new XmlSerializer(ReflectionTables.GetType());
                serializer.Serialize(stringwriter, ReflectionTables);
                string temp = stringwriter.ToString();

                WELROBEXLog.Exception("Unable to find ReflectionTable " + temp, "GetCacheObject", ex, VerbosityLevel.Production, "DataLayer");

                // Try to clean null values out of the cache
                ReflectionTables.RemoveAll(x => x == null);
                
                // Try to find the member again after removing null values
                try { rco = ReflectionTables.Find(x => x.ObjectName == type.Name); } catch { rco = null; }
            }
            return rco;
        }
    }

    public class ReflectionCacheObject
    {
        public string ObjectName;
        public string TableName;
        public string PKName;
        public List<ReflectionCacheMember> Members = new List<ReflectionCacheMember>();

        public ReflectionCacheMember GetCacheMember(string name)
        {
            ReflectionCacheMember rcm;
            try
            {
                // Compares on the member's Name, not its ColumnName; a missing member returns
                // null.
                rcm = Members.Find(x => x.Name == name);
            }
            catch (Exception ex)
            {
                var stringwriter = new System.IO.StringWriter();
                var serializer = new XmlSerializer(Members.GetType());
                serializer.Serialize(stringwriter, Members);
                string temp = stringwriter.ToString();

                WELROBEXLog.Exception("Unable to find member " + temp, "GetCacheMember", ex, VerbosityLevel.Production, "DataLayer");

                Members.RemoveAll(x => x == null);
                try { rcm = Members.Find(x => x.Name == name); } catch { rcm = null; }
            }

            return rcm;
        }
    }

    public class ReflectionCacheMember
    {
        public string Name;
        public string ColumnName;
        public List<DataAttributes.DataMappingAttribute> Attributes;
    }
}// NameSpace
