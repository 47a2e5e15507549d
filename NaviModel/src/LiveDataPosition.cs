/*
 * Binds a 3D position to live data by keeping three independently linkable doubles for easting,
 * northing and depth, and exposes that binding to two editing surfaces. LinkedPosition holds the
 * links, builds the display text, serializes each component, and relinks all three at once when
 * the user picks a vector live-data source. LinkedPositionEditor puts a position into a dynamic
 * property grid as an expandable row whose children edit the three components. The extension
 * methods add that row to a grid, serialize through ESerializer, and draw a label, textbox and
 * "..." button in an AutoControl form followed by the three component rows.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Drawing.Design;
using SelroNor;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class LinkedPosition
    {
        public EVector3D val { get { return new EVector3D(_linkedX.val, _linkedY.val, _linkedZ.val); } }
        public double X { get { return _linkedX.val; } set { _linkedX.val = value; } }
        public double Y { get { return _linkedY.val; } set { _linkedY.val = value; } }
        public double Z { get { return _linkedZ.val; } set { _linkedZ.val = value; } }
        /// <summary>
        /// True only when all three components have a value, so a position with a missing depth
        /// counts as having no value.
        /// </summary>
        public bool HasValue => _linkedX.HasValue && _linkedY.HasValue && _linkedZ.HasValue;

        private LinkedDouble _linkedX = new LinkedDouble();
        private LinkedDouble _linkedY = new LinkedDouble();
        private LinkedDouble _linkedZ = new LinkedDouble();
        public LinkedPosition() { }
        public LinkedPosition(ENMSelectable dataProvider, string dataName = "Position") { setLink(dataProvider, dataName); }
        
        /// <summary>
        /// True as soon as any one component is linked, unlike HasValue, which needs all three.
        /// </summary>
        public bool isLinked() { return _linkedX.IsLinked || _linkedY.IsLinked || _linkedZ.IsLinked; }

        /// <summary>
        /// All three components must share the same provider and the same data name; linking only Z
        /// elsewhere, as SetLinkedZ does, makes this false unless the names happen to match.
        /// </summary>
        public bool IsSameLink() { return (_linkedX.Provider == _linkedY.Provider) && (_linkedX.Provider == _linkedZ.Provider) && ((_linkedX.Dataname == _linkedY.Dataname) && (_linkedX.Dataname == _linkedZ.Dataname)); }

        /// <summary>
        /// Prefers the link description and falls back to the formatted coordinates only when
        /// getLinkString returns null, which can only happen on the same-link path.
        /// </summary>
        internal string getDisplayString()
        {
            var linkstr = getLinkString();
            if (linkstr != null) return linkstr;
            return EUtil.FormatWithXYZUnit(val, true) ?? string.Empty;
        }
        /// <summary>
        /// When all components share one link, X's link text stands for the whole position, with "-
        /// Easting" removed so it does not name a single axis; otherwise the three component texts
        /// are joined with " ; ".
        /// </summary>
        private string getLinkString()
        {
            if (IsSameLink())
                return _linkedX.getLinkString()?.Replace("- Easting", "");
            return $"{_linkedX} ; {_linkedY} ; {_linkedZ}";
        }
        /// <summary>
        /// Both accessors return null for mixed links, so callers get one source only when all
        /// three components agree.
        /// </summary>
        public ENMSelectable GetPositionProvider => IsSameLink() ? _linkedX.Provider : null;
        public string GetPositionDataname => IsSameLink() ? _linkedX.Dataname : null;
        /// <summary>
        /// Available _dataName
        ///     LinkedPosition
        ///         - Position
        ///     LinkedDepthPosition
        ///         - Depth
        /// </summary>
        /// <param name="dataProvider"></param>
        /// <param name="dataName"></param>
        public void setLink(ENMSelectable dataProvider, string dataName) { _linkedX.setLink(dataProvider, dataName, LinkedDouble.PositionPart.Easting); _linkedY.setLink(dataProvider, dataName, LinkedDouble.PositionPart.Northing); _linkedZ.setLink(dataProvider, dataName, LinkedDouble.PositionPart.Depth); }

        /// <summary>
        /// Copies the link of each of p's components onto the matching component here, X to X, Y to
        /// Y and Z to Z.
        /// </summary>
        public void setLink(LinkedPosition p)
        {
            p.getLink(out var X, out var Y, out var Z);
            _linkedX.setLink(X);
            _linkedY.setLink(Y);
            _linkedZ.setLink(Z);
        }
        public void SetLinkedZ(ENMSelectable dataProvider, string dataName = "Depth") { _linkedZ.setLink(dataProvider, dataName); }
        /// <summary>
        /// Hands out the component fields themselves, not rebuilt objects; the grid editor and the
        /// form drawer bind directly to what is returned.
        /// </summary>
        public void getLink(out LinkedDouble X, out LinkedDouble Y, out LinkedDouble Z)
        {
            X = _linkedX;
            Y = _linkedY;
            Z = _linkedZ;
        }
        
        /// <summary>
        /// Each component is written or read under its own key with the matching default
        /// coordinate, so a missing key falls back to that part of defaultValue.
        /// </summary>
        public void doSerialize(ESerializer ser, string name, EVector3D defaultValue)
        {
            ser.LinkedDouble(_linkedX, name + ".X|Easting|E", defaultValue.X);
            ser.LinkedDouble(_linkedY, name + ".Y|Northing|N", defaultValue.Y);
            ser.LinkedDouble(_linkedZ, name + ".Z|Depth|DEPTH", defaultValue.Z);

            // Files older than 4.5 stored bare data names. They are rewritten to the "Position."
            // form, so "4.4" is migrated while "4.5" and unparsable versions are left alone.
            if (ser.IsLoading() && System.Version.TryParse(ser.m_sVersion, out Version output) && output < new Version(4, 5))
            {
                if (_linkedX.Dataname == "Easting")
                    _linkedX.setLink(_linkedX.Provider, "Position.Easting");
                if (_linkedY.Dataname == "Northing")
                    _linkedY.setLink(_linkedY.Provider, "Position.Northing");
                if (_linkedZ.Dataname == "Depth")
                    _linkedZ.setLink(_linkedZ.Provider, "Position.Depth");
            }
        }

        /// <summary>
        /// Opens the live-data picker filtered to EVector3D sources; a null result means nothing
        /// was chosen and the current links stay unchanged.
        /// </summary>
        internal bool onClick()
        {
            var ret = GlobalSingleton.LiveDataHandler.SelectLiveDataType(new List<Type>() { typeof(EVector3D) });
            if (ret == null)
                return false;

            // A single chosen source replaces the links of all three components, which makes
            // IsSameLink true again.
            setLink(ret.DataProvider as ENMSelectable, ret.DataName);
            return true;
        }
    }
    /// <summary>
    /// Property-grid entry for a LinkedPosition: the row opens the source picker modally and
    /// expands into three child rows built fresh by val.
    /// </summary>
    public class LinkedPositionEditor : dynamicEntry
    {
        /// <summary>
        /// The grid calls EditValue when the "..." button is pressed; it runs the picker and
        /// returns the new display text as the cell value.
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
                onClick.Invoke();
                return getDisplayValue.Invoke();
            }
        }
        public Editor editor;
        private string unit;
        private bool _xyzUnit = false;
        /// <summary>
        /// Starts as an empty position so the editor still works when the caller passes null.
        /// </summary>
        LinkedPosition lp = new LinkedPosition();
        /// <summary>
        /// lp is taken by ref but only read; the editor keeps the caller's instance, so edits
        /// through the grid change that object.
        /// </summary>
        public LinkedPositionEditor(string Name, ref LinkedPosition lp, string unit,  string description, bool xyzUnit)
            : base(Name, null, description)
        {
            _xyzUnit = xyzUnit;
            editor = new Editor();
            editor.getDisplayValue = getDisplayString;
            editor.onClick = onClick;
            if (lp != null)
                this.lp = lp;
            this.unit = unit;
        }
        private string getDisplayString()
        {
            return lp.getDisplayString();
        }
        private void onClick()
        {
            // onChanged fires only when the picker returned a source, so cancelling does not
            // report a change.
            if (lp.onClick())
                if (onChanged != null)
                    onChanged();
        }
        public override object GetEditor(System.Type editorBaseType)
        {
            return editor;
        }

        /// <summary>
        /// Builds a new child grid on every read of val, binding each child row to the component
        /// from getLink and forwarding its change event to this entry.
        /// </summary>
        private dynamicGridContent GetDGC()
        {
            lp.getLink(out LinkedDouble x, out LinkedDouble y, out LinkedDouble z);

            var dgc = new dynamicGridContent();
            // With xyzUnit, easting and northing use the horizontal unit and depth the vertical
            // unit; otherwise all three show the one unit string given to the constructor.
            if (_xyzUnit)
            {
                dgc.addDoubleLiveDataLinkedWithXYUnit("Easting", x, 1, "").onChanged = () => onChanged?.Invoke();
                dgc.addDoubleLiveDataLinkedWithXYUnit("Northing", y, 1, "").onChanged = () => onChanged?.Invoke();
                dgc.addDoubleLiveDataLinkedWithZUnit("Depth", z, 1, "").onChanged = () => onChanged?.Invoke();
            }
            else
            {
                dgc.addDoubleLiveDataLinked("Easting", x, this.unit, "").onChanged = () => onChanged?.Invoke();
                dgc.addDoubleLiveDataLinked("Northing", y, this.unit, "").onChanged = () => onChanged?.Invoke();
                dgc.addDoubleLiveDataLinked("Depth", z, this.unit, "").onChanged = () => onChanged?.Invoke();
            }
            // Makes the collapsed row show the same text as the modal editor returns.
            dgc.OverrideToString = lp.getDisplayString();

            return dgc;
        }

        public override object val
        {
            get
            {
                // The setter ignores assignments because every edit goes through the child rows or
                // the picker.
                return GetDGC();
            }
            set
            {
            }
        }
    }
    public static class LinkedPositionExtensions
    {
        #region LinkedPosition
        /// <summary>
        /// Uses a fixed unit string; the ExpandableObjectConverter is what lets the grid unfold the
        /// content returned by val.
        /// </summary>
        public static LinkedPositionEditor addVectorLiveDataLinked(this dynamicGridContent dgc, string name, ref LinkedPosition d, string unit, string desc)
        {
            var de = new LinkedPositionEditor(name, ref d, unit, desc, false);
            de.TypeConverter = new System.ComponentModel.ExpandableObjectConverter();
            dgc.add(de);
            return de;
        }
        /// <summary>
        /// Passes an empty unit because the xyz-unit mode picks the units per axis.
        /// </summary>
        public static LinkedPositionEditor addLinkedPositionWithXYZUnit(this dynamicGridContent dgc, string name, ref LinkedPosition d, string desc = "")
        {
            var de = new LinkedPositionEditor(name, ref d, "", desc, true);
            de.TypeConverter = new System.ComponentModel.ExpandableObjectConverter();
            dgc.add(de);
            return de;
        }
        public static void LinkedPosition(this ESerializer ser, LinkedPosition d, string name, EVector3D dDefaultValue = null)
        {
            // A null default becomes a default-constructed EVector3D so doSerialize can always
            // read X, Y and Z from it.
            d.doSerialize(ser, name, dDefaultValue ?? new EVector3D());
        }

        //Allow LinkedPosition to be drawn in property handler with v.LinkedPosition("xyz", LinkedPositionParameter)
        public static void LinkedPosition(this SelroNor.AutoControl.Handler v, string name, LinkedPosition p, bool enabled = true)
        {
            switch (v.action)
            {
                case (exposeaction.construct):
                    {
                        // Lays out label, textbox and button left to right on one row. For
                        // example, with clientw 300, margin 5 and a "..." text width of 20, the
                        // button is 25 wide and spans 270 to 295, and the textbox ends at 265.
                        string cap = v.textFromName(name);
                        int offset = v.f.skin.textBoxBackgroundMargin;
                        v.y += offset;
                        
                        var text = "...";
                        var buttonWidth = v.getTextWidth(text) + v.f.skin.margin;
                        
                        int labelStart = v.f.skin.margin;
                        int labelEnd = labelStart + v.getNameSize(cap);
                        int textboxStart = labelEnd + v.f.skin.distance + offset;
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

                        var b = new System.Windows.Forms.Button();
                        // The picker result is discarded here, and the textbox text only changes
                        // on the next configtoview pass.
                        b.Click += (sender, e) => { var _ = p.onClick(); };
                        b.Text = text;
                        // The button is raised by the textbox margin and given the textbox height
                        // so both line up.
                        b.Location = new System.Drawing.Point(buttonStart, v.y - offset);
                        b.Width = buttonEnd - buttonStart;
                        b.Height = v.textboxh;
                        b.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
                        v.f.Controls.Add(tb);
                        v.f.Controls.Add(l);
                        v.f.Controls.Add(b);
                        v.addControl(v.idFromName(name) + "label", l);
                        v.addControl(v.idFromName(name) + "tb", tb);
                        v.addControl(v.idFromName(name) + "b", b);
                        // Moves the layout cursor below the row so the component rows that follow
                        // do not overlap it.
                        v.y += tb.Height + v.f.skin.distance + offset;
                    }
                    break;

                case (exposeaction.configtoview):
                    {
                        var l = v.getControl(v.idFromName(name) + "label") as System.Windows.Forms.Label;
                        var tb = v.getControl(v.idFromName(name) + "tb") as System.Windows.Forms.TextBox;
                        var b = v.getControl(v.idFromName(name) + "b") as System.Windows.Forms.Button;

                        if ((l != null) && (tb != null) && (b != null))
                        {
                            // Skips refreshing a focused textbox so text the user is typing is not
                            // overwritten.
                            if (!tb.Focused)
                            {
                                l.Text = v.textFromName(name);
                                tb.Text = p.getDisplayString();
                                tb.ReadOnly = !enabled;
                                tb.ForeColor = enabled ? v.f.skin.valueTextColor : v.f.skin.valueTextColorDisabled;
                                tb.TabStop = enabled;
                            }
                            v.setEnabled(b, enabled);
                        }
                    }
                    break;
                case exposeaction.viewtoconfig: break;
                default: break;
            }
            // Runs after the switch for every action, so the three component rows are constructed,
            // refreshed and read back together with the main row.
            p.getLink(out LinkedDouble x, out LinkedDouble y, out LinkedDouble z);
            v.LinkedDouble("       Easting|E" + name, x, enabled);
            v.LinkedDouble("       Northing|N" + name, y, enabled);
            v.LinkedDouble("       Depth|Z" + name, z, enabled);
        }
        #endregion
    }
}
