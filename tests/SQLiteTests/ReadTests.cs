/*
 * Checks the SQLite read calls against a freshly seeded database: lists, lookups, joins with and
 * without an alias, paging and top, counts, partial and single-column reads, and raw SQL. Expected
 * ids and names follow Seed.Rows. Ids 1 to 4 are in insert order, rows 1 and 3 are team 1, row 2
 * is team 2 and row 4 has no team.
 */
using System.Collections.Generic;
using System.Linq;
using welrobex.Common.Data;
using Xunit;

namespace welrobex.Common.Data.Tests
{
    public class ReadTests : SQLiteDatabase
    {
        [Fact]
        public void GetObjectList_ReadsAllRows_ParameterMatches_AndCriteria()
        {
            // With no criteria, the rows come back in id order.
            Assert.Equal(new[] { "Ada", "Alan", "Grace", "Linus" }, Data.GetObjectList<Person>().Select(p => p.Name));

            // Both parameters must match, and the third argument names the column's table; only
            // row 3 qualifies.
            var grace = Data.GetObjectList<Person>(parameters: new[] { new DataParameter("TeamId", 1L), new DataParameter("Name", "Grace", "Person") });
            Assert.Equal(3, Assert.Single(grace).Id);

            // The criteria text goes into the query as written, with @Pattern filled from the
            // parameters; "A%" matches rows 1 and 2.
            var a = Data.GetObjectList<Person>(criteria: "WHERE [Person].[Name] LIKE @Pattern", parameters: new DataParameter("Pattern", "A%"));
            Assert.Equal(new[] { "Ada", "Alan" }, a.Select(p => p.Name));
        }

        [Fact]
        public void GetObject_ByKey_ByParameters_AndNullWhenNothingMatches()
        {
            Person ada = Data.GetObject<Person>(1);
            Assert.Equal("Ada", ada.Name);
            Assert.Equal(1L, ada.TeamId);
            Assert.False(ada.Archived);
            // A NULL TeamId reads back as null, which is why TeamId is long?.
            Assert.Null(Data.GetObject<Person>(4).TeamId);

            Assert.Equal(3, Data.GetObject<Person>(parameters: new DataParameter("Name", "Grace")).Id);
            // When nothing matches, the result is null rather than an exception.
            Assert.Null(Data.GetObject<Person>(99));
        }

        [Fact]
        public void Joins_ReadTheJoinedTableThroughItsAlias_AndKeepUnmatchedRowsOnALeftJoin()
        {
            // A LEFT join keeps row 4, whose TeamName reads as null.
            List<PersonTeam> rows = Data.GetObjectListJoin<PersonTeam>(joins: Seed.TeamJoin());
            Assert.Equal(new[] { "Reds", "Blues", "Reds", null }, rows.Select(r => r.TeamName));
            Assert.Equal("Ada", rows[0].Name);

            // The parameter names table Team, so it filters on the joined team's name.
            PersonTeam blue = Data.GetObjectJoin<PersonTeam>(joins: Seed.TeamJoin(), parameters: new DataParameter("Name", "Blues", "Team"));
            Assert.Equal("Alan", blue.Name);

            // A join's criteria narrows what the LEFT join matches, not which rows come back.
            var redsOnly = new List<JoinParameters> { new JoinParameters("Person", "TeamId", "Team", "Id", JoinParameters.JoinType.LEFT, "AND [Team].[Name] = 'Reds'") };
            // The extra condition rejects the Blues match, so row 2 comes back with a null team
            // name just like row 4.
            Assert.Equal(new[] { "Reds", null, "Reds", null }, Data.GetObjectListJoin<PersonTeam>(joins: redsOnly).Select(r => r.TeamName));

            var aliased = new List<JoinParameters> { new JoinParameters("Person", "TeamId", "Team", "Id", "t", JoinParameters.JoinType.LEFT) };
            // The join's alias t is the table name the mapping refers to.
            Assert.Equal(new[] { "Reds", "Blues", "Reds", null }, Data.GetObjectListJoin<PersonAliasTeam>(joins: aliased).Select(r => r.TeamName));
            var aliasedRedsOnly = new List<JoinParameters> { new JoinParameters("Person", "TeamId", "Team", "Id", "t", JoinParameters.JoinType.LEFT, "AND [t].[Name] = 'Reds'") };
            Assert.Equal(new[] { "Reds", null, "Reds", null }, Data.GetObjectListJoin<PersonAliasTeam>(joins: aliasedRedsOnly).Select(r => r.TeamName));
        }

        [Fact]
        public void Paging_AndTop_FollowTheOrderCountAndOffset()
        {
            // Descending by name gives Linus, Grace, Alan, Ada; skipping 1 and taking 2 leaves
            // Grace and Alan.
            var page = Data.GetPagingObjectList<Person>("[Person].[Name] DESC", "2", "1");
            Assert.Equal(new[] { "Grace", "Alan" }, page.Select(p => p.Name));

            // Team 1 is rows 1 and 3, and the first of them by name descending is Grace.
            var top = Data.GetTop<Person>(1, null, "WHERE [Person].[TeamId] = @TeamId ORDER BY [Person].[Name] DESC", null, new DataParameter("TeamId", 1L));
            Assert.Equal("Grace", Assert.Single(top).Name);
        }

        [Fact]
        public void Counts_OfTheTable_OfAJoin_AndOfAType()
        {
            Assert.Equal(4, Data.GetCount<Person>());
            // Counting through the join with a Team parameter finds the two Reds.
            Assert.Equal(2, Data.GetCountJoin<Person>(null, Seed.TeamJoin(), parameters: new DataParameter("Name", "Reds", "Team")));
            // This overload takes a Type object instead of a generic argument.
            Assert.Equal(1, Data.GetCount(typeof(Person), null, null, new DataParameter("Name", "Ada")));

            // Order is a SQL keyword, so the table is bracketed here, and the count below needs
            // the layer to quote it as well.
            Data.ExecuteRawQuery("DROP TABLE IF EXISTS [Order]; CREATE TABLE [Order] (Id INTEGER PRIMARY KEY); INSERT INTO [Order] (Id) VALUES (1), (2);");
            Assert.Equal(2, Data.GetCount(typeof(Order)));
        }

        [Fact]
        public void PartialReads_FillOnlyTheNamedMembers_AndMemberReadsOneColumn()
        {
            // Only Name is read, so Id and TeamId keep their defaults, 0 and null.
            Person partial = Assert.Single(Data.GetObjectListPartial<Person>(new List<string> { "Name" }, criteria: "WHERE [Person].[Id] = 3"));
            Assert.Equal("Grace", partial.Name);
            Assert.Equal(0, partial.Id);
            Assert.Null(partial.TeamId);

            Assert.Equal("Alan", Data.GetObjectMember<Person>("Name", 2));
            // Values come back as objects, one per matching row in id order.
            Assert.Equal(new object[] { "Ada", "Grace" }, Data.GetObjectMemberList<Person>("Name", parameters: new DataParameter("TeamId", 1L)));
        }

        [Fact]
        public void RawQueries_ReadAndWriteWithParameters()
        {
            // Parameters are bound by name into the raw SQL.
            Data.ExecuteRawQuery("UPDATE Person SET Name = @Name WHERE Id = @Id", new DataParameter("Name", "Ada L"), new DataParameter("Id", 1));

            var raw = Data.GetUsingRawQuery<Person>("SELECT * FROM Person WHERE Id = @Id", new DataParameter("Id", 1));
            Assert.Equal("Ada L", Assert.Single(raw).Name);

            var unteamed = Data.GetObjectListFromSQL<Person>(SQLQuery: "SELECT * FROM Person WHERE TeamId IS NULL");
            Assert.Equal("Linus", Assert.Single(unteamed).Name);
        }
    }
}
