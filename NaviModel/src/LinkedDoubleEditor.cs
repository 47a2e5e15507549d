/*
 * Lets a LinkedDouble, a number that can instead be linked to a live data value, be shown and
 * edited in the property grid and in AutoControl forms, and serialized. The
 * addDoubleLiveDataLinked* extensions wrap it in a LinkedDoubleEditor, whose modal editor opens
 * the numeric live data picker and whose val shows either the link or the number with unit and
 * scale. The AutoControl handler builds a label, text box and "..." button on construct and
 * refreshes them on configtoview. On viewtoconfig it changes nothing, so in these forms the value
 * changes only through the button's link. Serialization is handed straight to the LinkedDouble.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using static Alvetro.AlvetroLock;
using NaviModel;
using Alvetro.SVProfiles;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public static class LinkedDoubleExtensions
    {
        #region ColorMaker
        public static LinkedDoubleEditor addDoubleLiveDataLinked(this dynamicGridContent dgc, string name, LinkedDouble d, string unit, string desc = "")
        {
            var de = new LinkedDoubleEditor(name, d, unit, 1, desc);
            dgc.add(de);
            return de;
        }
        /// <summary>
        /// The display scale is the XY unit's scale times scale2meter. With the default of 1 the
        /// value is scaled by the XY unit alone.
        /// </summary>
        public static LinkedDoubleEditor addDoubleLiveDataLinkedWithXYUnit(this dynamicGridContent dgc, string name, LinkedDouble d, double scale2meter = 1, string desc = "")
        {
            var de = new LinkedDoubleEditor(name, d, GlobalUnitScheme.GetXYUnitShortName(), GlobalUnitScheme.GetXYUnitScale()*scale2meter, desc);
            dgc.add(de);
            return de;
        }
        public static LinkedDoubleEditor addDoubleLiveDataLinkedWithZUnit(this dynamicGridContent dgc, string name, LinkedDouble d, double scale2meter = 1, string desc = "")
        {
            var de = new LinkedDoubleEditor(name, d, GlobalUnitScheme.GetZUnitShortName(), GlobalUnitScheme.GetZUnitScale()*scale2meter, desc);
            dgc.add(de);
            return de;
        }
        public static void LinkedDouble(this AutoControl.Handler v, string name, LinkedDouble d, bool enabled = true)
        {
            switch (v.action)
            {
                default:
                case exposeaction.clicked: break;
                case exposeaction.construct:
                    {
                        string cap = v.textFromName(name);
                        // Offset is the text box background margin. y moves down by it before the
                        // row and again after it, so the background is not clipped.
                        int offset = v.f.skin.textBoxBackgroundMargin;
                        v.y += offset;

                        var text = "...";
                        // The button is just wide enough for "..." plus one margin.
                        var buttonWidth = v.getTextWidth(text) + v.f.skin.margin;

                        int labelStart = v.f.skin.margin;
                        int labelEnd = labelStart + v.getNameSize(cap);
                        int textboxStart = labelEnd + v.f.skin.distance + offset;
                        // Layout from the right edge: the button ends one margin before clientw,
                        // and the text box ends one margin before the button. With clientw 300,
                        // margin 4 and buttonWidth 20, the button spans 276 to 296 and the text
                        // box ends at 272.
                        int textboxEnd = v.clientw - v.f.skin.margin - buttonWidth - v.f.skin.margin;
                        int buttonStart = v.clientw - v.f.skin.margin - buttonWidth;
                        int buttonEnd = v.clientw - v.f.skin.margin;

                        var l = v.newLabel();
                        l.Text = cap;
                        l.Location = new System.Drawing.Point(labelStart, v.y);
                        l.Width = labelEnd - labelStart;
                        var tb = v.newTextBox();
                        tb.Width = textboxEnd - textboxStart;
                        tb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;

                        tb.Location = new System.Drawing.Point(textboxStart, v.y);

                        // Only double live values are offered. A null pick leaves the existing
                        // link unchanged.
                        var b = new AutoControl.Handler.LiveDataButton(GlobalSingleton.LiveDataHandler, (o, n)=>
                        {
                            if (n != null)
                                d.setLink(n.DataProvider as ENMSelectable, n.DataName);
                        }, null, new List<Type>() { typeof(double) });
                        b.Text = text;
                        // Raised by offset so the button's top lines up with the text box
                        // background rather than its text.
                        b.Location = new System.Drawing.Point(buttonStart, v.y - offset);
                        b.Width = buttonEnd - buttonStart;
                        b.Height = v.textboxh;
                        b.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;

                        v.f.Controls.Add(tb);
                        v.f.Controls.Add(l);
                        v.f.Controls.Add(b);
                        // The keys are the control id plus "label", "tb" and "b". configtoview
                        // finds the controls again by these keys, so the suffixes must match
                        // there.
                        v.addControl(v.idFromName(name) + "label", l);
                        v.addControl(v.idFromName(name) + "tb", tb);
                        v.addControl(v.idFromName(name) + "b", b);
                        v.y += tb.Height + v.f.skin.distance + offset;
                        break;
                    }
                case exposeaction.configtoview:
                    {
                        var l = v.getControl(v.idFromName(name) + "label") as System.Windows.Forms.Label;
                        var tb = v.getControl(v.idFromName(name) + "tb") as System.Windows.Forms.TextBox;
                        var b = v.getControl(v.idFromName(name) + "b") as System.Windows.Forms.Button;

                        if ((l != null) && (tb != null) && (b != null))
                        {
                            // Skipped while the text box has focus, so that the periodic refresh
                            // does not overwrite text being typed. The button's enabled state is
                            // still updated.
                            if (!tb.Focused)
                            {
                                l.Text = v.textFromName(name);
                                tb.Text = d.ToString();
                                tb.ReadOnly = !enabled;
                                tb.ForeColor = enabled ? v.f.skin.valueTextColor : v.f.skin.valueTextColorDisabled;
                                tb.TabStop = enabled;
                            }
                            v.setEnabled(b, enabled);
                        }
                        break;
                    }
                case exposeaction.viewtoconfig:
                    break;
            }
        }

        public static void LinkedDouble(this ESerializer ser, LinkedDouble d, string name, double dDefaultValue = 0)
        {
            d.doSerialize(ser, name, dDefaultValue);
        }

        #endregion
    }
    public class LinkedDoubleEditor : dynamicEntry
    {
        /// <summary>
        /// Modal style makes the property grid show an edit button. EditValue ignores the incoming
        /// value, runs onClick and returns the current display string.
        /// </summary>
        public class Editor : System.Drawing.Design.UITypeEditor
        {
            public Action onClick;
            public Func<string> getDisplayValue;
            public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.Modal;
            }

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                this.onClick();
                return this.getDisplayValue();
            }
        }
        public Editor editor;
        LinkedDouble ld;
        string unit;
        double scale;

        public LinkedDoubleEditor(string Name, LinkedDouble ld, string unit, double scale, string description)
            : base(Name, null, description)
        {
            editor = new Editor();
            editor.getDisplayValue = getDisplayString;
            editor.onClick = onClick;
            this.ld = ld;
            this.unit = unit;
            this.scale = scale;
        }
        /// <summary>
        /// A link takes precedence: when getLinkString gives a string, it is shown in place of the
        /// number. Otherwise the value is formatted with the unit and scale.
        /// </summary>
        private string getDisplayString()
        {
            var linkstr = ld.getLinkString();
            if (linkstr != null) return linkstr;
            return EUtil.Format(ld.val, unit, scale);
        }
        public override object GetEditor(System.Type editorBaseType)
        {
            return editor;
        }
        public override object val
        {
            get
            {
                return getDisplayString();
            }
            set
            {
                // A null or empty string sets the value to 0. Other text is parsed with the scale,
                // and text that does not parse leaves the value unchanged and raises no onChanged.
                var strVal = value as string;
                if (string.IsNullOrEmpty(strVal))
                {
                    ld.val = 0.0;
                    if (onChanged != null)
                        onChanged();
                }
                else
                {
                    double v = 0.0;
                    if (EUtil.Parse(strVal, ref v, scale))
                    {
                        ld.val = v;
                        if (onChanged != null)
                            onChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the numeric live data picker. Cancelling returns without change; a pick links the
        /// LinkedDouble to the chosen provider and name, then raises onChanged.
        /// </summary>
        private void onClick()
        {
            var ret = GlobalSingleton.LiveDataHandler.SelectNumericDataType(null);
            if (ret == null)
                return;

            ld.setLink(ret.DataProvider as ENMSelectable, ret.DataName);
            if (onChanged != null)
                onChanged();
        }
        
    }
}
