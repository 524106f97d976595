using welrobex.Common.Data;

namespace welrobex.Common.Data.Tests
{
    /// <summary>Base of the SQLite tests: every test starts from the seeded tables.</summary>
    public abstract class SQLiteDatabase
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets freshly seeded tables.
        /// Setting has a text key and Membership a two-column key.
        /// </summary>
        protected SQLiteDatabase()
        {
            Data.ExecuteRawQuery(
                "DROP TABLE IF EXISTS Person; DROP TABLE IF EXISTS Team; DROP TABLE IF EXISTS Setting; DROP TABLE IF EXISTS Membership;" +
                "CREATE TABLE Team (Id INTEGER PRIMARY KEY, Name TEXT);" +
                "CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT, TeamId INTEGER, Archived BOOLEAN NOT NULL DEFAULT 0);" +
                "CREATE TABLE Setting (Code TEXT PRIMARY KEY, Value TEXT);" +
                "CREATE TABLE Membership (PersonId INTEGER, TeamId INTEGER, Role TEXT, PRIMARY KEY (PersonId, TeamId));" + Seed.Rows);
        }

        protected static MainDataLayer Data
        {
            get { return DataLayer.GetDataLayer; }
        }
    }
}
