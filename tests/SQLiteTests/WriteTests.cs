/*
 * Checks the SQLite write calls on freshly seeded tables. It covers insert and update,
 * single-member updates, list saves, deletes in several forms, archiving, the BaseObject Save,
 * Archive and Delete helpers, and transactions. Results are checked as whole name lists or counts,
 * so a write that touched the wrong row shows up as a mismatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using welrobex.Common.Data;
using Xunit;

namespace welrobex.Common.Data.Tests
{
    public class WriteTests : SQLiteDatabase
    {
        [Fact]
        public void Insert_ReturnsTheKey_UpdateAndUpdateObjectMember_ChangeTheRow_AndSaveFallsBackToUpdate()
        {
            var person = new Person { Name = "Edsger", TeamId = 2 };
            // The single key entry names its field and carries the new value, 5.
            KeyFieldProperty key = Assert.Single(Data.InsertObject(objectToSave: person));
            Assert.Equal("Id", key.FieldName);
            Assert.Equal(5, Convert.ToInt64(key.Value));

            // UpdateObject finds the row by Id, so the inserted key is put on the object first.
            person.Id = 5;
            person.Name = "Edsger D";
            Data.UpdateObject(person);
            Assert.Equal("Edsger D", Data.GetObject<Person>(5).Name);

            Assert.Equal(1, Data.UpdateObjectMember<Person>(new DataParameter("NewName", "Grace H"), memberName: "Name", parameters: new DataParameter("Id", 3L)));
            Assert.Equal(new[] { "Ada", "Alan", "Grace H", "Linus", "Edsger D" }, Data.GetObjectList<Person>().Select(p => p.Name));

            // Setting's code is a writable key: the second save's insert clashes on "mode" and
            // falls back to an update, leaving one row holding "b".
            Data.SaveObject(new Setting { Code = "mode", Value = "a" });
            Data.SaveObject(new Setting { Code = "mode", Value = "b" });
            Assert.Equal("b", Assert.Single(Data.GetObjectList<Setting>()).Value);
        }

        [Fact]
        public void SaveObjectList_InsertsNewAndUpdatesExistingObjectsInOneBatch()
        {
            Person alan = Data.GetObject<Person>(2);
            alan.Name = "Alan T";

            // One call inserts the two new people as rows 5 and 6, in list order, and updates row
            // 2.
            Data.SaveObjectList(new List<Person> { new Person { Name = "Barbara", TeamId = 2 }, alan, new Person { Name = "Donald" } });

            Assert.Equal(new[] { "Ada", "Alan T", "Grace", "Linus", "Barbara", "Donald" }, Data.GetObjectList<Person>().Select(p => p.Name));
        }

        [Fact]
        public void Delete_ByObject_ByCriteria_ByParameters_AndByType()
        {
            Assert.True(Data.DeleteObject(Data.GetObject<Person>(1)));
            Assert.Null(Data.GetObject<Person>(1));

            Assert.True(Data.DeleteObject<Person>(criteria: "WHERE [Person].[Name] = @Name", parameters: new DataParameter("Name", "Alan")));
            // After rows 1 and 2 are gone, team 1 holds only row 3, so only row 4 remains.
            Assert.True(Data.DeleteObject<Person>(parameters: new DataParameter("TeamId", 1L)));
            Assert.Equal("Linus", Assert.Single(Data.GetObjectList<Person>()).Name);

            // With no criteria, the Type overload deletes every row of the table.
            Assert.True(Data.DeleteObject(typeof(Team)));
            Assert.Equal(0, Data.GetCount<Team>());
        }

        [Fact]
        public void Archive_SetsTheFlag_AndRefusesAnObjectWithoutAFlag()
        {
            Assert.True(Data.ArchiveObject(Data.GetObject<Person>(1)));
            Assert.True(Data.GetObject<Person>(1).Archived);
            Assert.False(Data.GetObject<Person>(2).Archived);

            // Team has no ArchiveFlag member and the unsaved Person has no key, so both calls
            // throw DataException.
            Assert.Throws<DataException>(() => Data.ArchiveObject(Data.GetObject<Team>(1)));
            Assert.Throws<DataException>(() => Data.ArchiveObject(new Person { Name = "unsaved" }));
        }

        [Fact]
        public void BaseObject_SaveInsertsThenUpdates_DeleteAndArchive()
        {
            // Saving a new object inserts it and returns it with its key set, here 5.
            Person barbara = new Person { Name = "Barbara" }.Save();
            Assert.Equal(5, barbara.Id);

            barbara.Name = "Barbara L";
            barbara.Save();
            // The second Save updated row 5, so the count stays at 5.
            Assert.Equal(5, Data.GetCount<Person>());
            Assert.Equal("Barbara L", Data.GetObject<Person>(5).Name);

            barbara.Archive();
            Assert.True(Data.GetObject<Person>(5).Archived);

            barbara.Delete();
            Assert.Null(Data.GetObject<Person>(5));
            Assert.Equal(4, Data.GetCount<Person>());
        }

        [Fact]
        public void BaseObject_WithSeveralKeys_SavesThroughSaveObject()
        {
            var membership = new Membership { PersonId = 1, TeamId = 2, Role = "guest" };
            membership.Save();
            membership.Role = "captain";
            // Both keys are set, so the second save changes the same row, as the single row read
            // back shows.
            membership.Save();

            Membership saved = Assert.Single(Data.GetObjectList<Membership>());
            Assert.Equal("captain", saved.Role);
            Assert.Equal(2, saved.TeamId);
        }

        [Fact]
        public void Transactions_ACallersIsLeftToTheCaller_AndAFailedOwnOneIsRolledBack()
        {
            using (ConnectionShuttle shuttle = Data.GetConnection("caller"))
            {
                // Calls given the caller's shuttle and transaction leave commit or rollback to the
                // caller, so this rollback undoes both the insert and the update.
                IDbTransaction transaction = shuttle.Connection.BeginTransaction();
                Data.SaveObjectList(new List<Person> { new Person { Name = "Barbara" } }, shuttle, transaction);
                Data.UpdateObject(new Person { Id = 1, Name = "Ada L" }, shuttle, transaction);
                transaction.Rollback();
            }
            Assert.Equal(new[] { "Ada", "Alan", "Grace", "Linus" }, Data.GetObjectList<Person>().Select(p => p.Name));

            // Without a caller transaction, the second insert clashes on key 1 and the first
            // insert is undone with it, leaving two teams.
            Assert.ThrowsAny<Exception>(() => Data.ExecuteRawQuery("INSERT INTO Team (Id, Name) VALUES (3, 'Greens'); INSERT INTO Team (Id, Name) VALUES (1, 'Reds again');"));
            Assert.Equal(2, Data.GetCount<Team>());
        }
    }
}
