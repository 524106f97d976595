using System;
using welrobex.Common.Data;
using Xunit;

namespace welrobex.Common.Data.Tests
{
    public static class SessionCheck
    {
        /// <summary>
        /// A session's reads and writes run with its context, which readContext reads back; on the
        /// connection it was set on, the context is cleared again, as assertCleared checks.
        /// </summary>
        public static void RunsWithItsContext(string readContext, Action<ConnectionShuttle> assertCleared)
        {
            var session = new DataLayerSession("audit-7");
            Assert.NotSame(DataLayer.GetDataLayer, session.DataLayer);

            ContextRow context = Assert.Single(session.DataLayer.GetObjectListFromSQL<ContextRow>(SQLQuery: readContext));
            Assert.Equal("audit-7", context.Name);

            Person ada = session.DataLayer.GetObject<Person>(1);
            ada.Name = "Ada L";
            session.DataLayer.UpdateObject(ada);
            Assert.Equal("Ada L", DataLayer.GetDataLayer.GetObject<Person>(1).Name);

            Assert.Equal("Linus", Assert.Single(session.DataLayer.GetTop<Person>(1, null, "ORDER BY Name DESC")).Name);
            Assert.Equal(new[] { "Ada L", "Alan" }, session.DataLayer.GetPagingObjectList<Person>("Name", "2", "0").ConvertAll(p => p.Name));

            using (ConnectionShuttle shuttle = DataLayer.GetDataLayer.GetConnection("session"))
            {
                Assert.Single(session.DataLayer.GetObjectListFromSQL<ContextRow>(shuttle, readContext));
                assertCleared(shuttle);
            }
        }
    }
}
