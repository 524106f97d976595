/*
 * Runs the MySQL layer through its main calls on the seeded tables. It covers object round trips,
 * member updates and DeleteTop, stored procedures returning outputs and rows, session context seen
 * by a trigger, and the older BaseDataLayer API. Two tests switch DataLayer.ConnectionDetails to
 * pooled settings and restore plain details in finally. That setting is shared by every test that
 * runs afterwards, so it must be put back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using welrobex.Common.Data;
using Xunit;

namespace welrobex.Common.Data.Tests
{
    public class MySQLLayerTests : MySQLDatabase
    {
        [Fact]
        public void RoundTrip_InsertWithIdentity_Read_Update_Delete()
        {
            // Checks that the configured MySql details produce the MySQL dialect layer.
            Assert.IsType<MySQLDataLayer>(Data);
            var person = new Person { Name = "Edsger", TeamId = 2 };
            // InsertObject returns one entry per key field, and Person has only Id. With rows 1 to
            // 4 seeded, AUTO_INCREMENT gives 5. Convert.ToInt64 accepts whichever numeric type the
            // value comes back as.
            Assert.Equal(5, Convert.ToInt64(Assert.Single(Data.InsertObject(objectToSave: person)).Value));

            Person read = Data.GetObject<Person>(5);
            Assert.Equal("Edsger", read.Name);
            Assert.Equal(2L, read.TeamId);

            read.Name = "Edsger D";
            Data.UpdateObject(read);
            Assert.Equal("Edsger D", Data.GetObject<Person>(5).Name);

            // After the delete the row is gone and the count falls back to the four seeded rows.
            Assert.True(Data.DeleteObject(read));
            Assert.Null(Data.GetObject<Person>(5));
            Assert.Equal(4, Data.GetCount<Person>());
        }

        [Fact]
        public void DeleteTop_AndUpdateObjectMember()
        {
            // The new value goes in as NewName and the row is picked by the Id parameter. The
            // return value is the number of rows changed, here 1.
            Assert.Equal(1, Data.UpdateObjectMember<Person>(new DataParameter("NewName", "Ada L"), memberName: "Name", parameters: new DataParameter("Id", 1L)));
            Assert.Equal("Ada L", Data.GetObject<Person>(1).Name);
            Assert.Equal("Alan", Data.GetObject<Person>(2).Name);

            // Ordering by Id makes DeleteTop(2) remove rows 1 and 2, leaving rows 3 and 4.
            Assert.True(Data.DeleteTop<Person>(2, null, "ORDER BY `Id`"));
            Assert.Equal(new[] { "Grace", "Linus" }, Data.GetObjectList<Person>().Select(p => p.Name));
        }

        [Fact]
        public void StoredProcedures_ReturnOutputs_Rows_AndOneObject()
        {
            // A local function, so the same output-parameter call can be repeated later under
            // pooled settings.
            void AddsTwoAndThree()
            {
                // The output parameter is sent with a null value and comes back as the only entry
                // of the returned list, holding 2 + 3.
                List<DataParameter> outputs = Data.ExecuteStoredProcedure("AddNumbers",
                    new DataParameter("a", 2), new DataParameter("b", 3), new DataParameter("total", null, DataParameter.ParamDirection.Output));
                Assert.Equal(5, Convert.ToInt32(Assert.Single(outputs).Value));
            }
            AddsTwoAndThree();

            // The procedure's SELECT rows are mapped to Person by column name; team 1 holds rows 1
            // and 3, in Id order.
            List<Person> reds = Data.GetListUsingStoredProcedure<Person>("PeopleByTeam", new DataParameter("team", 1L));
            Assert.Equal(new[] { "Ada", "Grace" }, reds.Select(p => p.Name));

            // Team 2 has only row 2, so the single-object call maps that row.
            Assert.Equal("Alan", Data.GetUsingStoredProcedure<Person>("PeopleByTeam", new DataParameter("team", 2L)).Name);
            Assert.ThrowsAny<Exception>(() => Data.ExecuteStoredProcedure("NoSuchProcedure"));

            string connectionString = ConfigurationManager.ConnectionStrings["databaseConnection"].ConnectionString;
            // Pooled details; the SQLite pool test shows these arguments retaining two
            // connections, and the calls below go through that pool.
            DataLayer.ConnectionDetails = new ConnectionDetails(connectionString, DataBaseType.MySql, 2, 1, 2, 2, 10, 60, true);
            try
            {
                for (int call = 0; call < 3; call++)
                {
                    AddsTwoAndThree();
                }
                // After three calls no connection is still marked used, so each call handed its
                // connection back.
                Assert.Contains("Used:000", Data.PoolStatus);
            }
            finally
            {
                // Restores plain details, because every later test uses the same shared layer.
                DataLayer.ConnectionDetails = new ConnectionDetails(connectionString, DataBaseType.MySql);
            }
        }

        [Fact]
        public void Session_RunsItsCallsWithTheContextSql()
        {
            // Outside a session the user variable is unset, so the plain read gives one row whose
            // Name is null.
            SessionCheck.RunsWithItsContext("SELECT @dataLayerContextInfo AS Name;",
                shuttle => Assert.Null(Assert.Single(Data.GetObjectListFromSQL<ContextRow>(shuttle, "SELECT @dataLayerContextInfo AS Name;")).Name));

            // The trigger copies @dataLayerContextInfo into the new Who column, so an insert's
            // context ends up stored in the row.
            Data.ExecuteRawQuery("ALTER TABLE Person ADD Who VARCHAR(50); CREATE TRIGGER PersonWho BEFORE INSERT ON Person FOR EACH ROW SET NEW.Who = @dataLayerContextInfo;");
            // The test expects the session's layer to run the MySQL context SQL first, setting
            // @dataLayerContextInfo from the session value, which the trigger then stores.
            new DataLayerSession("user-42").DataLayer.InsertObject(objectToSave: new Person { Name = "Edsger" });
            Assert.Equal("user-42", Assert.Single(Data.GetObjectListFromSQL<ContextRow>(SQLQuery: "SELECT Who AS Name FROM Person WHERE Name = 'Edsger';")).Name);
        }

        [Fact]
        public void OlderBaseDataLayer_ReadsAndWritesWithMySQLsSql()
        {
            // The older API returns plain counts and keys rather than KeyFieldProperty lists.
            BaseDataLayer old = DataLayer.Get;

            // Unlike MainDataLayer.InsertObject, this returns the new key itself: 5 after four
            // seeded rows.
            Assert.Equal(5, old.InsertObject(new Person { Name = "Edsger", TeamId = 2 }));
            Assert.Equal("Edsger", old.GetObject<Person>(5).Name);
            Assert.Equal(5, old.GetObjectList<Person>().Count);
            // The third DataParameter argument names the table, so Name is matched on Team; the
            // Reds are rows 1 and 3.
            Assert.Equal(new[] { "Ada", "Grace" }, old.GetObjectListJoin<Person>(Seed.TeamJoin(), null, new DataParameter("Name", "Reds", "Team")).Select(p => p.Name));
            Assert.Equal(2, old.GetCount<Person>("Person", null, new DataParameter("TeamId", 2L)));
            // Descending by name, the single top row is the last name alphabetically.
            Assert.Equal("Linus", Assert.Single(old.GetTop<Person>(1, null, "ORDER BY Name DESC")).Name);

            Person alan = old.GetObject<Person>(2);
            alan.Name = "Alan T";
            Assert.Equal(1, old.UpdateObject(alan));
            // This overload takes the key (3) directly instead of a key parameter.
            Assert.Equal(1, old.UpdateObjectMember<Person>(3, "Name", new DataParameter("NewName", "Grace H")));

            alan.Name = "Alan M";
            // The keyed object is updated and the keyless one inserted as row 6, after row 5 from
            // the first insert.
            old.SaveObjectList<Person>(null, null, new List<Person> { alan, new Person { Name = "Barbara" } });
            Assert.Equal(new[] { "Ada", "Alan M", "Grace H", "Linus", "Edsger", "Barbara" }, old.GetObjectList<Person>().Select(p => p.Name));

            Assert.True(old.ArchiveObject(old.GetObject<Person>(1)));
            Assert.True(old.GetObject<Person>(1).Archived);

            Assert.True(old.DeleteObject(old.GetObject<Person>(4), "Person"));
            Assert.Null(old.GetObject<Person>(4));
            // Six rows less deleted row 4 leaves five; archived row 1 still counts.
            Assert.Equal(5, old.GetCount<Person>(null, null));

            // ConCat only returns the CONCAT text, keeping its arguments in the given order.
            Assert.Equal("CONCAT('*', Name, '*')", old.ConCat("'*'", "Name", "'*'"));

            // With its one pooled connection held, a read retries on a connection of its own.
            string connectionString = ConfigurationManager.ConnectionStrings["databaseConnection"].ConnectionString;
            var pooled = new BaseDataLayer(new ConnectionDetails(connectionString, DataBaseType.MySql, 1, 1, 1, 1, 10, 60, true));
            using (ConnectionShuttle held = pooled.GetConection("held"))
            {
                // Five rows come back even though the pool's only connection is held.
                Assert.Equal(5, pooled.GetObjectList<Person>().Count);
            }
        }
    }
}
