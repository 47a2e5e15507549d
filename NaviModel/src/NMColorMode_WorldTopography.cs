/*
 * Sets up a fixed World Topography colour mode spanning -360000 to 360000 cm, with a palette of
 * the same name and a fade flag taken from the recent-settings store. It exposes no editable
 * properties: GetDynamicGrid is empty and does not call the base.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    class NMColorMode_WorldTopography : NMColorMode
    {
        private ColMode_WorldTopographyDisplayer displayer;
        public ColorModeWorldTopography EModel
        {
            get { return (ColorModeWorldTopography)base.EModel; }
            set { base.EModel = value; }
        }
        new public static string s_GetTypeName() { return "COLORMODE_WORLD_TOPOGRAPHY"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        public NMColorMode_WorldTopography()
        {
            EModel = new ColorModeWorldTopography();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name = "World Topography";
            EModel.from_cm = -360000;
            EModel.to_cm = 360000;
            EModel.bFadeColors = true;
            EModel.m_nNumColors = -1;

            // The fade flag is read from the recent FadePalette setting, defaulting to true, after
            // the displayer is built. This replaces the true value set above.
            displayer = new ColMode_WorldTopographyDisplayer(EModel);
            EModel.bFadeColors = Recent.getBool("FadePalette", true);
        }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        /// <summary>
        /// Centimetres are scaled to metres and then passed through GetZValue; e.g. 360000 cm
        /// becomes 3600 m before unit conversion.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = GlobalUnitScheme.GetZValue(EModel.from_cm * 0.01);
            to = GlobalUnitScheme.GetZValue(EModel.to_cm * 0.01);
            title = "Depth (" + GlobalUnitScheme.GetXYUnitShortName() + ")";
            fade = EModel.bFadeColors;
            return true;
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

        override protected string getDefaultPaletteName()
        {
            return "World Topography";
        }
    }

}
