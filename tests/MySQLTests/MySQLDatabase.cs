/*
 * Gives every MariaDB test class a fresh schema. The constructor runs before each test under
 * xUnit, and it drops and recreates Team, Person and the two procedures, then inserts Seed.Rows.
 * Each test can therefore rely on Person ids 1 to 4 and expect the next AUTO_INCREMENT id to be 5.
 */
using welrobex.Common.Data;

namespace welrobex.Common.Data.Tests
{
    /// <summary>Base of the MariaDB tests: every test starts from the seeded tables and procedures.</summary>
    public abstract class MySQLDatabase
    {
        protected MySQLDatabase()
        {
            Data.ExecuteRawQuery(
                "DROP TABLE IF EXISTS Person; DROP TABLE IF EXISTS Team;" +
                "CREATE TABLE Team (Id BIGINT PRIMARY KEY, Name VARCHAR(50));" +
                "CREATE TABLE Person (Id BIGINT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), TeamId BIGINT NULL, Archived BOOLEAN NOT NULL DEFAULT 0);" +
                "DROP PROCEDURE IF EXISTS AddNumbers; DROP PROCEDURE IF EXISTS PeopleByTeam;" +
                "CREATE PROCEDURE AddNumbers(IN a INT, IN b INT, OUT total INT) SET total = a + b;" +
                "CREATE PROCEDURE PeopleByTeam(IN team BIGINT) SELECT Id, Name, TeamId, Archived FROM Person WHERE TeamId = team ORDER BY Id;" +
                Seed.Rows);
        }

        /// <summary>
        /// Read anew on each use, so after DataLayer.ConnectionDetails changes, the layer built on
        /// the new details is used.
        /// </summary>
        protected static MainDataLayer Data
        {
            get { return DataLayer.GetDataLayer; }
        }
    }
}
