/*
 * Adds optional overlays to a point-cloud instrument, drawn from the latest scan of the online
 * point cloud. The echo animation and edge lines go in the opaque pass. Random lines and the
 * triangle-fan wedge go in the transparent pass. Four flags control these overlays: the grid edits
 * them and Serialize saves them.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;

namespace NaviModel.NaviScan.Instruments
{
    public class Echosounder : PointCloudInstrument
    {
        /// <summary>
        /// Only drawWedge starts enabled.
        /// </summary>
        bool
            drawWedge = true,
            drawEchos,
            drawEdges, 
            drawLines;
        DrawEchos drawEchosObject = new DrawEchos ();

        public override void DrawGL (GLParameters glp)
        {
            base.DrawGL (glp);

            // Null when no online point cloud exists.
            double[] a = _onlinePointCloud?.LatestScan;

            // Called even when echos are off, so the helper can clear its in-flight echoes. It
            // returns early on a null scan.
            drawEchosObject.draw (glp, a, pos_m, drawEchos);

            if (drawEdges) {
                scanpainter.drawEdgeLines (glp, a, this.pos_m);
            }
        }

        public override void DrawTransparentGL (GLParameters glp)
        {
            base.DrawTransparentGL (glp);

            double[] a = _onlinePointCloud?.LatestScan;
			
            if (drawLines) {
                scanpainter.drawRandomLines (glp, a, this.pos_m);
            }
			
            if (drawWedge) {
                scanpainter.drawTriangleFan (glp, a, this.pos_m);
            }
        }

        public override void GetDynamicGrid (dynamicGridContent dgc)
        {
            base.GetDynamicGrid (dgc);
            dgc.addCategory ("Misc");
            dgc.addBool ("Draw echos", "drawEchos", "");
            dgc.addBool ("Draw edges", "drawEdges", "");
            dgc.addBool ("Draw lines", "drawLines", "");
            dgc.addBool ("Draw wedge", "drawWedge", "");
        }

        public override void Serialize (ESerializer ser)
        {
            base.Serialize (ser);
            ser.SerializeBool (ref drawEchos, "DrawEchos");
            ser.SerializeBool (ref drawEdges, "DrawEdges");
            ser.SerializeBool (ref drawLines, "DrawLines");
            ser.SerializeBool (ref drawWedge, "DrawWedge");
        }
    }
}
