using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>The forms of the rows that hosts call with other kinds of values or more arguments.</summary>
    public partial class AutoControl
    {
        internal const string AreaUnit = "m²";

        public partial class Handler
        {
            /// <summary>A whole number read through get and written through set.</summary>
            public void Int(string caption, Func<int> get, Action<int> set, string unit = "", double step = 1, string error = null, bool enabled = true)
            {
                int i = get(), shown = i;
                Int(caption, ref i, unit, (int)step, error, enabled);
                if (i != shown)
                    set(i);
            }

            /// <summary>A text read through getValue and written through setValue (wideLabel: the caption takes the row's width; not needed here).</summary>
            public void String(string caption, Func<string> getValue, Action<string> setValue, string validationResult = null, bool enabled = true, bool wideLabel = false)
            {
                string text = getValue(), shown = text;
                String(caption, ref text, validationResult, enabled);
                if (text != shown)
                    setValue(text);
            }

            /// <summary>A number read through get and written through set.</summary>
            public void Double(string caption, Func<double> get, Action<double> set, string unit = "", double scale = 1, string error = null, bool enabled = true)
            {
                Through(get, set, (ref double d) => Double(caption, ref d, unit, scale, error, enabled));
            }

            /// <summary>A vertical distance in metres read through get and written through set.</summary>
            public void DoubleWithZUnit(string caption, Func<double> get, Action<double> set, double scale = 1, string error = null, bool enabled = true)
            {
                Through(get, set, (ref double d) => DoubleWithZUnit(caption, ref d, scale, error, enabled));
            }

            /// <summary>A horizontal distance in metres read through get and written through set.</summary>
            public void DoubleWithXYUnit(string caption, Func<double> get, Action<double> set, double scale = 1, string error = null, bool enabled = true)
            {
                Through(get, set, (ref double d) => DoubleWithXYUnit(caption, ref d, scale, error, enabled));
            }

            /// <summary>An area held in square metres.</summary>
            public Row DoubleWithAreaUnit(string caption, ref double value_m2, string error = null, bool enabled = true, int precision = -1)
            {
                return Double(caption, ref value_m2, AreaUnit, 1, error, enabled, precision);
            }

            /// <summary>A volume held in cubic metres.</summary>
            public Row DoubleWithVolumeUnit(string caption, ref double value_m3, string error = null, bool enabled = true, int precision = -1)
            {
                return Double(caption, ref value_m3, VolumeUnit, 1, error, enabled, precision);
            }

            /// <summary>
            /// A horizontal distance in metres with a button after it; onClick gets the button's index (0).
            /// modifyBeforeSend: the value stays editable while the button is there to fetch it.
            /// </summary>
            public void DoubleButtonXYUnit(string caption, ref double value_m, string button, Action<int> onClick, string error = null, bool enabled = true, bool modifyBeforeSend = false)
            {
                DoubleButton(caption, ref value_m, XYUnit, XYScale, button, onClick, error, enabled);
            }

            /// <summary>A slider over whole numbers.</summary>
            public void Slider(string caption, ref int value, double min, double max, bool logarithmic = false, bool enabled = true)
            {
                double d = value;
                Slider(caption, ref d, min, max, logarithmic, enabled, "", 0);
                value = (int)Math.Round(d);
            }

            public void Slider(string caption, ref float value, double min, double max, bool logarithmic, bool enabled = true)
            {
                double d = value;
                Slider(caption, ref d, min, max, logarithmic, enabled);
                value = (float)d;
            }

            /// <summary>A choice among an enum's values, shown by their friendly names when friendlyNames.</summary>
            public void Combo<T>(string caption, ref T value, bool friendlyNames, bool wantsUndoState, string error, bool enabled = true) where T : struct, Enum
            {
                T[] items = (T[])Enum.GetValues(typeof(T));
                Combo(caption, ref value, items, friendlyNames ? (Func<T, string>)(x => ((Enum)(object)x).FriendlyName()) : null, false, error, enabled, wantsUndoState);
            }

            /// <summary>A choice among options (shown by their text) as radio buttons.</summary>
            public void Radio<T>(string caption, ref T value, IEnumerable<T> options, bool horizontal = false, bool enabled = true)
            {
                List<T> list = options.ToList();
                int i = list.IndexOf(value);
                Radio(caption, ref i, list.Select(o => o?.ToString() ?? ""), horizontal, enabled);
                if (i >= 0 && i < list.Count)
                    value = list[i];
            }

            /// <summary>A number shown with signif decimals; useGui false shows it without letting the user edit it.</summary>
            public Row Double(string caption, ref double value, bool useGui, int signif)
            {
                return Double(caption, ref value, "", 1, null, useGui, signif);
            }

            /// <summary>A text checked by nameValidator (its error, null when the text is good).</summary>
            public Row String(string caption, ref string value, Func<string, string> nameValidator)
            {
                return String(caption, ref value, null, true, nameValidator);
            }

            /// <summary>A button; icon names the theme image shown on it.</summary>
            public void Button(string caption, Action onClick, bool fullWidth, bool enabled, string icon)
            {
                Button(caption, onClick, fullWidth, enabled);
            }

            public void StringButtonsReadOnly(string caption, string[] buttons, Func<string> text, Action<int> onClick, Func<string> saveKey, Action<string> load, Func<string> error, bool enabled)
            {
                StringButtonsReadOnly(caption, buttons, text, onClick, saveKey, load, error);
                now[now.Count - 1].Enabled = enabled;
            }

            /// <summary>A switch read through get and written through set.</summary>
            public void Check2(string caption, Func<bool> get, Action<bool> set, bool enabled, bool visible = true)
            {
                bool b = get(), shown = b;
                Check2(caption, ref b, enabled, visible);
                if (b != shown)
                    set(b);
            }
        }
    }
}
