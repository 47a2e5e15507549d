using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Helper_Classes;
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information
{
    /// <summary>
    /// Defines the position of the vehicle, the position is made up of latitude, longitude and depth (in metres)
    /// and is not and should not be confused with the position class from system drawing.
    /// </summary>
    public class PRO4ROVPosition
    {
        public double Latitude;
        public double Longitude;
        public double Easting;
        public double Northing;

        private double depth;
        /// <summary>
        /// The setter takes a pressure and stores the converted depth, so reading Depth and
        /// assigning it back converts it twice.
        /// </summary>
        public double Depth
        {
            get
            {
                return depth;
            }
            set
            {
                depth = Utility.Convert.SimplePressure2Depth(value);
            }
        }
        /// <summary>
        /// Holds the raw pressure unconverted, and the depth lock sends this value rather than
        /// Depth.
        /// </summary>
        public double MBar;

        public string Position2CSVString()
        {
            return string.Join(",", Latitude, Longitude, Depth);
        }

        public Vector GetCurrentLatitudeLongitudePosition()
        {
            return new Vector(Latitude, Longitude, Depth);
        }

        public EVector3D GetCurrentLatLonPosE3()
        {
            return new EVector3D(Latitude, Longitude, Depth);
        }

        public Vector GetCurrentEastingNorthingPosition()
        {
            return new Vector(Easting, Northing, Depth);
        }

        public void SetCurrentPosition(Vector position)
        {
            Latitude = position.X;
            Longitude = position.Y;
            // Goes through the pressure conversion, so Z is treated as a pressure, not a depth.
            Depth = position.Z;
        }
    }
}
