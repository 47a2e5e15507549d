/*
 * A WinForms user control that puts a property grid above a comment label and fills the grid from
 * a host object. setPropertyHost builds a new PropertyList bound to this control and lets the host
 * register properties and categories through it. It then hands each property's changer back to the
 * host with its command set to Update. Every registered property gets the host, the comment label
 * and a change handler, so a change in any property reruns that update pass over all of them.
 * Static helpers draw a two-tone border and parse or format scaled numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing.Imaging;

namespace PropertyView
{
    public class PropertyControl : UserControl
    {
        IPropertyHost m_Host = null;
        private IContainer components = null;
        private SplitContainer commentSplitter;
        private Label commentLabel;
        private PropertyGrid propertyGrid1;
        public List<Property> m_vProperties = new List<Property>();

        /// <summary>
        /// Starts with no owner and gets no properties until setPropertyHost replaces it with a
        /// list bound to this control.
        /// </summary>
        private PropertyList m_List = new PropertyList(null);

        public PropertyControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Light lines on top and left and dark lines on right and bottom give a raised edge; for
        /// rect (10,20,100,50) the right edge is drawn at x=109 from y=20 to 68 and the bottom at
        /// y=69 from x=10 to 110.
        /// </summary>
        public static void drawBorder(Graphics g, Rectangle rect)
        {
            Pen pen_lt = new Pen(SystemColors.ControlLightLight);
            Pen pen_dk = new Pen(SystemColors.ControlDark);

            int left = rect.Location.X;
            int top = rect.Location.Y;

            int right = left + rect.Width;
            int bottom = top + rect.Height;

            g.DrawLine(pen_lt, left, top, right - 1, top);		// top (less 1 for antialias effect)
            g.DrawLine(pen_lt, left, top, left, bottom);		// left

            g.DrawLine(pen_dk, right - 1, top, right - 1, bottom - 2);	// right (shorten for antialias effect)
            g.DrawLine(pen_dk, left, bottom - 1, right, bottom - 1);    // bottom (shorten for antialias effect)
        }
        /// <summary>
        /// Keeps only digits, minus signs and dots, turns commas into dots, then parses with the
        /// invariant culture; for example "1,5 mm" becomes "1.5" and yields 1.5. On failure it
        /// returns false and leaves d unchanged.
        /// </summary>
        public static bool parseNumeric(string value, ref double d)
        {
            // remove all non-numeric characters for C# parse or Convert routines
            string numeric = "";
            foreach (char c in value)
            {
                if (c == '-' || c == '.' || ('0' <= c && c <= '9'))
                    numeric += c;
                if (c == ',')    // convert commas to dot
                    numeric += '.';
            }
            double res;
            if (double.TryParse(numeric, NumberStyles.Float, CultureInfo.InvariantCulture, out res))
            {
                d = res;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Scales before formatting with the current culture and adds the unit after a space only
        /// when it is non-empty; for example 0.25, 100 and "%" give "25 %".
        /// </summary>
        public static string formatNumeric(double value, double scale, string unit)
        {
            string s = (value * scale).ToString();
            if (unit != null && unit.Length > 0)
            {
                s += " ";
                s += unit;
            }
            return s;
        }
        /// <summary>
        /// m_Host is set before the list is built because addProperty copies it into each property,
        /// and the grid is cleared first so rows from the previous host go away. With a null host
        /// the list stays empty and the update pass does nothing.
        /// </summary>
        public void setPropertyHost(IPropertyHost h)
        {
            m_Host = h;
            m_List = new PropertyList(this);
            propertyGrid1.clear();
            if (m_Host != null)
            {
                m_Host.getProperties(m_List);
            }
            updateProperties();
            propertyGrid1.updateLayout();
        }
        /// <summary>
        /// Depends on m_Host being set whenever the list holds properties, which setPropertyHost
        /// ensures.
        /// </summary>
        void updateProperties()
        {
            foreach (Property p in m_List.m_vProperties)
            {
                p.changer.cmd = PropertyChanger.CommandType.Update;
                m_Host.getProperties(p.changer);
            }
        }
        /// <summary>
        /// Attached to every property in addProperty, so one change refreshes every property, not
        /// just the one that changed.
        /// </summary>
        void OnPropertyChanged()
        {
            updateProperties();
        }
        private void commentSplitter_Panel1_SizeChanged(object sender, EventArgs e)
        {
            propertyGrid1.updateLayout();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// FixedPanel.Panel2 keeps the comment label's height when the control resizes, so only the
        /// scrolling grid panel grows or shrinks.
        /// </summary>
        private void InitializeComponent()
        {
            this.commentSplitter = new SplitContainer();
            this.commentLabel = new Label();
            this.propertyGrid1 = new PropertyGrid();
            this.commentSplitter.Panel1.SuspendLayout();
            this.commentSplitter.Panel2.SuspendLayout();
            this.commentSplitter.SuspendLayout();
            this.SuspendLayout();
            // 
            // commentSplitter
            // 
            this.commentSplitter.Dock = DockStyle.Fill;
            this.commentSplitter.FixedPanel = FixedPanel.Panel2;
            this.commentSplitter.Location = new Point(0, 0);
            this.commentSplitter.Name = "commentSplitter";
            this.commentSplitter.Orientation = Orientation.Horizontal;
            // 
            // commentSplitter.Panel1
            // 
            this.commentSplitter.Panel1.AutoScroll = true;
            this.commentSplitter.Panel1.BackColor = SystemColors.Window;
            this.commentSplitter.Panel1.Controls.Add(this.propertyGrid1);
            this.commentSplitter.Panel1.SizeChanged += new EventHandler(this.commentSplitter_Panel1_SizeChanged);
            // 
            // commentSplitter.Panel2
            // 
            this.commentSplitter.Panel2.Controls.Add(this.commentLabel);
            this.commentSplitter.Size = new Size(315, 267);
            this.commentSplitter.SplitterDistance = 198;
            this.commentSplitter.TabIndex = 0;
            // 
            // commentLabel
            // 
            this.commentLabel.Dock = DockStyle.Fill;
            this.commentLabel.Location = new Point(0, 0);
            this.commentLabel.Name = "commentLabel";
            this.commentLabel.Size = new Size(315, 65);
            this.commentLabel.TabIndex = 0;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new Size(258, 137);
            this.propertyGrid1.TabIndex = 0;
            // 
            // PropertyControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.commentSplitter);
            this.Name = "PropertyControl";
            this.Size = new Size(315, 267);
            this.commentSplitter.Panel1.ResumeLayout(false);
            this.commentSplitter.Panel2.ResumeLayout(false);
            this.commentSplitter.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Each factory method builds a property from the value passed in, registers it with this
        /// list and the grid, and returns it to the host.
        /// </summary>
        private class PropertyList : IPropertyList
        {
            private PropertyControl owner;
            public List<Property> m_vProperties = new List<Property>();
            public List<Section> m_vCategories = new List<Section>();

            public PropertyList(PropertyControl owner)
            {
                this.owner = owner;
            }
            /// <summary>
            /// Wires the host, the label and the change handler into the property before the grid
            /// receives it.
            /// </summary>
            void addProperty(Property p)
            {
                m_vProperties.Add(p);
                p.host = owner.m_Host;
                p.commentLabel = owner.commentLabel;
                p.PropertyChanged += new PropertyChangedHandler(owner.OnPropertyChanged);
                owner.propertyGrid1.addProperty(p);
            }
            void addCategory(Section sec)
            {
                m_vCategories.Add(sec);
                owner.propertyGrid1.addCategory(sec);
            }
            public PropertyString String(string label, ref string s, bool bEnabled)
            {
                PropertyString p = new PropertyString(label, s);
                addProperty(p);
                return p;
            }
            public PropertyDouble Double(string label,ref double d,double scale,string unit,bool bEnabled)
            {
                PropertyDouble p = new PropertyDouble(label, d, scale, unit);
                addProperty(p);
                return p;
            }
            public PropertyInt Int(string label,ref int i,double scale,string unit,bool enabled)
            {
                PropertyInt p = new PropertyInt(label, i, scale, unit);
                addProperty(p);
                return p;
            }
            public PropertyCheck Bool(string label, ref bool b,bool bEnabled)
            {
                PropertyCheck p = new PropertyCheck(label, b);
                addProperty(p);
                return p;
            }
            public PropertyCombo Combo(string label,ref int n,bool bEnabled)
            {
                PropertyCombo p = new PropertyCombo(label, n);
                addProperty(p);
                return p;
            }
            public PropertyColor Color(string label,ref int c,bool enabled)
            {
                PropertyColor p = new PropertyColor(label, c);
                addProperty(p);
                return p;
            }
            public virtual PropertySlider Slider(string label, ref double d, double scale, string unit, double min, double max, bool enabled)
            {
                PropertySlider p = new PropertySlider(label, d, scale, unit, min, max);
                addProperty(p);
                return p;
            }
            /// <summary>
            /// The section stores the current property count, so it begins at the next property
            /// added; after three properties it starts at index 3.
            /// </summary>
            public void Category(string label)
            {
                Section s = new Section(m_vProperties.Count, label);
                addCategory(s);
            }
        }
    }
}
