using System;
using System.Drawing;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    partial class EProfile
    {
        /// <summary>
        /// The profile's cut path drawn on the terrain in the 3D view (m_bDrawCutLine): each
        /// segment sampled about every metre (at most 500 samples) and draped on the terrain; the
        /// line breaks where there is no terrain.
        /// </summary>
        private void drawCutLineOnTerrain( GLParameters glp )
        {
            if( !m_bDrawCutLine || profile?.segments == null )
                return;

            var target = glp.Camera.TargetENZ_cm;
            eGl.PushAttributes( eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit );
            eGl.glColor( GlobalSingleton.getMouseCursorColor() );
            eGl.LineWidth( 2 );
            foreach( var seg in profile.segments )
            {
                int n = Math.Max( 2, Math.Min( 500, (int)(seg.length / 100) + 1 ) );
                eGl.BeginLineStrip();
                for( int i = 0 ; i < n ; i++ )
                {
                    EVector2D p = seg.globalBegin + seg.dir * (seg.length * i / (n - 1));
                    if( getTerrainZ( p.x, p.y, out double z, 50 ) )
                    {
                        eGl.glVertex( p.x - target.x, p.y - target.y, z - target.z );
                    }
                    else
                    {
                        eGl.End();
                        eGl.BeginLineStrip();
                    }
                }
                eGl.End();
            }
            eGl.PopAttributes();
        }

        /// <summary>
        /// The transparent plane the profile is cut along, drawn in the 3D view
        /// (m_bDrawProfilePlane): one quad per segment over the profile's height, farthest first,
        /// coloured by the side the camera sees; with m_bDrawProfileNameOn3DProfile the profile's
        /// name at the top of the first segment.
        /// </summary>
        private void draw3DProfile( GLParameters glp )
        {
            if( !m_bDrawProfilePlane || profile?.segments == null || profile.segments.Count == 0 )
                return;

            var target = glp.Camera.TargetENZ_cm;
            double zBottom = profile.z_center_cm - profile.z_height_cm * 0.5 - target.z;
            double zTop = profile.z_center_cm + profile.z_height_cm * 0.5 - target.z;
            var segments = getSortedSegments( glp );
            segments.Reverse();

            int lastFront = -1;
            eGl.BeginQuads();
            foreach( var seg in segments )
            {
                setColor( glp, ref lastFront, seg );
                eGl.glVertex( seg.globalBegin.x - target.x, seg.globalBegin.y - target.y, zBottom );
                eGl.glVertex( seg.globalEnd.x - target.x, seg.globalEnd.y - target.y, zBottom );
                eGl.glVertex( seg.globalEnd.x - target.x, seg.globalEnd.y - target.y, zTop );
                eGl.glVertex( seg.globalBegin.x - target.x, seg.globalBegin.y - target.y, zTop );
            }
            eGl.End();

            if( m_bDrawProfileNameOn3DProfile )
            {
                var first = profile.segments[0];
                glp.DrawString( new EVector3D( first.globalBegin.x, first.globalBegin.y, zTop + target.z ), GetLabel() );
            }
        }
    }
}
