/*
 * Implements a dialog that edits an existing tablet event button or defines a new one. Both
 * constructors run Init, which builds the controls and fills each combo from an enum or from the
 * active child's selectable event types. Editing then loads the fields from the button's
 * ButtonTagData and its event type. Choosing another entry in the location combo copies that event
 * type's stored settings into the fields. CreateButton builds a new EventButtonControl from the
 * fields, writes image, colour and size back to the event type, and stores the rest in a
 * ButtonTagData tag.
 */
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NaviModel.Properties;
using static NaviModel.NaviModelOptions;
using NaviModel.ProjectTree;

namespace NaviModel.Event
{
    using ProjectTree;

    /// <summary>
    /// Class contains a form window for creating a new eventing tablet button
    /// </summary>
    public class NewEventingTabletButton : Form
    {
        /// <summary>
        /// Holds the button passed in for editing, or null when creating; CreateButton replaces it
        /// with a newly built control, and GetIcon reads its size while it is set.
        /// </summary>
        public EventButtonControl button;
        /// <summary>
        /// The requested anchor point from the constructor; Form2_Load shifts Y and puts the form's
        /// right edge at X.
        /// </summary>
        int desiredStartLocationX;
        int desiredStartLocationY;

        IContainer components = null;
        protected ComboBox comboBoxSnapTo;
        protected Label label7;
        protected ComboBox comboBoxShortcut;
        protected Label label5;
        protected Label label4;
        protected ComboBox comboBoxType;
        protected Label label2;
        protected Label label1;
        protected ComboBox comboBoxLocation;
        protected Button button1;
        protected ComboBox comboBoxButtonSize;
        protected Label labelButtonSize;
        protected Label label3;
        protected Button button_image;
        protected Label label6;
        private TextBox textBox_Colour;
        Button bRemoveImage;
        private ComboBox comboBoxEventingStandardMode;
        private Label label8;
        private Button buttonCreateAtMode;

        /// <summary>
        /// Path and shape index come from the button's ButtonTagData tag, and the other fields from
        /// the event type resolved from that path; a Tag of another type makes the casts throw.
        /// </summary>
        public NewEventingTabletButton(EventButtonControl b, int x, int y)
        {
            desiredStartLocationX = x;
            desiredStartLocationY = y;

            // Init must come first because it creates the controls and fills the combos that the
            // following lines select into.
            Init();

            button = b;
            var eventType = EventManager.ActiveChild?.CreateEventTypePath(((ButtonTagData)b.Tag).nmTreePath, true);

            // Setting Text rather than an index lets the path show even when it matches no listed
            // entry.
            comboBoxLocation.Text = ((ButtonTagData)b.Tag).nmTreePath;
            // The stored shape index maps straight to the comboBoxType position built in Init.
            comboBoxType.SelectedIndex = ((ButtonTagData)b.Tag).type;
            buttonCreateAtMode.Text = eventType.CreateAtModeAfterCreation;
            // Enum-backed combos are set and read by casting the index. This assumes each enum's
            // values run 0..n-1 in declaration order.
            comboBoxEventingStandardMode.SelectedIndex = (int)eventType.EventingStandardMode;

            // The event type's own key may have been filtered out of the list as already in use.
            // Inserting it right after None (index 0) gives SelectedItem an entry to match.
            if (eventType.ShortcutKey != Shortcut.None)
                comboBoxShortcut.Items.Insert(1, eventType.ShortcutKey);
            // SelectedItem matches the boxed Shortcut by value; Shortcut.None selects the entry at
            // index 0.
            comboBoxShortcut.SelectedItem = eventType.ShortcutKey;
            comboBoxSnapTo.SelectedIndex = (int)eventType.SnapToAfterCreation;
            comboBoxButtonSize.SelectedIndex = (int)eventType.ButtonSettingsForTablet.ButtonSize;

            // A null decoded image leaves the picker in its compact "..." form through
            // SetUpButtonPreview below.
            button_image.Image = EventType.Base64ToImage(eventType.ButtonImageInBase64);
            var removeImage = Resources.close;
            bRemoveImage.Image = removeImage;
            
            SetUpButtonPreview();

            textBox_Colour.BackColor = eventType.m_EventGui.SymbolColor;
            // The handler is attached only after the fields are loaded from the existing button's
            // event type. Otherwise setting the selection would overwrite them with that list
            // entry's stored values.
            comboBoxLocation.SelectedIndexChanged += ComboBoxLocationOnSelectedIndexChanged;
        }

        /// <summary>
        /// Copies mode, snap, size, image and colour from the chosen event type; shape, shortcut
        /// and create-at mode keep their current values.
        /// </summary>
        private void ComboBoxLocationOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // This indexes by combo position. It relies on comboBoxLocation being filled from the
            // same getSelectables list in the same order, as in Init.
            var eventTypes = EventManager.ActiveChild.getSelectables<EventType>().ToList();
            comboBoxEventingStandardMode.SelectedIndex = (int)eventTypes[comboBoxLocation.SelectedIndex].EventingStandardMode;
            comboBoxSnapTo.SelectedIndex = (int)eventTypes[comboBoxLocation.SelectedIndex].SnapToAfterCreation;
            comboBoxButtonSize.SelectedIndex = (int)eventTypes[comboBoxLocation.SelectedIndex].ButtonSettingsForTablet.ButtonSize;
            button_image.Image = EventType.Base64ToImage(eventTypes[comboBoxLocation.SelectedIndex].ButtonImageInBase64);
            textBox_Colour.BackColor = eventTypes[comboBoxLocation.SelectedIndex].m_EventGui.SymbolColor;
            SetUpButtonPreview();
        }

        private void SetUpButtonPreview()
        {
            // With an image, the picker grows to the configured button size and the small remove
            // button sits on its top-left corner. Without one, it reverts to the compact "..."
            // picker.
            if (button_image.Image != null)
            {
                NaviModelOptions.EventingSettings eventingSettings = GlobalSingleton.NaviModelOptions.GetEventingSettings();
                button_image.Width = eventingSettings.m_buttonsizeX;
                button_image.Height = eventingSettings.m_buttonsizeY;

                button_image.Text = "";
                bRemoveImage.Visible = true;
                bRemoveImage.Location = button_image.Location;
            }
            else
            {
                // The compact size is fixed here, so it replaces the designer's 83-pixel width
                // after the first call.
                button_image.Width = 53;
                button_image.Height = 20;
                button_image.Text = "...";
                bRemoveImage.Visible = false;
            }
        }

        /// <summary>
        /// Creates a new button definition at the given point, starting from the first listed event
        /// type's settings.
        /// </summary>
        public NewEventingTabletButton(int x, int y)
        {
            desiredStartLocationX = x;
            desiredStartLocationY = y;

            Init();

            // Init already selected index 0 before this handler existed, so it is called by hand
            // to load that entry's settings.
            comboBoxLocation.SelectedIndexChanged += ComboBoxLocationOnSelectedIndexChanged;
            if (comboBoxLocation.SelectedIndex >= 0)
                ComboBoxLocationOnSelectedIndexChanged(comboBoxLocation, EventArgs.Empty);
            // Runs even when the list is empty and the handler was skipped, so the image picker
            // still gets its compact layout.
            SetUpButtonPreview();
        }

        /// <summary>
        /// Shared setup for both constructors: builds the controls, fills every combo, starts the
        /// OK polling timer and hooks KeyDown and Load.
        /// </summary>
        private void Init()
        {
            ShowIcon = false;
            this.TopMost = true;
            this.AutoSize = true;

            InitializeComponent();
            // Only shortcuts not already assigned in the shortcut settings are offered.
            List<Shortcut> shortcuts = Enum.GetValues(typeof(Shortcut)).OfType<Shortcut>().Where(o => !GlobalSingleton.NaviModelOptions.GetShortcutSettings().ShortCuts.Select(si => si.keys).Contains(o))
                .ToList();

            // None is always item 0; the edit constructor relies on this when it inserts the
            // current key at index 1.
            comboBoxShortcut.Items.Add(Shortcut.None);
            foreach (Shortcut sc in shortcuts)
            {
                comboBoxShortcut.Items.Add(sc);
            }
            comboBoxShortcut.SelectedIndex = 0;
            comboBoxShortcut.DropDownStyle = ComboBoxStyle.DropDownList;

            // The first MouseMode name is skipped, so combo index 0 is the enum's second name. The
            // index is stored as-is in ButtonTagData.type.
            foreach (string s in Enum.GetNames(typeof(EventType.MouseMode)).Skip(1))
                comboBoxType.Items.Add(s + " Event");
            comboBoxType.SelectedIndex = 0;
            comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;

            // Combo indices are cast back to SnapToEnum in CreateButton; a null friendly name
            // still adds an empty item, so positions stay aligned with the enum.
            foreach (var item in Enum.GetValues(typeof(ButtonTagData.SnapToEnum)))
            {
                comboBoxSnapTo.Items.Add(((Enum)item).FriendlyName() ?? "");
            }
            comboBoxSnapTo.SelectedIndex = 0;
            comboBoxSnapTo.DropDownStyle = ComboBoxStyle.DropDownList;

            // Descriptions are added in enum order so that the index casts to EventingStandardMode
            // in both directions.
            foreach (var item in Enum.GetValues(typeof(ButtonTagData.EventingStandardMode)).OfType<ButtonTagData.EventingStandardMode>())
            {
                comboBoxEventingStandardMode.Items.Add(((Enum)item).itemDescription());
            }

            comboBoxEventingStandardMode.SelectedIndex = 0;
            comboBoxEventingStandardMode.DropDownStyle = ComboBoxStyle.DropDownList;

            // Null when there is no active child; the combo then stays empty and OK stays disabled
            // until text is typed.
            var l = EventManager.ActiveChild?.getSelectables<EventType>();
            if (l != null)
                comboBoxLocation.Items.AddRange(l.Select(t => t.GetTreePath(typeof(EventCollection))).ToArray());
            if (comboBoxLocation.Items.Count > 0)
                comboBoxLocation.SelectedIndex = 0;

            // Sizes are listed by their enum names; the selected index is cast back to buttonSizes
            // in CreateButton.
            var values = Enum.GetValues(typeof(EventType.ButtonSettings.buttonSizes));
            comboBoxButtonSize.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (var value in values)
                comboBoxButtonSize.Items.Add($"{value}");
            // The default is the second buttonSizes value, so the enum needs at least two members.
            comboBoxButtonSize.SelectedIndex = 1;

            Timer();

            this.KeyDown += OnKeyDown;
            this.Load += Form2_Load;
        }

        private void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Enter follows the same rule as the OK button: nothing is created while the event
            // type text is empty.
            if (keyEventArgs.KeyCode == Keys.Return)
            {
                // This path only builds the button; unlike button1, it sets no DialogResult, so
                // the form stays open.
                if (!string.IsNullOrEmpty(comboBoxLocation.Text))
                {
                    CreateButton();
                }
            }
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            // The dialog is centred vertically on the requested point and placed with its right
            // edge at X. With Height 300 and y 400, Y becomes 250. The top check then pushes it
            // down by 50 to 300, since Y must stay at least Height. The bottom check pulls it back
            // up if the lower edge passes the screen height.
            desiredStartLocationY -= (int)(this.Height * 0.5);

            // setting boundaries so window does not run off the screen
            Rectangle resolution = Screen.FromControl(this).Bounds;
            if (desiredStartLocationY - this.Height < 0)
            {
                desiredStartLocationY += (int)Math.Abs(desiredStartLocationY - this.Height);
            }
            if (desiredStartLocationY + this.Height > resolution.Height)
            {
                desiredStartLocationY -= (int)Math.Abs(desiredStartLocationY + this.Height - resolution.Height);
            }

            // Only the vertical position is adjusted; the horizontal one is simply X minus the
            // form width.
            SetDesktopLocation(desiredStartLocationX - this.Width, desiredStartLocationY);
        }

        protected void Timer()
        {
            // Polls every 100 ms because comboBoxLocation is editable and typed text must also
            // enable or disable OK.
            Timer t = new Timer {Interval = 100};
            t.Tick += (s, e) =>
            {
                // Any non-empty text, whitespace included, enables OK.
                this.button1.Enabled = comboBoxLocation.Text != "";
            };
            t.Enabled = true;
        }

        /// <summary>
        /// The designer gives button1 DialogResult OK, so a modally shown form closes once this
        /// handler has built the button.
        /// </summary>
        protected void button1_Click(object sender, EventArgs e)
        {
            CreateButton();
        }

        /// <summary>
        /// Builds a fresh control rather than changing the edited one; the event type is resolved
        /// from the typed path.
        /// </summary>
        protected void CreateButton()
        {
            button = new EventButtonControl
            {
                BorderStyle = BorderStyle.Fixed3D,
                Name = comboBoxLocation.Text,
                Text = EventButtonControl.GetButtonText(comboBoxLocation.Text, false),
                BackgroundImage = button_image.Image
            };
            var eventType = EventManager.ActiveChild?.CreateEventTypePath(comboBoxLocation.Text, true);
            // The colour is applied before it is read back from button.BackColor below, so the
            // stored colour matches the button.
            button.SetColors(textBox_Colour.BackColor);
            // With no active child the event type is null; its stored settings are then skipped,
            // but the button and its tag are still built.
            if (eventType != null)
            {
                // A removed image is stored as null rather than an empty string.
                eventType.ButtonImageInBase64 = button.BackgroundImage == null ? null : EventType.ImageToBase64(button.BackgroundImage);
                eventType.m_EventGui.SymbolColor = button.BackColor;
                // Relies on the combo holding the buttonSizes values in enum order.
                eventType.ButtonSettingsForTablet.ButtonSize = (EventType.ButtonSettings.buttonSizes)comboBoxButtonSize.SelectedIndex;
            }
            button.SetSize();
            button.TextBoxHint = button.Name;
            // The tag keeps the path, the shape index, the create-at text, the shortcut, an empty
            // string, the snap target and the standard mode; every shortcut item is a Shortcut, so
            // the unboxing cast holds.
            button.Tag = new ButtonTagData(
                comboBoxLocation.Text, comboBoxType.SelectedIndex, buttonCreateAtMode.Text, 
                (Shortcut)comboBoxShortcut.SelectedItem, "", 
                (ButtonTagData.SnapToEnum)comboBoxSnapTo.SelectedIndex,
                (ButtonTagData.EventingStandardMode)comboBoxEventingStandardMode.SelectedIndex);
        }
        /// <summary>
        /// Gets icon bitmap on button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_image_Click(object sender, EventArgs e)
        {
            // A copy is passed so a cancelled file dialog leaves the same picture in place; with
            // no image it stays null.
            var img = GetIcon(button_image.Image == null ? null : new Bitmap(button_image.Image));
            button_image.Image = img;
            SetUpButtonPreview();
        }

        /// <summary>
        /// Returns bmp unchanged if the dialog is cancelled; otherwise it returns a new bitmap
        /// scaled to the button size with no regard for aspect ratio, so a 200 by 100 file becomes
        /// a 50 by 50 bitmap for a 50 by 50 button.
        /// </summary>
        public Bitmap GetIcon(Bitmap bmp)
        {
            Bitmap img = bmp;
            using(OpenFileDialog file = new OpenFileDialog())
            {
                file.Title = @"Icon Select";
                file.AddExtension = true;
                file.AddFilter("Image Files", "*.png;*.bmp;*.jpg;*.jpeg");
                if(file.ShowDialog() == DialogResult.OK)
                {
                    // Scales to the edited button's size, or to the configured eventing size when
                    // the dialog creates a new button.
                    int buttonWidth = button?.Width ?? GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeX;
                    int buttonHeight = button?.Height ?? GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeY;
                    // The loaded file image is disposed after being copied into a new Bitmap, so
                    // the file is not held open.
                    using(Image fimg = Image.FromFile(file.FileName))
                    {
                        img = new Bitmap(fimg, new Size(buttonWidth, buttonHeight));
                    }
                }
            }
            return img;
        }

        public Color ChangeColor()
        {
            ColorDialog c = new ColorDialog();
            if(c.ShowDialog() == DialogResult.OK)
            {
                // A pick of exactly Fuchsia is never returned as is. Adding 1 to its ARGB value
                // carries out of the blue byte: 0xFFFF00FF + 1 = 0xFFFF0100, which is red 255,
                // green 1, blue 0.
                if(c.Color == Color.Fuchsia)
                {
                    int t = c.Color.ToArgb() + 1;
                    c.Color = Color.FromArgb(t);
                }
                return c.Color;
            }
            // Cancelling keeps the current swatch colour, so the click handler then reassigns the
            // same value.
            return textBox_Colour.BackColor;

        }
        private void textBox_Colour_MouseClick(object sender, MouseEventArgs e)
        {
            textBox_Colour.BackColor = ChangeColor();
        }

        /// <summary>
        /// The picker returns to its compact form, and CreateButton then stores a null image
        /// string.
        /// </summary>
        private void bRemoveImage_Click(object sender, EventArgs e)
        {
            button_image.Image = null;
            SetUpButtonPreview();
        }

        private void buttonCreateAtMode_Click(object sender, EventArgs e)
        {
            // The button's caption holds the chosen mode; it is passed as the current value,
            // replaced by the result, and read into ButtonTagData by CreateButton.
            buttonCreateAtMode.Text = ButtonTagData.CreateAtModes.GetCreateAtModeFromUser(buttonCreateAtMode.Text);
        }

        #region Form Designer Code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out one label and field per row; bRemoveImage sits at nearly the same point as
        /// button_image and is added to Controls earlier, so it draws above it.
        /// </summary>
        void InitializeComponent()
        {
            this.comboBoxSnapTo = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.comboBoxShortcut = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxLocation = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.comboBoxButtonSize = new System.Windows.Forms.ComboBox();
            this.labelButtonSize = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button_image = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.textBox_Colour = new System.Windows.Forms.TextBox();
            this.bRemoveImage = new System.Windows.Forms.Button();
            this.comboBoxEventingStandardMode = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.buttonCreateAtMode = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxSnapTo
            // 
            this.comboBoxSnapTo.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxSnapTo.FormattingEnabled = true;
            this.comboBoxSnapTo.Location = new System.Drawing.Point(106, 92);
            this.comboBoxSnapTo.Name = "comboBoxSnapTo";
            this.comboBoxSnapTo.Size = new System.Drawing.Size(227, 24);
            this.comboBoxSnapTo.TabIndex = 27;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(53, 95);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(57, 16);
            this.label7.TabIndex = 26;
            this.label7.Text = "Snap to:";
            // 
            // comboBoxShortcut
            // 
            this.comboBoxShortcut.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxShortcut.FormattingEnabled = true;
            this.comboBoxShortcut.Location = new System.Drawing.Point(106, 152);
            this.comboBoxShortcut.Name = "comboBoxShortcut";
            this.comboBoxShortcut.Size = new System.Drawing.Size(227, 24);
            this.comboBoxShortcut.TabIndex = 25;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(50, 155);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 16);
            this.label5.TabIndex = 24;
            this.label5.Text = "Shortcut:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(46, 68);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 16);
            this.label4.TabIndex = 22;
            this.label4.Text = "Create at:";
            // 
            // comboBoxType
            // 
            this.comboBoxType.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxType.FormattingEnabled = true;
            this.comboBoxType.Location = new System.Drawing.Point(106, 39);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(227, 24);
            this.comboBoxType.TabIndex = 21;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(27, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 20;
            this.label2.Text = "Event Shape:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(35, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 16);
            this.label1.TabIndex = 19;
            this.label1.Text = "Event Type:";
            // 
            // comboBoxLocation
            // 
            this.comboBoxLocation.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxLocation.FormattingEnabled = true;
            this.comboBoxLocation.Location = new System.Drawing.Point(106, 12);
            this.comboBoxLocation.Name = "comboBoxLocation";
            this.comboBoxLocation.Size = new System.Drawing.Size(227, 24);
            this.comboBoxLocation.TabIndex = 18;
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(258, 286);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 17;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // comboBoxButtonSize
            // 
            this.comboBoxButtonSize.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBoxButtonSize.FormattingEnabled = true;
            this.comboBoxButtonSize.Location = new System.Drawing.Point(106, 179);
            this.comboBoxButtonSize.Name = "comboBoxButtonSize";
            this.comboBoxButtonSize.Size = new System.Drawing.Size(227, 24);
            this.comboBoxButtonSize.TabIndex = 29;
            // 
            // labelButtonSize
            // 
            this.labelButtonSize.AutoSize = true;
            this.labelButtonSize.Location = new System.Drawing.Point(36, 182);
            this.labelButtonSize.Name = "labelButtonSize";
            this.labelButtonSize.Size = new System.Drawing.Size(77, 16);
            this.labelButtonSize.TabIndex = 28;
            this.labelButtonSize.Text = "Button Size:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(60, 236);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 16);
            this.label3.TabIndex = 30;
            this.label3.Text = "Image:";
            // 
            // button_image
            // 
            this.button_image.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.button_image.Location = new System.Drawing.Point(106, 236);
            this.button_image.Name = "button_image";
            this.button_image.Size = new System.Drawing.Size(83, 20);
            this.button_image.TabIndex = 31;
            this.button_image.Text = "...";
            this.button_image.UseVisualStyleBackColor = true;
            this.button_image.Click += new System.EventHandler(this.button_image_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(59, 209);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 16);
            this.label6.TabIndex = 32;
            this.label6.Text = "Colour:";
            // 
            // textBox_Colour
            // 
            this.textBox_Colour.Location = new System.Drawing.Point(105, 206);
            this.textBox_Colour.Name = "textBox_Colour";
            this.textBox_Colour.ReadOnly = true;
            this.textBox_Colour.Size = new System.Drawing.Size(53, 22);
            this.textBox_Colour.TabIndex = 33;
            this.textBox_Colour.MouseClick += new System.Windows.Forms.MouseEventHandler(this.textBox_Colour_MouseClick);
            // 
            // bRemoveImage
            // 
            this.bRemoveImage.Location = new System.Drawing.Point(105, 236);
            this.bRemoveImage.Name = "bRemoveImage";
            this.bRemoveImage.Size = new System.Drawing.Size(16, 16);
            this.bRemoveImage.TabIndex = 34;
            this.bRemoveImage.UseVisualStyleBackColor = true;
            this.bRemoveImage.Click += new System.EventHandler(this.bRemoveImage_Click);
            // 
            // comboBoxEventingStandardMode
            // 
            this.comboBoxEventingStandardMode.FormattingEnabled = true;
            this.comboBoxEventingStandardMode.Location = new System.Drawing.Point(105, 122);
            this.comboBoxEventingStandardMode.Name = "comboBoxEventingStandardMode";
            this.comboBoxEventingStandardMode.Size = new System.Drawing.Size(228, 24);
            this.comboBoxEventingStandardMode.TabIndex = 35;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(65, 125);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(46, 16);
            this.label8.TabIndex = 36;
            this.label8.Text = "Mode:";
            // 
            // buttonCreateAtMode
            // 
            this.buttonCreateAtMode.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.buttonCreateAtMode.Location = new System.Drawing.Point(106, 65);
            this.buttonCreateAtMode.Name = "buttonCreateAtMode";
            this.buttonCreateAtMode.Size = new System.Drawing.Size(227, 23);
            this.buttonCreateAtMode.TabIndex = 37;
            this.buttonCreateAtMode.UseVisualStyleBackColor = true;
            this.buttonCreateAtMode.Click += new System.EventHandler(this.buttonCreateAtMode_Click);
            // 
            // NewEventingTabletButton
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(345, 321);
            this.Controls.Add(this.buttonCreateAtMode);
            this.Controls.Add(this.comboBoxEventingStandardMode);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.bRemoveImage);
            this.Controls.Add(this.textBox_Colour);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.button_image);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBoxButtonSize);
            this.Controls.Add(this.labelButtonSize);
            this.Controls.Add(this.comboBoxSnapTo);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.comboBoxShortcut);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxLocation);
            this.Controls.Add(this.button1);
            this.Name = "NewEventingTabletButton";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
