/*
 * A form host that lets the user enter a position either as easting, northing and depth or as lat,
 * lon and depth. When the "Use Lat/Lon" checkbox changes, it converts p between the two forms
 * through the data model's geodesy; depth in z is shared by both forms.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using System;
using Alvetro.Common.Utils;
namespace NaviModel
{
    public class GetPositionLatLonEN : SelroNor.AutoForm.Host
    {
        public EVector3D p = new EVector3D();
        public bool latlon = false;
        /// <summary>
        /// The first time the EN branch runs, p is left as it is, since it already holds easting
        /// and northing; only later switches back from lat/lon convert it.
        /// </summary>
        private bool intialized = false;
        public GetPositionLatLonEN(EVector3D p)
        {
            this.p = p;
        }
        public void ExposeGui(Handler v)
        {
            v.Check("Use Lat/Lon", ref latlon);
            // Conversion happens only when the DirtyCheck keyed "LatLonPositionChange" sees the
            // checkbox value change, so redrawing the form does not convert p again.
            if(DirtyCheck.begin(this,"LatLonPositionChange").add(latlon).isDirty())
            {
                if (latlon)
                {
                    p = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(p);
                }
                else
                {
                    if(intialized)
                        p = GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(p);
                    intialized = true;
                }
            }
            if (latlon) GetLatLonFromUser(v, ref p);
            else GetENFromUser(v, ref p);
        }
        void GetENFromUser(Handler v, ref EVector3D postion)
        {
            v.DoubleWithXYUnit("Easting", ref postion.x);
            v.DoubleWithXYUnit("Northing", ref postion.y);
            v.DoubleWithZUnit("Depth", ref postion.z);
        }
        void GetLatLonFromUser(Handler v, ref EVector3D position)
        {
            // In lat/lon mode y is shown as Lat and x as Lon, matching the lon-first order
            // EN2LonLat_deg puts in those components.
            v.Double("Lat", ref position.y, "deg", 1);
            v.Double("Lon", ref position.x, "deg", 1);
            v.DoubleWithZUnit("Depth", ref position.z);
        }


    }
}
