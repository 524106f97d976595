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
        public void Insert_ReturnsTheKey_Update_ChangesTheRow_AndSaveFallsBackToUpdate()
        {
            var person = new Person { Name = "Edsger", TeamId = 2 };
            KeyFieldProperty key = Assert.Single(Data.InsertObject(objectToSave: person));
            Assert.Equal("Id", key.FieldName);
            Assert.Equal(5, Convert.ToInt64(key.Value));

            person.Id = 5;
            person.Name = "Edsger D";
            Data.UpdateObject(person);
            Assert.Equal("Edsger D", Data.GetObject<Person>(5).Name);

            Data.SaveObject(new Setting { Code = "mode", Value = "a" });
            Data.SaveObject(new Setting { Code = "mode", Value = "b" });
            Assert.Equal("b", Assert.Single(Data.GetObjectList<Setting>()).Value);
        }

        [Fact]
        public void SaveObjectList_InsertsNewAndUpdatesExistingObjectsInOneBatch()
        {
            Person alan = Data.GetObject<Person>(2);
            alan.Name = "Alan T";

            Data.SaveObjectList(new List<Person> { new Person { Name = "Barbara", TeamId = 2 }, alan, new Person { Name = "Donald" } });

            Assert.Equal(new[] { "Ada", "Alan T", "Grace", "Linus", "Barbara", "Donald" }, Data.GetObjectList<Person>().Select(p => p.Name));
        }

        [Fact]
        public void Delete_ByObject_ByCriteria_ByParameters_AndByType()
        {
            Data.DeleteObject(Data.GetObject<Person>(1));
            Assert.Null(Data.GetObject<Person>(1));

            Assert.True(Data.DeleteObject<Person>(criteria: "WHERE [Person].[Name] = @Name", parameters: new DataParameter("Name", "Alan")));
            Assert.True(Data.DeleteObject<Person>(parameters: new DataParameter("TeamId", 1L)));
            Assert.Equal("Linus", Assert.Single(Data.GetObjectList<Person>()).Name);

            Assert.True(Data.DeleteObject(typeof(Team)));
            Assert.Equal(0, Data.GetCount<Team>());
        }

        [Fact]
        public void Archive_SetsTheFlag_AndRefusesAnObjectWithoutAFlag()
        {
            Assert.True(Data.ArchiveObject(Data.GetObject<Person>(1)));
            Assert.True(Data.GetObject<Person>(1).Archived);
            Assert.False(Data.GetObject<Person>(2).Archived);

            Assert.Throws<DataException>(() => Data.ArchiveObject(Data.GetObject<Team>(1)));
            Assert.Throws<DataException>(() => Data.ArchiveObject(new Person { Name = "unsaved" }));
        }

        [Fact]
        public void BaseObject_SaveInsertsThenUpdates_DeleteAndArchive()
        {
            Person barbara = new Person { Name = "Barbara" }.Save();
            Assert.Equal(5, barbara.Id);

            barbara.Name = "Barbara L";
            barbara.Save();
            Assert.Equal(5, Data.GetCount<Person>());
            Assert.Equal("Barbara L", Data.GetObject<Person>(5).Name);

            barbara.Archive();
            Assert.True(Data.GetObject<Person>(5).Archived);

            barbara.Delete();
            Assert.Null(Data.GetObject<Person>(5));
            Assert.Equal(4, Data.GetCount<Person>());
        }
    }
}
