/*
 * Checks that MdbLoader reads a named table from an Access database file into a DataTable with its
 * name, columns and rows. It also checks that MdbLoader returns null, without throwing, when the
 * table or the file is missing.
 */
using System.Data;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using Xunit;

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    public class MdbLoaderTests
    {
        // A real Jet 4 file from Debian's mrtg-contrib.
        private const string MONITOR_MDB = "/usr/share/doc/mrtg-contrib/examples/contrib/monitor/Monitor.mdb";

        [Fact]
        public void LoadsATableAndGivesNullForAnUnknownOne()
        {
            var loader = new MdbLoader(MONITOR_MDB);

            DataTable table = loader.LoadDataTable("Monitor_Authenticate");

            Assert.Equal("Monitor_Authenticate", table.TableName);
            Assert.Equal(12, table.Columns.Count);
            Assert.Equal("nobody@sunnyline.co.za", ((DataRow)Assert.Single(table.Rows))["EMail_Address"]);
            Assert.Null(loader.LoadDataTable("No_Such_Table"));
            // A path that does not exist also yields null, so the loader reports a missing file
            // the same way as a missing table.
            Assert.Null(new MdbLoader("/nonexistent.mdb").LoadDataTable("Monitor_Authenticate"));
        }
    }
}
