/*
 * Holds the settings of one clock view and owns its ClockWindow. The constructor creates that
 * window with this node as owner, so the form can read UTC and TextColor. Property edits and
 * serialization go through this node.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Drawing;
using Alvetro.Utils;
using Alvetro.Common.Model;


namespace NaviModel
{
    public class ClockWindowNode : ENMSelectable
    {
        /// <summary>
        /// Is displayed in a docking window
        /// </summary>
        readonly ClockWindow _form;
        public bool UTC = false;
        public Color TextColor = SystemColors.ControlText;

        public ClockWindowNode()
        {
            EModel.Name = "Clock";
            _form = new ClockWindow(this);
        }

        public override EDockForm getForm()
        {
            return _form;
        }

        /// <summary>
        /// Property or element name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "ClockWindowNode"; }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("UTC", "UTC", "Use UTC time instead of local time");
            dgc.addColor("Color", "TextColor", "Color of the text");
        }
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
            // Queues one font refit in the form, so a changed UTC underline or text color shows on
            // its next paint.
            _form.resized++; ;
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The keys are "utc" and "color", with local time and the system control text color as
            // defaults.
            ser.SerializeBool(ref UTC, "utc", false);
            ser.SerializeColor(ref TextColor, "color", SystemColors.ControlText);
        }
    }
}
