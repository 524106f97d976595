/*
 * Checks the SQLite layer's plumbing rather than its mapping. It covers session context SQL, the
 * connection pool and its status text, a new layer after ConnectionDetails change, the calls
 * SQLite refuses, error types and messages, and the SQL text each dialect's helpers build. Tests
 * that change DataLayer.ConnectionDetails restore the configured details in finally. The layer
 * built from those details serves every other test.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using welrobex.Common.Data;
using Xunit;

namespace welrobex.Common.Data.Tests
{
    public class LayerTests : SQLiteDatabase
    {
        /// <summary>
        /// Kept so the tests can rebuild the default details after changing them.
        /// </summary>
        private static readonly string TestDatabase = ConfigurationManager.ConnectionStrings["databaseConnection"].ConnectionString;

        [Fact]
        public void Session_RunsItsCallsWithTheContextSql()
        {
            // Without a session's context SQL there is no CONTEXT table to read, so the plain read
            // is expected to throw.
            SessionCheck.RunsWithItsContext("SELECT Name FROM CONTEXT;",
                shuttle => Assert.ThrowsAny<Exception>(() => Data.GetObjectListFromSQL<ContextRow>(shuttle, "SELECT Name FROM CONTEXT;")));
        }

        [Fact]
        public void Pool_HandsOutAndTakesBackShuttles_AndGivesNullWhenEmpty()
        {
            // Pooled details; the status below shows they retain two connections.
            DataLayer.ConnectionDetails = new ConnectionDetails(TestDatabase, DataBaseType.SQLite, 2, 1, 2, 2, 10, 60, true);
            try
            {
                MainDataLayer pooled = DataLayer.GetDataLayer;
                // Counts print with three digits: two retained, none used, two free.
                Assert.Equal("Retaining 002 Connections, Used:000, Free:002.", pooled.PoolStatus);

                using (ConnectionShuttle held = pooled.GetConnection("held"))
                {
                    ConnectionShuttle other = pooled.GetConnection("other");
                    // Both pooled connections are taken now, so none is free.
                    Assert.Equal("Retaining 002 Connections, Used:002, Free:000.", pooled.PoolStatus);
                    Assert.True(pooled.PoolIsHealthy);
                    // The read-out has a line per connection, and a used one ends with the
                    // reference name given to GetConnection.
                    Assert.Contains(pooled.PoolReadOut, line => line.Contains("Curently: Using") && line.EndsWith("Connection Ref: held"));
                    // With every pooled connection in use, GetConnection returns null instead of
                    // giving out another.
                    Assert.Null(pooled.GetConnection("one too many"));

                    // A read can run on a shuttle the caller already holds.
                    Assert.Equal(4, pooled.GetObjectList<Person>(held).Count);
                    other.Dispose();
                    // Disposing a shuttle returns it, so one is free while held is still out.
                    Assert.Equal(1, pooled.PoolFreeSize);
                }
                // Leaving the using block disposes held, so both are free again.
                Assert.Equal("Retaining 002 Connections, Used:000, Free:002.", pooled.PoolStatus);

                // A new connection counts as just used, whatever second the clock shows.
                DataLayer.ConnectionDetails = new ConnectionDetails(TestDatabase, DataBaseType.SQLite, 2, 1, 2, 2, 10, 5, true);
                using (ConnectionShuttle fresh = DataLayer.GetDataLayer.GetConnection("fresh"))
                {
                    Assert.Equal(4, DataLayer.GetDataLayer.GetObjectList<Person>(fresh).Count);
                }
            }
            finally
            {
                // Restores plain details, since the layer built from them serves every other test.
                DataLayer.ConnectionDetails = new ConnectionDetails(TestDatabase, DataBaseType.SQLite);
            }
        }

        [Fact]
        public void ConnectionDetails_MakeTheNextLayerANewOneOnThoseDetails()
        {
            string otherFile = Path.Combine(AppContext.BaseDirectory, "other.db");
            // File.Delete does not throw for a missing file, so this guarantees a start without
            // other.db.
            File.Delete(otherFile);
            MainDataLayer before = DataLayer.GetDataLayer;

            DataLayer.ConnectionDetails = new ConnectionDetails("Data Source=" + otherFile, DataBaseType.SQLite);
            try
            {
                MainDataLayer layer = DataLayer.GetDataLayer;
                // New details give a new layer, and later reads then get that same layer.
                Assert.NotSame(before, layer);
                Assert.Same(layer, DataLayer.GetDataLayer);

                layer.ExecuteRawQuery("CREATE TABLE Marker (Id INTEGER)");
                // SQLite creates the file on first use, which shows the new layer really opened
                // the other path.
                Assert.True(File.Exists(otherFile));
            }
            finally
            {
                DataLayer.ConnectionDetails = new ConnectionDetails(TestDatabase, DataBaseType.SQLite);
            }
            // After restoring, Data works on the seeded database again.
            Assert.Equal(4, Data.GetCount<Person>());
        }

        [Fact]
        public void SQLite_RefusesDeleteTopAndStoredProcedures()
        {
            Action[] refused =
            {
                () => Data.DeleteTop<Person>(1, null, null),
                () => Data.ExecuteStoredProcedure("AddNumbers"),
                () => Data.GetListUsingStoredProcedure<Person>("PeopleByTeam"),
                () => Data.GetUsingStoredProcedure<Person>("PeopleByTeam"),
            };
            foreach (Action call in refused)
            {
                // Assert.Throws demands exactly Exception, not a subtype, along with this exact
                // message.
                Assert.Equal("Unsupported in SQLite", Assert.Throws<Exception>(call).Message);
            }
            // The refused DeleteTop removed nothing.
            Assert.Equal(4, Data.GetCount<Person>());
        }

        [Fact]
        public void ErrorPaths_UnmappedType_KeylessType_CastMessage_AndRefusedServer()
        {
            // A class without TableMapping cannot be read and gives a DataException.
            Assert.Throws<DataException>(() => Data.GetObjectList<Unmapped>());

            // With no TableUniqueKey member, Save throws and nothing is inserted, as the unchanged
            // count shows.
            Assert.Equal("Could not get key fields", Assert.Throws<Exception>(() => new KeylessPerson { Name = "x" }.Save()).Message);
            Assert.Equal(4, Data.GetCount<Person>());

            // Built with no arguments, the message still starts with the unformatted template.
            Assert.StartsWith("Failed to cast the object as a {0}.", new FieldMappingCastException().Message);

            // A connection that cannot be made with these credentials comes back as
            // AuthorisationFailureException with the fixed message below.
            var refused = Assert.Throws<AuthorisationFailureException>(() =>
                new TSQLProvider().GetConnection("Server=tcp:localhost,1;User Id=nobody;Password=wrong;Connect Timeout=5"));
            Assert.Equal("Cannot connect to a database using the configured username or password.  Please contact your system administrator.", refused.Message);
        }

        [Fact]
        public void DialectHelpers_OfTheThreeDialects()
        {
            // Built directly only to produce SQL text; only the SQLite text is actually run below.
            MainDataLayer tsql = new TSQLDataLayer(), mysql = new MySQLDataLayer(), sqlite = new SQLiteDataLayer();

            // T-SQL uses isnull, while MySQL and SQLite use ifnull.
            Assert.Equal("isnull(Name, '')", tsql.IfNull("Name", "''"));
            Assert.Equal("ifnull(Name, '')", mysql.IfNull("Name", "''"));
            Assert.Equal("ifnull(Name, '')", sqlite.IfNull("Name", "''"));

            Assert.Equal("a + b + c", tsql.ConCat("a", "b", "c"));
            Assert.Equal("CONCAT(a, b, c)", mysql.ConCat("a", "b", "c"));
            Assert.Equal("a || b || c", sqlite.ConCat("a", "b", "c"));
            // Runs SQLite's || text on the seed, appending '!' to row 1's name.
            Assert.Equal("Ada!", Assert.Single(Data.GetUsingRawQuery<ContextRow>("SELECT " + sqlite.ConCat("Name", "'!'") + " AS Name FROM Person WHERE Id = 1")).Name);

            foreach (MainDataLayer layer in new[] { tsql, mysql, sqlite })
            {
                // With a null context every dialect emits empty SQL, so nothing extra runs before
                // a statement.
                Assert.Equal("", layer.ContextSQL(null));
                Assert.Equal("", layer.ContextSQLClear(null));
            }
            // T-SQL stores the context in CONTEXT_INFO through a varbinary(128) cast of
            // @dataLayerContext, and clearing sets it to 0.
            Assert.Equal("declare @CI varbinary(128) = cast(@dataLayerContext as varbinary(128)); set CONTEXT_INFO @CI; set @CI = NULL; ", tsql.ContextSQL("ctx"));
            Assert.Equal("set CONTEXT_INFO 0;", tsql.ContextSQLClear("ctx"));
            // MySQL keeps the context in a session variable, the one the MariaDB trigger test
            // reads.
            Assert.Equal("set @dataLayerContextInfo := @dataLayerContext;", mysql.ContextSQL("ctx"));
            Assert.Equal("set @dataLayerContextInfo = NULL;", mysql.ContextSQLClear("ctx"));
            // SQLite keeps the context in a CONTEXT table, which the clear SQL drops.
            Assert.EndsWith("INSERT OR REPLACE INTO CONTEXT (Name) VALUES (@dataLayerContext);", sqlite.ContextSQL("ctx"));
            Assert.Equal("PRAGMA temp_store = 2;DROP TABLE IF EXISTS CONTEXT;", sqlite.ContextSQLClear("ctx"));
        }
    }
}
