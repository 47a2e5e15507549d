/*
 * Converts form pixels to logical positions along the profile and handles resizing and wheel
 * zooming. getLogicPos finds the segment under a pixel x through the spans set by updateLocal and
 * takes z from the pixel row or, when draped, from the survey DTM through a shared cache.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Windows.Forms;

namespace NaviModel
{
    partial class EProfile
    {
        public void OnSizeChanged( EventArgs e )
        {
            m_CleanPoints.Clear();
            GlobalSingleton.updateAllViews();
        }
        
        public EVector3D getLogicPos( EVector2D pos_px, bool drapedToTerrain)
        {
            // Uses the first segment whose local end lies right of x; positions right of the last
            // segment give null. Draped lookups use the cm per pixel rounded up as radius, so 1.25
            // gives 2, and without a survey z stays 0.
            if( profile.segments == null )
                return null;
            if( pos_px == null )
                return null;

            for( int i = 0 ; i < profile.segments.Count ; i++ )
            {
                if( profile.segments[i].localXend > pos_px.x )
                {
                    var p = profile.segments[i].getGlobalPos( pos_px.x );
                   double z = 0;
                    if (drapedToTerrain)
                    {
                        var survey = GlobalSingleton.DataModel.GetSurvey();
                        if (survey != null)
                        {
                            int logicRadius = (int)Math.Ceiling(profile.x_cm_pr_pixel);
                            z = logicalCache.getDTMZ(p.x, p.y, logicRadius, survey);
                        }
                    }
                    else
                        z = profile.LocalYtoGlobalZ(pos_px.y);
                    return new EVector3D(p.x, p.y, z);
                }
            }
            return null;
        }

        public EVector3D getLogicCursorPos(bool drapedToTerrain)
        {
            return getLogicPos( m_CurrentMousePos, drapedToTerrain );
        }

        DTMZCache logicalCache = new DTMZCache();

        public override bool OnMouseWheel( GLParameters Glp, MouseEventArgs e )
        {
            // Shift with the wheel changes the vertical exaggeration, otherwise the horizontal
            // zoom; cleaning points are cleared because their pixel positions no longer match.
            m_CleanPoints.Clear();
            double mag = EUtil.getScaleMagnitudeFromMouseWheelDelta( e.Delta );
            if (KeyboardInfo.GetKeyState(Keys.ShiftKey).IsPressed)
                onScale(mag);
            else onZoom(mag);
            return true;
        }

        private void onScale( double mag )
        {
            viewScale *= mag;
            GlobalSingleton.updateAllViews();
        }

        private void onZoom( double mag )
        {
            // Multiplies the visible width fraction by mag; zooming in stops once the visible
            // length is under 10 cm, zooming out once it exceeds 4e9 cm.
            if (profile == null)
                return;
            if ( mag < 1 && profile.profileWidth_cm < 10)
                return;
            if (mag > 1 && profile.profileWidth_cm > 4e9)
                return;

            double w = m_profileWidth_pct * mag;

            m_profileWidth_pct = w;
            GlobalSingleton.updateAllViews();
        }
    }
}
