/*
 * Color mode for a survey's cleaned regions. It swaps in a ColorModeCleanRegion model that keeps
 * the base Id and RevisionNumber, and builds its displayer on that model. getRange returns false,
 * so no legend is shown. Because setPaletteRange is not overridden, fitToView leaves the range
 * untouched and only sends a notification.
 */
using SelroNor;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.DTM.Tools;
using Alvetro.Utils;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using CaltaTec;

namespace NaviModel
{
    /// <summary>
    /// Displays the cleaned regions of a survey.
    /// </summary>
    class NMColorMode_cleaned : NMColorMode
    {
        public new ColorModeCleanRegion EModel
        {
            get { return (ColorModeCleanRegion)base.EModel; }
            set { base.EModel = value; }
        }

        public static new string s_GetTypeName() { return "COLORMODE_CLEANED"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        ColMode_CleanRegionDisplayer displayer;
        public NMColorMode_cleaned()
        {
            EModel = new ColorModeCleanRegion()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,
                Name = "Cleaned Regions",
            };
            displayer = new ColMode_CleanRegionDisplayer(EModel);
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // Only the palette entry from the base class is serialized.
            base.Serialize(ser);
        }

        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            return false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }
        /// <summary>
        /// Default palette name set by the base constructor.
        /// </summary>
        protected override string getDefaultPaletteName() { return "Shire"; }

    }
}
