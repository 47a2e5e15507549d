using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>The OBJ export options of the chart export form (ObjOptions): the unit and the axis order.</summary>
    public class ObjOptionControl : UserControl, GuiObject
    {
        public ObjOptions objOpt = new ObjOptions();

        private readonly TextBox textUnit = new TextBox();
        private readonly ComboBox comboOrder = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>"NaviModel" turns the axes to the y-up order OBJ viewers use; "Survey" keeps easting, northing, z up.</summary>
        private static readonly List<string> orders = new List<string> { "NaviModel", "Survey" };

        public ObjOptionControl()
        {
            var t = OptionRows.Create(this);
            OptionRows.Add(t, "Unit", textUnit);
            OptionRows.Add(t, "Axis order", comboOrder);
        }

        public void SerializeControls(GuiLinker g)
        {
            g.String(ref objOpt.unit, textUnit);
            g.Combo(ref objOpt.exportOrder, orders, comboOrder, true);
        }
    }
}
