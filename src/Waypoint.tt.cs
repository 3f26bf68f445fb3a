/*
 * Entity for one waypoint. Each mapped value lives in a backing field whose setter raises
 * PropertyChanged through the Raise extension. Name and WaypointType are unmapped views over
 * WptNameValue and WaypointTypeValue. When no name is stored, Name is built from a localised
 * prefix chosen by the type, plus the WaypointId, so setters that change either input also
 * announce Name. ShallowCopy builds a new instance through the same setters, which leaves its id
 * at 0 and gives it the empty route-link collection from the constructor.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.NavisDb
{
    ///<summary>
    ///There are no comments for Waypoint in the schema.
    ///</summary>
    public partial class Waypoint : INotifyPropertyChanged
    {

        #region Primitive Properties

        public int WaypointId
        {
            get
            {
				return _waypointId;
			}
            set
            {
               	_waypointId = value;
				// Name falls back to the type prefix plus WaypointId, so a new id also changes Name.
				PropertyChanged.Raise(() => WaypointId);
               	PropertyChanged.Raise(() => Name);
			}
        }
        private int _waypointId;

        public string WptNameValue
        {
            get
            {
				return _wptNameValue;
			}
            set
            {
               	// No event is raised here, so setting WptNameValue directly does not notify Name;
               	// only the Name setter does.
               	_wptNameValue = value;
			}
        }
        private string _wptNameValue;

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

        public double X
        {
            get
            {
				return _x;
			}
            set
            {
               	_x = value;
				PropertyChanged.Raise(() => X);
			}
        }
        private double _x;

        public double Y
        {
            get
            {
				return _y;
			}
            set
            {
               	_y = value;
				PropertyChanged.Raise(() => Y);
			}
        }
        private double _y;

        /// <summary>
        /// An auto-property, so changing SRS raises no PropertyChanged.
        /// </summary>
        public int SRS { get; set; }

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

        public bool IsShared
        {
            get
            {
				return _isShared;
			}
            set
            {
               	_isShared = value;
				PropertyChanged.Raise(() => IsShared);
			}
        }
        private bool _isShared;

        public int WaypointTypeValue
        {
            get
            {
				return _waypointTypeValue;
			}
            set
            {
               	_waypointTypeValue = value;
				PropertyChanged.Raise(() => WaypointTypeValue);
				// WaypointType is a cast of this value, so listeners of either property are told.
				PropertyChanged.Raise(() => WaypointType);
			}
        }
        private int _waypointTypeValue;

        ///<summary>
        ///Leg into this waypoint, truncated to metres.
        ///</summary>
        public int? Distance
        {
            get
            {
				return _distance;
			}
            set
            {
               	_distance = value;
				PropertyChanged.Raise(() => Distance);
			}
        }
        private int? _distance;

        public double? Bearing
        {
            get
            {
				return _bearing;
			}
            set
            {
               	_bearing = value;
				PropertyChanged.Raise(() => Bearing);
			}
        }
        private double? _bearing;

        #endregion
        #region Custom Properties

        /// <summary>
        /// Not a column: the stored text is WptNameValue, and this getter may instead return the
        /// generated fallback.
        /// </summary>
        [NotMapped]
        public string Name
        {
            get
            {
                return GetCustomName();
            }
            set
            {
                // Setting null or an empty string makes the getter fall back to the prefix-and-id
                // form.
                WptNameValue = value;
                PropertyChanged.Raise(() => Name);
            }
        }

        [NotMapped]
        public WaypointTypeEnum WaypointType
        {
            get
            {
                // The cast does not check the value. An integer with no named member passes
                // through, and GetNamePrefixKey then gives it the default waypoint prefix.
                return (WaypointTypeEnum)WaypointTypeValue;
            }
            set
            {
                WaypointTypeValue = (int)value;
            }
        }

        #endregion
        #region Complex Properties

        public virtual ICollection<RouteWaypoint> RouteWaypoints { get; set; }

        #endregion
        #region Ctors

        public Waypoint()
        {
            // Every new waypoint, including each ShallowCopy, starts with an empty, non-null
            // collection of route links.
            this.RouteWaypoints = new System.Collections.ObjectModel.ObservableCollection<RouteWaypoint>();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Copy with this waypoint's values, but no id and no route links.
        /// </summary>
        public Waypoint ShallowCopy(bool isShared)
        {
            // For example, ShallowCopy(true) on a stored, unshared waypoint with id 7 yields id 0,
            // IsShared true, no route links, and the same coordinates, SRS, type, time, distance
            // and bearing.
            return new Waypoint
            {
                WptNameValue = WptNameValue,
                Description = Description,
                X = X,
                Y = Y,
                SRS = SRS,
                CreateTime = CreateTime,
                IsShared = isShared,
                WaypointTypeValue = WaypointTypeValue,
                Distance = Distance,
                Bearing = Bearing
            };
        }

        /// <summary>
        /// Custom name.
        /// </summary>
        /// <returns></returns>
        private String GetCustomName()
        {
            // With no stored name, type poi and WaypointId 12, this gives the localised poi prefix
            // followed by " 12". A waypoint with no name that has not been saved yet shows id 0.
            return string.IsNullOrEmpty(WptNameValue) ? TH.Localise(GetNamePrefixKey()) + " " + WaypointId : WptNameValue;
        }

        private string GetNamePrefixKey()
        {
            // The default branch covers wpt itself and any undefined value.
            switch (WaypointType)
            {
                case WaypointTypeEnum.poi: return TH.C_PREFIX_POI;
                case WaypointTypeEnum.mob: return TH.C_PREFIX_MOB;
                default: return TH.C_PREFIX_WPT;
            }
        }
        #endregion
        #region INotifyPropertyChanged implem
        /// <summary>
        /// Raise returns at once when there are no subscribers, so each setter above works on a
        /// waypoint nobody listens to.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

#pragma warning restore 1591
