/*
 * Adds the runline's polyline to profile views as a bathymetry-style line, and converts a KP and
 * cross-line distance into a position through the geometry.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Utils;

namespace NaviModel.Runline
{
    public partial class NMRunline
    {

        public override void drawProfile( GraphicsWrapper g, EProfile.profileDefinition profile )
        {
            base.drawProfile(g, profile);

            // Draw runline as the bathymetry
            profile.drawPolyline( this, g, m_Polyline3D, GetLabel(), EProfile.profileDefinition.PointSymbol.Cross, false);
        }

        /// <summary>
        /// Returns the geometry's position for the KP at offset dcc_m; needs _rln to be set.
        /// </summary>
        public EVector3D KpDolToPosition( double kp, double dcc_m )
        {
            var orth = _rln.KpToPosition( kp, dcc_m );
            return orth;
        }
    }
}
