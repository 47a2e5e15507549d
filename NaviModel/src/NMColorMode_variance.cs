/*
 * Defines a layer-based colour mode showing variance from variance.map in the XY unit squared. Its
 * palette range, fade flag and unit live on a ColorModeVariance model shared with the
 * ColMode_Variance displayer. setPaletteRange, Serialize, the property grid and getRange all use
 * the same palette_from, palette_to and fade fields.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    class NMColorMode_variance : NMColorMode_LayerBased
    {
        private ColMode_Variance displayer;
        public ColorModeVariance EModel
        {
            get { return (ColorModeVariance)base.EModel; }
            set { base.EModel = value; }
        }
        public NMColorMode_variance()
        {
            EModel = new ColorModeVariance();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name = "Variance";
            EModel.mapName = "variance.map";
            EModel.mapScale = 10000;
            // Example: with an XY unit of m the unit becomes m², so getRange titles the palette
            // Variance (m²).
            EModel.Unit = GlobalUnitScheme.GetXYUnitShortName() + "²";
            displayer = new ColMode_Variance(EModel);


            unit = EModel.Unit;
        }

        new public static string s_GetTypeName() { return "COLORMODE_VARIANCE"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }


        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }

        /// <summary>
        /// Keys from, to and fade are written with 0, 10 and false given as their default values.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeDouble(() => { return EModel.palette_from; },
                                (n) => { EModel.palette_from = n; },
                                "from", 0);
            ser.SerializeDouble(() => { return EModel.palette_to; },
                                (n) => { EModel.palette_to = n; },
                                "to", 10);
            ser.SerializeBool(() => { return EModel.fade; },
                                (n) => { EModel.fade = n; },
                                "fade", false);
        }



        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade");
            // The range editor gets the current palette and a delegate that reads fade each time
            // it is called, so it follows later Fade changes.
            dgc.addRange("Range", "palette_from", "palette_to", unit, 1, new PaletteBridgeColorHost(palette, delegate () { return EModel.fade; }), "", EModel);
            GetDynamicGrid_Colors(dgc);
        }


        /// <summary>
        /// Copies the stored range and fade flag out. The unit suffix is added to the title only
        /// when unit is non-empty.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            title = EModel.Name;
            if (!string.IsNullOrEmpty(unit))
            {
                title = title + " " + "(" + unit + ")";
            }
            return true;
        }



        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }
    }

}
