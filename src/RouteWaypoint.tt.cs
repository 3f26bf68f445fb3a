#pragma warning disable 1591

/* 
This is an auto-generated file. This file will get overwritten if the T4 is re-run.
Any changes you make here do not persist. Any changes to make to the base functionality should
be done within the corresponding template t4 file.
All changes of entity and complex type properties should be done inside Model.Context.t4 file.
Last Generated on: 08/28/2017 11:54:01 PM
*/

using System;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.NavisDb
{
    ///<summary>
    ///There are no comments for RouteWaypoint in the schema.
    ///</summary>
    public partial class RouteWaypoint : INotifyPropertyChanged
    {

        #region Primitive Properties
    
        ///<summary>
        ///There are no comments for RouteWaypointID in the schema.
        ///</summary>
        public int Id
        {
            get
            {
				return _id;
			}
            set
            {
               	_id = value;
			}
        }
        private int _id;
    
        ///<summary>
        ///There are no comments for RouteId in the schema.
        ///</summary>
        public int RouteId
        {
            get
            {
				return _routeId;
			}
            set
            {
               	_routeId = value;
			}
        }
        private int _routeId;
    
        ///<summary>
        ///There are no comments for WaypointId in the schema.
        ///</summary>
        public int WaypointId
        {
            get
            {
				return _waypointId;
			}
            set
            {
               	_waypointId = value;
			}
        }
        private int _waypointId;
    
        ///<summary>
        ///There are no comments for IndexInRoute in the schema.
        ///</summary>
        public int IndexInRoute
        {
            get
            {
				return _indexInRoute;
			}
            set
            {
               	_indexInRoute = value;
				// IsRouteLast, IsRouteFirst and IsRouteEnd are all derived from the index, so they
				// are re-announced with it. Other members' flags are not; Route.RaiseRouteChanged
				// covers those.
				PropertyChanged.Raise(() => IndexInRoute);
				PropertyChanged.Raise(() => IsRouteLast);
				PropertyChanged.Raise(() => IsRouteFirst);
				PropertyChanged.Raise(() => IsRouteEnd);
			}
        }
        private int _indexInRoute;

        
        #endregion
        #region Navigation Properties
    
        ///<summary>
        ///Backlink navigation property to the Route class.
        ///</summary>
        public virtual Route Route { get; set; }
    
        ///<summary>
        ///Backlink navigation property to the Waypoint class.
        ///</summary>
        public virtual Waypoint Waypoint { get; set; }

        #endregion
        #region Methods
        #region IsRouteLast
        /// <summary>
        /// IsRouteLast.
        /// </summary>
        [NotMapped]
        public bool IsRouteLast
        {
            get
            {
                return GetIsRouteLast();
            }
        }

        /// <summary>
        /// IsRouteLast - update.
        /// </summary>
        /// <returns></returns>
        private bool GetIsRouteLast()
        {
            // A shared waypoint never reports as first or last, so IsRouteEnd is always false for
            // it.
            if (this.Waypoint.IsShared /*is shared element*/)
            {
                return false;
            }

            // Requires Route to be set and its RouteWaypoints to be non-empty; Max throws on an
            // empty sequence.
            Int32 max = this.Route.RouteWaypoints.Select(rw => rw.IndexInRoute).Max();

            return this.IndexInRoute == max;
        }
        #endregion
        #region IsRouteFirst
        /// <summary>
        /// IsRouteFirst.
        /// </summary>
        [NotMapped]
        public bool IsRouteFirst
        {
            get
            {
                return GetIsRouteFirst();
            }
        }

        /// <summary>
        /// IsRouteFirst - update.
        /// </summary>
        /// <returns></returns>
        private bool GetIsRouteFirst()
        {
            if (this.Waypoint.IsShared /*is shared element*/)
            {
                return false;
            }

            return this.IndexInRoute == 0;
        }
        #endregion
        #region IsRouteEnd
        /// <summary>
        /// IsRouteEnd.
        /// </summary>
        [NotMapped]
        public bool IsRouteEnd
        {
            get
            {
                return GetIsRouteFirst() || GetIsRouteLast();
            }
        }
        #endregion
        #region UpdateRouteLength
        /// <summary>
        /// Update.
        /// </summary>
        public void UpdateRouteLength()
        {

            Route route = Route;

            //get current wpt
            //get previous wpt (not null)
            RouteWaypoint prevRouteWpt = route.RouteWaypoints.FirstOrDefault(rw => rw.IndexInRoute == this.IndexInRoute - 1);
            // Neighbours are found by index plus or minus one, so a gap in the indexes makes that
            // side count as having no neighbour.
            Waypoint prevWpt = prevRouteWpt == null ? null : prevRouteWpt.Waypoint;

            RouteWaypoint nextRouteWpt = route.RouteWaypoints.FirstOrDefault(rw => rw.IndexInRoute == this.IndexInRoute + 1);
            Waypoint nextWpt = nextRouteWpt == null ? null : nextRouteWpt.Waypoint;
            Waypoint curWpt = Waypoint;

            //update distance from prev to this, from this to next
            if (prevWpt != null)
            {
                Coordinate prevC = new Coordinate(prevWpt.X, prevWpt.Y);
                Coordinate curC = new Coordinate(curWpt.X, curWpt.Y);

                curWpt.Distance = (Int32)prevC.Distance(curC);
                curWpt.Bearing = prevC.Bearing(curC);
            }
            else
            {
                curWpt.Distance = null;
                curWpt.Bearing = null;
            }

            // Only the leg into the next waypoint is recomputed. Legs further along keep their
            // stored values.
            if (nextWpt != null)
            {
                Coordinate curC = new Coordinate(curWpt.X, curWpt.Y);
                Coordinate nextC = new Coordinate(nextWpt.X, nextWpt.Y);

                nextWpt.Distance = (Int32)curC.Distance(nextC);
                nextWpt.Bearing = curC.Bearing(nextC);
            }

            Double len = 0.0;

            //update total route length
            foreach (RouteWaypoint rw in route.RouteWaypoints)
            {
                if (rw.Waypoint.Distance.HasValue)
                {
                    len += Math.Abs((Double)rw.Waypoint.Distance);
                }
            }
            route.Length = len;
        }
        #endregion
        #region Raise IsRouteEnd events
        /// <summary>
        /// Raise IsRouteEnd events.
        /// </summary>
        public void RaiseIsRouteEndChanged()
        {
            PropertyChanged.Raise(() => IsRouteLast);
            PropertyChanged.Raise(() => IsRouteFirst);
            PropertyChanged.Raise(() => IsRouteEnd);
        }
        #endregion
        #endregion
        #region INotifyPropertyChanged implem
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

#pragma warning restore 1591
