/*
 * Base for a curve in the along-line graph: it owns a GraphLine that the hosting graph collects
 * and paints, and gives it a colour that starts at the next profile colour and can be edited and
 * saved.
 */
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using System.Drawing;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel
{
    public class NMGraphLine : ENMSelectable
    {
        public Color color = AlvetroWebColors.getNextProfileColor();
        protected GraphLine graphLine = new GraphLine();

        public GraphLine getGraphLine() { return graphLine; }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addColor("Color", "color");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeColor(ref color, "Color", Color.Red);
        }

        /// <summary>
        /// Copies the colour and name into the GraphLine every tick and reports a change only when
        /// either differs from the last tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            graphLine.drawType = GraphLine.DrawType.LINE_AND_MOUSE_SNAP; ;
            graphLine.color = color;
            graphLine.Name = EModel.Name;

            return Alvetro.Common.Utils.DirtyCheck.begin(this, "tgftr")
                .add(EModel.Name)
                .add(color)
            .isDirty();
        }        
    }
}
