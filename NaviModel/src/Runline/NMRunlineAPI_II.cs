/*
 * Holds the point list accessor, a compact text form of the display settings, multi-selection
 * property entries and visibility handling. Visibility keeps a runline shown while vessels are
 * navigating it.
 */
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.GeneralObject;
using NaviModel.MissionPlan.GeoFenceManagement;
using System.Linq;


namespace NaviModel.Runline
{
    public partial class NMRunline {
        /// <summary>
        /// Returns the live partition list, so changes made by callers affect the runline.
        /// </summary>
        public List<ParamPoint3D> getPoints() {
            return this._poiList;
        }

        ///<summary> Returns the settings as a string that can be used for future save and load </summary>
        public string getSettings()
        {
            // Format is "R G B,weight,pointSize" with the numbers written in invariant culture.
            return this.color.R.ToString() + " " + this.color.G.ToString() + " " + this.color.B.ToString() + "," +
                this.weight.ToString( System.Globalization.CultureInfo.InvariantCulture ) + "," +
                this.pointSize_m.ToString( System.Globalization.CultureInfo.InvariantCulture );
        }

        ///<summary> Given a string( returned in getSettings ) the settings are set for this track </summary>
        public void setSetting( string s )
        {
            // Needs at least three numbers, read as red, green and blue and clamped to 0–255. An
            // optional weight is clamped to 1–10 and an optional point size to 0–10. Reading stops
            // at the first value that is missing.
            var p = Geometry.parseLine(s);
            int index = 0;
            if (p.Count - index < 3)
                return;
            double r = Geometry.limit( p[index++], 0, 255 );
            double g = Geometry.limit( p[index++], 0, 255 );
            double b = Geometry.limit( p[index++], 0, 255 );
            this.color = Color.FromArgb( (int)r, (int)g, (int)b );
            if (p.Count - index < 1)
                return;
            this.weight = Geometry.limit( p[index++], 1, 10 );
            if (p.Count - index < 1)
                return;
            this.pointSize_m = Geometry.limit( p[index++], 0, 10 );
        }

        public static void GetMultiProperties(
            dynamicGridContent dgc, ENMSelectable parent )
        {
            var v = parent?.getSelectables< NMRunline >();
            MultiPropertyBuilder.add( dgc, nameof( Runin_m ), v );
            MultiPropertyBuilder.add( dgc, nameof( Runout_m ), v );
            MultiPropertyBuilder.add( dgc, nameof( DisplayLineStyle ), v );
            MultiPropertyBuilder.add( dgc, nameof( m_DisplayLineWidth ), v );
        }

        #region visibilty handling

        /// <summary>
        /// A request to hide is ignored while vessels are navigating this line. Only accepted
        /// changes redraw the views.
        /// </summary>
        public override bool m_bVisible
        {
            get { return visible; }
            set
            {
                // Do not let GUI hide a runline being driven by local vessels.
                List<Vessel> navigatingThisLine = VesselsNavigatingMe();
                if ( navigatingThisLine != null && navigatingThisLine.Any())
                {
                    visible = true;
                }
                else
                {
                    visible = value;
                    GlobalSingleton.updateAllViews();
                }
            }
        }

        #endregion
    }
}
