/*
 * Gives a touchpad widget a fixed width and height counted in cap-height units, editable in the
 * grid and saved as W and H.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.Touchpad
{
    class FixedSizeWidget : TouchWidget
    {
        public double width_caps = -1;
        public double height_caps = 4;

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDouble("Width", "width_caps", "caps", 1, "");
            dgc.addDouble("Height", "height_caps", "caps", 1, "");
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref width_caps, "W", 50);
            ser.SerializeDouble(ref height_caps, "H", 20);
        }

        /// <summary>
        /// Returns caps times pa.caph, e.g. a height of 4 with caph 12 gives 48; the value -1, the
        /// default width, is returned unscaled.
        /// </summary>
        public override double getwidth(PaintArgs pa)
        {
            if (width_caps == -1)
            {
                return -1;
            }
            return width_caps * pa.caph;
        }
        public override double getheight(PaintArgs pa)
        {
            if (height_caps == -1)
            {
                return -1;
            }
            return height_caps * pa.caph;
        }
    }
}
