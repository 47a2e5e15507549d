/*
 * Provides two pieces of the eventing tablet: LiveDataDisplayItem and EventButtonControl.
 * LiveDataDisplayItem is a serializable entry that can be edited in the property grid; it names
 * one live data series of a provider and turns that series' latest value into display text. Its
 * equality and hash rest on its TimeSeriesKey alone. EventButtonControl is an owner-drawn button:
 * in normal mode a left click creates an event, in the active event collection, for the tree path
 * held in its Tag. In design mode the button is dragged on a two-pixel grid, and its right-click
 * menu edits, resizes or deletes it. The static ButtonTextSize sets the font size for every button
 * at once.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using static NaviModel.DataModel;

namespace NaviModel.Event
{
    public class LiveDataDisplayItem : ESerializable, IPropertyHost
    {
        public string DataName;
        public string HeaderName;
        public ENMSelectable Provider { get { return provider.Target; } set { provider.Target = value; } }
        /// <summary>
        /// Wrapping the provider in an NMReference lets Serialize store it as a reference; the
        /// Provider property reads and writes through this wrapper.
        /// </summary>
        private NMReference<ENMSelectable> provider = new NMReference<ENMSelectable>();
        /// <summary>
        /// Serialize does not write this key, so an instance restored through the parameterless
        /// constructor keeps a fresh key, and that key is what Equals and GetHashCode compare.
        /// </summary>
        public TimeSeriesKey Tsk = new TimeSeriesKey();
        private UnitFormatter formatter = new UnitFormatter();

        public LiveDataDisplayItem()
        {
 
        }
        /// <summary>
        /// Provider ends up null when the key's DataProvider is not an ENMSelectable, because of
        /// the as cast.
        /// </summary>
        public LiveDataDisplayItem(TimeSeriesKey tsk)
        {
            this.Tsk = tsk;
            Provider = tsk.DataProvider as ENMSelectable;
            this.DataName = tsk.DataName;
            // The header is the data name with any "[m]" removed and then trimmed, so "Depth [m]"
            // becomes "Depth".
            this.HeaderName = DataName.Replace("[m]", "").Trim();
            // The unit is looked up once here and kept in the formatter; it is not looked up again
            // when values are read later.
            formatter.unit = GlobalSingleton.LiveDataHandler.getUnit(Provider, DataName);
        }

        #region ESerializable
        /// <summary>
        /// The header name goes under the key "Name", not "HeaderName"; the formatter is written as
        /// a nested serializable.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeReference(provider, "provider");
            ser.SerializeString(ref this.HeaderName, "Name");
            ser.SerializeString(ref DataName, "DataName", "");
            ser.SerializeSerializable(formatter, "Formatter");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName() { return "LiveDataDisplayItem"; }
        #endregion

        #region IPropertyHost
        /// <summary>
        /// Only Name is editable here, and it is bound by the field name "HeaderName"; provider and
        /// data name are shown read-only, and the formatter adds its own properties.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addString("Name", "HeaderName", "");
            dgc.addStringReadOnly("Provider", Provider?.GetLabel());
            dgc.addStringReadOnly("DataName", this.DataName);
            dgc.addClass(formatter);
        }

        #endregion

        /// <summary>
        /// Tries the latest double sample first and falls back to the latest string sample: no
        /// samples gives "-", a NaN double with the string "OK" gives "OK". A valid double is
        /// formatted with the stored unit, unless the provider reports invalid data, which gives
        /// "". A null provider does not count as invalid.
        /// </summary>
        public string GetValueAsString()
        {
            string str;
            var d = GlobalSingleton.LiveDataHandler.Last<double>(Provider, DataName)?.Data;
            if (d == null || double.IsNaN((double)d))
            {
                str = "-";
                var s = GlobalSingleton.LiveDataHandler.Last<string>(Provider, DataName)?.Data;
                if (!String.IsNullOrEmpty(s)) str = s;
            }
            else
            {
                if (Provider?.IsValidData() == false) return "";
                str = formatter.asString(d.Value);
            }
            return str;
        }





        protected bool Equals(LiveDataDisplayItem other)
        {
            // The static object.Equals copes with a null key on either side.
            return Equals(Tsk, other.Tsk);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LiveDataDisplayItem)obj);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, which keeps the hash consistent with Equals for null keys.
            if (Tsk is null) return 0;
            return Tsk.GetHashCode();
        }
        
    }
    public class EventButtonControl : UserControl
    {
        /// <summary>
        /// Shared by every button; the text-size menu changes it and FixFontSize reads it on each
        /// paint.
        /// </summary>
        public static float ButtonTextSize = 10;
        /// <summary>
        /// A header button gets half the default height in SetToDefaultSize.
        /// </summary>
        public bool Header = false;
        private bool Dragging = false;
        /// <summary>
        /// Used only to delete this button; when null, Delete does nothing.
        /// </summary>
        public EventingTabletWindow m_parent;
        private Point DragStart = Point.Empty;
        /// <summary>
        /// Swapped with BackColor on each toggle, so it always holds the colour the button is not
        /// currently showing.
        /// </summary>
        private Color ClickColor = new Color();
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem sizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem normalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bigToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smallToolStripMenuItem;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_IncreaseTextSize;
        private System.Windows.Forms.ToolStripMenuItem decreaseToolStripMenuItemDecreaseTextSize;

        public EventButtonControl()
        {
            InitButton();

        }
        public EventButtonControl(string v, Image img, Color color, Point locationPoint, int iwidth, int iheight)
        {
            // InitButton must run first, because it creates toolTip1, which the TextBoxHint setter
            // below needs.
            InitButton();
            this.Name = v;
            this.Text = GetButtonText(this.Name);
            if (img != null)
            {
                this.BackgroundImage = img;
            }
            SetColors(color);
            this.Location = locationPoint;
            // The tooltip shows the full backslash path, while the face shows only the shortened
            // text.
            this.TextBoxHint = this.Name;
            this.Width = iwidth;
            this.Height = iheight;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            GlobalSingleton.DataModel.OnKeyDown(e);
        }

        /// <summary>
        /// Splits the name on backslashes and drops the first segment, joining the rest with
        /// newlines: "A\B\C" gives "B\nC", and "A\B\" gives "B" once the empty trailing part is
        /// removed. A one-segment name returns as it is, an empty name gives "", and header mode
        /// returns only the first segment.
        /// </summary>
        public static string GetButtonText(string name, bool header = false)
        {
            var songlines = name.Split(new char[] { '\\' }).ToList();
            if (header) return songlines[0];
            string str = "";
            if (String.IsNullOrEmpty(songlines[(songlines.Count) - 1]))
                songlines.RemoveAt(songlines.Count - 1);
            if (songlines.Count == 1) 
                return songlines[0];
            for (int i = 0; i < songlines.Count; i++)
            {
                if (i != 0)
                {
                    str += songlines[i];
                    if (i < songlines.Count - 1) str += "\n";
                }
            }
            return str;
        }

        public string TextBoxHint
        {
            get { return toolTip1.GetToolTip(this); }
            set
            {
                toolTip1.SetToolTip(this, value);
            }
        }


        public Color SetColors(Color backColor)
        {
            this.BackColor = backColor;
            int colorBlack = 0;
            // a is one minus the weighted brightness: white gives 0, so black text; (0,0,128)
            // gives about 0.94, so white text.
            double a = 1 - (0.299 * backColor.R + 0.587 * backColor.G + 0.114 * backColor.B) / 255;

            if (a < 0.5)
            {
                colorBlack = 0; // bright colors - black font
            }
            else
            {
                colorBlack = 0xff; // dark colors - white font
            }

            this.ForeColor = Color.FromArgb(colorBlack, colorBlack, colorBlack);
            // The lighter shade becomes the pressed colour that ToggleBackColor swaps in.
            this.ClickColor = ControlPaint.Light(backColor);
            return ForeColor;
        }
        private void InitButton()
        {
            // Enables owner drawing with double buffering, because OnPaint and OnPaintBackground
            // draw the face themselves.
            this.SetStyle(ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);

            this.MouseDown += button_MouseDown;
            this.MouseUp += EventButtonControl_MouseUp;

            InitializeComponent();

            // A second MouseUp handler, alongside EventButtonControl_MouseUp, that ends a
            // design-mode drag and releases the mouse capture taken in button_MouseDown.
            this.MouseUp += (object sender, MouseEventArgs e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Dragging = false;

                    this.Capture = false;
                }
            };
            this.MouseMove += (object sender, MouseEventArgs e) =>
            {
                if (Dragging)
                {
                    // The new position is clamped at 0 and odd values are rounded up to even: 7
                    // becomes 8, 6 stays 6, -3 becomes 0.
                    this.Left = ((Math.Max(0, e.X + this.Left - DragStart.X) + 1) / 2 ) * 2;
                    this.Top = ((Math.Max(0, e.Y + this.Top - DragStart.Y) + 1) / 2) * 2 ;
                }

            };
        }

        private void EventButtonControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Paired with the toggle in button_MouseDown, this turns the button back, so it shows
            // the light colour only while pressed.
            if (!EventingTabletWindow.DesignModeOn)
            {
                if (e.Button == MouseButtons.Left)
                {
                    ToggleBackColor();
                }
            }
        }
        void ToggleBackColor()
        {
            var tempColor = this.BackColor;
            this.BackColor = ClickColor;
            ClickColor = tempColor;
        }

        /// <summary>
        /// Applies only the base size; the big and small extras are added only by their menu
        /// handlers.
        /// </summary>
        public void SetSize()
        {
            var et = GetEventType();
            SetToDefaultSize(et);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Text is drawn only when there is no image; an image button shows just the image.
            if (this.BackgroundImage is null)
            {
                FixFontSize(out Font goodFont,out StringFormat format);
                e.Graphics.DrawString(this.Text, goodFont, new SolidBrush(this.ForeColor), this.ClientRectangle, format);
            }
        }

        /// <summary>
        /// Only the family of the 7-pixel Arial test font is used; the real font is that family at
        /// ButtonTextSize points, centred both ways.
        /// </summary>
        private static void FixFontSize(out Font goodFont, out StringFormat format)
        {
            Font tstFont = new Font("Arial", 7, FontStyle.Regular, GraphicsUnit.Pixel);

            goodFont = new Font(tstFont.FontFamily, ButtonTextSize);
            format = new StringFormat();
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Center;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            if (this.BackgroundImage is null)
            {
                pevent.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);
            }
        }



        /// <summary>
        /// Left click in normal mode toggles the colour and pauses playing video if the setting
        /// asks for it. It then creates an event under the active collection's event type path for
        /// the Tag's tree path. Left click in design mode starts a drag, and right click in design
        /// mode opens the menu at the cursor.
        /// </summary>
        public void button_MouseDown(object sender, MouseEventArgs e)
        {
            EventButtonControl ctrol = sender as EventButtonControl;
            GlobalSingleton.LogClick(ctrol?.Name);

            if (e.Button == MouseButtons.Left)
            {
                // A failed feature check returns before either path, so it blocks creating events
                // and dragging alike.
                if (!CheckProgramFeature(true, DataModel.programFeatures.EventingNewEvent))
                {
                    return;
                }
                if (!EventingTabletWindow.DesignModeOn)
                {
                    ToggleBackColor();
                    if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bPauseVideoOnEvent && VideoWindow.Instance.PlayState == VideoWindow.VideoState.Playing)
                        VideoWindow.Instance.TogglePlayPause();
                    // The Tag must hold ButtonTagData, otherwise the cast throws.
                    ButtonTagData info = (ButtonTagData)ctrol.Tag;
                    if (EventManager.ActiveChild != null)
                    {
                    var etp = EventManager.ActiveChild.CreateEventTypePath(info.nmTreePath);
                    etp.CreateEvent();
                    }
                    else
                    { 
                        Alvetro.Utils.EMessageBox.ShowError("No Active Event Collection\nPlease define an active event collection", "No Active Event Collection");
                    }

                }
                else
                {
                    Dragging = true;
                    DragStart = new Point(e.X, e.Y);
                    this.Capture = true;
                }
            }

            if (e.Button == MouseButtons.Right && EventingTabletWindow.DesignModeOn)
            {


                contextMenuStrip1.Show(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);

            }
        }

        private void NormalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var et = GetEventType();
            if (et != null)
                et.ButtonSettingsForTablet.ButtonSize = EventType.ButtonSettings.buttonSizes.normal;
            SetToDefaultSize(et);
        }

        private void BigToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var et = GetEventType();
            if (et != null)
                et.ButtonSettingsForTablet.ButtonSize = EventType.ButtonSettings.buttonSizes.big;
            SetToDefaultSize(et);
            // The extra is added after resetting to the base size, so clicking Big again does not
            // add to the size twice.
            ChangeButtonSize(GlobalSingleton.NaviModelOptions.GetEventingSettings().m_bigbuttonDiff);
        }

        private void SmallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var et = GetEventType();
            if (et != null)
                et.ButtonSettingsForTablet.ButtonSize = EventType.ButtonSettings.buttonSizes.small;
            SetToDefaultSize(et);
            ChangeButtonSize(GlobalSingleton.NaviModelOptions.GetEventingSettings().m_smallbuttonDiff);
        }
        /// <summary>
        /// Uses the event type's own tablet size if there is one, otherwise the global default; a
        /// header then keeps half the height, so 46 becomes 23.
        /// </summary>
        void SetToDefaultSize(EventType et)
        {
            if (et is null)
            {
                var es = GlobalSingleton.NaviModelOptions.GetEventingSettings();
                this.Width = es.m_buttonsizeX;
                this.Height = es.m_buttonsizeY;
            }
            else
            {
                this.Width = et.ButtonSettingsForTablet.Width;
                this.Height = et.ButtonSettingsForTablet.Height;
            }
            if (this.Header)
                this.Height = (int)(this.Height * 0.5);
            
        }
        /// <summary>
        /// Changes only this control; the stored default size stays as it is. Odd amounts lose a pixel on
        /// the height through integer division, so 5 adds 2.
        /// </summary>
        void ChangeButtonSize(int extra)
        {
            this.Width += extra;
            this.Height += extra / 2;
        }
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.m_parent != null)
                this.m_parent.DeleteButton(this);
        }

        /// <summary>
        /// Opens the edit dialog at the cursor and, on OK, copies name, text, image, colours and
        /// tag from the dialog's button. Image, symbol colour and shortcut are saved on the event
        /// type path of the new name, but only when there is an active collection.
        /// </summary>
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
           
            NewEventingTabletButton editMenu = new NewEventingTabletButton(this, System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
           if (editMenu.ShowDialog() == DialogResult.OK)
            {
                if (editMenu.button != null)
                {
                    this.Name = editMenu.button.Name;
                    this.Text = editMenu.button.Text;
                    var etp = EventManager.ActiveChild?.CreateEventTypePath(editMenu.button.Name);
                    
                    this.BackgroundImage = editMenu.button.BackgroundImage;
                    this.SetColors(editMenu.button.BackColor);
                    var t = ((ButtonTagData)editMenu.button.Tag).shortcut;
                    if (etp != null)
                    {
                        etp.ButtonImageInBase64 = editMenu.button.BackgroundImage == null ? null : EventType.ImageToBase64(editMenu.button.BackgroundImage);
                        // Read after SetColors, so it stores the colour just copied from the
                        // dialog.
                        etp.m_EventGui.SymbolColor = this.BackColor;
                        etp.SetShortcut(t);
                    }
                    // Resets to the stored base size, which drops any big or small extra.
                    this.SetSize();
                    this.TextBoxHint = this.Name;
                    Tag = editMenu.button.Tag;

                }
            }
        }

        private void decreaseToolStripMenuItemDecreaseTextSize_Click(object sender, EventArgs e)
        {
            // Stops at 2, so the shared size never drops below 2.
            if (ButtonTextSize > 2)
            {
                ButtonTextSize--;
                // The size is shared by all buttons, so the whole tablet is refreshed, not just
                // this button.
                GlobalSingleton.MF._EventingTablet.Refresh();
            }
  
        }

        private void toolStripMenuItem_IncreaseTextSize_Click(object sender, EventArgs e)
        {
            if (ButtonTextSize >= 2)
            {
                ButtonTextSize++;
                GlobalSingleton.MF._EventingTablet.Refresh();
            }
        }

        #region Designer
        public EventType GetEventType()
        {
            // The control's Name is used as the event type path; returns null when there is no
            // active collection.
            return EventManager.ActiveChild?.CreateEventTypePath(this.Name);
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
        /// Builds the design-mode menu: Edit, Button Size (Normal, Big, Small), Text Size
        /// (Increase, Decrease) and Delete. The Name set here is overwritten by the constructor
        /// that takes a name.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bigToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_IncreaseTextSize = new System.Windows.Forms.ToolStripMenuItem();
            this.decreaseToolStripMenuItemDecreaseTextSize = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editToolStripMenuItem,
            this.sizeToolStripMenuItem,
            this.textSizeToolStripMenuItem,
            this.deleteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(193, 124);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // sizeToolStripMenuItem
            // 
            this.sizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.normalToolStripMenuItem,
            this.bigToolStripMenuItem,
            this.smallToolStripMenuItem});
            this.sizeToolStripMenuItem.Name = "sizeToolStripMenuItem";
            this.sizeToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.sizeToolStripMenuItem.Text = "Button Size";
            // 
            // normalToolStripMenuItem
            // 
            this.normalToolStripMenuItem.Name = "normalToolStripMenuItem";
            this.normalToolStripMenuItem.Size = new System.Drawing.Size(194, 24);
            this.normalToolStripMenuItem.Text = "Normal";
            this.normalToolStripMenuItem.Click += new System.EventHandler(this.NormalToolStripMenuItem_Click);
            // 
            // bigToolStripMenuItem
            // 
            this.bigToolStripMenuItem.Name = "bigToolStripMenuItem";
            this.bigToolStripMenuItem.Size = new System.Drawing.Size(194, 24);
            this.bigToolStripMenuItem.Text = "Big";
            this.bigToolStripMenuItem.Click += new System.EventHandler(this.BigToolStripMenuItem_Click);
            // 
            // smallToolStripMenuItem
            // 
            this.smallToolStripMenuItem.Name = "smallToolStripMenuItem";
            this.smallToolStripMenuItem.Size = new System.Drawing.Size(194, 24);
            this.smallToolStripMenuItem.Text = "Small";
            this.smallToolStripMenuItem.Click += new System.EventHandler(this.SmallToolStripMenuItem_Click);
            // 
            // textSizeToolStripMenuItem
            // 
            this.textSizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_IncreaseTextSize,
            this.decreaseToolStripMenuItemDecreaseTextSize});
            this.textSizeToolStripMenuItem.Name = "textSizeToolStripMenuItem";
            this.textSizeToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.textSizeToolStripMenuItem.Text = "Text Size";
            // 
            // toolStripMenuItem_IncreaseTextSize
            // 
            this.toolStripMenuItem_IncreaseTextSize.Name = "toolStripMenuItem_IncreaseTextSize";
            this.toolStripMenuItem_IncreaseTextSize.Size = new System.Drawing.Size(135, 24);
            this.toolStripMenuItem_IncreaseTextSize.Text = "Increase";
            this.toolStripMenuItem_IncreaseTextSize.Click += new System.EventHandler(this.toolStripMenuItem_IncreaseTextSize_Click);
            // 
            // decreaseToolStripMenuItemDecreaseTextSize
            // 
            this.decreaseToolStripMenuItemDecreaseTextSize.Name = "decreaseToolStripMenuItemDecreaseTextSize";
            this.decreaseToolStripMenuItemDecreaseTextSize.Size = new System.Drawing.Size(135, 24);
            this.decreaseToolStripMenuItemDecreaseTextSize.Text = "Decrease";
            this.decreaseToolStripMenuItemDecreaseTextSize.Click += new System.EventHandler(this.decreaseToolStripMenuItemDecreaseTextSize_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(192, 24);
            this.deleteToolStripMenuItem.Text = "Delete";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // EventButtonControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "EventButtonControl";
            this.Size = new System.Drawing.Size(116, 46);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
