using Alvetro.Common.DTM.Tools;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model.ColorModes;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// The layer based color modes refer to a survey piece, like Backscatter, Intensity and Backscatter equalized.
    /// </summary>
    abstract partial class NMColorMode_LayerBased : NMColorMode
    {
        /// <summary>
        /// Unit shown in the range label and legend title; an empty unit omits the parenthesised
        /// suffix.
        /// </summary>
        protected string unit = "";
        public override void Serialize(ESerializer ser)
        {
            // The palette is read first, then "unit"; subclasses add their own fields after this.
            base.Serialize(ser);
            ser.SerializeString(ref unit, "unit", "");
        }
    }
}
