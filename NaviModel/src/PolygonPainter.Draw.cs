using System.Drawing;
using System.Linq;
using CaltaTec;

namespace NaviModel
{
    public partial class PolygonPainter
    {
        /// <summary>
        /// Draws the filled polygon in the given colour. The triangles are recorded once into the
        /// play list (around their centre) and re-recorded only when setPolygon changed the
        /// polygon or the list was lost with its GL context.
        /// </summary>
        private void draw(GLParameters Glp, Color c)
        {
            if (fill is null)
                return;
            if (playlisthash != polygonhash || !gp.isRecorded())
            {
                var triangles = fill.triangles.values.Take(fill.triangles.count).ToList();
                var center = getCenter(triangles);
                gp.beginRecord(center);
                FillPolygon(triangles, center);
                gp.endRecord();
                playlisthash = polygonhash;
            }
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
            eGl.glColor(c);
            gp.playTranslated(Glp.Camera.TargetENZ_cm);
            eGl.PopAttributes();
        }
    }
}
