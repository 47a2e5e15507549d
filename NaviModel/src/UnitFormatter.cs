/*
 * Formats double values as text according to a source unit name, shows the choice of format in a
 * property grid and saves it. Setting unit picks a matching Format: kp, m and m/s, with case
 * ignored, map to fixed formats, and any other value maps to a CustomFormat that carries that
 * string. The grid's Unit button opens a menu of the formats offered for the source unit, plus
 * Custom. Choosing an entry replaces format, and any click on that menu sets ForceRefresh and
 * refreshes the selected item. asString always uses the current format.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using static NaviModel.GlobalSingleton;

namespace NaviModel
{
    class UnitFormatter : dynamicGridContent.IPropertyHost, ESerializable
    {
        private string unitofdata;

        /// <summary>
        /// unit can only be set, not read. For example, "KP" gives KPUnitFormat, while "ft" gives a
        /// CustomFormat with unit "ft", scale 1 and 2 decimals, so asString(3.456) returns "3.46
        /// ft".
        /// </summary>
        public string unit
        {
            set
            {
                unitofdata = value;
                if (unit_is_kp())
                    format = new KPUnitFormat();
                else if (unit_is_m())
                    format = new XYUnitFormat();
                else if (unit_is_mps())
                    format = new SpeedUnitFormat();
                else
                {
                    var f = new CustomFormat();
                    f.unit = value;
                    format = f;
                }
            }
        }
 
        /// <summary>
        /// Starts as a CustomFormat with no unit, so asString works before unit is set; for
        /// example, 1.5 gives "1.50".
        /// </summary>
        private Format format = new CustomFormat();

        public UnitFormatter() {  }

        public UnitFormatter(string unit) { this.unit = unit; }

        private bool unit_is_kp() { return (unitofdata == null) ? false : unitofdata.EqualsIgnoreCase("kp"); }
        private bool unit_is_m() { return (unitofdata == null) ? false : unitofdata.EqualsIgnoreCase("m"); }
        private bool unit_is_mps()  { return (unitofdata == null) ? false : unitofdata.EqualsIgnoreCase("m/s"); }

        public string asString(double value) { return format.asString(value); }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addTextButton("Unit", getText, onClick);
            dgc.addClass(format); //here we add the user stuff
        }

        private void onClick()
        {
            var menu = new ContextMenuStrip();
            var formats = buildFormatsList();
            foreach (var item in formats)
            {
                // Every entry is a new instance, so the current format is marked by matching its
                // name, not its reference.
                var mnu = menu.Items.Add(item.getName(), null, onUnitSelected) as ToolStripMenuItem;
                mnu.Tag = item;
                mnu.Checked = item.getName() == format.getName();
            }
            menu.ItemClicked += (s, a) => RefreshSelected();
            menu.Show(Cursor.Position);
        }

        private static void RefreshSelected()
        {
            Temp.setBool("ForceRefresh", true);
            GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel.GetSelectedItem());
        }

        private List<Format> buildFormatsList()
        {
            List<Format> res = new List<Format>();

            if (unit_is_kp())
                res.Add(new KPUnitFormat());
            else if (unit_is_m())
                res.Add(new XYUnitFormat());
            else if (unit_is_mps())
                res.Add(new SpeedUnitFormat());
            else if (unitofdata == "deg")
            {
                res.Add(new LatUnitFormat());
                res.Add(new LonUnitFormat());
            }

            // Custom is offered last for every unit.
            res.Add(new CustomFormat());
            return res;
        }

        private void onUnitSelected(object sender, System.EventArgs e)
        {
            ToolStripMenuItem b = sender as ToolStripMenuItem;
            // Takes the instance stored in the Tag, so a CustomFormat chosen here starts again at
            // scale 1, no unit and 2 decimals.
            this.format = b.Tag as Format;
        }

        private string getText()
        {
            return format.getName();          
        }

        public void Serialize(ESerializer ser)
        {
            // unitofdata is restored directly and not through the unit setter, so the setter does
            // not replace the format restored on the next line.
            ser.SerializeString(ref unitofdata, "SourceUnit");
            ser.SerializeOption(ref format, "Format");
        }

        #region inner

        /// <summary>
        /// The base overrides for the grid and for Serialize are empty, so the fixed formats have
        /// no settings of their own; only CustomFormat stores fields.
        /// </summary>
        abstract class Format : DynamicGridOption
        {
            abstract public string asString(double value);
            abstract internal string getName();
            public override void GetDynamicGrid(dynamicGridContent dgc) { }
            public override void Serialize(ESerializer ser) { }
        }

        class CustomFormat : Format
        {
            public double scale = 1;
            public string unit = "";
            public int decimals = 2;

            internal override string getName() { return "<Custom>"; }

            public override string asString(double value)
            {
                // For example, value 2 with scale 0.001 and decimals 3 gives "0.002"; the unit, if
                // set, is added after one space.
                var val = (value * scale).ToString("F" + decimals);
                if (!string.IsNullOrEmpty(unit))
                    val += " " + unit;
                return val;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDouble("Scale", "scale");
                dgc.addString("Unit", "unit");
                dgc.addInt("Decimals", "decimals");
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeString(ref unit, "Unit");
                ser.SerializeDouble(ref scale, "Scale");
                ser.SerializeInt(ref decimals, "Decimals");
            }
        }

        class XYUnitFormat : Format
        {
            public override string asString(double value) { return value.FormatWithXYUnit(true); }
            internal override string getName() { return "<Easting/Northing>"; }
        }

        class SpeedUnitFormat : Format
        {
            public override string asString(double value) { return value.FormatWithSpeedUnit(); }
            internal override string getName() { return "<Speed>"; }
        }

        class KPUnitFormat : Format
        {
            public override string asString(double value) { return value.FormatWithKPUnit(); }
            internal override string getName() { return "<Runline measure>"; }
        }
        class LatUnitFormat : Format
        {
            public override string asString(double value) { return value.FormatWithLatUnit(); }
            internal override string getName() { return "<Latitude>"; }
        }
        class LonUnitFormat : Format
        {
            public override string asString(double value) { return value.FormatWithLonUnit(); }
            internal override string getName() { return "<Longitude>"; }
        }

        #endregion

        /// <summary>
        /// The instance and static forms return the same type name, "Formatter".
        /// </summary>
        public string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "Formatter"; }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        { }
    }
}
