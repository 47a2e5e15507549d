/*
 * Contract for filling a property editor. A host receives an IPropertyList in getProperties and
 * calls its methods once per property. Each method binds a label to a caller variable passed by
 * ref, along with an enabled flag, and returns a typed property object. Double, Int and Slider
 * also take a scale and unit, and Slider takes a min and max as well.
 */
using Alvetro.Utils.AboutBox;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Linq.Expressions;

namespace PropertyView
{
    public delegate void PropertyChangedHandler();

    public interface IPropertyList
    {
        /// <summary>
        /// Because values arrive by ref, an implementation can read or write the caller's variable
        /// only during the call; C# does not let it store the reference.
        /// </summary>
        PropertyString String(string label, ref string s, bool enabled);
        PropertyDouble Double(string label, ref double d, double scale, string unit, bool enabled);
        PropertyInt Int(string label, ref int i, double scale, string unit, bool enabled);
        PropertyCheck Bool(string label, ref bool b, bool enabled);
        PropertyCombo Combo(string label, ref int n, bool enabled);
        PropertyColor Color(string label, ref int c, bool enabled);
        PropertySlider Slider(string label, ref double d, double scale, string unit, double min, double max, bool enabled);
        void Category(string label);
    }

    public interface IPropertyHost
    {
        void getProperties(IPropertyList v);
    }
}
