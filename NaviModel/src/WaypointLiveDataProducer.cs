/*
 * Publishes navigation values for a from/to pair into a live data handler under a given provider.
 * The link overload first adds the target name and header strings, then passes the target's
 * position in centimetres to the vector overload. That overload computes only when from is a
 * `Vessel`, adding distance-based ETA and ETT, course error with port/starboard text, destination
 * latitude and longitude, and bearings. Each call re-adds every value, so consumers see the latest
 * figures.
 */
using System;
using NaviModel.Live_Data;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using ZenbeDex;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel
{
    class WaypointLiveDataProducer
    {
        private readonly ILiveDataHandler _liveDataHandler;

        public WaypointLiveDataProducer(ILiveDataHandler liveDataHandler)
        {
            _liveDataHandler = liveDataHandler;
        }

        public void ProduceWaypointLiveData(ENMSelectable liveDataProvider, E3DLink from, E3DLink to)
        {
            if (from == null || to == null) 
                return;

            var header = from.EModel.Name + " " + UnicodeStrings.RightArrow() + " " + to.EModel.Name;
            _liveDataHandler.AddData(liveDataProvider, to.EModel.Name, "Waypoint Name", "Waypoint");
            _liveDataHandler.AddData(liveDataProvider, header, "Header", "Waypoint");
            _liveDataHandler.AddData(liveDataProvider, to.Label, "To Header", "Label");

            ProduceWaypointLiveData(liveDataProvider, from, to.GetPositionEND_cm());
        }
        public void ProduceWaypointLiveData(ENMSelectable liveDataProvider, E3DLink from, EVector3D to_cm)
        {
            if (from == null || to_cm == null) 
                return;

            DateTime now = DateTime.Now;

            // For a non-vessel source nothing numeric is published, though the link overload has
            // already added the name and header strings.
            if (!(from is Vessel vessel)) 
                return;

            var cw = new EVector3D(vessel.Easting, vessel.Northing, vessel.Depth);
            // The target is scaled from centimetres by 0.01 before measuring against the vessel's
            // easting, northing and depth.
            double distanceFromTarget_m = cw.Distance(to_cm * (0.01));

            // `double.MinValue` marks "no course error" and stays set while speed made good is
            // 0.0001 or less.
            double errord = double.MinValue;
            double BearingToTarget = vessel.GetPositionEND_cm().bearingTo(to_cm);
            if (vessel.Smg > 0.0001)
            {
                //' *** Course error correction
                double ed1 = (vessel.Cmg + (360 - BearingToTarget)) % 360;
                if (ed1 > 180) ed1 -= 360;
                errord = ed1;
            }

            // A result of -1 from SecondsToWaypoint means no estimate, so ETT stays zero and ETA
            // stays at now.
            double lat = 0, lon = 0, ETA_sec = vessel.SecondsToWaypoint(distanceFromTarget_m);
            TimeSpan ettspan = new TimeSpan(0);
            DateTime dQarr = now;

            // `TimeSpan.FromSeconds` and `AddSeconds` throw on NaN or out-of-range values; the
            // catch then keeps the zero ETT and the ETA of now.
            try
            {
                if (ETA_sec != -1)
                {
                    ettspan = TimeSpan.FromSeconds(ETA_sec);
                    dQarr = now.AddSeconds(ETA_sec);
                }
            }
            catch (Exception)
            {
            }

            // Converts the target's easting and northing from centimetres to metres before the
            // geodesy call; x is longitude and y is latitude.
            var eta = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(new EVector2D(to_cm.X * 0.01, to_cm.Y * 0.01));
            lat = eta.y;
            lon = eta.x;


            _liveDataHandler.AddData(liveDataProvider,
                dQarr.ToString("G"),
                "ETA",
                "Waypoint");

            // Formats hours, minutes and seconds, prefixing days when there are any. For example,
            // 93784 seconds gives "1 days 02:03:04".
            string ett = string.Format("{0:00}:{1:00}:{2:00}", ettspan.Hours, ettspan.Minutes, ettspan.Seconds);
            if (ettspan.Days != 0)
                ett = $"{ettspan.Days} days {ett}";

            _liveDataHandler.AddData(liveDataProvider,
                ett,
                "ETT",
                "Waypoint");

            var bearing = vessel.GetPositionEND_cm().bearingTo(to_cm);

            // With no course error the text is "N/A" and "Heading off Target" is NaN.
            string BearingString = errord == double.MinValue ? "N/A" : Math.Abs(errord).ToString("F2");

            _liveDataHandler.AddData(liveDataProvider,
                BearingString + " " + UnicodeStrings.RightArrow() + " " + (errord > 0 ? "Port" : "Stbd"),
                "Degrees Off Target",
                "Waypoint");
            _liveDataHandler.AddData(liveDataProvider,
                errord > 0 ? "L" : "R",
                "Direction To Steer",
                "Waypoint");
            _liveDataHandler.AddData(liveDataProvider,
                errord == double.MinValue ? double.NaN : Math.Abs(errord),
                "Heading off Target",
                "Waypoint");
            _liveDataHandler.AddData(liveDataProvider,
                Math.Abs(BearingToTarget),
                "Bearing To Destination",
                "Waypoint");
            _liveDataHandler.AddData(liveDataProvider,
                lat,
                "Destination Latitude",
                "Waypoint", 
                "°");
            _liveDataHandler.AddData(liveDataProvider,
                lon,
                "Destination Longitude",
                "Waypoint",
                "°");
            _liveDataHandler.AddData(liveDataProvider,
                bearing,
                "Segment Heading",
                "Waypoint");
        }
    }
}
