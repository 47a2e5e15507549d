/*
 * Base for color modes that draw from a palette. It holds a PaletteBridge, serializes it after the
 * base state, and offers a legend hook that returns null unless a subclass overrides it.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using CaltaTec;

namespace NaviModel.Pointcloud.Database.ColorModes
{
    public abstract class PaletteColorMode : PointcloudColorMode
    {
        public PaletteBridge palette = new PaletteBridge();

        public PaletteColorMode() 
        { }
        public PaletteColorMode(System.Action refreshColor, AttributesInfo attributesInfo) : base(refreshColor, attributesInfo)
        { }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeSerializable(palette, "palette");
        }
        public virtual PaletteLegend GetPaletteLegend(string legendName) { return null; }
    }
}
