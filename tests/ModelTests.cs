/*
 * Exercises the in-memory model without a database. It covers the distance and bearing of each leg
 * that UpdateRouteLength stores on a waypoint, the closed and end flags of route members, fallback
 * names, track durations and change notifications. MakeRoute passes waypoints to Route.AddWaypoint
 * in argument order, and the tests rely on the members getting indexes 0, 1, 2 in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELNEVEL.SystemEx;
using Xunit;

namespace WELNEVEL.NAVIS.NavisDb.Tests
{
    public class ModelTests
    {
        private static Route MakeRoute(params Waypoint[] waypoints)
        {
            var route = new Route();
            // A waypoint given twice, as in MakeRoute(a, b, a), becomes two members of the route.
            waypoints.ForEach(route.AddWaypoint);
            return route;
        }

        [Fact]
        public void UpdateRouteLengthPutsEachLegOnItsWaypointAndSumsTheLength()
        {
            // X is longitude and Y latitude. From a to b is one degree east along 50°N, about
            // 111.3 km × cos 50° ≈ 71.5 km. From b to c is one degree north, about 111.2 km, and
            // the ranges below allow for both.
            Waypoint a = new Waypoint { X = 14.0, Y = 50.0 }, b = new Waypoint { X = 15.0, Y = 50.0 }, c = new Waypoint { X = 15.0, Y = 51.0 };
            Route route = MakeRoute(a, b, c);

            route.UpdateRouteLength();

            // The first waypoint has no incoming leg, so its Distance and Bearing stay null; each
            // later waypoint holds the leg that ends at it.
            Assert.Null(a.Distance);
            Assert.Null(a.Bearing);
            Assert.InRange(b.Distance.Value, 71400, 71550);
            // Heading east along a northern parallel, the initial great-circle bearing is just
            // under 90°.
            Assert.InRange(b.Bearing.Value, 89, 90);
            Assert.InRange(c.Distance.Value, 111100, 111300);
            Assert.InRange(c.Bearing.Value, 0, 0.001);
            // Length may exceed the sum of the two stored whole-number legs by up to 2, but may
            // not fall below it.
            Assert.InRange(route.Length - b.Distance.Value - c.Distance.Value, 0, 2);
            Assert.False(route.IsClosed);
            Assert.Equal(new[] { a, b, c }, route.Waypoints);
        }

        [Fact]
        public void ClosedNeedsThreeMembersWithTheSameFirstAndLast()
        {
            Waypoint a = new Waypoint { X = 14.0, Y = 50.0 }, b = new Waypoint { X = 15.0, Y = 50.0 };
            // Both routes start and end on a. Only aba has the three members that a closed route
            // needs.
            Route aba = MakeRoute(a, b, a), aa = MakeRoute(a, a);

            aba.UpdateRouteLength();
            aa.UpdateRouteLength();

            Assert.True(aba.IsClosed);
            Assert.False(aa.IsClosed);
            // The single leg of aa runs from a to itself, so its Length is zero.
            Assert.Equal(0, aa.Length);
        }

        [Fact]
        public void RouteWaypointUpdatesItsLegsAndTheRouteLength()
        {
            Waypoint a = new Waypoint { X = 14.0, Y = 50.0 }, b = new Waypoint { X = 15.0, Y = 50.0 }, c = new Waypoint { X = 15.0, Y = 51.0 };
            Route route = MakeRoute(a, b, c);
            // Takes the member at index 1, so an update through it has to reach the legs on both
            // sides and the owning route.
            RouteWaypoint middle = route.RouteWaypoints.Single(rw => rw.IndexInRoute == 1);

            middle.UpdateRouteLength();

            // The expected legs are Coordinate.Distance cast to int, so the stored distance is the
            // whole-number part of the exact value.
            Assert.Equal((int)new Coordinate(14, 50).Distance(new Coordinate(15, 50)), b.Distance);
            Assert.Equal((int)new Coordinate(15, 50).Distance(new Coordinate(15, 51)), c.Distance);
            // Here Length equals the exact sum of the two stored legs.
            Assert.Equal((double)(b.Distance + c.Distance), route.Length);
            Assert.Same(route.GetFirstRouteWpt().Waypoint, a);
            Assert.Same(route.GetLastRouteWpt().Waypoint, c);
        }

        [Fact]
        public void EndFlagsMarkFirstAndLastButNeverASharedWaypoint()
        {
            Waypoint a = new Waypoint(), b = new Waypoint(), c = new Waypoint { IsShared = true };
            Route route = MakeRoute(a, b, c);
            var flags = route.RouteWaypoints.OrderBy(rw => rw.IndexInRoute)
                .Select(rw => (rw.IsRouteFirst, rw.IsRouteLast, rw.IsRouteEnd)).ToList();

            // Each tuple is (IsRouteFirst, IsRouteLast, IsRouteEnd). The first member counts as an
            // end, the middle one is neither, and the shared last member gets no flag at all.
            Assert.Equal((true, false, true), flags[0]);
            Assert.Equal((false, false, false), flags[1]);
            Assert.Equal((false, false, false), flags[2]);
            // When the last waypoint is not shared, the member at index 1 of a two-point route is
            // flagged as last.
            Assert.True(MakeRoute(a, b).RouteWaypoints.Single(rw => rw.IndexInRoute == 1).IsRouteLast);
        }

        [Fact]
        public void NamesFallBackWhenNoneIsStored()
        {
            // A route without a stored Name shows "Route" and its id, and a stored Name takes
            // precedence.
            Assert.Equal("Route 7", new Route { RouteId = 7 }.Name);
            Assert.Equal("Coast", new Route { RouteId = 7, Name = "Coast" }.Name);
            Assert.Equal("Track 12", new Track { TrackId = 12 }.Name);
            // For waypoints the fallback prefix follows WaypointType: WPT by default, POI for poi
            // and MOB for mob.
            Assert.Equal("WPT 3", new Waypoint { WaypointId = 3 }.Name);
            Assert.Equal("POI 4", new Waypoint { WaypointId = 4, WaypointType = WaypointTypeEnum.poi }.Name);
            Assert.Equal("MOB 5", new Waypoint { WaypointId = 5, WaypointType = WaypointTypeEnum.mob }.Name);
            Assert.Equal("Rock", new Waypoint { WaypointId = 5, Name = "Rock" }.Name);
        }

        [Fact]
        public void DurationRunsToNowWhileTheTrackIsOpen()
        {
            // Starting 45 minutes in the past lets the running duration of an open track be
            // checked against a one-minute window.
            var start = DateTime.Now.AddMinutes(-45);
            var closed = new Track { StartDate = start, EndDate = start.AddHours(2) };
            var open = new Track { StartDate = start };

            Assert.Equal(TimeSpan.FromHours(2), closed.Duration);
            Assert.InRange(open.Duration.Value, TimeSpan.FromMinutes(45), TimeSpan.FromMinutes(46));
            // With no StartDate a track has no duration.
            Assert.Null(new Track().Duration);
        }

        [Fact]
        public void SettingRouteIdAnnouncesIdAndNameFromTheRoute()
        {
            var route = new Route();
            var raised = new List<(object, string)>();
            route.PropertyChanged += (sender, e) => raised.Add((sender, e.PropertyName));

            route.RouteId = 3;

            // Setting RouteId raises RouteId and then Name, both with the route as sender, because
            // the fallback name depends on the id.
            Assert.Equal(new[] { ((object)route, "RouteId"), (route, "Name") }, raised);
        }
    }
}
