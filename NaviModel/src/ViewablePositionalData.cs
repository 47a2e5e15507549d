/*
 * Holds one snapshot of navigation and positioning values, such as grid and geographic position,
 * attitude, motion, waypoint and line figures, as plain properties for data binding. Each property
 * keeps a private field, and its setter stores the new value and then calls OnPropertyChanged,
 * which raises PropertyChanged with that property's name. There is no validation, conversion or
 * derived value, and no property updates another. A caller filling in a whole record raises one
 * event per property it sets.
 */
using System.ComponentModel;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.Annotations;
using Alvetro.Common.Model;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace NaviModel
{
    public class ViewablePositionalData : INotifyPropertyChanged
    {
        private short _obNo;
        public short ObNo
        {
            get { return _obNo; }
            // The value is stored without comparing it to the old one, so assigning an unchanged
            // value still raises PropertyChanged. Every setter in the class follows this pattern.
            set
            {
                _obNo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// _n backs Northing, not the Easting property that follows it. Easting's field _e is
        /// declared further down, so field placement does not match property placement in this
        /// class.
        /// </summary>
        private double _n;
        public double Easting
        {
            // Reads _e, which is declared beside _smg.
            get { return _e; }
            set
            {
                _e = value;
                OnPropertyChanged();
            }
        }

        public double Northing
        {
            get { return _n; }
            set 
            { 
                _n = value;
                OnPropertyChanged();
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged();
            }
        }

        private double _heave;
        public double Heave
        {
            get { return _heave; }
            set
            {
                _heave = value;
                OnPropertyChanged();
            }
        }

        private double _stddev;
        public double Stddev
        {
            get { return _stddev; }
            set
            {
                _stddev = value;
                OnPropertyChanged();
            }
        }

        private double _depth;
        public double Depth
        {
            get { return _depth; }
            set
            {
                _depth = value;
                OnPropertyChanged();
            }
        }

        private double _heading;
        public double Heading
        {
            get { return _heading; }
            set
            {
                _heading = value;
                OnPropertyChanged();
            }
        }

        private double _gyro;
        public double Gyro
        {
            get { return _gyro; }
            set { 
                _gyro = value;
                OnPropertyChanged();
            }
        }

        private double _lat_deg;
        /// <summary>
        /// Lat_deg and the string Lat are stored separately. Setting one leaves the other
        /// unchanged, so a caller must set both to keep them consistent.
        /// </summary>
        public double Lat_deg
        {
            get { return _lat_deg; }
            set 
            {
                _lat_deg = value;
                OnPropertyChanged();
            }
        }

        private double _lonDeg;
        /// <summary>
        /// Lon_deg reads and writes _lonDeg. The string Lon is likewise independent of it.
        /// </summary>
        public double Lon_deg
        {
            get { return _lonDeg; }
            set 
            { 
                _lonDeg = value;
                OnPropertyChanged();
            }
        }

        private double _e;
        private double _smg;
        public double Smg
        {
            get {return _smg;}
            set 
            {
                _smg = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The text is stored exactly as given. Nothing parses it against Lat_deg, and null is
        /// accepted.
        /// </summary>
        private string _lat;
        public string Lat
        {
            get { return  _lat; }
            set 
            {
                _lat = value;
                OnPropertyChanged();
            }
        }

        private string _lon;
        public string Lon
        {
            get { return _lon; }
            set 
            {
                _lon = value;
                OnPropertyChanged();
            }
        }

        private double _cmg;
        public double Cmg
        {
            get { return _cmg; }
            set
            {
                _cmg = value;
                OnPropertyChanged();
            }
        }
        private double _roll;
        public double Roll
        {
            get { return _roll; }
            set
            {
                _roll = value;
                OnPropertyChanged();
            }
        }
        private double _pitch;
        public double Pitch
        {
            get { return _pitch; }
            set
            {
                _pitch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backs MeridianConvergence, which is declared further down, after Valid.
        /// </summary>
        private double _meridianConvergence;

        /// <summary>
        /// In the Dx, Dy, Dz and TpNo group, each backing field is declared just after the property
        /// that uses it.
        /// </summary>
        public double Dx
        {
            get { return _dx; }
            set
            {
                _dx = value;
                OnPropertyChanged();
            }
        }
        private double _dx;
        public double Dy
        {
            get { return _dy; }
            set
            {
                _dy = value;
                OnPropertyChanged();
            }
        }
        private double _dy;
        public double Dz
        {
            get { return _dz; }
            set
            {
                _dz = value;
                OnPropertyChanged();
            }
        }
        private double _dz;

        /// <summary>
        /// TpNo is stored as a double, so fractional values pass through unchanged.
        /// </summary>
        public double TpNo
        {
            get { return _tpNo; }
            set
            {
                _tpNo = value;
                OnPropertyChanged();
            }
        }
        private double _tpNo;
        /// <summary>
        /// Valid is a free string with no check on its content. Its field _valid is declared after
        /// MeridianConvergence.
        /// </summary>
        public string Valid
        {
            get { return _valid; }
            set
            {
                _valid = value;
                OnPropertyChanged();
            }
        }
        public double MeridianConvergence
        {
            get { return _meridianConvergence; }
            set
            {
                _meridianConvergence = value;
                OnPropertyChanged();
            }
        }
        private string _valid;

        /// <summary>
        /// TimeComp is the only int property and reads and writes _tComp.
        /// </summary>
        private int _tComp;
        public int TimeComp
        {
            get { return _tComp; }
            set
            {
                _tComp = value;
                OnPropertyChanged();
            }
        }

        private double _waypointRange;
        /// <summary>
        /// The lower-case names waypointRange and waypointBearing are exactly what CallerMemberName
        /// passes in PropertyChanged, so bindings must use this casing.
        /// </summary>
        public double waypointRange
        {
            get { return _waypointRange; }
            set
            {
                _waypointRange = value;
                OnPropertyChanged();
            }
        }

        private double _waypointBearing;
        public double waypointBearing
        {
            get { return _waypointBearing; }
            set 
            {
                _waypointBearing = value;
                OnPropertyChanged();
            }
        }

        private double _KP;
        public double KP
        {
            get { return _KP; }
            set
            {
                _KP = value;
                OnPropertyChanged();
            }
        }

        private double _DCC;
        public double DCC
        {
            get { return _DCC; }
            set 
            {
                _DCC = value;
                OnPropertyChanged();
            }
        }

        private double _EOL;
        public double EOL
        {
            get { return _EOL; }
            set 
            {
                _EOL = value;
                OnPropertyChanged();
            }
        }

        private double _SOL;
        public double SOL
        {
            get { return _SOL; }
            set 
            {
                _SOL = value;
                OnPropertyChanged();
            }
        }

        private double _runlinePriority;

        /// <summary>
        /// DisplayName supplies "Runline Priority" to metadata readers such as TypeDescriptor-based
        /// property grids. The name raised in PropertyChanged is still RunlinePriority.
        /// </summary>
        [DisplayName("Runline Priority")]
        public double RunlinePriority
        {
            get { return _runlinePriority; }
            set
            {
                _runlinePriority = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Handlers receive this object as the sender and the changed property's name in the event
        /// arguments.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's property name, so no
        /// setter passes it explicitly. Being virtual and protected, a derived class can override
        /// it to add behaviour around every notification.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes a change with no subscribers a silent no-op.
            // Handlers run synchronously on the thread that called the setter, before the setter
            // returns. A new PropertyChangedEventArgs is allocated on each call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
