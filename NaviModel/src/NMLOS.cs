/*
 * Adds a project item named LOS that draws lines of sight between the waypoints relevant to each
 * view. Each view gets its own LOSViewSettings holding a SightLines drawer. DrawGL feeds that
 * drawer the waypoints through an adapter, and DrawTransparentGL has the same drawer render its
 * transparent pass.
 */
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel
{
    class NMLOS : ENMSelectable
    {
        public NMLOS() : base()
        {
            EModel.Name = "LOS";
        }

        class LOSViewSettings : ENMSelectable.ENMSelectableViewSettings
        {
            public SightLines sightlines = new SightLines();
            public override string GetTypeName()
            {
                return "LOSViewSettings";
            }
        }
        /// <summary>
        /// Creates a new LOS item and adds it to the project; each call adds another one.
        /// </summary>
        public static void s_onLos()
        {
            NMLOS los = new NMLOS();
            
            los.addToProject();
        }
        /// <summary>
        /// Presents waypoints to SightLines as transponders, always with floating stands and with
        /// sight lines drawn.
        /// </summary>
        private class SightLinesAdapter : SightLines.Host
        {
            List<Waypoint> v;
            public SightLinesAdapter(List<Waypoint> v)
            {
                this.v = v;

            }


            public int getTransponderCount()
            {
                return v.Count;
            }

            public EVector3D getTransponderPosition(int index)
            {
                return v[index].GetCenterPositionENZ_cm();
            }

            public SightLines.StandStyle getStandStyle()
            {
                return SightLines.StandStyle.Float;
            }

            public bool shouldDrawLOS()
            {
                return true;
            }
        }

        /// <summary>
        /// Draws nothing when the view's settings are missing or are not LOSViewSettings. Otherwise
        /// the waypoints collected for this view id are wrapped and drawn.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {

            LOSViewSettings v = getViewSettings(Glp) as LOSViewSettings;
            if (v == null)
            {
                return;
            }
        
            List<Waypoint> lw = NMColorMode_GSUP.collectViewRelevantWaypoints(Glp.id);
            var r = new SightLinesAdapter(lw);
            v.sightlines.DrawGL(Glp, r);
        }

        /// <summary>
        /// Supplies the settings type that DrawGL and DrawTransparentGL cast to; any other type
        /// makes them draw nothing.
        /// </summary>
        public override ENMSelectable.ENMSelectableViewSettings getNewViewSettingsInstance()
        {
            return new LOSViewSettings();
        }
        public override void DrawTransparentGL(GLParameters Glp)
        {
            LOSViewSettings v = getViewSettings(Glp) as LOSViewSettings;
            if (v == null)
            {
                return;
            }
            
            v.sightlines.DrawTransparentGL(Glp);
            
        }

    }
}
