/*
 * Defines a layer-based colour mode for TVU values read from TVU.map, keeping its palette range,
 * fade flag and unit on a ColorModeTvu model shared with the ColMode_Tvu displayer.
 * setPaletteRange writes a new range into palette_from and palette_to. Serialize, the property
 * grid and getRange read those same fields, so all three stay in step.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    class NMColorMode_TVU : NMColorMode_LayerBased
    {
        private ColMode_Tvu displayer;
        public ColorModeTvu EModel
        {
            get { return (ColorModeTvu)base.EModel; }
            set { base.EModel = value; }
        }
        /// <summary>
        /// The unit is fixed at construction from the current XY unit. It is then copied into the
        /// base field unit, which getRange and the range editor use for labels.
        /// </summary>
        public NMColorMode_TVU()
        {
            EModel = new ColorModeTvu();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name = "TVU";
            EModel.mapName = "TVU.map";
            EModel.mapScale = TPUReader.TPUScale;
            EModel.Unit = GlobalUnitScheme.GetXYUnitShortName();
            displayer = new ColMode_Tvu(EModel);

            unit = EModel.Unit;
        }

        new public static string s_GetTypeName() { return "COLORMODE_TVU"; }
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




        /// <summary>
        /// The range editor gets the current palette and a delegate that reads fade each time it is
        /// called, so it follows later Fade changes.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade");
            dgc.addRange("Range", "palette_from", "palette_to", unit,1,new PaletteBridgeColorHost(palette, delegate () { return EModel.fade; }),"",EModel);
            GetDynamicGrid_Colors(dgc);
        }




        /// <summary>
        /// Example: name TVU with unit m gives the title TVU (m); an empty unit leaves just TVU.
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

        /// <summary>
        /// A colour value of exactly 1e+300 yields no text; any other value is shown after the mode
        /// name, formatted with the XY unit.
        /// </summary>
        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (colorValue == 1e+300)
                return null;
            string retval = EModel.Name + "=" + EUtil.FormatWithXYUnit(colorValue);
            return retval;
        }

        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }
    }
}
