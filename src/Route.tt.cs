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
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using System.Windows;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.NavisDb
{
    ///<summary>
    ///There are no comments for Route in the schema.
    ///</summary>
    public partial class Route : INotifyPropertyChanged
    {

        #region Primitive Properties
    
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
				// Name falls back to text built from RouteId when no name is stored, so a new id
				// also changes Name.
				PropertyChanged.Raise(() => RouteId);
               	PropertyChanged.Raise(() => Name);
			}
        }
        private int _routeId;
    
        ///<summary>
        ///There are no comments for RouteName in the schema.
        ///</summary>
        public string RouteNameValue
        {
            get
            {
				return _routeNameValue;
			}
            set
            {
               	// Setting this directly announces no change, not even to Name. Set it through Name
               	// when a bound view must update.
               	_routeNameValue = value;
			}
        }
        private string _routeNameValue;
    
        ///<summary>
        ///There are no comments for CreateTime in the schema.
        ///</summary>
        public DateTime? CreateTime
        {
            get
            {
				return _createTime;
			}
            set
            {
               	_createTime = value;
				PropertyChanged.Raise(() => CreateTime);
			}
        }
        private DateTime? _createTime;
    
        ///<summary>
        ///There are no comments for Description in the schema.
        ///</summary>
        public string Description
        {
            get
            {
				return _description;
			}
            set
            {
               	_description = value;
				PropertyChanged.Raise(() => Description);
			}
        }
        private string _description;

        ///<summary>
        ///Name.
        ///</summary>
        [NotMapped]
        public string Name 
        {
			get
			{
                // Computed on every read. A null or empty RouteNameValue yields the localised
                // "c_route" text, a space and RouteId, e.g. RouteId 7 gives that text followed by
                // " 7".
                return GetCustomName();
			}
            set
            {
                RouteNameValue = value;
				PropertyChanged.Raise(() => Name);
			}
        }
    
        ///<summary>
        ///There are no comments for Visible in the schema.
        ///</summary>
        public bool Visible
        {
            get
            {
				return _visible;
			}
            set
            {
                // Raises only on an actual change, so assigning the same value is silent.
                if (this._visible != value)
                {
                   	_visible = value;
					PropertyChanged.Raise(() => Visible);
				}
			}
        }
        private bool _visible;

        ///<summary>
        ///IsSelected.
        ///</summary>
        [NotMapped]
        public bool IsSelected
        {
			get
			{
				return _isSelected;
			}
            set
            {
                if (this._isSelected != value)
                {
           	        _isSelected = value;
				    PropertyChanged.Raise(() => IsSelected);
				}
			}
        }
        private bool _isSelected;

        ///<summary>
        ///IsClosed.
        ///</summary>
        [NotMapped]
        public bool IsClosed
        {
			get
			{
				// Read-only and never announced. It is refreshed only when UpdateRouteLength runs,
				// so it can lag behind edits to RouteWaypoints.
				return _isClosed;
			}
        }
        private bool _isClosed;

        ///<summary>
        ///IsWorkingState.
        ///</summary>
        [NotMapped]
        public bool IsWorkingState { get; set; }

        ///<summary>
        ///Length.
        ///</summary>
        public double Length 
        { 
            get
            {
                return _length;
            }
            set
            {
                _length = value;
				PropertyChanged.Raise(() => Length);
            }
                
        }
        private double _length;

        
        #endregion
        #region Complex Properties

        ///<summary>
        ///There are no comments for RouteWaypoints in the schema.
        ///</summary>
        public virtual ICollection<RouteWaypoint> RouteWaypoints { get; set; }

        ///<summary>
        ///Route elements on main map (used for close operation).
        ///</summary>
        [NotMapped]
        public List<FrameworkElement> Elements { get; set; }

        ///<summary>
        ///Waypoints.
        ///</summary>
        [NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<Waypoint> Waypoints
        {
            get
            {
                // Builds a new collection, ordered by IndexInRoute, on every read. Adding to or
                // removing from the result leaves RouteWaypoints unchanged.
                return GetWaypoints();
            }
        }
        #endregion
        #region Ctors

        public Route()
        {
            this.RouteWaypoints = new System.Collections.ObjectModel.ObservableCollection<RouteWaypoint>();
            this.Elements = new List<FrameworkElement>();

            IsWorkingState = false;
        }
        #endregion
        #region Methods

        public void AddWaypoint(Waypoint wpt)
        {
            // Appends with the next index, which assumes existing indexes run 0..Count-1 without
            // gaps. Length, IsClosed and the end flags are not updated here; call
            // UpdateRouteLength and RaiseRouteChanged afterwards.
            RouteWaypoints.Add(new RouteWaypoint()
            {
                Route = this,
                Waypoint = wpt,
                IndexInRoute = RouteWaypoints.Count
            });
        }

        /// <summary>
        /// First route wpt.
        /// </summary>
        /// <returns></returns>
        public RouteWaypoint GetFirstRouteWpt()
        {
            // Returns null when no member has index 0, and throws when more than one does.
            return RouteWaypoints.Where(rw => rw.IndexInRoute == 0).SingleOrDefault();
        }

        /// <summary>
        /// Last route wpt.
        /// </summary>
        /// <returns></returns>
        public RouteWaypoint GetLastRouteWpt()
        {
            // Highest IndexInRoute, or null for an empty route.
            return RouteWaypoints.OrderBy(rw => rw.IndexInRoute).LastOrDefault();
        }

        /// <summary>
        /// Raise route changed event.
        /// </summary>
        public void RaiseRouteChanged()
        {
            // Each member's first/last flags depend on the other members' indexes, so all of them
            // are re-announced after any membership change.
            RouteWaypoints.ForEach(rw => rw.RaiseIsRouteEndChanged());
        }

        /// <summary>
        /// Updates distance for all route waypoints.
        /// </summary>
        public void UpdateRouteLength()
        {
            // Walks the legs in index order. Each waypoint stores the leg that arrives at it; the
            // first waypoint has no incoming leg.
            Waypoint prev = null;
            Double len = 0;

            foreach (RouteWaypoint routeWp in  RouteWaypoints.OrderBy(rw => rw.IndexInRoute))
            {
                Waypoint wpt = routeWp.Waypoint;
                if (prev != null)
                {
                    Coordinate prevC = new Coordinate(prev.X, prev.Y);
                    Coordinate curC = new Coordinate(wpt.X, wpt.Y);

                    Double d = prevC.Distance(curC);
                    // Length adds the untruncated leg values, while each waypoint keeps a
                    // truncated Int32. For legs of 100.7 and 200.6, Length is 301.3, but the
                    // stored distances are 100 and 200.
                    len += Math.Abs(d);

                    // The cast to Int32 truncates toward zero.
                    wpt.Distance = (Int32)d;
                    wpt.Bearing = prevC.Bearing(curC);
                }
                else
                {
                    wpt.Distance = null;
                    wpt.Bearing = null;
                }

                prev = wpt;
            }

            Length = len;
            // Set on the field, so no change is announced for IsClosed.
            _isClosed = CalcIsClosed();
        }

        /// <summary>
        /// Calc.
        /// </summary>
        /// <returns></returns>
        private System.Collections.ObjectModel.ObservableCollection<Waypoint> GetWaypoints()
        {
            System.Collections.ObjectModel.ObservableCollection<Waypoint> oc = new System.Collections.ObjectModel.ObservableCollection<Waypoint>(RouteWaypoints.OrderBy(rw => rw.IndexInRoute).Select(rw => rw.Waypoint));

            return oc;
        }

        /// <summary>
        /// Custom name.
        /// </summary>
        /// <returns></returns>
        private String GetCustomName()
        {
            return string.IsNullOrEmpty(RouteNameValue) ? TH.Localise(TH.C_ROUTE) + " " + RouteId : RouteNameValue;
        }

        /// <summary>
        /// Route is closed, ie first wpt == last wpt.
        /// </summary>
        /// <returns></returns>
        private bool CalcIsClosed()
        {
            // Closed needs at least three members, with the first and last referring to the same
            // Waypoint by ==. A route of only A, A does not count as closed; A, B, A does.
            return RouteWaypoints != null && RouteWaypoints.Count >= 3 && GetFirstRouteWpt().Waypoint == GetLastRouteWpt().Waypoint; 
        }
        #endregion
        #region INotifyPropertyChanged implem
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

#pragma warning restore 1591
