/*
 * Colours the terrain from the equalized backscatter layer map, with the palette range and fade
 * flag kept on a ColorModeBackscatter model. The constructor swaps in that model and binds a
 * ColMode_Backscatter displayer to it. Serialization, the property grid, the legend range and
 * fitToView's setPaletteRange all read or write that same model, so every change reaches the
 * displayer.
 */
using System;
using SelroNor;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.DTM.Tools;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.DTM.Maps;
using CaltaTec;

namespace NaviModel
{
    class NMColorMode_BackscatterEqualized : NMColorMode_LayerBased
    {
        public new ColorModeBackscatter EModel
        {
            get { return (ColorModeBackscatter)base.EModel; }
            set { base.EModel = value; }
        }

        ColMode_Backscatter displayer;
        public NMColorMode_BackscatterEqualized()
        {
            // Id and RevisionNumber come from the placeholder the base constructor made, so the
            // swap keeps its identity.
            EModel = new ColorModeBackscatter()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,
                Name = "Backscatter Equalized",
                mapName = "BackscatterEqualized.map",
                mapScale = 1000, //[mm]
                Unit = "",
            };
            // The displayer keeps this model instance, so a later EModel assignment would leave it
            // drawing from the old one.
            displayer = new ColMode_Backscatter(EModel);
            unit = EModel.Unit;
        }

        /// <summary>
        /// This key must differ from the plain backscatter one, because it names the saved type and
        /// the recent-palette entry.
        /// </summary>
        public static new string s_GetTypeName() { return "COLORMODE_BACKSCATTER_EQUALIZED"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        /// <summary>
        /// fitToView calls this with the trimmed minimum and maximum, then notifyChange.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }


        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            // Missing keys load as a 0 to 10 range with fade off.
            ser.SerializeDouble(
                () => { return EModel.palette_from; },
                n => { EModel.palette_from = n; },
                "from", 0
                );
            ser.SerializeDouble(
                () => { return EModel.palette_to; },
                n => { EModel.palette_to = n; },
                "to", 10
                );
            ser.SerializeBool(
                () => { return EModel.fade; },
                n => { EModel.fade = n; },
                "fade", false
                );
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade", "");
            dgc.addRange("Range", "palette_from", "palette_to", unit, 1,
                new PaletteBridgeColorHost(palette, () => { return EModel.fade; }), "", EModel);
            GetDynamicGrid_Colors(dgc);
        }
        /// <summary>
        /// Always shows the legend; with unit "dB" the title becomes "Backscatter Equalized (dB)".
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            title = EModel.Name;
            if (!String.IsNullOrEmpty(unit))
            {
                title = title + " (" + unit + ")";

            }
            return true;
        }
        protected override string getDefaultPaletteName() { return "Sonar"; }
    }
}
