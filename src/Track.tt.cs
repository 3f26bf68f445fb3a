#pragma warning disable 1591

/* 
This is an auto-generated file. This file will get overwritten if the T4 is re-run.
Any changes you make here do not persist. Any changes to make to the base functionality should
be done within the corresponding template t4 file.
All changes of entity and complex type properties should be done inside Model.Context.t4 file.
Last Generated on: 08/28/2017 11:54:01 PM
*/

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using WELNEVEL.SystemEx;
namespace WELNEVEL.NAVIS.NavisDb
{
    ///<summary>
    ///There are no comments for Track in the schema.
    ///</summary>
    public partial class Track : INotifyPropertyChanged
    {

        #region Primitive Properties
    
        ///<summary>
        ///There are no comments for TrackId in the schema.
        ///</summary>
        [Key]
        public int TrackId
        {
            get
            {
				return _trackId;
			}
            set
            {
               	_trackId = value;
				// Name falls back to "Track " plus TrackId when no name is stored, so a new id
				// also changes Name.
				PropertyChanged.Raise(() => TrackId);
               	PropertyChanged.Raise(() => Name);
			}
        }
        private int _trackId;
    
        ///<summary>
        ///There are no comments for StartDate in the schema.
        ///</summary>
        public DateTime? StartDate
        {
            get
            {
				return _startDate;
			}
            set
            {
               	_startDate = value;
				// Duration is derived from both dates, so it is re-announced whenever either one
				// is set.
				PropertyChanged.Raise(() => StartDate);
				PropertyChanged.Raise(() => Duration);
			}
        }
        private DateTime? _startDate;
    
        ///<summary>
        ///There are no comments for EndDate in the schema.
        ///</summary>
        public DateTime? EndDate
        {
            get
            {
				return _endDate;
			}
            set
            {
               	_endDate = value;
				PropertyChanged.Raise(() => EndDate);
				PropertyChanged.Raise(() => Duration);
			}
        }
        private DateTime? _endDate;
    
        ///<summary>
        ///There are no comments for DistanceTraveled in the schema.
        ///</summary>
        public Single? DistanceTraveled
        {
            get
            {
				return _distanceTraveled;
			}
            set
            {
				// The comparison uses lifted nullable equality, so null to null is silent and null
				// to 0 raises.
				if (this._distanceTraveled != value)
				{
               		_distanceTraveled = value;
					PropertyChanged.Raise(() => DistanceTraveled);
				}
			}
        }
        private Single? _distanceTraveled;
    
        ///<summary>
        ///There are no comments for AverageSpeed in the schema.
        ///</summary>
        public Single? AverageSpeed
        {
            get
            {
				return _averageSpeed;
			}
            set
            {
				if (this._averageSpeed != value)
				{
               		_averageSpeed = value;
					PropertyChanged.Raise(() => AverageSpeed);
				}
			}
        }
        private Single? _averageSpeed;
    
        ///<summary>
        ///There are no comments for PntCount in the schema.
        ///</summary>
        public int? PntCount
        {
            get
            {
				return _pntCount;
			}
            set
            {
				if (this._pntCount != value)
				{
               		_pntCount = value;
					PropertyChanged.Raise(() => PntCount);
					// While EndDate is null, Duration is measured up to the current time.
					// Re-announcing it as the point count changes gives bindings a fresh running
					// value.
					PropertyChanged.Raise(() => Duration);
				}
			}
        }
        private int? _pntCount;
    
        ///<summary>
        ///There are no comments for TrackName in the schema.
        ///</summary>
        public string TrackNameValue
        {
            get
            {
				return _trackNameValue;
			}
            set
            {
               	// Setting this directly announces no change; set it through Name when a bound view
               	// must update.
               	_trackNameValue = value;
			}
        }
        private string _trackNameValue;
    
        ///<summary>
        ///There are no comments for TrackNotes in the schema.
        ///</summary>
        public string TrackNotes
        {
            get
            {
				return _trackNotes;
			}
            set
            {
               	_trackNotes = value;
				PropertyChanged.Raise(() => TrackNotes);
			}
        }
        private string _trackNotes;
    
        ///<summary>
        ///There are no comments for MinX in the schema.
        ///</summary>
        public Single? MinX { get; set; }
    
        ///<summary>
        ///There are no comments for MinY in the schema.
        ///</summary>
        public Single? MinY { get; set; }
    
        ///<summary>
        ///There are no comments for MaxX in the schema.
        ///</summary>
        public Single? MaxX { get; set; }
    
        ///<summary>
        ///There are no comments for MaxY in the schema.
        ///</summary>
        public Single? MaxY { get; set; }
        
        #endregion
        #region Custom Properties

        ///<summary>
        ///Name.
        ///</summary>
        [NotMapped]
        public string Name
        {
            get
            {
                return GetCustomName();
            }
            set
            {
                TrackNameValue = value;
                PropertyChanged.Raise(() => Name);
            }
        }


        ///<summary>
        ///Visible.
        ///</summary>
        [NotMapped]
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible != value)
                {
                    _visible = value;

                    PropertyChanged.Raise(() => Visible);
                }
            }
        }
        private bool _visible;

        ///<summary>
        ///Active.
        ///</summary>
        [NotMapped]
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    PropertyChanged.Raise(() => Active);
                }
            }
        }
        private bool _active;

        ///<summary>
        ///Duration.
        ///</summary>
        [NotMapped]
        public TimeSpan? Duration 
        {
            get
            {
                return GetDuration();
            } 
        }

        
        #endregion

        /// <summary>
        /// Duration.
        /// </summary>
        /// <returns></returns>
        private TimeSpan? GetDuration()
        {
            // An open track, with no EndDate, is measured to the local current time. A null
            // StartDate gives a null result. For example, a start of 10:00 with no end, read at
            // 10:45, gives 00:45:00.
            DateTime? end = EndDate == null ? DateTime.Now : EndDate;

            return end - StartDate;
        }

        /// <summary>
        /// Custom name.
        /// </summary>
        /// <returns></returns>
        private String GetCustomName()
        {
            // The fallback is not localised: TrackId 12 with no stored name gives "Track 12".
            return string.IsNullOrEmpty(TrackNameValue) ? "Track " + TrackId : TrackNameValue;
        }
        #region INotifyPropertyChanged implem
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

#pragma warning restore 1591
