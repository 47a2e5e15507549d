/*
 * Builds and manages a dockable tablet of event buttons for the active event collection, plus
 * toolbar actions that move the selected event to camera target, pipe, property, video, DTM or
 * track positions. Buttons live both in panel1's controls and in vEventTabletButtons, and
 * AddButton, ClearButtons and DeleteButton keep the two in step. A tablet is either generated from
 * the collection's event type tree (AddAllEventButtonsToTablet, run on every active-collection
 * change) or loaded from a zipped setup file, which SaveSetup/GetSetup write and
 * LoadSetup/Setup/NewFormat read back as pipe-separated lines. Design mode is a static flag shared
 * by every instance, and leaving it copies button positions back into the event types.
 */
using Alvetro.MGeodesy.Definitions;
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NaviModel.Workspace;
using Alvetro.Utils;
using System.IO.Compression;
using System.Collections.Generic;
using System.Drawing.Imaging;
using SelroNor;
using NaviModel.ProjectTree;

namespace NaviModel.Event
{
    /// <summary>
    /// Docked tablet window that also listens for changes of the active event collection so it can
    /// rebuild its buttons.
    /// </summary>
    public class EventingTabletWindow : EDockForm, EventManager.IActiveEventCollectionListner
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently constructed tablet.
        /// </summary>
        private static EventingTabletWindow mEventTablet;
        public static EventingTabletWindow EventTablet => mEventTablet;
        /// <summary>
        /// Buttons currently on the tablet, in insertion order; GetSetup writes them in this order
        /// and ResizeAllButtons looks them up here by Name.
        /// </summary>
        public List<EventButtonControl> vEventTabletButtons = new List<EventButtonControl>();
        /// <summary>
        /// Static, so switching design mode in one tablet affects every instance and any code
        /// reading this flag.
        /// </summary>
        public static bool DesignModeOn;

        private System.ComponentModel.IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton bNew_Button;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem designModeToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem refreshButtonSizesToolStripMenuItem;
        private ToolStripButton bRelocateToCameraTarget;
        private ToolStripButton bButtonRelocateToPipe;
        private ToolStripButton bRelocateToStatic;
        private ToolStripButton bRelocateToDynamic;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton bRelocateToVideo;
        private ToolStripButton bRelocateToDTM;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton bLinkEvents;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton bPopupProperties;
        private ToolStripButton bRelocateToTrack;
        private ToolStripButton bRelocateToTrackBasedOnStaticProperty;
        private ToolStripMenuItem addAllEventsToolStripMenuItem;
        private Panel panel1;
        private ToolStripMenuItem exitDesignModeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripLabel EventCollectionTextBox;
        private ToolStripButton bRefreshActiveEventCollectionButton;
        private ToolStripMenuItem exportToolStripMenuItem;
        private ToolStripMenuItem colorSyncToolStripMenuItem;
        private ToolStripMenuItem tabletToEventLevelsToolStripMenuItem;
        private ToolStripMenuItem eventLevelsToTabletToolStripMenuItem;
        private ToolStripMenuItem resetButtonLocationsToolStripMenuItem;
        private ToolStripComboBox sourceComboBox;

        public EventingTabletWindow()
        {
            InitializeComponent();

            // Double buffering and full repaint on resize reduce flicker when many buttons are
            // redrawn.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer
                | ControlStyles.OptimizedDoubleBuffer
                , true);

            AllowDrop = true;

            ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;

            // Runs after InitializeComponent because it replaces the designer resource images with
            // theme icons.
            InitaliseShortcutButtons();
            // The checkbox is synced from the static flag, which may already be on from an earlier
            // tablet.
            designModeToolStripMenuItem.Checked = _DesignModeOn;
            mEventTablet = this;

            // Registers for NewActiveChild callbacks, which clear and regenerate the buttons
            // whenever the active collection changes.
            EventManager.AddActiveChildListner(this);

            SetUpSource();
        }

        /// <summary>
        /// Fills the source drop-down with the sources known for the active collection; skipped
        /// when the hosted ComboBox is not available.
        /// </summary>
        private void SetUpSource()
        {
            var sources = InformationLibrary.GetSources(EventManager.ActiveChild);
            if (sourceComboBox?.ComboBox != null)
            {
                sourceComboBox.ComboBox.DataSource = sources;
            }
        }

        /// <summary>
        /// Swaps each toolbar button's image for the matching theme icon.
        /// </summary>
        private void InitaliseShortcutButtons()
        {
            Bitmap newEventImage = Functions.GetThemeIcon("New_Event_Button");
            bNew_Button.Image = newEventImage;

            Bitmap recalcDynamic = Functions.GetThemeIcon("Event_Recalc_dynamic");
            bRelocateToDynamic.Image = recalcDynamic;

            Bitmap recalcStatic = Functions.GetThemeIcon("Event_Recalc_static");
            bRelocateToStatic.Image = recalcStatic;

            Bitmap recalcPipe = Functions.GetThemeIcon("Event_Recalc_pipe");
            bButtonRelocateToPipe.Image = recalcPipe;

            Bitmap recalcSurface = Functions.GetThemeIcon("Event_Recalc_surface");
            bRelocateToDTM.Image = recalcSurface;

            Bitmap recalcTarget = Functions.GetThemeIcon("Event_Recalc_target");
            bRelocateToCameraTarget.Image = recalcTarget;

            Bitmap recalcVideo = Functions.GetThemeIcon("Event_Recalc_video");
            bRelocateToVideo.Image = recalcVideo;

            Bitmap popupProp = Functions.GetThemeIcon("Event_popup_properties");
            bPopupProperties.Image = popupProp;

            Bitmap linkEvents = Functions.GetThemeIcon("Event_LinkEventRefresh_static");
            bLinkEvents.Image = linkEvents;

            Bitmap recaltTrack = Functions.GetThemeIcon("Event_RelocateToTrack");
            bRelocateToTrack.Image = recaltTrack;

            Bitmap recaltTrackBasedOnStatic = Functions.GetThemeIcon("Event_RelocateToTrackBasedOnStatic");
            bRelocateToTrackBasedOnStaticProperty.Image = recaltTrackBasedOnStatic;

            Bitmap refresh = Functions.GetThemeIcon("refresh");
            bRefreshActiveEventCollectionButton.Image = refresh;
        }

        /// <summary>
        /// Wraps the static flag so every change also shows or hides the exit menu item, syncs the
        /// checkbox and enables or disables the relocation tools.
        /// </summary>
        bool _DesignModeOn
        {
            get { return DesignModeOn; }
            set
            {
                DesignModeOn = value;
                exitDesignModeToolStripMenuItem.Visible = DesignModeOn;
                designModeToolStripMenuItem.Checked = DesignModeOn;
                RefreshButtonVisibility();
            }
        }

        #region designmodefunctions

        /// <summary>
        /// Asks the user to define a new button, then places it vertically from the mouse position
        /// before switching into design mode.
        /// </summary>
        private void toolStripNew_Button_Click(object sender, EventArgs e)
        {
            var button = new NewEventingTabletButton(Control.MousePosition.X, Control.MousePosition.Y);
            if (button.ShowDialog() == System.Windows.Forms.DialogResult.OK && button.button != null)
            {
                var toAdd = button.button;
                var pos = Control.MousePosition;
                // The minimum offset clears the menu and toolbar: with both 27 high this is 27 +
                // 27 + 5 = 59.
                int yPos = toolStrip1.Height + menuStrip1.Height + 5;
                // A mouse Y of 40 keeps 59; a mouse Y of 100 is used as is.
                if (yPos < pos.Y)
                {
                    yPos = pos.Y;
                }

                // A mouse Y past the window height falls back to half the height, e.g. 500 with
                // Height 174 gives 87.
                if (pos.Y > Height)
                {
                    yPos = Height / 2;
                }
                // The offset is added to the Y the dialog already gave the button, keeping its X.
                toAdd.Location = new Point(toAdd.Location.X, toAdd.Location.Y + yPos);
                AddButton(toAdd);

                // A new button is left in design mode so the user can position it straight away.
                _DesignModeOn = true;
                designModeToolStripMenuItem.Checked = _DesignModeOn;

                Refresh();
            }
        }

        /// <summary>
        /// Only path that puts a button on the tablet; it must add to both the panel and the list
        /// and set the back-reference.
        /// </summary>
        private void AddButton(EventButtonControl button)
        {
            panel1.Controls.Add(button);
            vEventTabletButtons.Add(button);
            button.m_parent = this;
        }

        /// <summary>
        /// Toggles design mode; the setter already refreshes tool enablement, and Refresh repaints
        /// the buttons.
        /// </summary>
        private void designModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _DesignModeOn = !_DesignModeOn;

            RefreshButtonVisibility();
            Refresh();
        }
        /// <summary>
        /// Relocation, link, popup and refresh tools are disabled while designing and enabled
        /// otherwise.
        /// </summary>
        private void RefreshButtonVisibility()
        {
            bRelocateToDynamic.Enabled = !_DesignModeOn;
            bRelocateToStatic.Enabled = !_DesignModeOn;
            bButtonRelocateToPipe.Enabled = !_DesignModeOn;
            bRelocateToDTM.Enabled = !_DesignModeOn;
            bRelocateToCameraTarget.Enabled = !_DesignModeOn;
            bRelocateToVideo.Enabled = !_DesignModeOn;
            bPopupProperties.Enabled = !_DesignModeOn;
            bLinkEvents.Enabled = !_DesignModeOn;
            bRelocateToTrack.Enabled = !_DesignModeOn;
            bRelocateToTrackBasedOnStaticProperty.Enabled = !_DesignModeOn;
            bRefreshActiveEventCollectionButton.Enabled = !_DesignModeOn;
        }

        #endregion designmodefunctions

        #region export/importDataModel

        /// <summary>
        /// Asks for a target .ETF file, starting in the NMEventTablet folder under the event
        /// folder, and saves there.
        /// </summary>
        private void SaveSetup()
        {
            SaveFileDialog dlg = new SaveFileDialog { AddExtension = true };
            dlg.AddFilter("Eventing Tablet File", "*.ETF");
            dlg.InitialDirectory = Path.GetFullPath(System.IO.Path.Combine(EventManager.GetFolderPath(true), "NMEventTablet"));
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveSetup(dlg.FileName);
            }
        }
        /// <summary>
        /// Stores the tablet setup and its button images in filename as a zip package
        /// </summary>
        /// <param name="filename"></param>
        public void SaveSetup(string filename)
        {
            // A fixed temp folder is reused; its files are cleared first so leftovers from an
            // earlier save or load are not packed.
            string temppath = Path.Combine(Path.GetTempPath(), "NMEventTablet");
            var dir = Directory.CreateDirectory(temppath);
            dir.GetFiles().ToList().ForEach(x => x.Delete());
            string file = Path.Combine(temppath, "Setup.txt");

            List<string> fileList = new List<string>();
            // GetSetup writes button images next to Setup.txt and appends their paths to fileList.
            string toWrite = GetSetup(file, ref fileList);
            File.WriteAllText(file, toWrite);


            ZipPacker pack = new ZipPacker();
            // Setup.txt goes first in the package list.
            fileList.Insert(0, file);

            //NOTE: Remove duplicates
            fileList = fileList.GroupBy(Path.GetFileName).Select(y => y.First()).ToList();


            // Files are grouped by file name and only the first of each name is packed, so the
            // archive holds unique names.
            pack.PackageFiles(fileList, filename, true);

            // The temp folder and everything in it is removed once the package is written.
            Directory.Delete(temppath, true);
        }
        /// <summary>
        /// Serialises every button with a ButtonTagData tag into one pipe-separated line of 14
        /// fields after a version header, saving background images as PNG files beside sFile.
        /// </summary>
        public string GetSetup(string sFile, ref List<string> vExtraFiles)
        {
            var sb = new System.Text.StringBuilder();
            var toWrite = vEventTabletButtons;
            // NewFormat reads this version to decide which compatibility conversions to apply.
            sb.AppendLine("#Version 1.5");

            foreach (EventButtonControl c in toWrite)
            {
                // Buttons without a ButtonTagData tag are left out of the setup.
                ButtonTagData tag = c.Tag as ButtonTagData;
                if (tag == null)
                {
                    continue;
                }

                string imageName = "";
                if (c.BackgroundImage != null)
                {
                    // Image files are named from the full setup path plus the button text, e.g.
                    // Setup.txt-Name.PNG; only the file name goes into the line, so loading
                    // resolves it against the unpacked Setup.txt folder.
                    imageName = sFile + "-" + EUtil.GetLegalFileName(c.Text) + ".PNG";
                    c.BackgroundImage.Save(imageName, ImageFormat.Png);
                    vExtraFiles.Add(imageName);
                }

                // The event type whose tree path matches the button name (ignoring case) supplies
                // create mode, snap and size; when none matches, the defaults after ?? are
                // written.
                EventType eventButtonType = EventManager.ActiveChild.getSelectables<EventType>()
                    .FirstOrDefault(o => o.GetTreePath(typeof(EventCollection)).Equals(c.Name, StringComparison.InvariantCultureIgnoreCase));

                // Field order: name, shape, tree path, image, create mode, shortcut, toolbar
                // location, snap, X, Y, ARGB colour, width, height, button size; NewFormat reads
                // them by these indexes.
                sb.AppendLine($"{c.Name}|{tag.type}|{tag.nmTreePath}|" +
                    $"{(string.IsNullOrEmpty(imageName) ? "" : Path.GetFileName(imageName))}|" +
                    $"{eventButtonType?.CreateAtModeAfterCreation ?? ButtonTagData.CreateAtModes.Modes.StartEventMode.itemDescription()}|" +
                    $"{tag.shortcut}|" +
                    $"{tag.toolbarLocation}|" +
                    $"{eventButtonType?.SnapToAfterCreation ?? ButtonTagData.SnapToEnum.NoSnap}|" +
                    $"{c.Location.X}|" +
                    $"{c.Location.Y}|" +
                    $"{c.BackColor.ToArgb()}|" +
                    $"{c.Width}|" +
                    $"{c.Height}|" +
                    $"{eventButtonType?.ButtonSettingsForTablet.ButtonSize ?? EventType.ButtonSettings.buttonSizes.normal}");
            }
            // Removes repeated paths from the extra file list.
            vExtraFiles = vExtraFiles.Distinct().ToList();
            return sb.ToString();
        }

        /// <summary>
        /// Unpacks a setup package into the shared temp folder and rebuilds the tablet from its
        /// Setup.txt; any exception is written to the crash log.
        /// </summary>
        public void LoadSetup(string filepath)
        {
            try
            {
                string temppath = Path.Combine(Path.GetTempPath(), "NMEventTablet");
                var dir = Directory.CreateDirectory(temppath);
                dir.GetFiles().ToList().ForEach(x => x.Delete());

                // If unpacking fails the method returns and the current buttons stay untouched.
                if (!new ZipPacker().UncompressFile(temppath, filepath, true).Success)
                {
                    return;
                }

                string file = Path.Combine(temppath, "Setup.txt");
                string data = File.ReadAllText(file);
                // Setup clears the existing buttons before adding the loaded ones.
                Setup(data, file);

                // Unpacked files are deleted only after a successful load; NewFormat copies images
                // so the files are no longer open.
                dir.GetFiles().ToList().ForEach(x => x.Delete());
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        /// <summary>
        /// Asks for an .ETF file starting in the NMEventTablet folder and loads it.
        /// </summary>
        private void LoadSetup()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.AddFilter("Eventing Tablet File", "*.ETF");
            dlg.InitialDirectory = Path.Combine(EventManager.GetFolderPath(true), "NMEventTablet");
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LoadSetup(dlg.FileName);
            }
        }

        #endregion

        /// <summary>
        /// Replaces all current buttons with the ones parsed from data; sFile locates the image
        /// files.
        /// </summary>
        public void Setup(string data, string sFile)
        {
            ClearButtons();

            List<EventButtonControl> vButtons = null;
            vButtons = NewFormat(data, sFile);

            UpdatePanel(vButtons);
        }

        /// <summary>
        /// Removes every button from the panel and empties the list; the event types are not
        /// changed.
        /// </summary>
        private void ClearButtons()
        {
            foreach (var button in vEventTabletButtons)
            {
                panel1.Controls.Remove(button);
            }
            vEventTabletButtons.Clear();
        }

        /// <summary>
        /// Adds parsed buttons through AddButton, keeping each button's own location.
        /// </summary>
        private void UpdatePanel(List<EventButtonControl> vButtons)
        {
            foreach (var button in vButtons)
            {
                button.Location = new Point(button.Location.X, button.Location.Y);
                AddButton(button);
            }
        }

        /// <summary>
        /// Parses setup text into buttons and, for each button line, creates or updates the
        /// matching event type path in the active collection.
        /// </summary>
        private List<EventButtonControl> NewFormat(string data, string sFile)
        {
            List<EventButtonControl> vButtons = new List<EventButtonControl>();

            bool extraImage = false;

            // Splitting on both CR and LF with empty entries removed accepts either line-ending
            // style.
            string[] lines = data.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Files without a parsable version header are treated as version 1.0.
            double version = 1.0;

            foreach (string l in lines)
            {
                if (l.StartsWith("#"))
                {
                    if (l.Contains("#Version "))
                    {
                        try
                        {
                            // A malformed version value is ignored and the earlier value stays.
                            version = double.Parse(l.Replace("#Version ", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {

                        }
                    }

                    continue;
                }

                // Once a line containing Extra Images is seen, every later line is handled in the
                // extra image branch, not as a button.
                if (l.Contains("Extra Images"))
                {
                    extraImage = true;
                }


                string[] vField = l.Split('|');

                if (extraImage)
                {
                    if (vField.Count() >= 2)
                    {
                        string imageFileName = $"{Path.GetDirectoryName(sFile)}\\{vField[1]}";
                        if (File.Exists(imageFileName))
                        {
                            using (Bitmap bitmap = new Bitmap(imageFileName))
                            {
                                Bitmap clone = new Bitmap(bitmap);
                            }
                        }
                    }
                }
                else if (vField.Count() >= 6)
                {
                    string imageFileName = $"{Path.GetDirectoryName(sFile)}\\{vField[3]}";
                    Image image = null;
                    if (!string.IsNullOrEmpty(imageFileName) && File.Exists(imageFileName))
                    {
                        // The bitmap is copied before the file-backed one is disposed, so the file
                        // is closed and can be deleted after loading.
                        using (Bitmap bitmap = new Bitmap(imageFileName))
                        {
                            image = new Bitmap(bitmap);
                        }
                    }

                    // A non-numeric shape leaves 0.
                    Int32.TryParse(vField[1], out int shape);

                    var createMode = vField[4];

                    // Before version 1.5 field 4 held the enum name; it is turned into the
                    // description text that later versions store.
                    if (version < 1.5)
                    { //This is for backward compatibility
                        if (Enum.TryParse(vField[4], true, out ButtonTagData.CreateAtModes.Modes mode))
                        {
                            createMode = mode.itemDescription();
                        }
                    }

                    // An unknown shortcut name leaves the enum default.
                    Enum.TryParse(vField[5], true, out Shortcut shortcut);

                    var toolbarLocation = string.Empty;

                    ButtonTagData.SnapToEnum snapTo = ButtonTagData.SnapToEnum.NoSnap;
                    // Toolbar location and snap are optional trailing fields, present from 7 and 8
                    // fields on.
                    if (vField.Count() >= 7)
                    {
                        toolbarLocation = vField[6];
                        if (vField.Count() >= 8)
                        {
                            Enum.TryParse(vField[7], true, out snapTo);
                        }
                    }

                    var eventColor = Color.Gray;
                    var eventLocation = new Point();
                    int eventWidth = 60, eventHeight = 120;
                    EventType.ButtonSettings.buttonSizes size = EventType.ButtonSettings.buttonSizes.normal;
                    // Position, colour and size are read only when all 14 fields are present;
                    // otherwise the button gets gray, (0,0) and 60 by 120.
                    if (vField.Length >= 14)
                    {
                        int.TryParse(vField[8], out int eventLocationX);
                        int.TryParse(vField[9], out int eventLocationY);
                        int.TryParse(vField[10], out int eventColorInt);
                        int.TryParse(vField[11], out eventWidth);
                        int.TryParse(vField[12], out eventHeight);
                        Enum.TryParse(vField[13], true, out size);
                        eventColor = Color.FromArgb(eventColorInt);
                        eventLocation = new Point(eventLocationX, eventLocationY);
                    }

                    var button = new EventButtonControl(vField[0], image, eventColor, eventLocation, eventWidth, eventHeight)
                    {
                        Tag = new ButtonTagData(vField[2],
                                                shape,
                                                createMode,
                                                shortcut,
                                                toolbarLocation,
                                                snapTo,
                                                ButtonTagData.EventingStandardMode.Normal)
                    };

                    // Shape -1 marks a header button; CreateDefaultButton and CreateHeaderButton
                    // give -1 when the event's shape mode is the first MouseMode value.
                    if (shape + 1 == 0)
                    {
                        button.Text = EventButtonControl.GetButtonText(vField[0], true);
                        button.Header = true;

                        //NOTE: This is to set the correct name for upgrading event tablets
                        if (version < 1.4)
                        {
                            EventType eventType = button.GetEventType();
                            button.Name = eventType.m_Parent.GetTreePath(typeof(EventCollection));
                        }
                    }

                    vButtons.Add(button);

                    //Add Event Button
                    EventType newEvent = EventManager.ActiveChild?.CreateEventTypePath(vField[0], true);
                    newEvent?.SetShortcut(shortcut);
                    if (newEvent != null)
                    {
                        newEvent.ButtonSettingsForTablet.ButtonSize = size;
                        newEvent.m_EventGui.SymbolColor = eventColor;
                    }
                }

                // Refreshes the active collection after every non-comment line, including skipped
                // ones.
                EventManager.ActiveChild.Refresh();
            }

            return vButtons;
        }

        /// <summary>
        /// Clears the tablet without touching the event types.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearButtons();
        }

        private void loadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadSetup();
        }

        /// <summary>
        /// Removes one button from both the panel and the list; null is ignored.
        /// </summary>
        public void DeleteButton(EventButtonControl button)
        {
            if (button == null)
            {
                return;
            }

            panel1?.Controls?.Remove(button);
            vEventTabletButtons?.Remove(button);
        }

        /// <summary>
        /// Re-lays the buttons column by column from the active collection's top-level event types,
        /// applying the global button size options to each event type first.
        /// </summary>
        public void ResizeAllButtons()
        {
            var headers = EventManager.ActiveChild.m_Children.OfType<EventType>().ToList();
            var prev = (EventButtonControl)null;
            var col = 1;
            for (var index = 0; index < headers.Count; index++)
            {
                var header = headers[index];
                // Only leaf event types get listed; their common parent is put first so it is laid
                // out as the column header.
                List<EventType> children = header.getSelectables<EventType>().Where(t => !t.m_Children.OfType<EventType>().Any()).ToList();
                var prevHeight = 1;
                var locX = 0;
                var parent = children.Select(o => o.m_Parent as EventType).Distinct().FirstOrDefault();
                if (parent != null)
                {
                    children.Insert(0, parent);
                }
                foreach (var child in children)
                {
                    child.ButtonSettingsForTablet.Width = GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeX;
                    child.ButtonSettingsForTablet.Height = GlobalSingleton.NaviModelOptions.GetEventingSettings().m_buttonsizeY;
                    // Event types without a tablet button are skipped but still get the new width
                    // and height.
                    var button = vEventTabletButtons.FirstOrDefault(o => o.Name.Equals(child.GetTreePath(typeof(EventCollection)), StringComparison.InvariantCultureIgnoreCase));
                    if (button != null)
                    {
                        if (button.Header)
                        {
                            button.SetSize();
                            // A stored location sets the column; a stored Y below 4 becomes the
                            // start height, otherwise the group starts 5 below the previous
                            // button.
                            if (child.ButtonSettingsForTablet.HasALocation())
                            {
                                col = child.ButtonSettingsForTablet.Location.X;
                                if (child.ButtonSettingsForTablet.Location.Y < 4)
                                {
                                    prevHeight = child.ButtonSettingsForTablet.Location.Y;
                                }
                                else if (prev != null)
                                {
                                    prevHeight = prev.Location.Y + 5;
                                }
                            }
                            // Example: col 1 and prevHeight 1 with a 60 by 120 button places it at
                            // (1,1), moves prevHeight to 126 and returns 66.
                            locX = SetLocation(col, ref prevHeight, button);
                            SetImage(button, child);
                            prev = button;
                        }
                        else
                        {
                            button.SetSize();
                            if (child.ButtonSettingsForTablet.HasALocation())
                            {
                                col = child.ButtonSettingsForTablet.Location.X;
                            }

                            locX = SetLocation(col, ref prevHeight, button);
                            SetImage(button, child);
                            prev = button;
                        }
                    }
                }

                // The next top-level group starts right of the last placed button, or at 0 when
                // this group placed none.
                col = locX;
            }
        }

        /// <summary>
        /// Rebuilds the image from the event type's stored Base64 data, scaled to the button's
        /// current size; buttons without an image keep none.
        /// </summary>
        private static void SetImage(EventButtonControl button, EventType child)
        {
            if (button.BackgroundImage != null)
            {
                using (var image = EventType.Base64ToImage(child.ButtonImageInBase64))
                {
                    button.BackgroundImage = new Bitmap(image, new Size(button.Width, button.Height));
                }
            }
        }

        /// <summary>
        /// Places the button at (locX, prevHeight), moves prevHeight 5 below it and returns the X 5
        /// past its right edge.
        /// </summary>
        private static int SetLocation(int locX, ref int prevHeight, EventButtonControl button)
        {
            button.Location = new Point(locX, prevHeight);
            prevHeight = button.Height + 5 + button.Location.Y;
            return button.Width + 5 + button.Location.X;
        }

        private void refreshButtonSizesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResizeAllButtons();
        }

        /// <summary>
        /// The relocation handlers act only when the selected item is an Event, and some also need
        /// pipes, videos or a survey to exist.
        /// </summary>
        private void toolStripButtonRelocateToCameraTarget_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent1)
            {
                selctedEvent1.RecalcPosition(EventRelocation.BasedOn.CameraTarget, null, null, true);
            }
        }

        private void toolStripButtonRelocateToTrack_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent1)
            {
                selctedEvent1.RecalcPosition(EventRelocation.BasedOn.Track, null, null, true);
            }
        }

        /// <summary>
        /// Moves the event onto the track first, then applies the chosen static property;
        /// cancelling the dialog changes nothing.
        /// </summary>
        private void recalcRelocateToTrackBasedOnStatic_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent)
            {
                RecalculateBasedOnPropertyForm properties = new RecalculateBasedOnPropertyForm(selctedEvent.GetStaticKeys(), "Static", 0);
                if (properties.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selctedEvent.RecalcPosition(EventRelocation.BasedOn.Track, null, null, true);
                    selctedEvent.RecalcPosition(EventRelocation.BasedOn.StaticProperty, properties.PropertyType, properties.PropertyName, true);
                }
            }
        }
        /// <summary>
        /// Runs only when the data model has at least one pipeline.
        /// </summary>
        private void toolStripButtonRelocateToPipe_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent && GlobalSingleton.DataModel.getSelectables<EPipeLine>().Count > 0)
            {
                selctedEvent.RecalcPosition(EventRelocation.BasedOn.Pipe, null, null, true);
            }
        }

        private void recalcStatic_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent)
            {
                RecalculateBasedOnPropertyForm properties = new RecalculateBasedOnPropertyForm(selctedEvent.GetStaticKeys(), "Static", 0);
                if (properties.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selctedEvent.RecalcPosition(EventRelocation.BasedOn.StaticProperty, properties.PropertyType, properties.PropertyName, true);
                }
            }
        }

        private void recalcDynamic_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent)
            {
                RecalculateBasedOnPropertyForm propererties = new RecalculateBasedOnPropertyForm(selctedEvent.GetDynamicKeys(), "Dynamic", 0);
                if (propererties.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selctedEvent.RecalcPosition(EventRelocation.BasedOn.Dynamicproperty, propererties.PropertyType, propererties.PropertyName, true);
                }
            }
        }

        /// <summary>
        /// Runs only when at least one video is loaded.
        /// </summary>
        private void MoveToVideo_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent && VideoManager.VideoCount() > 0)
            {
                selctedEvent.RecalcPosition(EventRelocation.BasedOn.VideoCursor, null, null, true);
            }
        }

        /// <summary>
        /// Runs only when the data model has a survey.
        /// </summary>
        private void DrapeToDTM_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent && GlobalSingleton.DataModel.GetSurvey() != null)
            {
                selctedEvent.RecalcPosition(EventRelocation.BasedOn.DTM, null, null, true);
            }
        }

        /// <summary>
        /// Relinks all events in the collection that owns the selected event.
        /// </summary>
        private void LinkEvents_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selctedEvent)
            {
                selctedEvent.getParent<EventCollection>().LinkEvents();
            }
        }
        /// <summary>
        /// Opens the popup properties of the selected event's parent event type; nothing happens if
        /// the parent is not an EventType.
        /// </summary>
        private void toolStripPopupProperties_Click(object sender, EventArgs e)
        {
            if (GlobalSingleton.DataModel.GetSelectedItem() is Event selectedEvent)
            {
                var eventType = selectedEvent.m_Parent as EventType;
                eventType?.ActOnPopupProperties(selectedEvent, true);
            }
        }

        /// <summary>
        /// Builds a leaf button for the tree path, creating that event type in the active
        /// collection when absent and copying its shortcut, snap, image and colour.
        /// </summary>
        EventButtonControl CreateDefaultButton(string treePath)
        {
            var eventPath = EventManager.ActiveChild?.CreateEventTypePath(treePath, true);

            var eventModes = ((IEnumerable<EventType.MouseMode>)Enum.GetValues(typeof(EventType.MouseMode))).ToList();
            // Shape is the mode's position in MouseMode minus one, so the first mode gives -1, the
            // header marker NewFormat checks; 0 when there is no event type.
            var shape = eventPath == null ? 0 : eventModes.IndexOf(eventPath.ShapeMouseMode) - 1;
            var button = new EventButtonControl()
            {
                Name = treePath,
                Header = false,
                Text = EventButtonControl.GetButtonText(treePath, false),
                Location = new Point(0, 0),
                Tag = new ButtonTagData(treePath,
                                        shape,
                                        eventPath?.CreateAtModeAfterCreation ?? ButtonTagData.CreateAtModes.Modes.StartEventMode.itemDescription(),
                                        (Shortcut)(eventPath?.ShortcutKey ?? 0),
                                        "",
                                        eventPath?.SnapToAfterCreation ?? ButtonTagData.SnapToEnum.NoSnap,
                                        ButtonTagData.EventingStandardMode.Normal),
                BackgroundImage = EventType.Base64ToImage(eventPath?.ButtonImageInBase64)
                ,
                BackColor = eventPath.m_EventGui.SymbolColor,
                TextBoxHint = treePath
            };

            // A location stored on the event type replaces the default (0,0), which AddNewButton
            // treats as not yet placed.
            if (eventPath.ButtonSettingsForTablet.HasALocation())
            {
                button.Location = eventPath.ButtonSettingsForTablet.Location;
            }
            button.SetColors(eventPath.GetEventGui().SymbolColor);

            // With no active collection a new one named EventTabletCollection is added to the
            // event manager.
            if (EventManager.ActiveChild == null)
            {
                GlobalSingleton.DataModel.GetEventManager(true).AddNewEventCollection(
                    $"EventTabletCollection", true);
            }

            button.SetSize();
            return button;
        }

        /// <summary>
        /// Builds a header button: no shortcut, no snap, no image, white text on the dark system
        /// colour.
        /// </summary>
        EventButtonControl CreateHeaderButton(string treePath)
        {
            var eventPath = EventManager.ActiveChild?.CreateEventTypePath(treePath, true);

            var eventModes = ((IEnumerable<EventType.MouseMode>)Enum.GetValues(typeof(EventType.MouseMode))).ToList();
            var shape = eventPath == null ? 0 : eventModes.IndexOf(eventPath.ShapeMouseMode) - 1;
            var button = new EventButtonControl()
            {
                Name = treePath,
                Header = true,
                Text = EventButtonControl.GetButtonText(treePath, true),
                Location = new Point(0, 0),
                Tag = new ButtonTagData(treePath,
                                        shape,
                                        eventPath?.CreateAtModeAfterCreation ?? ButtonTagData.CreateAtModes.Modes.StartEventMode.itemDescription(),
                                        Shortcut.None,
                                        "",
                                        ButtonTagData.SnapToEnum.NoSnap,
                                        ButtonTagData.EventingStandardMode.Normal),
                ForeColor = Color.White,
                BackColor = SystemColors.ControlDark
            };

            if (eventPath != null && eventPath.ButtonSettingsForTablet.HasALocation())
            {
                button.Location = eventPath.ButtonSettingsForTablet.Location;
            }
            button.SetSize();
            button.TextBoxHint = button.Name;

            return button;
        }

        private void addAllEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddAllEventButtonsToTablet();
        }

        /// <summary>
        /// Regenerates buttons from the active collection: each top-level event type becomes a
        /// column with a header and its leaf types below, or a single button when it has no leaf
        /// types.
        /// </summary>
        public void AddAllEventButtonsToTablet()
        {
            _DesignModeOn = false;

            var eventCollection = EventManager.ActiveChild;

            var types = eventCollection?.m_Children?.OfType<EventType>().ToList();
            // Without an active collection or children nothing is added.
            if (types == null) return;

            var indexColumn = 0;
            var indexRow = 0;
            try
            {
                foreach (var child in types)
                {
                    var row = 0;
                    var newH = 2;

                    var selectables = child.getSelectables<EventType>();
                    var elements = selectables?
                            .Where(t => !t.m_Children.OfType<EventType>().Any())
                            .ToList();


                    // A top-level type without leaf descendants gets one button in the column
                    // given by its own index.
                    if (elements != null && !elements.Any())
                    {
                        var path = child.GetTreePath(typeof(EventCollection));
                        var button = CreateDefaultButton(path);
                        AddNewButton(button, IndexOf(child), out indexRow, out int _, ref row, newH + 5);
                        indexColumn++;
                        continue;
                    }

                    // The header is the parent of the first leaf, and the column is that parent's
                    // index among its siblings.
                    var btn = elements?.FirstOrDefault()?.m_Parent as EventType;

                    var btnPath = elements?.Select(t => t.GetTreePath(typeof(EventCollection))).ToArray();
                    var elemPath = elements?.FirstOrDefault()?.m_Parent as EventType;

                    var treePath = elemPath?.GetTreePath(typeof(EventCollection));
                    var header = CreateHeaderButton(treePath);
                    indexColumn = IndexOf(btn);

                    AddNewButton(header, indexColumn, out indexRow, out _, ref row, newH);
                    // --- Add header and children buttons in the same column
                    foreach (var elem in btnPath)
                    {
                        var childButton = CreateDefaultButton(elem);
                        AddNewButton(childButton, indexColumn, out indexRow, out int _, ref row, newH + 5);
                    }
                }
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
            _DesignModeOn = false;
            designModeToolStripMenuItem.Checked = _DesignModeOn;
            Refresh();
        }
        /// <summary>
        /// Position of the event type among its parent's children, used as the column number.
        /// </summary>
        private static int IndexOf(EventType child)
        {
            return child.m_Parent.m_Children.IndexOf(child);
        }

        /// <summary>
        /// Places the button on a grid by column and row unless it already has a location, adds it
        /// and moves row down by one; x and y return the grid offsets, not the final position.
        /// </summary>
        private void AddNewButton(EventButtonControl button, int column, out int x, out int y, ref int row, int newH)
        {
            y = (button.Height + 2) * row; // Posission on veritcal axis
            x = (button.Width + 2) * column; // Posission on horizontal axis

            if (button.Location.Equals(new Point(0, 0)))
            {
                // Leaf buttons are shifted up by half their height: for 60 by 120 at row 1, column
                // 1, this gives y 122 + 7 - 60 = 69 and X 5 + 62 = 67.
                var yPos = button.Location.Y + y + newH - (button.Header ? 0 : button.Height / 2);
                // A leaf at row 0 would be at 7 - 60 = -53, so it is moved to 25 instead.
                if (yPos < 0)
                {
                    yPos = 25; // Start Button Position
                }

                button.Location = new Point(button.Location.X + 5 + x, yPos);
            }

            AddButton(button);
            row++;
        }

        /// <summary>
        /// Leaves design mode and stores each button's current location on its event type, where
        /// the button builders and ResizeAllButtons read it.
        /// </summary>
        private void exitDesignModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _DesignModeOn = false;
            foreach (var button in vEventTabletButtons)
            {
                if (button == null)
                {
                    continue;
                }

                EventType eventType = button.GetEventType();
                eventType.ButtonSettingsForTablet.Location = button.Location;
            }
        }

        #region EventManager.IActiveEventCollectionListner implementation

        /// <summary>
        /// Listener callback: clears the tablet, then regenerates it and updates the collection
        /// label when the new collection is not null.
        /// </summary>
        public void NewActiveChild(EventCollection newCollection)
        {
            ClearButtons();
            if (newCollection != null)
            {
                AddAllEventButtonsToTablet();
                EventCollectionTextBox.Text = EventManager.ActiveChild?.EModel.Name;
            }
        }

        #endregion

        /// <summary>
        /// Assigns the current active collection back to ActiveChild, then shows its name in the
        /// label.
        /// </summary>
        private void bRefreshActiveEventCollectionButton_Click(object sender, System.EventArgs e)
        {
            EventManager.ActiveChild = EventManager.ActiveChild;
            EventCollectionTextBox.Text = EventManager.ActiveChild?.EModel.Name;
        }

        /// <summary>
        /// Lets the user pick an event collection; no choice leaves the active one unchanged.
        /// </summary>
        private void EventCollectionTextBox_Click(object sender, System.EventArgs e)
        {
            var g = GlobalSingleton.DataModel.getSelectableFromUser<EventCollection>("Select Event Collection", (Form)GlobalSingleton.MF, GlobalSingleton.DataModel.GetEventManager(false).getSelectables<EventCollection>());
            if (g != null)
            {
                EventManager.ActiveChild = g;
            }
        }

        #region Export/Import


        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSetup();
        }

        #endregion

        /// <summary>
        /// Copies each non-header button's back colour into its event type's symbol colour.
        /// </summary>
        private void tabletToEventLevelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (EventButtonControl button in vEventTabletButtons)
            {
                if (!button.Header)
                {
                    button.GetEventType().m_EventGui.SymbolColor = button.BackColor;
                }
            }
        }

        /// <summary>
        /// Copies each non-header event type's symbol colour onto its button.
        /// </summary>
        private void eventLevelsToTabletToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (EventButtonControl button in vEventTabletButtons)
            {
                if (!button.Header)
                {
                    EventType eventType = button.GetEventType();
                    button.BackColor = eventType.m_EventGui.SymbolColor;
                }
            }
        }

        /// <summary>
        /// Writes (0,0) as every button's stored location, the point AddNewButton treats as not yet
        /// placed.
        /// </summary>
        private void resetButtonLocationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (EventButtonControl button in vEventTabletButtons)
            {
                EventType eventType = button.GetEventType();
                eventType.ButtonSettingsForTablet.Location = new Point(0, 0);
            }
        }

        /// <summary>
        /// Reloads the source list on each click, so sources added since the last load appear.
        /// </summary>
        private void sourceComboBox_Click(object sender, EventArgs e)
        {
            var sources = InformationLibrary.GetSources(EventManager.ActiveChild);
            if (sourceComboBox?.ComboBox != null)
            {
                sourceComboBox.ComboBox.DataSource = sources;
            }
        }

        /// <summary>
        /// Selected source as text, or an empty string when nothing is selected.
        /// </summary>
        public string GetSource()
        {
            return sourceComboBox?.ComboBox?.SelectedValue?.ToString() ?? "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the menu, toolbar and scrolling button panel, wiring each item's Click to its
        /// handler; the exit design mode item starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventingTabletWindow));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.bNew_Button = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bRelocateToCameraTarget = new System.Windows.Forms.ToolStripButton();
            this.bButtonRelocateToPipe = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToStatic = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToDynamic = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToVideo = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToDTM = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToTrack = new System.Windows.Forms.ToolStripButton();
            this.bRelocateToTrackBasedOnStaticProperty = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.bLinkEvents = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.bPopupProperties = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.EventCollectionTextBox = new System.Windows.Forms.ToolStripLabel();
            this.bRefreshActiveEventCollectionButton = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.designModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshButtonSizesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addAllEventsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.colorSyncToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabletToEventLevelsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eventLevelsToTabletToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetButtonLocationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitDesignModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.sourceComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // toolStrip1
            //
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bNew_Button,
            this.toolStripSeparator1,
            this.bRelocateToCameraTarget,
            this.bButtonRelocateToPipe,
            this.bRelocateToStatic,
            this.bRelocateToDynamic,
            this.bRelocateToVideo,
            this.bRelocateToDTM,
            this.bRelocateToTrack,
            this.bRelocateToTrackBasedOnStaticProperty,
            this.toolStripSeparator2,
            this.bLinkEvents,
            this.toolStripSeparator3,
            this.bPopupProperties,
            this.toolStripSeparator4,
            this.EventCollectionTextBox,
            this.bRefreshActiveEventCollectionButton,
            this.sourceComboBox});
            this.toolStrip1.Location = new System.Drawing.Point(0, 27);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(472, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            //
            // bNew_Button
            //
            this.bNew_Button.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bNew_Button.Image = ((System.Drawing.Image)(resources.GetObject("bNew_Button.Image")));
            this.bNew_Button.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bNew_Button.Name = "bNew_Button";
            this.bNew_Button.Size = new System.Drawing.Size(24, 24);
            this.bNew_Button.Text = "New Button";
            this.bNew_Button.ToolTipText = "New Button";
            this.bNew_Button.Click += new System.EventHandler(this.toolStripNew_Button_Click);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            //
            // bRelocateToCameraTarget
            //
            this.bRelocateToCameraTarget.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToCameraTarget.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToCameraTarget.Image")));
            this.bRelocateToCameraTarget.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToCameraTarget.Name = "bRelocateToCameraTarget";
            this.bRelocateToCameraTarget.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToCameraTarget.Text = "Move To Camera Target";
            this.bRelocateToCameraTarget.Click += new System.EventHandler(this.toolStripButtonRelocateToCameraTarget_Click);
            //
            // bButtonRelocateToPipe
            //
            this.bButtonRelocateToPipe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bButtonRelocateToPipe.Image = ((System.Drawing.Image)(resources.GetObject("bButtonRelocateToPipe.Image")));
            this.bButtonRelocateToPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bButtonRelocateToPipe.Name = "bButtonRelocateToPipe";
            this.bButtonRelocateToPipe.Size = new System.Drawing.Size(24, 24);
            this.bButtonRelocateToPipe.Text = "Move To Pipe";
            this.bButtonRelocateToPipe.Click += new System.EventHandler(this.toolStripButtonRelocateToPipe_Click);
            //
            // bRelocateToStatic
            //
            this.bRelocateToStatic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToStatic.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToStatic.Image")));
            this.bRelocateToStatic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToStatic.Name = "bRelocateToStatic";
            this.bRelocateToStatic.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToStatic.Text = "Move To Static Property";
            this.bRelocateToStatic.ToolTipText = "Relocate To Static Property";
            this.bRelocateToStatic.Click += new System.EventHandler(this.recalcStatic_Click);
            //
            // bRelocateToDynamic
            //
            this.bRelocateToDynamic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToDynamic.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToDynamic.Image")));
            this.bRelocateToDynamic.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToDynamic.Name = "bRelocateToDynamic";
            this.bRelocateToDynamic.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToDynamic.Text = "Move To Dynamic Property";
            this.bRelocateToDynamic.Click += new System.EventHandler(this.recalcDynamic_Click);
            //
            // bRelocateToVideo
            //
            this.bRelocateToVideo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToVideo.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToVideo.Image")));
            this.bRelocateToVideo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToVideo.Name = "bRelocateToVideo";
            this.bRelocateToVideo.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToVideo.Text = "Move To Video Cursor(KP)";
            this.bRelocateToVideo.ToolTipText = "Relocate To Video Cursor(KP)";
            this.bRelocateToVideo.Click += new System.EventHandler(this.MoveToVideo_Click);
            //
            // bRelocateToDTM
            //
            this.bRelocateToDTM.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToDTM.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToDTM.Image")));
            this.bRelocateToDTM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToDTM.Name = "bRelocateToDTM";
            this.bRelocateToDTM.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToDTM.Text = "Move To DTM";
            this.bRelocateToDTM.Click += new System.EventHandler(this.DrapeToDTM_Click);
            //
            // bRelocateToTrack
            //
            this.bRelocateToTrack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToTrack.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToTrack.Image")));
            this.bRelocateToTrack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToTrack.Name = "bRelocateToTrack";
            this.bRelocateToTrack.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToTrack.Text = "Move To Track";
            this.bRelocateToTrack.Click += new System.EventHandler(this.toolStripButtonRelocateToTrack_Click);
            //
            // bRelocateToTrackBasedOnStaticProperty
            //
            this.bRelocateToTrackBasedOnStaticProperty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRelocateToTrackBasedOnStaticProperty.Image = ((System.Drawing.Image)(resources.GetObject("bRelocateToTrackBasedOnStaticProperty.Image")));
            this.bRelocateToTrackBasedOnStaticProperty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRelocateToTrackBasedOnStaticProperty.Name = "bRelocateToTrackBasedOnStaticProperty";
            this.bRelocateToTrackBasedOnStaticProperty.Size = new System.Drawing.Size(24, 24);
            this.bRelocateToTrackBasedOnStaticProperty.Text = "Move To Track Based On Static Property";
            this.bRelocateToTrackBasedOnStaticProperty.ToolTipText = "Relocate To Track Based On Static Property";
            this.bRelocateToTrackBasedOnStaticProperty.Click += new System.EventHandler(this.recalcRelocateToTrackBasedOnStatic_Click);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            //
            // bLinkEvents
            //
            this.bLinkEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bLinkEvents.Image = ((System.Drawing.Image)(resources.GetObject("bLinkEvents.Image")));
            this.bLinkEvents.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLinkEvents.Name = "bLinkEvents";
            this.bLinkEvents.Size = new System.Drawing.Size(24, 24);
            this.bLinkEvents.Text = "Refresh Link Events";
            this.bLinkEvents.Click += new System.EventHandler(this.LinkEvents_Click);
            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            //
            // bPopupProperties
            //
            this.bPopupProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bPopupProperties.Image = ((System.Drawing.Image)(resources.GetObject("bPopupProperties.Image")));
            this.bPopupProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bPopupProperties.Name = "bPopupProperties";
            this.bPopupProperties.Size = new System.Drawing.Size(24, 24);
            this.bPopupProperties.Text = "Popup Properties";
            this.bPopupProperties.Click += new System.EventHandler(this.toolStripPopupProperties_Click);
            //
            // toolStripSeparator4
            //
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            //
            // EventCollectionTextBox
            //
            this.EventCollectionTextBox.Name = "EventCollectionTextBox";
            this.EventCollectionTextBox.Size = new System.Drawing.Size(0, 24);
            this.EventCollectionTextBox.Click += new System.EventHandler(this.EventCollectionTextBox_Click);
            //
            // bRefreshActiveEventCollectionButton
            //
            this.bRefreshActiveEventCollectionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bRefreshActiveEventCollectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bRefreshActiveEventCollectionButton.Name = "bRefreshActiveEventCollectionButton";
            this.bRefreshActiveEventCollectionButton.Size = new System.Drawing.Size(23, 24);
            this.bRefreshActiveEventCollectionButton.Text = "Refresh Event Tablet";
            this.bRefreshActiveEventCollectionButton.Click += new System.EventHandler(this.bRefreshActiveEventCollectionButton_Click);
            //
            // menuStrip1
            //
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.exitDesignModeToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(472, 27);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            //
            // fileToolStripMenuItem
            //
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.loadToolStripMenuItem,
            this.exportToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(41, 23);
            this.fileToolStripMenuItem.Text = "File";
            //
            // newToolStripMenuItem
            //
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(122, 24);
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            //
            // loadToolStripMenuItem
            //
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(122, 24);
            this.loadToolStripMenuItem.Text = "Import";
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            //
            // exportToolStripMenuItem
            //
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(122, 24);
            this.exportToolStripMenuItem.Text = "Export";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            //
            // editToolStripMenuItem
            //
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.designModeToolStripMenuItem,
            this.refreshButtonSizesToolStripMenuItem,
            this.addAllEventsToolStripMenuItem,
            this.colorSyncToolStripMenuItem,
            this.resetButtonLocationsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(44, 23);
            this.editToolStripMenuItem.Text = "Edit";
            //
            // designModeToolStripMenuItem
            //
            this.designModeToolStripMenuItem.Name = "designModeToolStripMenuItem";
            this.designModeToolStripMenuItem.Size = new System.Drawing.Size(221, 24);
            this.designModeToolStripMenuItem.Text = "Design Mode";
            this.designModeToolStripMenuItem.Click += new System.EventHandler(this.designModeToolStripMenuItem_Click);
            //
            // refreshButtonSizesToolStripMenuItem
            //
            this.refreshButtonSizesToolStripMenuItem.Name = "refreshButtonSizesToolStripMenuItem";
            this.refreshButtonSizesToolStripMenuItem.Size = new System.Drawing.Size(221, 24);
            this.refreshButtonSizesToolStripMenuItem.Text = "Refresh Button Sizes";
            this.refreshButtonSizesToolStripMenuItem.Click += new System.EventHandler(this.refreshButtonSizesToolStripMenuItem_Click);
            //
            // addAllEventsToolStripMenuItem
            //
            this.addAllEventsToolStripMenuItem.Name = "addAllEventsToolStripMenuItem";
            this.addAllEventsToolStripMenuItem.Size = new System.Drawing.Size(221, 24);
            this.addAllEventsToolStripMenuItem.Text = "Add All Events";
            this.addAllEventsToolStripMenuItem.Click += new System.EventHandler(this.addAllEventsToolStripMenuItem_Click);
            //
            // colorSyncToolStripMenuItem
            //
            this.colorSyncToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tabletToEventLevelsToolStripMenuItem,
            this.eventLevelsToTabletToolStripMenuItem});
            this.colorSyncToolStripMenuItem.Name = "colorSyncToolStripMenuItem";
            this.colorSyncToolStripMenuItem.Size = new System.Drawing.Size(221, 24);
            this.colorSyncToolStripMenuItem.Text = "Color Sync";
            //
            // tabletToEventLevelsToolStripMenuItem
            //
            this.tabletToEventLevelsToolStripMenuItem.Name = "tabletToEventLevelsToolStripMenuItem";
            this.tabletToEventLevelsToolStripMenuItem.Size = new System.Drawing.Size(211, 24);
            this.tabletToEventLevelsToolStripMenuItem.Text = "Tablet to Event Levels";
            this.tabletToEventLevelsToolStripMenuItem.Click += new System.EventHandler(this.tabletToEventLevelsToolStripMenuItem_Click);
            //
            // eventLevelsToTabletToolStripMenuItem
            //
            this.eventLevelsToTabletToolStripMenuItem.Name = "eventLevelsToTabletToolStripMenuItem";
            this.eventLevelsToTabletToolStripMenuItem.Size = new System.Drawing.Size(211, 24);
            this.eventLevelsToTabletToolStripMenuItem.Text = "Event Levels to Tablet";
            this.eventLevelsToTabletToolStripMenuItem.Click += new System.EventHandler(this.eventLevelsToTabletToolStripMenuItem_Click);
            //
            // resetButtonLocationsToolStripMenuItem
            //
            this.resetButtonLocationsToolStripMenuItem.Name = "resetButtonLocationsToolStripMenuItem";
            this.resetButtonLocationsToolStripMenuItem.Size = new System.Drawing.Size(221, 24);
            this.resetButtonLocationsToolStripMenuItem.Text = "Reset Button Locations";
            this.resetButtonLocationsToolStripMenuItem.Click += new System.EventHandler(this.resetButtonLocationsToolStripMenuItem_Click);
            //
            // exitDesignModeToolStripMenuItem
            //
            this.exitDesignModeToolStripMenuItem.Name = "exitDesignModeToolStripMenuItem";
            this.exitDesignModeToolStripMenuItem.Size = new System.Drawing.Size(128, 23);
            this.exitDesignModeToolStripMenuItem.Text = "Exit Design Mode";
            this.exitDesignModeToolStripMenuItem.Visible = false;
            this.exitDesignModeToolStripMenuItem.Click += new System.EventHandler(this.exitDesignModeToolStripMenuItem_Click);
            //
            // panel1
            //
            this.panel1.AutoScroll = true;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 54);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(472, 120);
            this.panel1.TabIndex = 3;
            //
            // sourceComboBox
            //
            this.sourceComboBox.Name = "sourceComboBox";
            this.sourceComboBox.Size = new System.Drawing.Size(121, 27);
            this.sourceComboBox.Click += new System.EventHandler(this.sourceComboBox_Click);
            //
            // EventingTabletWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(472, 174);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(109, 63);
            this.Name = "EventingTabletWindow";
            this.Text = "Eventing Tablet";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
