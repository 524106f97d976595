/*
 * Maps a Customer class onto a Customer table through attributes, then runs it through one full
 * cycle on the shared layer from DataLayer.GetDataLayer: insert, update, read, archive and delete.
 * Main drops and recreates the table first, so every run starts empty. It then saves two objects,
 * renames one and saves it again, and prints lists, a lookup by key and counts along the way.
 * Archive, Delete and the key lookups rely on the Id that Save put on each object.
 */
using System;
using welrobex.Common.Data;
using static welrobex.Common.Data.DataAttributes;

namespace Example
{
    [TableMapping("Customer")]
    public class Customer : BaseObject<Customer>
    {
        /// <summary>
        /// CanWrite false keeps Id out of the written columns, so the table's INTEGER PRIMARY KEY
        /// supplies it on insert.
        /// </summary>
        [TableUniqueKey]
        [DataMapping("Id", CanWrite: false)]
        public long Id { get; set; }

        [DataMapping("Name")]
        public string Name { get; set; }

        /// <summary>
        /// ArchiveFlag marks the column that Archive sets, which is why ToString can show the
        /// archived state afterwards.
        /// </summary>
        [DataMapping("Archived", ArchiveFlag: true)]
        public bool Archived { get; set; }

        public override string ToString()
        {
            return string.Format("#{0} {1}{2}", Id, Name, Archived ? " (archived)" : "");
        }
    }

    public static class Program
    {
        public static void Main()
        {
            MainDataLayer data = DataLayer.GetDataLayer;
            // Recreating the table means repeated runs start with no rows, so the first two saves
            // get keys 1 and 2.
            data.ExecuteRawQuery("DROP TABLE IF EXISTS Customer; CREATE TABLE Customer (Id INTEGER PRIMARY KEY, Name TEXT, Archived BOOLEAN NOT NULL DEFAULT 0);");

            // Save on an object without a key inserts it and returns it with its key set.
            Customer ada = new Customer { Name = "Ada" }.Save();
            Customer alan = new Customer { Name = "Alan" }.Save();
            Console.WriteLine("Saved: {0}, {1}", ada, alan);

            alan.Name = "Alan Turing";
            // alan now has a key, so this Save updates its row instead of inserting a third one.
            alan.Save();
            Console.WriteLine("Updated: {0}", alan);

            Console.WriteLine("All: {0}", string.Join(", ", data.GetObjectList<Customer>()));
            // GetObject takes an int key, hence the cast from the long Id.
            Console.WriteLine("By key {0}: {1}", ada.Id, data.GetObject<Customer>((int)ada.Id));
            Console.WriteLine("Count: {0}", data.GetCount<Customer>());

            // Archive only sets the flag column, so the lookup below still finds the row and
            // prints it with (archived).
            ada.Archive();
            Console.WriteLine("Archived: {0}", data.GetObject<Customer>((int)ada.Id));
            alan.Delete();
            // Only the archived customer is left, so the count is 1.
            Console.WriteLine("After delete: {0}, count {1}", string.Join(", ", data.GetObjectList<Customer>()), data.GetCount<Customer>());
        }
    }
}
