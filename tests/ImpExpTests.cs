/*
 * xUnit round-trip tests of NavisDbImpExp. Routes and waypoints made with the NavisDAOTests
 * helpers are exported to GPX or text files in the temp folder and imported again. The tests
 * compare names, coordinates, route lengths and what the database then holds. Each import callback
 * gets the DAO and one parsed item and decides whether it is stored. Rejected routes are also
 * missing from the returned sequence, while rejected waypoints are still returned. The text
 * imports are fed malformed lines to check that they throw FileFormatException.
 */
using System;
using System.IO;
using System.Linq;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using Xunit;
using static WELNEVEL.NAVIS.NavisDb.Tests.NavisDAOTests;

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    public class ImpExpTests
    {
        private static Route[] StoredRoutes()
        {
            // The names contain & and angle brackets, so GPX export must escape them as XML and
            // the import must restore them.
            string a = Unique("Export & <Coast>"), b = Unique("Export");
            int first = StoreRoute(a, Wpt("A1 & <Pier>", 14.0), Wpt("A2", 15.0, 51.0), Wpt("A3", 16.0));
            int second = StoreRoute(b, Wpt("B1", -3.5, 40.25), Wpt("B2", -3.0, 40.5));
            // Reloading by id gives the routes as stored, with their waypoints and computed
            // Length.
            var dao = new NavisDAO();
            return new[] { dao.FindRouteById(first), dao.FindRouteById(second) };
        }

        private static void AssertSameRoutes(Route[] expected, Route[] actual)
        {
            Assert.Equal(expected.Select(r => r.Name), actual.Select(r => r.Name));
            Assert.Equal(expected.Select(r => Names(r)), actual.Select(r => Names(r)));
            // This compares the (X, Y) pairs of all routes flattened in order, so both the
            // waypoint order and the coordinates must survive.
            Assert.Equal(expected.SelectMany(r => r.Waypoints.Select(w => (w.X, w.Y))), actual.SelectMany(r => r.Waypoints.Select(w => (w.X, w.Y))));
            // Lengths are compared exactly, so the imported routes must come out with the same
            // Length as the originals.
            Assert.Equal(expected.Select(r => r.Length), actual.Select(r => r.Length));
        }

        [Fact]
        public void RoutesGoToGpxAndBackAndTheCallbackChoosesWhatIsSaved()
        {
            string file = Path.GetTempFileName();
            Route[] routes = StoredRoutes();
            // routes[0] is written twice, so the file holds three routes.
            NavisDbImpExp.ExportRoutesToGpx(new[] { routes[0], routes[1], routes[0] }, file);

            // The callback rejects routes[1], and only the two copies of routes[0] come back.
            var imported = NavisDbImpExp.ImportRoutesFromGpx(file, (dao, route) => route.Name != routes[1].Name).ToArray();

            AssertSameRoutes(new[] { routes[0], routes[0] }, imported);
            using (var dao = new NavisDAO())
            {
                // 3 is the original plus the two imported copies. routes[1] has only its original.
                Assert.Equal(3, dao.GetRoutesByName(routes[0].Name).Count());
                Assert.Single(dao.GetRoutesByName(routes[1].Name));
                AssertSameRoutes(routes.Take(1).ToArray(), new[] { dao.FindRouteById(imported[0].RouteId) });
            }
        }

        [Fact]
        public void RoutesGoToTxtAndBackAndAWaypointBeforeAnyRouteNameIsRejected()
        {
            string file = Path.GetTempFileName();
            Route[] routes = StoredRoutes();
            NavisDbImpExp.ExportRoutesToTxt(routes, file);
            // blank lines are skipped and a repeated route name gives a second route
            File.AppendAllLines(file, new[] { "", "" }.Concat(File.ReadAllLines(file)));

            AssertSameRoutes(routes.Concat(routes).ToArray(), NavisDbImpExp.ImportRoutesFromTxt(file, 4326).ToArray());

            string orphan = Unique("Orphan");
            // The first line is a waypoint record that comes before any route name line.
            File.WriteAllLines(file, new[] { "14.5,50,\"" + orphan + "\"", Unique("Late") });
            Assert.Throws<FileFormatException>(() => NavisDbImpExp.ImportRoutesFromTxt(file, 4326));
            using (var dao = new NavisDAO())
            {
                // The failed import leaves nothing of the orphan waypoint stored.
                Assert.Null(dao.FindWaypointByName(orphan));
            }
        }

        [Fact]
        public void WaypointsGoToGpxAndBackAsSharedPoisAtTheSameInstant()
        {
            string file = Path.GetTempFileName();
            string name = Unique("Buoy & <1>");
            // This local time carries 1234567 ticks, that is 0.1234567 s. The exact UTC comparison
            // below needs the GPX round trip to keep the full tick precision.
            var time = new DateTime(2020, 6, 1, 12, 30, 15, DateTimeKind.Local).AddTicks(1234567);
            // The second waypoint, made by Wpt, has no CreateTime and must come back with null.
            var waypoints = new[] { new Waypoint { Name = name, Description = "red & <white>", X = 4.25, Y = 52.5, CreateTime = time }, Wpt(name + " 2", 4.5) };
            NavisDbImpExp.ExportWaypointsToGpx(waypoints, file);

            // Both waypoints are returned, but only the one the callback accepts is stored.
            var imported = NavisDbImpExp.ImportWaypointsFromGpx(file, (dao, wpt) => wpt.Name == name).ToArray();

            Assert.Equal(new[] { name, name + " 2" }, imported.Select(w => w.Name));
            Assert.Equal(time.ToUniversalTime(), imported[0].CreateTime.Value.ToUniversalTime());
            Assert.Null(imported[1].CreateTime);
            using (var dao = new NavisDAO())
            {
                Waypoint stored = dao.FindWaypointByName(name);
                // The GPX import was given no SRS, yet the stored waypoint has 4326.
                Assert.Equal((4.25, 52.5, "red & <white>", 4326), (stored.X, stored.Y, stored.Description, stored.SRS));
                Assert.True(stored.IsShared);
                Assert.Equal(WaypointTypeEnum.poi, stored.WaypointType);
                Assert.Null(dao.FindWaypointByName(name + " 2"));
            }
        }

        [Fact]
        public void WaypointsGoToTxtAndBackPastTheHeaderAndABadRecordIsRejected()
        {
            string file = Path.GetTempFileName();
            string name = Unique("Cape");
            // The file is written as the header line "Capes" followed by one x,y,"name" line per
            // waypoint, with a dot as the decimal mark, as the assert shows.
            NavisDbImpExp.ExportWaypointsToTxt(new[] { Wpt(name, 18.5, -34.25), Wpt(name + " 2", 18.75, -34.5) }, "Capes", file);
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(new[] { "Capes", "18.5,-34.25,\"" + name + "\"", "18.75,-34.5,\"" + name + " 2\"" }, lines);

            // A record whose name is not in quotes makes the whole import throw.
            File.WriteAllLines(file, lines.Append("18.5,-34.25,unquoted"));
            Assert.Throws<FileFormatException>(() => NavisDbImpExp.ImportWaypointsFromTxt(file, 4326));
            File.WriteAllLines(file, lines);
            // The header line is skipped, and the SRS passed here, 3857, is stored on each
            // waypoint.
            var imported = NavisDbImpExp.ImportWaypointsFromTxt(file, 3857).ToArray();

            Assert.Equal(new[] { name, name + " 2" }, imported.Select(w => w.Name));
            using (var dao = new NavisDAO())
            {
                Waypoint stored = dao.FindWaypointByName(name);
                Assert.Equal((18.5, -34.25, 3857, true, WaypointTypeEnum.poi), (stored.X, stored.Y, stored.SRS, stored.IsShared, stored.WaypointType));
            }
        }
    }
}
