using System.Collections.Generic;
using welrobex.Common.Data;
using Xunit;
using static welrobex.Common.Data.DataAttributes;

// The tables are shared by every test of a project, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace welrobex.Common.Data.Tests
{
    [TableMapping("Team")]
    public class Team
    {
        [TableUniqueKey]
        [DataMapping("Id", CanWrite: false)]
        public long Id { get; set; }

        [DataMapping("Name")]
        public string Name { get; set; }
    }

    [TableMapping("Person")]
    public class Person : BaseObject<Person>
    {
        [TableUniqueKey]
        [DataMapping("Id", CanWrite: false)]
        public long Id { get; set; }

        [DataMapping("Name")]
        public string Name { get; set; }

        [DataMapping("TeamId")]
        public long? TeamId { get; set; }

        [DataMapping("Archived", ArchiveFlag: true)]
        public bool Archived { get; set; }
    }

    /// <summary>A person read with the name of its team through a join.</summary>
    [TableMapping("Person")]
    public class PersonTeam
    {
        [TableUniqueKey]
        [DataMapping("Id", CanWrite: false)]
        public long Id { get; set; }

        [DataMapping("Name")]
        public string Name { get; set; }

        [DataMapping("Name", TableName: "Team", AliasName: "TeamName")]
        public string TeamName { get; set; }
    }

    /// <summary>A person read with the name of its team, joined under the alias t.</summary>
    [TableMapping("Person")]
    public class PersonAliasTeam
    {
        [DataMapping("Name")]
        public string Name { get; set; }

        [DataMapping("Name", TableName: "t", AliasName: "TeamName")]
        public string TeamName { get; set; }
    }

    /// <summary>Mapped to a table whose name is a keyword, so it must be quoted.</summary>
    [TableMapping("Order")]
    public class Order
    {
        [TableUniqueKey]
        [DataMapping("Id")]
        public long Id { get; set; }
    }

    /// <summary>A row keyed by a writable code, so a second insert of the same code fails.</summary>
    [TableMapping("Setting")]
    public class Setting
    {
        [TableUniqueKey]
        [DataMapping("Code")]
        public string Code { get; set; }

        [DataMapping("Value")]
        public string Value { get; set; }
    }

    /// <summary>A row keyed by two writable columns.</summary>
    [TableMapping("Membership")]
    public class Membership : BaseObject<Membership>
    {
        [TableUniqueKey]
        [DataMapping("PersonId")]
        public long PersonId { get; set; }

        [TableUniqueKey]
        [DataMapping("TeamId")]
        public long TeamId { get; set; }

        [DataMapping("Role")]
        public string Role { get; set; }
    }

    [TableMapping("Person")]
    public class KeylessPerson : BaseObject<KeylessPerson>
    {
        [DataMapping("Name")]
        public string Name { get; set; }
    }

    public class Unmapped
    {
        [DataMapping("Name")]
        public string Name { get; set; }
    }

    /// <summary>Reads back the context a session's SQL has set.</summary>
    [TableMapping("CONTEXT")]
    public class ContextRow
    {
        [DataMapping("Name")]
        public string Name { get; set; }
    }

    public static class Seed
    {
        /// <summary>Ada (1) and Grace (3) are Reds, Alan (2) is a Blue, Linus (4) has no team.</summary>
        public const string Rows =
            "INSERT INTO Team (Id, Name) VALUES (1, 'Reds'), (2, 'Blues');" +
            "INSERT INTO Person (Name, TeamId) VALUES ('Ada', 1), ('Alan', 2), ('Grace', 1), ('Linus', NULL);";

        public static List<JoinParameters> TeamJoin()
        {
            return new List<JoinParameters> { new JoinParameters("Person", "TeamId", "Team", "Id", JoinParameters.JoinType.LEFT) };
        }
    }
}
