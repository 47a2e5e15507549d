using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SelroNor
{
    /// <summary>More forms of the rows: values read through get and written through set, and the named flags 019's hosts pass.</summary>
    public partial class AutoControl
    {
        /// <summary>Writes the rows the host shows as text into stream: a line per row, "caption: value" (titles alone), buttons left out.</summary>
        public static void save(AutoForm.Host host, Stream stream)
        {
            using (var c = new AutoControl(host))
            using (var w = new StreamWriter(stream))
                foreach (Line r in c.rows.Where(r => r.Visible && r.Kind != RowKind.Separator && r.Kind != RowKind.Button && r.Kind != RowKind.Buttons))
                    w.WriteLine(r.Kind == RowKind.Section || r.Kind == RowKind.Header ? r.Caption : r.Caption + ": " + ShownValue(r));
        }

        private static string ShownValue(Line r)
        {
            switch (r.Kind)
            {
                case RowKind.Combo:
                    int i = Array.IndexOf(r.Items, r.Value);
                    return i >= 0 ? r.ItemTexts[i] : "";
                case RowKind.Radio:
                    return (int)r.Value >= 0 && (int)r.Value < r.ButtonLabels.Length ? r.ButtonLabels[(int)r.Value] : "";
                default:
                    return r.Text ?? Convert.ToString(r.Value, CultureInfo.InvariantCulture);
            }
        }

        public partial class Handler
        {
            /// <summary>A choice among texts read through get and written through set; editable also takes typed text.</summary>
            public void Combo(string caption, Func<string> get, Action<string> set, IEnumerable<string> items, bool editable = false)
            {
                string s = get(), shown = s;
                Combo(caption, ref s, items, null, editable);
                if (s != shown)
                    set(s);
            }

            /// <summary>A slider read through get and written through set (step, the slider's step, -1 for none, is not kept).</summary>
            public void Slider(string caption, Func<double> get, Action<double> set, double min, double max, bool logarithmic = false, bool enabled = true, string unit = "", int decimals = -1, double step = -1)
            {
                Through(get, set, (ref double d) => Slider(caption, ref d, min, max, logarithmic, enabled, unit, decimals));
            }

            /// <summary>A slider over the whole numbers 0..100.</summary>
            public void Slider(string caption, ref int value)
            {
                Slider(caption, ref value, 0, 100);
            }

            /// <summary>A slider showing sigdec decimals.</summary>
            public void Slider(string caption, ref double value, double min, double max, int sigdec)
            {
                Slider(caption, ref value, min, max, false, true, "", sigdec);
            }

            /// <summary>A choice among an enum's values, shown by their friendly names when friendlyNames.</summary>
            public void Combo<T>(string caption, ref T value, bool friendlyNames, bool wantsUndoState) where T : struct, Enum
            {
                Combo(caption, ref value, friendlyNames, wantsUndoState, null);
            }

            /// <summary>Option buttons, one per option; keys name the options where the choice is kept (the index is what is kept here).</summary>
            public void Radio(string caption, ref int index, IEnumerable<string> options, string[] keys, bool horizontal = false)
            {
                Radio(caption, ref index, options, horizontal);
            }

            /// <summary>Option buttons for the values of an enum, read through get and written through set.</summary>
            public void RadioEnum<T>(string caption, Func<T> get, Action<T> set, bool horizontal = false) where T : struct, Enum
            {
                T value = get(), shown = value;
                RadioEnum(caption, ref value, horizontal);
                if (!value.Equals(shown))
                    set(value);
            }

            /// <summary>A number that may be unset: an empty text stands for null.</summary>
            public Row Double(string caption, ref double? value, string unit = "")
            {
                Line r = TextRow(Titled(caption, unit), true, false, true, null, text => text.Trim() == "" ? ((string)null, (object)null) : ParseDouble(text, 1));
                if (r.Dirty)
                {
                    value = (double?)r.Pending;
                    Stored(r);
                }
                r.Text = value.HasValue ? FormatDouble(value.Value, -1) : "";
                return Attach(r);
            }

            /// <summary>A number in unit; setAtt adds parts after it.</summary>
            public Row Double(string caption, ref double value, string unit, bool enabled, Action<Row> setAtt)
            {
                return Double(caption, ref value, unit, 1, null, enabled, -1, setAtt);
            }

            /// <summary>A horizontal distance in metres; setAtt adds parts after it.</summary>
            public Row JekDoubleXY(string caption, ref double value_m, bool enabled, Action<Row> setAtt)
            {
                return Double(caption, ref value_m, XYUnit, XYScale, null, enabled, -1, setAtt);
            }

            /// <summary>A horizontal distance in metres, shown without letting the user edit it when readOnly.</summary>
            public void JekDoubleXY(string caption, ref double value_m, bool readOnly)
            {
                JekDoubleXY(caption, ref value_m);
                now[now.Count - 1].ReadOnly = readOnly;
            }

            /// <summary>A horizontal distance in metres (tooltip is not shown).</summary>
            public void JekDoubleXY(string caption, ref double value_m, string error, bool enabled, int precision, string tooltip)
            {
                JekDoubleXY(caption, ref value_m, error, enabled, precision);
            }

            /// <summary>A vertical distance in metres, shown without letting the user edit it when readOnly.</summary>
            public void DoubleWithZUnit(string caption, ref double value_m, bool readOnly)
            {
                DoubleWithZUnit(caption, ref value_m);
                now[now.Count - 1].ReadOnly = readOnly;
            }

            /// <summary>A speed in metres per second (value * scale).</summary>
            public void DoubleWithSpeedUnit(string caption, ref double value_mps, double scale, string error = null, bool enabled = true)
            {
                Double(caption, ref value_mps, SpeedUnit, scale, error, enabled);
            }

            /// <summary>A text; expanded rows are shown (rows here always take the panel's width).</summary>
            public void String(string caption, ref string value, bool expanded)
            {
                String(caption, ref value);
            }

            /// <summary>A number in unit; expanded as with String.</summary>
            public void Double(string caption, ref double value, string unit, bool expanded)
            {
                Double(caption, ref value, unit);
            }

            /// <summary>A travel time in seconds; expanded as with String.</summary>
            public void DoubleWithTravelTimeUnit(string caption, ref double value_s, bool expanded)
            {
                DoubleWithTravelTimeUnit(caption, ref value_s);
            }

            /// <summary>A text from getString shown read-only with buttons (buttonClicked gets the index); the save key is not kept.</summary>
            public void StringButtonsReadOnly(string caption, string[] buttons, Func<string> getString, Action<int> buttonClicked, Func<string> getSaveString, Action<string> setSaveString)
            {
                StringButtonsReadOnly(caption, buttons, getString, buttonClicked, getSaveString, setSaveString, null);
            }

            /// <summary>A text read through get and written through set, with one button after it.</summary>
            public void StringButton(string caption, Func<string> get, Action<string> set, string button, Action onClick, bool enabled = true)
            {
                string s = get(), shown = s;
                StringButton(caption, ref s, button, onClick, enabled);
                if (s != shown)
                    set(s);
            }

            /// <summary>A file path read through get and written through set, picked with filter (wideLabel: the caption takes the row's width; not needed here).</summary>
            public void File(Func<string> get, Action<string> set, string caption, string filter, bool wideLabel = false)
            {
                string path = get(), shown = path;
                File(caption, ref path, filter);
                if (path != shown)
                    set(path);
            }
        }
    }
}
