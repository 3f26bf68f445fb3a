using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.NavisDb.DataAccess
{
    /// <summary>
    /// Data access object. Main class for accessing database.
    /// </summary>
    public class NavisDAO : IDisposable
    {
        public NavisDbContext Context { get; private set; }

        #region Constructor

        public NavisDAO()
        {
            Context = new NavisDbContext();
        }

        #endregion
        #region Public methods

        public void Dispose(bool save)
        {
            try
            {
                if (save) Context.SaveChanges();
            }
            finally
            {
                Context.Dispose();
            }
        }


        public void Dispose()
        {
            // The parameterless Dispose, including through a using block, always saves pending
            // changes. Call Dispose(false) to discard them.
            Dispose(true);      // always save if not specified
        }

        public int SaveChanges()
        {
            return Context.SaveChanges();
        }

        public void ReInitDB()
        {
            // Forcing re-runs the context's database initializer even if it already ran in this
            // AppDomain.
            Context.Database.Initialize(true);
        }

        #region Route

        /// <summary>
        /// Checks route name. If such name exists (for another route row) unique name is generated.
        /// </summary>
        public bool CheckRouteNameExists(string newName, int routeId, out string uniqueName)
        {
            uniqueName = newName;

            // get row with such name from db
            Route otherRow = null;
            // This loads every route into memory to compare names, rather than querying the
            // database for one row.
            foreach (var r in Context.Routes)
            {
                if (r.Name == newName)
                {
                    otherRow = r;
                    break;
                }
            }

            // This returns true only when the name belongs to a different route; a route keeping
            // its own name is not a conflict. The suggested name appends this route's id, e.g.
            // "Coast" for id 7 becomes "Coast 7"; that name itself is not checked.
            if (otherRow != null && otherRow.RouteId != routeId)
            {
                uniqueName = string.Format("{0} {1}", newName, routeId);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Checks whether a route with such name exists.
        /// </summary>
        public bool RouteNameExists(string name)
        {
            // get row with such name from db
            Route otherRow = null;
            foreach (var r in Context.Routes)
            {
                if (r.Name == name)
                {
                    otherRow = r;
                    break;
                }
            }

            return (otherRow != null);
        }

        public string GetRouteUniqueName(string name)
        {
            int counter = 0;
            foreach (var r in Context.Routes)
            {
                // Counts every name with this prefix, including the name itself. Example: "A" and
                // "A 2" existing gives "A (2)"; while that name is taken, the number goes up.
                if (r.Name.StartsWith(name))
                {
                    ++counter;
                }
            }
            string uniqueName;
            while (RouteNameExists(uniqueName = string.Format("{0} ({1})", name, counter))) ++counter;
            return uniqueName;
        }

        /// <summary>
        /// Find exact route by id.
        /// </summary>
        public Route FindRouteById(int id)
        {
            return Context.Routes.Find(id);
        }

        /// <summary>
        /// Find exact route by name.
        /// </summary>
        public Route FindRouteByName(string name)
        {
            return Context.Routes.FirstOrDefault(r => r.RouteNameValue == name);
        }

        /// <summary>
        /// Get all routes.
        /// </summary>
        public ObservableCollection<Route> GetRoutes()
        {
            return new ObservableCollection<Route>(Context.Routes);
        }

        /// <summary>
        /// Get routes that match the given name pattern.
        /// </summary>
        public IEnumerable<Route> GetRoutesByName(string name)
        {
            return Context.Routes.Where(r => r.RouteNameValue.StartsWith(name));
        }

        /// <summary>
        /// Get route waypoints.
        /// </summary>
        public IEnumerable<Waypoint> GetWaypoints(Route route)
        {
            return route.RouteWaypoints.Select(rw => rw.Waypoint);
        }

        /// <summary>
        /// Add given route to database.
        /// <para>Caller is responsible for waypoints if this route's waypoints are already exist in db in other routes.</para>
        /// </summary>
        public void AddRoute(Route route, bool save)
        {
            Context.Routes.Add(route);
            if (save) SaveChanges();
        }

        /// <summary>
        /// Create new route and add it to the database. Route waypoints are added automatically.
        /// </summary>
        public Route CreateRoute(string name, IEnumerable<Waypoint> waypoints)
        {
            var newRoute = new Route
            {
                Name = name,
                CreateTime = DateTime.Now
            };
            Context.Routes.Add(newRoute);
            // Each waypoint is appended in enumeration order, so index follows the sequence passed
            // in. Nothing is saved here; the caller must call SaveChanges.
            waypoints.ForEach(wpt => AddWaypoint(newRoute, wpt));

            return newRoute;
        }

        /// <summary>
        /// Remove route from database together with its route waypoints and non-shared waypoints.
        /// Shared waypoints are kept.
        /// </summary>
        public void RemoveRoute(Route route)
        {
            // remove all non-shared waypoints
            var nonSharedWpts = route.RouteWaypoints.Where(rw =>
                !rw.Waypoint.IsShared).Select(rw => rw.Waypoint).ToList();
            // remove all route waypoints
            var routeWpts = route.RouteWaypoints.ToList();
            // do remove
            var entry = Context.Entry(route);
            // This skips routes already marked Deleted, so a second call does not remove the same
            // entities again. The lists are copied first because removal alters RouteWaypoints
            // during enumeration.
            if (entry != null && entry.State != System.Data.Entity.EntityState.Deleted)
            {
                Context.Routes.Remove(route);
                nonSharedWpts.ForEach(wpt => Context.Waypoints.Remove(wpt));
                routeWpts.ForEach(rwpt => Context.RouteWaypoints.Remove(rwpt));
            }
        }

        /// <summary>
        /// Make route closed. Repeat first waypoint as last waypoint.
        /// </summary>
        public void MakeRouteClosed(Route route)
        {
            // make the first waypoint as shared
            RouteWaypoint firstRouteWpt = route.GetFirstRouteWpt();
            // The waypoint is flagged shared before it is appended a second time. This keeps later
            // removals of either occurrence from deleting the Waypoint row while the other still
            // points to it.
            firstRouteWpt.Waypoint.IsShared = true;

            // add this waypoint as last
            AddWaypoint(route, firstRouteWpt.Waypoint);
        }

        /// <summary>
        /// Make route open (for closed route).
        /// <para>Removes last waypoint; the waypoint stays shared only if it is still used more than once.</para>
        /// </summary>
        public void MakeClosedRouteOpen(Route route)
        {
            // delete last waypoint
            RouteWaypoint lastRouteWpt = route.GetLastRouteWpt();
            Waypoint lastWpt = lastRouteWpt.Waypoint;
            RemoveRouteWaypoint(route, lastRouteWpt);
            // make shared flag off if need
            lastWpt.IsShared = (lastWpt.RouteWaypoints != null && lastWpt.RouteWaypoints.Count > 1);
        }

        /// <summary>
        /// Reverse route => first become last.
        /// </summary>
        public void ReverseRoute(Route route)
        {
            // The query is deferred; ForEach enumerates it once, sorted by the old indexes.
            // Example: indexes 0,1,2 ordered descending get 0,1,2 assigned, so the old last
            // becomes first.
            var routeWpts = route.RouteWaypoints.OrderByDescending(rw => rw.IndexInRoute);
            int indexInRoute = 0;
            // reverse indexes
            routeWpts.ForEach(rw => rw.IndexInRoute = indexInRoute++);
        }

        /// <summary>
        /// Insert waypoint into route at index position.
        /// </summary>
        public RouteWaypoint InsertWaypoint(Route route, Waypoint waypoint, int index)
        {
            // reindex other waypoints after insert point
            var fixWpts = route.RouteWaypoints.Where(rw => rw.Route == route && rw.IndexInRoute >= index).OrderBy(rw => rw.IndexInRoute);
            fixWpts.ForEach(rw => ++rw.IndexInRoute);

            // new waypoint
            var newWpt = new RouteWaypoint
            {
                Route = route,
                Waypoint = waypoint,
                IndexInRoute = index
            };
            route.RouteWaypoints.Add(newWpt);

            return newWpt;
        }

        /// <summary>
        /// Add waypoint at the end of the route.
        /// </summary>
        public RouteWaypoint AddWaypoint(Route route, Waypoint waypoint)
        {
            // The lock guards only this DAO instance's calls; another NavisDAO has its own locker
            // object.
            lock (WaypointWriteLocker)  // locker is necessary - EF errors while multithreading some cases
            {
                var newRouteWpt = new RouteWaypoint
                {
                    Route = route,
                    Waypoint = waypoint,
                    IndexInRoute = route.RouteWaypoints.Count
                };
                route.RouteWaypoints.Add(newRouteWpt);

                return newRouteWpt;
            }
        }

        public void RemoveWaypoint(Route route, Waypoint waypoint, int? indexInRoute)
        {
            lock (WaypointWriteLocker) // locker is necessary - EF errors while multithreading when modifying database
            {
                // if index is specified (route opened with QMM specific) take this waypoint
                // otherwise waypoint can exist multiple times in the route
                RouteWaypoint rw;
                int indexRemoved;

                if (indexInRoute.HasValue)
                {
                    indexRemoved = indexInRoute.Value;
                    // The index is needed when the same waypoint appears more than once in a
                    // route; without it the wrong occurrence could be removed.
                    rw = route.RouteWaypoints.FirstOrDefault(r => r.WaypointId == waypoint.WaypointId && r.IndexInRoute == indexInRoute.Value);
                }
                else
                {
                    rw = route.RouteWaypoints.FirstOrDefault(r => r.WaypointId == waypoint.WaypointId);
                    // With no index given, the first row referring to this waypoint is taken. A
                    // closed route holds its first waypoint twice, so this takes whichever
                    // occurrence the collection yields first. If the waypoint is not in the route,
                    // rw is null and this line throws before the try block.
                    indexRemoved = rw.IndexInRoute;
                }

                // there was an exception sometimes...
                try
                {
                    // delete route waypoint row: from route waypoint collection
                    route.RouteWaypoints.Remove(rw);

                    // it's not necessary because this is basically the same as 'route.RouteWaypoints.remove(rw)'
                    Context.RouteWaypoints.Remove(rw);

                    // delete also the waypoint
                    if (!waypoint.IsShared && waypoint.RouteWaypoints.Count == 0)
                    {
                        Context.Waypoints.Remove(waypoint);
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException(null, ex);
                    throw;
                }

                // fix indexes of others waypoints
                var fixWpts = route.RouteWaypoints.Where(r => r.Route == route && r.IndexInRoute >= indexRemoved).OrderBy(r => r.IndexInRoute);
                // Every row left in the route with index at or above the removed one moves down by
                // one. Example: removing index 2 from 0..4 turns indexes 3,4 into 2,3. Because the
                // removed row is already gone, ">=" catches the same rows as ">".
                fixWpts.ForEach(w => --w.IndexInRoute);
            }
        }

        public void RemoveRouteWaypoint(Route route, RouteWaypoint rWaypoint)
        {
            // remember
            var indexRemoved = rWaypoint.IndexInRoute;
            var waypoint = rWaypoint.Waypoint;
            // there was an exception sometimes...
            try
            {
                // delete route waypoint row: from route waypoint collection
                route.RouteWaypoints.Remove(rWaypoint);

                // it's not necessary because this is basically the same as 'route.RouteWaypoints.remove(rw)'
                Context.RouteWaypoints.Remove(rWaypoint);

                // delete also the waypoint
                if (!waypoint.IsShared && waypoint.RouteWaypoints.Count == 0)
                {
                    Context.Waypoints.Remove(waypoint);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }

            // fix indexes of others waypoints
            var fixWpts = route.RouteWaypoints.Where(rw => rw.Route == route && rw.IndexInRoute >= indexRemoved).OrderBy(rw => rw.IndexInRoute);
            // Same shift as in RemoveWaypoint. Example: removing index 0 from 0..2 turns 1,2 into
            // 0,1. If the removal above throws, the exception is passed on and no index moves.
            fixWpts.ForEach(w => --w.IndexInRoute);
        }

        public void DuplicateRoute(Route route)
        {
            var newRoute = new Route
                {
                    Name = route.Name + " " + ATranslator<TH>.Localise(TH.C_DUPLICATE_ROUTE_COPY),
                    CreateTime = DateTime.Now,
                    Length = route.Length
                };
            // copy waypoints
            foreach (var wpt in route.Waypoints)
            {
                // A shared waypoint is referenced by the copy. A non-shared one is copied, so
                // later edits or deletion in one route leave the other intact.
                if (wpt.IsShared)
                {
                    newRoute.AddWaypoint(wpt);
                }
                else
                {
                    newRoute.AddWaypoint(wpt.ShallowCopy(false));
                }
            }
            AddRoute(newRoute, true);
        }

        #endregion
        #region Waypoint

        /// <summary>
        /// Checks waypoint name. If such name exists (for another waypoint row) unique name is generated.
        /// </summary>
        public bool CheckWaypointNameExists(string newName, int waypointId, out string uniqueName)
        {
            uniqueName = newName;

            // get row with such name from db
            Waypoint otherRow = null;
            foreach (var r in Context.Waypoints)
            {
                if (r.Name == newName)
                {
                    otherRow = r;
                    break;
                }
            }

            // Mirrors CheckRouteNameExists, with the waypoint id appended to the name.
            if (otherRow != null && otherRow.WaypointId != waypointId)
            {
                uniqueName = string.Format("{0} {1}", newName, waypointId);
                return true;
            }
            else return false;
        }

        public string GetWaypointUniqueName(string name)
        {
            int counter = 0;
            foreach (var r in Context.Waypoints)
            {
                if (r.Name.StartsWith(name))
                {
                    ++counter;
                }
            }
            string uniqueName;
            while (WaypointNameExists(uniqueName = string.Format("{0} ({1})", name, counter))) ++counter;
            return uniqueName;
        }

        public bool WaypointNameExists(string name)
        {
            // get row with such name from db
            Waypoint otherRow = null;
            foreach (var r in Context.Waypoints)
            {
                if (r.Name == name)
                {
                    otherRow = r;
                    break;
                }
            }

            return (otherRow != null);
        }

        public Waypoint FindWaypointById(int id)
        {
            return Context.Waypoints.Find(id);
        }

        public Waypoint FindWaypointByName(string name)
        {
            return Context.Waypoints.FirstOrDefault(w => w.WptNameValue == name);
        }


        public ObservableCollection<Waypoint> GetWaypoints()
        {
            return new ObservableCollection<Waypoint>(Context.Waypoints);
        }

        public IEnumerable<Waypoint> GetPois()
        {
            // Points of interest are waypoints whose type value is non-zero.
            return Context.Waypoints.Where(wpt => wpt.WaypointTypeValue != 0);
        }

        public IEnumerable<Waypoint> GetSharedWaypointsByName(string name)
        {
            return Context.Waypoints.Where(wpt => wpt.IsShared && wpt.WptNameValue.StartsWith(name));
        }

        public IEnumerable<Waypoint> GetSharedWaypointsByNameOrDescription(string name, bool searchLike)
        {
            if (searchLike)
            {
                return Context.Waypoints.Where(wpt => wpt.IsShared &&
                    (wpt.WptNameValue.Contains(name) || wpt.Description.Contains(name)));
            }
            else
            {
                return Context.Waypoints.Where(wpt => wpt.IsShared &&
                    (wpt.WptNameValue.StartsWith(name) || wpt.Description.StartsWith(name)));
            }
        }

        public IEnumerable<Waypoint> GetNonameWaypoints()
        {
            return Context.Waypoints.Where(wpt => String.IsNullOrEmpty(wpt.WptNameValue));
        }

        /// <summary>
        /// Remove waypoint but don't remove it from its routes.
        /// </summary>
        public void RemoveWaypoint(Waypoint wpt)
        {
            Context.Waypoints.Remove(wpt);
        }

        /// <summary>
        /// Delete waypoint from database.
        /// </summary>
        public void DeleteWaypointById(int id)
        {
            // find waypoint
            Waypoint wpt = FindWaypointById(id);
            if (wpt != null)
            {
                var entry = Context.Entry(wpt);
                if (entry != null && entry.State != System.Data.Entity.EntityState.Deleted)
                {
                    Context.Waypoints.Remove(wpt);
                }
            }
        }

        /// <summary>
        /// Delete waypoint but keep its copy (shallow copy).
        /// Returns copy of route waypoints as a list.
        /// <para>For shared waypoint route waypoints are with copied waypoints too.</para>
        /// </summary>
        public List<RouteWaypoint> RemoveWaypointSoft(Waypoint wpt)
        {
            // copy route waypoints
            var rWaypoints = wpt.RouteWaypoints.ToList();
            var newRoutesWpts = new List<RouteWaypoint>();

            // make new copies of waypoints where original is removed
            if (wpt.IsShared)
            {
                foreach (var rwpt in wpt.RouteWaypoints)
                {
                    newRoutesWpts.Add(new RouteWaypoint
                        {
                            Route = rwpt.Route,
                            Waypoint = rwpt.Waypoint.ShallowCopy(true),
                            IndexInRoute = rwpt.IndexInRoute
                        });
                }
            }

            // detach from routes = remove route waypoint row (db); the copies of a shared waypoint
            // take its indexes, otherwise the later waypoints move up
            rWaypoints.ForEach(rwpt => RemoveRouteWaypoint(rwpt, !wpt.IsShared));
            // remove it from db
            Context.Waypoints.Remove(wpt);

            // add new versions into the route collections
            newRoutesWpts.ForEach(rw => rw.Route.RouteWaypoints.Add(rw));
            
            return newRoutesWpts;
        }

        /// <summary>
        /// Detaching shared waypoints from all its routes.
        /// </summary>
        public void DetachWaypoint(Waypoint wpt)
        {
            // detach waypoint
            if (wpt.IsShared)
            {
                // copy route waypoints
                var rWaypoints = wpt.RouteWaypoints.ToList();
                // need to remove it before removing route waypoint rows!
                wpt.RouteWaypoints.Clear();
                // remove all route waypoints (especially in database - detach waypoint)
                rWaypoints.ForEach(rwpt => RemoveRouteWaypoint(rwpt, true));
            }
        }

        public void AddWaypoint(Waypoint wpt, bool save)
        {
            Context.Waypoints.Add(wpt);
            if (save) SaveChanges();
        }

        public void RemoveRouteWaypoint(RouteWaypoint routeWpt, bool reindex)
        {
            var indexRemoved = routeWpt.IndexInRoute;
            // reindex
            if (reindex && routeWpt.Route != null)
            {
                // Only rows after the removed one shift, so the removed row's own index is left
                // unchanged.
                var fixWpts = routeWpt.Route.RouteWaypoints.Where(rw => rw.IndexInRoute > indexRemoved);
                fixWpts.ForEach(rw => --rw.IndexInRoute);
            }
            // remove waypoint row
            Context.RouteWaypoints.Remove(routeWpt);
        }
        #endregion

        #region Tracks

        /// <summary>
        /// Find exact track by id.
        /// </summary>
        public Track FindTrackById(int id)
        {
            return Context.Tracks.Find(id);
        }

        /// <summary>
        /// Find exact track by name.
        /// </summary>
        public Track FindTrackByName(string name)
        {
            return Context.Tracks.FirstOrDefault(t => t.TrackNameValue == name);
        }

        /// <summary>
        /// Returns last track if exists, otherwise null.
        /// </summary>
        public Track FindLastTrack()
        {
            // Tracks already loaded or added in this context come first: the last one is in local
            // order, not by date. With none, the stored track with the highest id is read.
            return Context.Tracks.Local.LastOrDefault() ?? Context.Tracks.OrderByDescending(t => t.TrackId).FirstOrDefault();
        }

        /// <summary>
        /// Returns start date of the oldest track if exists, otherwise null.
        /// </summary>
        public DateTime? FindOldestTrackStartDate()
        {
            // If there are no tracks, the nullable Min returns null.
            return Context.Tracks.Min(t => t.StartDate);
        }

        public ObservableCollection<Track> GetTracks()
        {
            var listTracks = from m in Context.Tracks
                             orderby m.TrackId
                             select m;

            return new ObservableCollection<Track>(listTracks);
        }

        public ObservableCollection<Track> GetTracks(DateTime dateFrom, DateTime dateTo)
        {
            var listTracks = from m in Context.Tracks
                             where (m.StartDate >= dateFrom && m.EndDate < dateTo) || (m.EndDate == null)
                             orderby m.TrackId
                             select m;

            return new ObservableCollection<Track>(listTracks);
        }

        public void AddTrack(Track track, bool save)
        {
            Context.Tracks.Add(track);
            if (save) SaveChanges();
        }

        #endregion

        #endregion


        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly object WaypointWriteLocker = new object();
    }
}
