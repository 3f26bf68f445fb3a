/*
 * Runs NavisDAO against the database shared by all tests. Each step opens a fresh NavisDAO, so
 * assertions see what was written and read back, not what one context holds in memory. The helpers
 * build waypoints and store a route through CreateRoute, UpdateRouteLength and SaveChanges. Every
 * test writes to the same database, so names carry a tag from Unique and queries are filtered by
 * that tag instead of assuming the database is empty. The tests cover route storage and naming,
 * removal of own and shared waypoints, edits that keep member indexes dense, duplication, waypoint
 * queries and track lookup.
 */
using System;
using System.IO;
using System.Linq;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using Xunit;

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    public class NavisDAOTests
    {
        internal static string Unique(string name)
        {
            // Appends "-" and the first eight hex digits of a new Guid. Names from earlier tests
            // in the same database are then unlikely to clash, and lookups by name or prefix reach
            // only this test's rows.
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        internal static Waypoint Wpt(string name, double x, double y = 50.0, bool shared = false)
        {
            // Every helper waypoint gets SRS 4326, and y defaults to 50, so points given only x
            // lie on one parallel.
            return new Waypoint { Name = name, X = x, Y = y, IsShared = shared, SRS = 4326 };
        }

        /// <summary>
        /// Creates and stores a route of the given waypoints; returns its id.
        /// </summary>
        internal static int StoreRoute(string name, params Waypoint[] waypoints)
        {
            // UpdateRouteLength runs before SaveChanges so the stored route holds its leg
            // distances and Length; the id is read only after saving.
            using (var dao = new NavisDAO())
            {
                Route route = dao.CreateRoute(name, waypoints);
                route.UpdateRouteLength();
                dao.SaveChanges();
                return route.RouteId;
            }
        }

        internal static string[] Names(Route route)
        {
            return route.Waypoints.Select(w => w.Name).ToArray();
        }

        private static void AssertIndexesInOrder(Route route)
        {
            // The sorted IndexInRoute values must be exactly 0 to Count − 1, with no gap or
            // duplicate, whatever order the collection holds them in.
            Assert.Equal(Enumerable.Range(0, route.RouteWaypoints.Count), route.RouteWaypoints.Select(rw => rw.IndexInRoute).OrderBy(i => i));
        }

        [Fact]
        public void DatabaseIsMigratedInTheDataFolderAndDisposeFalseDiscards()
        {
            string name = Unique("Discarded");
            using (var dao = new NavisDAO())
            {
                dao.ReInitDB();
            }
            var discarding = new NavisDAO();
            // The route is added with false and the context is then disposed with false. The next
            // context must not find it, so neither call stored the route.
            discarding.AddRoute(new Route { Name = name }, false);
            discarding.Dispose(false);

            using (var dao = new NavisDAO())
            {
                Assert.Null(dao.FindRouteByName(name));
            }
            // The data folder is APPLICATION_USERLOCAL_DIRECTORY plus "data". TestSetup points
            // that variable at a fresh temp folder before the first context.
            string dataDir = Path.Combine(Environment.GetEnvironmentVariable("APPLICATION_USERLOCAL_DIRECTORY"), "data");
            Assert.Equal(dataDir, NavisDbContext.GetNavisDbPath());
            Assert.True(File.Exists(Path.Combine(dataDir, NavisDbContext.GetNavisDbFileName())));
        }

        [Fact]
        public void CreatedRouteReadsBackWithItsWaypointsInOrderAndItsLength()
        {
            string name = Unique("Created");
            // A, B and C lie one degree of longitude apart along 50°N. Two legs of about 71.5 km
            // each give the expected Length of roughly 142.9 km.
            int id = StoreRoute(name, Wpt("A", 14.0), Wpt("B", 15.0), Wpt("C", 16.0));

            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                Assert.Equal(new[] { "A", "B", "C" }, Names(route));
                Assert.InRange(route.Length, 142900, 143000);
                // Within one NavisDAO, lookup by id, by name, by name prefix and through the full
                // list all return the same instance.
                Assert.Same(route, dao.FindRouteByName(name));
                // The first 12 characters are "Created-" plus four hex digits, enough to match
                // only this route.
                Assert.Same(route, dao.GetRoutesByName(name.Substring(0, 12)).Single());
                Assert.Contains(route, dao.GetRoutes());
                Assert.Equal(3, dao.GetWaypoints(route).Count());
            }
        }

        [Fact]
        public void RouteNamesAreCheckedAgainstOtherRoutes()
        {
            string name = Unique("Named");
            int id = StoreRoute(name, Wpt("A", 14.0));
            StoreRoute(name + " 2", Wpt("A", 14.0));

            using (var dao = new NavisDAO())
            {
                string unique;
                // Asked for another id (id + 100), the name counts as taken, and the suggested
                // unique name appends that id after a space.
                Assert.True(dao.CheckRouteNameExists(name, id + 100, out unique));
                Assert.Equal(name + " " + (id + 100), unique);
                // For the route's own id the name does not count as taken and comes back
                // unchanged.
                Assert.False(dao.CheckRouteNameExists(name, id, out unique));
                Assert.Equal(name, unique);
                Assert.True(dao.RouteNameExists(name));
                Assert.False(dao.RouteNameExists(Unique("Named")));
                // GetRouteUniqueName appends " (2)", a different form from the one
                // CheckRouteNameExists suggests, even though the name plus " 2" is already in use.
                Assert.Equal(name + " (2)", dao.GetRouteUniqueName(name));
            }
        }

        [Fact]
        public void RemoveRouteDeletesItsOwnWaypointsAndKeepsSharedOnes()
        {
            string own = Unique("Own"), shared = Unique("Shared");
            int id = StoreRoute(Unique("Removed"), Wpt(own, 14.0), Wpt(shared, 15.0, shared: true));

            using (var dao = new NavisDAO())
            {
                // The route is removed in one context and checked in another, so the removal has
                // to reach the database.
                dao.RemoveRoute(dao.FindRouteById(id));
            }
            using (var dao = new NavisDAO())
            {
                Assert.Null(dao.FindRouteById(id));
                Assert.Null(dao.FindWaypointByName(own));
                // The shared waypoint survives with no route membership left, while the unshared
                // one is gone along with its route.
                Assert.Empty(dao.FindWaypointByName(shared).RouteWaypoints);
            }
        }

        [Fact]
        public void EditingARouteKeepsItsIndexesInOrder()
        {
            int id = StoreRoute(Unique("Edited"), Wpt("A", 14.0), Wpt("B", 15.0), Wpt("C", 16.0));

            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                // Closing adds the first waypoint again at the end. The next context shows that
                // this waypoint is then marked shared, since the route holds it twice.
                dao.MakeRouteClosed(route);
                route.UpdateRouteLength();
                Assert.True(route.IsClosed);
                Assert.Equal(new[] { "A", "B", "C", "A" }, Names(route));
            }
            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                Waypoint first = route.Waypoints.First();
                Assert.True(first.IsShared);
                // Opening drops the repeated end and clears IsShared on the first waypoint.
                // Reversing then gives C, B, A, and X goes in at index 1, which yields C, X, B, A.
                dao.MakeClosedRouteOpen(route);
                Assert.False(first.IsShared);
                dao.ReverseRoute(route);
                dao.InsertWaypoint(route, Wpt("X", 14.5), 1);
            }
            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                Assert.Equal(new[] { "C", "X", "B", "A" }, Names(route));
                Waypoint b = route.Waypoints.ElementAt(2);
                // no row of b at index 0: the failure is passed on and no index moves
                Assert.Throws<ArgumentNullException>(() => dao.RemoveWaypoint(route, b, 0));
                Assert.Equal(new[] { "C", "X", "B", "A" }, Names(route));
                // Removing b at its real index 2 succeeds and Y is appended after A; the index
                // check confirms that the gap left by b was closed.
                dao.RemoveWaypoint(route, b, 2);
                dao.AddWaypoint(route, Wpt("Y", 17.0));
                AssertIndexesInOrder(route);
            }
            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                Assert.Equal(new[] { "C", "X", "A", "Y" }, Names(route));
                // Removing the first member shifts the rest down, so the indexes start at 0 again.
                dao.RemoveRouteWaypoint(route, route.GetFirstRouteWpt());
                AssertIndexesInOrder(route);
                Assert.Equal(new[] { "X", "A", "Y" }, Names(route));
            }
        }

        [Fact]
        public void DuplicateRouteReferencesSharedWaypointsAndCopiesTheOthers()
        {
            string name = Unique("Original"), shared = Unique("Shared");
            int id = StoreRoute(name, Wpt("A", 14.0), Wpt(shared, 15.0, shared: true));

            using (var dao = new NavisDAO())
            {
                // The copy is stored under the original name plus " copy", with its own id, the
                // same waypoint names and the same Length.
                dao.DuplicateRoute(dao.FindRouteById(id));
            }
            using (var dao = new NavisDAO())
            {
                Route original = dao.FindRouteById(id);
                Route copy = dao.FindRouteByName(name + " copy");
                Assert.NotEqual(original.RouteId, copy.RouteId);
                Assert.Equal(Names(original), Names(copy));
                Assert.Equal(original.Length, copy.Length);
                // The unshared first waypoint is a new object in the copy, while the shared last
                // one is the same entity in both routes.
                Assert.NotSame(original.Waypoints.First(), copy.Waypoints.First());
                Assert.Same(original.Waypoints.Last(), copy.Waypoints.Last());
            }
        }

        [Fact]
        public void WaypointQueriesFindByTypeNameAndDescription()
        {
            string tag = Unique("Q");
            using (var dao = new NavisDAO())
            {
                // Four waypoints are added: a shared poi named with the tag, a shared waypoint
                // whose description holds the tag, an unshared one named with the tag, and an
                // unnamed one whose description is the tag. Only the last call passes true.
                dao.AddWaypoint(new Waypoint { Name = tag + " harbour", IsShared = true, WaypointType = WaypointTypeEnum.poi }, false);
                dao.AddWaypoint(new Waypoint { Name = "Lighthouse", Description = "near " + tag, IsShared = true }, false);
                dao.AddWaypoint(new Waypoint { Name = tag + " private" }, false);
                dao.AddWaypoint(new Waypoint { Description = tag }, true);
            }
            using (var dao = new NavisDAO())
            {
                // Other tests may leave pois behind, so only names starting with this tag are
                // compared.
                Assert.Equal(new[] { tag + " harbour" }, dao.GetPois().Select(w => w.Name).Where(n => n.StartsWith(tag)));
                // text compares without regard to case, as in SQL Server Compact
                foreach (string asked in new[] { tag, tag.ToLowerInvariant() })
                {
                    // Name search finds the shared harbour but not the unshared private waypoint.
                    // With false, descriptions are not searched; with true, the Lighthouse is also
                    // found through its description.
                    Assert.Equal(new[] { tag + " harbour" }, dao.GetSharedWaypointsByName(asked).Select(w => w.Name));
                    Assert.Equal(new[] { tag + " harbour" }, dao.GetSharedWaypointsByNameOrDescription(asked, false).Select(w => w.Name));
                    Assert.Equal(new[] { "Lighthouse", tag + " harbour" },
                        dao.GetSharedWaypointsByNameOrDescription(asked, true).Select(w => w.Name).OrderBy(n => n));
                    // FindWaypointByName is not limited to shared waypoints and matches the name
                    // in a different case.
                    Assert.Equal(tag + " private", dao.FindWaypointByName(asked + " PRIVATE").Name);
                }
                Waypoint noname = dao.GetNonameWaypoints().Single(w => w.Description == tag);
                // A waypoint stored without a name reads back with the fallback "WPT " plus its
                // id.
                Assert.Equal("WPT " + noname.WaypointId, noname.Name);
                Assert.Same(noname, dao.FindWaypointById(noname.WaypointId));
                Assert.True(dao.WaypointNameExists(tag + " private"));
                string unique;
                // With -1 as the id, the stored private waypoint counts as holding the name.
                Assert.True(dao.CheckWaypointNameExists(tag + " private", -1, out unique));
                // No waypoint is named exactly by the tag, yet the unique name still comes back
                // with " (2)" appended.
                Assert.Equal(tag + " (2)", dao.GetWaypointUniqueName(tag));
                // One waypoint is deleted by id and the other as an entity; the next context
                // confirms that both are gone.
                dao.DeleteWaypointById(noname.WaypointId);
                dao.RemoveWaypoint(dao.FindWaypointByName(tag + " private"));
            }
            using (var dao = new NavisDAO())
            {
                Assert.DoesNotContain(dao.GetNonameWaypoints(), w => w.Description == tag);
                Assert.False(dao.WaypointNameExists(tag + " private"));
            }
        }

        [Fact]
        public void SoftRemovalCopiesSharedWaypointsAndClosesTheGapOfOthers()
        {
            string own = Unique("Own"), soft = Unique("Soft"), detached = Unique("Detached");
            // A is followed by one unshared waypoint and two shared ones, so each removal call
            // meets a different case.
            int id = StoreRoute(Unique("Holder"), Wpt("A", 14.0), Wpt(own, 14.5), Wpt(soft, 15.0, shared: true), Wpt(detached, 16.0, shared: true));

            using (var dao = new NavisDAO())
            {
                // Soft removal of an unshared waypoint returns nothing and deletes it, which
                // closes its gap in the route.
                Assert.Empty(dao.RemoveWaypointSoft(dao.FindWaypointByName(own)));
                // For a shared waypoint it returns one route member with that name. Afterwards the
                // route still lists the name and GetWaypoints finds exactly one waypoint with it.
                var copies = dao.RemoveWaypointSoft(dao.FindWaypointByName(soft));
                Assert.Equal(soft, copies.Single().Waypoint.Name);
                // Detaching takes the waypoint out of the route but leaves it stored.
                dao.DetachWaypoint(dao.FindWaypointByName(detached));
            }
            using (var dao = new NavisDAO())
            {
                Route route = dao.FindRouteById(id);
                // Only A and the soft-removed name remain, with indexes closed up to 0 and 1.
                Assert.Equal(new[] { "A", soft }, Names(route));
                AssertIndexesInOrder(route);
                Assert.NotNull(dao.FindWaypointByName(detached));
                Assert.Null(dao.FindWaypointByName(own));
                Assert.Single(dao.GetWaypoints(), w => w.Name == soft);
            }
        }

        [Fact]
        public void TracksAreFoundByDateRangeAndAge()
        {
            string name = Unique("Track");
            // The tracks sit around one fixed day: one ends before it, one starts just after it,
            // and one starts later and stays open.
            var from = new DateTime(1990, 1, 1);
            using (var dao = new NavisDAO())
            {
                dao.AddTrack(new Track { Name = name + " old", StartDate = from.AddDays(-3), EndDate = from.AddDays(-2) }, false);
                dao.AddTrack(new Track { Name = name + " in", StartDate = from.AddDays(1), EndDate = from.AddDays(2) }, false);
                dao.AddTrack(new Track { Name = name + " open", StartDate = from.AddDays(3) }, true);
                // The open track is reported as the last one, both in the context that added it
                // and in a fresh one.
                Assert.Equal(name + " open", dao.FindLastTrack().Name);
            }
            using (var dao = new NavisDAO())
            {
                Assert.Equal(name + " open", dao.FindLastTrack().Name);
                // The oldest start date in the database is that of the old track, three days
                // before the fixed day.
                Assert.Equal(from.AddDays(-3), dao.FindOldestTrackStartDate());
                // A range of ten days from the fixed day returns the inner track and the open
                // track in that order, but not the old track that ended two days earlier.
                var found = dao.GetTracks(from, from.AddDays(10)).Select(t => t.Name).Where(n => n.StartsWith(name));
                Assert.Equal(new[] { name + " in", name + " open" }, found);
                Track track = dao.FindTrackByName(name + " in");
                Assert.Same(track, dao.FindTrackById(track.TrackId));
                // GetTracks must not list any track twice.
                Assert.Equal(dao.GetTracks().Count, dao.GetTracks().Select(t => t.TrackId).Distinct().Count());
            }
        }
    }
}
