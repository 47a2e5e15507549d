/*
 * Represents one tide port, primary or secondary, as an ENMSelectable item that stores its
 * position, datum, time offsets and a TideCalculator. A global timer recomputes the current tide
 * every 10 seconds. The context menu opens a tide graph, a secondary-port dialog, an edit form, a
 * save prompt or the tide calculator dialog. Values from the edit and secondary-port dialogs are
 * copied into public fields and mirrored into calc. Serialize stores those fields with the
 * harmonic constants as semicolon-joined strings, and rebuilds calc from them when calc has no
 * constants. save writes a plain-text report, and DrawGL draws a coloured sphere and label at
 * location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System.IO;
using System.Text;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.ESerializer;
using System.Drawing;

namespace NaviModel.Tide
{
    /// <summary>
    /// Several settings live twice: as fields here (MeanSeaLevel, LAT, PortScaleFactor,
    /// PortOffsetTime, admiral_*) and inside calc. They are copied across in f_FormClosed,
    /// onAddSecondaryPort and Serialize, so a change to one copy alone leaves the tide calculation
    /// out of step with what the grid and files show.
    /// </summary>
    public class PortList : ENMSelectable
    {
        /// <summary>
        /// Target of save(). onSave only opens a file dialog when no file exists at this path.
        /// </summary>
        public string m_sSavefile = "";

        //File paths
        public string m_sAdmiralityConstantsFile = "";

        /// <summary>
        /// Name of the port this one was created from. It is set only by onAddSecondaryPort and
        /// written by save only when isSecondaryPort is true.
        /// </summary>
        public string m_primaryPort = "";
        /// <summary>
        /// Easting and Northing are kept separately from location. f_FormClosed and
        /// onAddSecondaryPort rebuild location from them with z = 0.
        /// </summary>
        public double Easting = 0;                                          //[meters]
        public double Northing = 0;                                         // [meters]
        public bool isSecondaryPort;
        /// <summary>
        /// Position in meters, or null. DrawGL skips drawing when it is null, and
        /// GetCenterPositionENZ_cm and GetBoundingBox scale it by 100 to centimetres.
        /// </summary>
        public EVector3D location; // [meters]
        public double MeanSeaLevel = 0;                                     //[meters]
        /// <summary>
        /// Copied into calc.LAT on edit and deserialization, and inherited unchanged by secondary
        /// ports.
        /// </summary>
        public double LAT = 0;
        public string PortID = "";
        public string Name = "";

        // User configurable
        private TimeSpan utcTimeOffset = new TimeSpan(0, 0, 0, 0);

        /// <summary>
        /// Despite the _hours suffix this is a TimeSpan. f_FormClosed converts the form's hour
        /// value with TimeSpan.FromHours.
        /// </summary>
        public TimeSpan UTCTimeOffset_hours
        {
            get { return this.utcTimeOffset; }
            set { this.utcTimeOffset = value; }
        }

        /// <summary>
        /// Time shift of a secondary port, built in onAddSecondaryPort from separate day, hour,
        /// minute and second values and copied to calc.offset.
        /// </summary>
        public TimeSpan PortOffsetTime = new TimeSpan(0, 0, 0, 0);

        //Scale factor for secondary port
        public double PortScaleFactor = 1.0;

        /// <summary>
        /// Mirrored into calc.useAdmiralityMethod by f_FormClosed, and written as True/False by
        /// save.
        /// </summary>
        public bool useAdmiralityMethod = true;
        public string Contributor = "";

        public int GraphTimeWindow_days = 7;
        public int GraphTimeWindow_hours = 0;
        public int GraphTimeWindow_mins = 0;
        public int GraphResolution_mins = 15;
        public DateTime Start_Date = DateTime.MinValue;
        public DateTime End_Date = DateTime.MinValue;

        /// <summary>
        /// Each new instance takes the next colour from the profile palette. Serialize uses another
        /// palette colour as its default when no stored colour exists.
        /// </summary>
        public Color m_MarkerColor = AlvetroWebColors.getNextProfileColor();

        /// <summary>
        /// Computes the tide for the timer tick and holds the harmonic constants. Replacing it
        /// through the calculator property also refreshes Dictstringlist, which assigning this
        /// field directly does not.
        /// </summary>
        public TideCalculator calc = new TideCalculator();
        /// <summary>
        /// Line created on the graph control by onShowGraph.
        /// </summary>
        private GraphLines1D TideGraphLine;
        /// <summary>
        /// Set by CreateGraphForm through its ref parameter. TidalGraphsExists and
        /// CloseAllTidalGraphs inspect it on this port and its children.
        /// </summary>
        public TideDataView TideGraphForm;
        /// <summary>
        /// Serialized copy of calc.Constants, one entry per constant as
        /// "name;amplitude;phase;speed", for example "X;1.2;45;30". Values use ToString() and
        /// double.TryParse without a culture argument, so both follow the current culture.
        /// </summary>
        private List<string> Dictstringlist = new List<string>();
        GraphPainterControl grp = new GraphPainterControl();

        /// <summary>
        /// Refreshed by onTimerTick and shown read-only under "Current tide". It stays 0 until the
        /// first tick.
        /// </summary>
        public double currentTide_m = 0;

        /// <summary>
        /// UTC and local moments of the last timer tick. The grid prints both as HH:mm:ss.
        /// </summary>
        public DateTime timecalculation;
        public DateTime localtimecalculation;
        public double val_m = 0;

        // place for collecting tidal Data
        public List<Tuple<DateTime, double>> TideValueList = new List<Tuple<DateTime, double>>();



        /// <summary>
        /// Copies of calc.f4/f6 (phase) and calc.F4/F6 (amplitude), taken on edit and
        /// secondary-port creation. Serialize stores them as "pf4", "pf6", "aF4" and "aF6" and
        /// pushes them back into calc when it rebuilds the constants.
        /// </summary>
        public double admiral_Phasef4 = 0.0;
        public double admiral_Phasef6 = 0.0;
        public double admiral_AmpF4 = 0.0;
        public double admiral_AmpF6 = 0.0;

        /// <summary>
        /// Every instance, including each secondary port created in onAddSecondaryPort, registers
        /// its own tick with the global timer at 10000, which the grid describes as every 10
        /// seconds.
        /// </summary>
        public PortList()
        {
            GlobalTimer.addTimerTarget(onTimerTick, 10000);
        }

        /// <summary>
        /// Shared by the tide calculator dialog, the graph x-axis formatter and the
        /// persisted-result times in the grid.
        /// </summary>
        static string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Takes local time first and converts it to UTC, so the two displayed times describe the
        /// same moment. The calculator receives UTC and MeanSeaLevel.
        /// </summary>
        private void onTimerTick()
        {
            localtimecalculation = DateTime.Now;
            timecalculation = localtimecalculation.ToUniversalTime();
            currentTide_m = calc.GetTideAtTime(timecalculation, MeanSeaLevel); //in [m] 
        }

        /// <summary>
        /// The setter turns the new calculator's constants into Dictstringlist before swapping
        /// calc. Serialize then writes the new constants, because it only rebuilds the list itself
        /// when the list is empty.
        /// </summary>
        public TideCalculator calculator
        {
            get { return this.calc; }
            set
            {
                TideCalculator tc = value;
                List<string> tmp = new List<string>();
                foreach (var c in tc.Constants)
                {
                    // Four fields joined with ';'. Serialize later reads back only the first three
                    // of them.
                    var stringconst = c.Item1 + ";" + c.Item2.Amplitude_m.ToString() + ";" + c.Item2.Phaseshift_deg.ToString() + ";" + c.Item2.Speed_degperhour.ToString();
                    tmp.Add(stringconst);
                }
                Dictstringlist = tmp;
                this.calc = value;
            }
        }

        /// <summary>
        /// The order and conditions here must match the nIndex steps in OnContextMenuCommand. Add
        /// secondary port and Edit appear only on primary ports, and the Clear item appears only
        /// while a calculator result is persisted.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);


            items.Add("Tide graph...");
            if (isSecondaryPort == false)
            {
                items.Add("Add secondary port...");
                items.Add("Edit...");
            }

            items.Add("Save");

            items.Add(new ToolStripSeparator());

            items.Add("Tide calculator...");
            if (persistedCalculatorTide)
            {
                items.Add("Clear saved tide calculation");
            }

            if (items.Count > 0)
                items.Add(new ToolStripSeparator());

        }

        /// <summary>
        /// The base class consumes its own items and returns the remaining index. Each nIndex-- ==
        /// 0 test compares before decrementing, so at most one handler runs. For a secondary port
        /// with index 2 after the base: Tide graph fails (2→1), the primary-only block is skipped,
        /// Save fails (1→0), and Tide calculator matches (0→-1). A negative value is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) // Tidal graph...
                onShowGraph();

            if (isSecondaryPort == false)
            {
                if (nIndex-- == 0) // Add secondary port...
                    onAddSecondaryPort(Easting, Northing);
                if (nIndex-- == 0) // edit...
                    onEdit();
            }

            if (nIndex-- == 0) // Save...
                onSave();

            if (nIndex-- == 0) // Tide Calculator...
                onTideCalculator();

            // && short-circuits, so the index only advances past the Clear item when that item was
            // actually shown.
            if (persistedCalculatorTide && nIndex-- == 0) // Clear Tide Calculator...
                onClearPersistedTideCalculation();
            return nIndex;
        }

        /// <summary>
        /// Result kept from the tide calculator dialog. It is held in memory only, since Serialize
        /// and save do not write it, and the grid shows it while persistedCalculatorTide is true.
        /// </summary>
        double calculatedTide_m = 0;
        DateTime calculatedTideAtUtcTime;
        DateTime calculatedTideAtLocalTime;
        bool persistedCalculatorTide = false;

        /// <summary>
        /// The dialog receives this port's calculator, mean sea level and UTC offset. Cancelling
        /// returns early, and a confirmed dialog only stores its result when SaveTideCalculation is
        /// set.
        /// </summary>
        private void onTideCalculator()
        {
            TideCalculatorAutoForm tidecalc = new TideCalculatorAutoForm(PortList.DateTimeFormat, this.calc, this.MeanSeaLevel, this.UTCTimeOffset_hours);
            AutoForm f = new AutoForm(tidecalc, "Tide Calculator - " + Name, 400);
            f.SetHelpUrl(DataModel.GetHelpFile(), "Tide_TidalCalculator.htm#Tide_TidalCalculator");
            f.HideResetButton();
            if (!f.ShowDialog(GlobalSingleton.MF))
                return;

            if (tidecalc.SaveTideCalculation)
            {
                this.persistedCalculatorTide = true;
                this.calculatedTide_m = tidecalc.CalculatedTide;
                this.calculatedTideAtUtcTime = tidecalc.CalculatedTideTimeUtc;
                this.calculatedTideAtLocalTime = tidecalc.CalculatedTideTimeLocal;

            }
        }

        /// <summary>
        /// Only the flag is cleared. The stored values remain but are no longer shown in the grid
        /// or the menu.
        /// </summary>
        private void onClearPersistedTideCalculation()
        {
            this.persistedCalculatorTide = false;
        }

        /// <summary>
        /// Opens a TideDataView for this single port, docked at the bottom when the main form has a
        /// DockPanel and owned by the main form otherwise. graphForm receives the new view through
        /// its ref parameter.
        /// </summary>
        private void CreateGraphForm(string GraphName, ref GraphPainterControl graph, ref TideDataView graphForm)
        {
            DockPanel dp = GlobalSingleton.MF.DockPanel;
            var list = new List<PortList>();
            list.Add(this);
            graphForm = new TideDataView(list);
            graphForm.SetName(GraphName);

            if (dp != null)
                graphForm.Show(dp, DockState.DockBottom);
            else
                graphForm.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Each call builds a new graph control whose x-axis formatter is anchored at the current
        /// time, and opens a new view that replaces the TideGraphForm reference.
        /// </summary>
        private void onShowGraph()
        {
            grp = new GraphPainterControl();
            grp.painter.XLabel = "Time ";
            grp.painter.YLabel = "Height [" + GlobalUnitScheme.GetZUnitShortName() + "]";
            var dt = DateTime.Now;
            grp.painter.xNumberFormat = new GraphPainter.dateTimeNumberFormatter(dt, DateTimeFormat);
            TideGraphLine = grp.AddLine();
            CreateGraphForm(this.Name, ref grp, ref TideGraphForm);
        }

        /// <summary>
        /// Dialog host for onAddSecondaryPort. ExposeGui binds its public fields by ref, and they
        /// are read back after the dialog returns OK.
        /// </summary>
        public class SecondaryPortSetup : AutoForm.Host   // Secondary port popup
        {
            public DateTime offset;
            public double easting, northing;
            public int days, hour, min, sec;
            public double scalefactor = 1.0;

            public SecondaryPortSetup(double atEasting, double atNothing)
            {
                easting = atEasting;
                northing = atNothing;
            }

            // Popup menu
            public void ExposeGui(AutoControl.Handler v)
            {
                v.LabelHeader("Position");
                v.DoubleWithXYUnit("Easting ", ref easting);
                v.DoubleWithXYUnit("Northing ", ref northing);

                v.LabelHeader("Scale factor");
                // The validation message is chosen from the value of scalefactor at the moment
                // ExposeGui runs, so it only appears once that value is 0 or less.
                v.Double("Scale factor ", ref scalefactor, "", 1.0, scalefactor > 0 ? null : "Value must be > 0");

                v.LabelHeader("Time offset");
                // The four offsets are combined with new TimeSpan(days, hour, min, sec), which
                // carries overflow upward: 90 minutes becomes 01:30:00.
                v.Int("Day offset ", ref days, "days");
                v.Int("Hour offset ", ref hour, "hours");
                v.Int("Min offset ", ref min, "min");
                v.Int("Second offset ", ref sec, "sec");
            }
        }

        /// <summary>
        /// Builds a child PortList from the dialog values. It inherits this port's name plus "
        /// Secondary", its mean sea level, UTC offset, LAT, harmonic constants and admiralty
        /// settings.
        /// </summary>
        private void onAddSecondaryPort(double atEasting, double atNothing)
        {
            var setup = new SecondaryPortSetup(atEasting, atNothing);
            AutoForm f = new AutoForm(setup, "Secondary Port", 300);
            f.SetHelpUrl(DataModel.GetHelpFile(), "Tide_SecondaryPortAndParams.htm#Tide_AddSecondaryPort");
            f.HideResetButton();

            if (!f.ShowDialog(GlobalSingleton.MF))
                return;

            // The new instance registers its own timer tick in its constructor.
            PortList m_portlist = new PortList();

            m_portlist.Name = Name + " Secondary";
            m_portlist.Easting = setup.easting;
            m_portlist.Northing = setup.northing;
            m_portlist.MeanSeaLevel = MeanSeaLevel;
            m_portlist.UTCTimeOffset_hours = UTCTimeOffset_hours;
            m_portlist.PortScaleFactor = setup.scalefactor;
            m_portlist.PortOffsetTime = new TimeSpan(setup.days, setup.hour, setup.min, setup.sec);
            m_portlist.isSecondaryPort = true;
            m_portlist.LAT = LAT;
            m_portlist.m_primaryPort = Name;
            m_portlist.location = new EVector3D(setup.easting, setup.northing, 0);

            // calculation
            m_portlist.calculator = new TideCalculator();
            // The calculator setter ran with an empty calculator, so the child's Dictstringlist
            // stays empty when Constants is assigned below. Its first Serialize rebuilds the list
            // because the count is zero.
            m_portlist.calculator.offset = m_portlist.PortOffsetTime;
            m_portlist.calculator.scaleFactor = setup.scalefactor;
            m_portlist.calculator.F4 = this.calculator.F4;
            m_portlist.calculator.F6 = this.calculator.F6;
            m_portlist.calculator.f4 = this.calculator.f4;
            m_portlist.calculator.f6 = this.calculator.f6;
            m_portlist.calculator.Constants = this.calculator.Constants;
            // The unqualified calculator here refers to this primary port, so the child's
            // admiral_* fields copy the primary's values.
            m_portlist.admiral_AmpF4 = calculator.F4;
            m_portlist.admiral_AmpF6 = calculator.F6;
            m_portlist.admiral_Phasef4 = calculator.f4;
            m_portlist.admiral_Phasef6 = calculator.f6;

            // DrawGL copies a non-empty EModel.Name back into Name, so the trimmed name ends up in
            // both.
            m_portlist.EModel.Name = m_portlist.Name.Trim();

            m_portlist.m_sAdmiralityConstantsFile = this.m_sAdmiralityConstantsFile;
            m_portlist.calculator.absoluteFilePathToAdmiralityConstants = this.m_sAdmiralityConstantsFile;
            // Makes the new port a child, which GetChildren<PortList> returns in TidalGraphsExists
            // and CloseAllTidalGraphs.
            AddChild(m_portlist);
            Refresh();
        }

        /// <summary>
        /// The form's values are applied in f_FormClosed, which is attached before the modal dialog
        /// is shown.
        /// </summary>
        private void onEdit()
        {
            var editForm = new PortSetupForm(this, false);
            editForm.SetHelpUrl(DataModel.GetHelpFile(), "Tide_PortAndTidalParametres.htm#TideEditPortAndTidalParams");
            editForm.FormClosed += new FormClosedEventHandler(f_FormClosed);
            editForm.ShowDialog(GlobalSingleton.MF);
        }

        /// <summary>
        /// Returns true when this port or any PortList child returned by GetChildren has an open
        /// graph view reference.
        /// </summary>
        private bool TidalGraphsExists()
        {
            if (TideGraphForm != null)
                return true;
            bool found = false;
            foreach (var child in GetChildren<PortList>())
            {
                if (child.TideGraphForm != null)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Closes the graph view of this port and of each PortList child, skipping any that are
        /// null.
        /// </summary>
        private void CloseAllTidalGraphs()
        {
            TideGraphForm?.Close();
            foreach (var child in GetChildren<PortList>())
            {

                child.TideGraphForm?.Close();
            }
        }

        /// <summary>
        /// Prompts only when m_sSavefile does not point to an existing file. A chosen path shorter
        /// than two characters is not adopted, but any non-null result still calls save with the
        /// current m_sSavefile. A null result skips saving.
        /// </summary>
        private void onSave()
        {
            string sLocation = null;
            if (File.Exists(m_sSavefile) == false)
            {
                sLocation = EFile.saveFileDialog("Tide (*.etd)|*.etd", m_sSavefile);
                if (sLocation?.Length >= 2)
                    m_sSavefile = sLocation;
                if (sLocation != null)
                    save();
            }
            else
                save();
        }


        /// <summary>
        /// Fills the property grid. "Current tide" shows the last timer tick, so its values can be
        /// up to one interval old, and the persisted calculator result is shown only while its flag
        /// is set.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("General");
            dgc.add("Name", Name.ToString(CultureInfo.InvariantCulture)).setDescription("Name of port");

            if (persistedCalculatorTide)
            {
                dgc.addCategory("Calculated tide");
                dgc.add("Tide", EUtil.FormatWithZUnit(calculatedTide_m)).setDescription("Calculated tide persisted by the tide calculator.").setReadOnly();
                dgc.add("UTC Time", calculatedTideAtUtcTime.ToString(PortList.DateTimeFormat, CultureInfo.InvariantCulture)).setDescription("Utc time for calculated tide.").setReadOnly();
                dgc.add("Local PC Time", calculatedTideAtLocalTime.ToString(PortList.DateTimeFormat, CultureInfo.InvariantCulture)).setDescription("Local PC time for calculated tide.").setReadOnly();
            }

            dgc.addCategory("Current tide");
            dgc.add("Tide", EUtil.FormatWithZUnit(currentTide_m)).setDescription("Tide value updated every 10 seconds.").setReadOnly();
            dgc.add("UTC Time", timecalculation.ToString("HH:mm:ss", CultureInfo.InvariantCulture)).setDescription("Utc time used for tide calculation.").setReadOnly();
            dgc.add("Local PC Time", localtimecalculation.ToString("HH:mm:ss", CultureInfo.InvariantCulture)).setDescription("Local PC time used for tide calculation.").setReadOnly();

            dgc.addCategory("Setup");
            dgc.add("Path", m_sSavefile).setDescription("Tide File Path.").setReadOnly();
            dgc.add("Path of constants", m_sAdmiralityConstantsFile).setDescription(@"Optional path to file containing table VII constants from the admiralty tide book. If not specified the calculation will be performed in a standard way not as precise.").setReadOnly();
            dgc.add("Easting", EUtil.FormatWithXYUnit(Easting, true)).setDescription("Easting.").setReadOnly();
            dgc.add("Northing", EUtil.FormatWithXYUnit(Northing, true)).setDescription("Northing.").setReadOnly();
            dgc.add("Z0", EUtil.FormatWithZUnit(MeanSeaLevel)).setDescription("Mean sea level.").setReadOnly();
            // The offset is shown in hours with one decimal, for example 1.5 hours for a 90-minute
            // offset.
            dgc.add("UTC time offset", EUtil.Format(utcTimeOffset.TotalHours, "hours", 1.0, 1)).setDescription("UTC time offset.").setReadOnly();

            if (isSecondaryPort)
            {
                dgc.addCategory("Secondary port");
                dgc.add("Scale factor", PortScaleFactor.ToString("F")).setDescription("Scale factor for secondary port.").setReadOnly();
                // D2 pads each part to two digits, so 0 days, 1 h, 30 min, 0 s reads "00 days,01
                // hrs, 30 mins, 00 secs".
                var sec = string.Format("{0:D2} days,{1:D2} hrs, {2:D2} mins, {3:D2} secs",
                    PortOffsetTime.Days,
                    PortOffsetTime.Hours,
                    PortOffsetTime.Minutes,
                    PortOffsetTime.Seconds);
                dgc.add("Offset time", sec).setDescription("Offset time for secondary port.").setReadOnly();
            }

            dgc.addCategory("Display");
            dgc.addColor("Point Color", "m_MarkerColor", "Color of the tidal graph.");
        }

        /// <summary>
        /// Runs only when the form reports AddPort. Assigning calculator must come before the
        /// calc.* writes, because the setter replaces calc and later writes would otherwise land on
        /// the discarded instance. PortOffsetTime and LAT come from this port, not from the form.
        /// </summary>
        private void f_FormClosed(object sender, FormClosedEventArgs e)
        {
            var form = sender as PortSetupForm;
            if (form.AddPort == false)
                return;

            this.EModel.Name = form.TextBoxPortName;
            this.Easting = form.Easting;
            this.Northing = form.Northing;
            this.MeanSeaLevel = form.MeanSeaLevel;
            this.UTCTimeOffset_hours = TimeSpan.FromHours(form.UtcTimeOffset_hours);
            this.calculator = form.GetCalculator;
            this.useAdmiralityMethod = form.useAdmiralityMethod;
            this.calc.useAdmiralityMethod = form.useAdmiralityMethod;
            this.admiral_Phasef4 = this.calc.f4;
            this.admiral_Phasef6 = this.calc.f6;
            this.admiral_AmpF4 = this.calc.F4;
            this.admiral_AmpF6 = this.calc.F6;
            this.calc.meanSealevel = this.MeanSeaLevel;
            this.calc.offset = this.PortOffsetTime;
            this.calc.LAT = this.LAT;

            this.EModel.Name = form.TextBoxPortName;

            // An existing file is remembered under "admiraltyTableConstants" and applied. A
            // non-empty path that does not exist only raises a warning, and an empty path changes
            // nothing. In both cases the previous path stays in use.
            if (File.Exists(form.AdmiralityConstantsPath))
            {
                Recent.setString("admiraltyTableConstants", form.AdmiralityConstantsPath);
                m_sAdmiralityConstantsFile = form.AdmiralityConstantsPath;
                calc.absoluteFilePathToAdmiralityConstants = form.AdmiralityConstantsPath;
            }
            else
            {
                if (form.AdmiralityConstantsPath.Length > 0)
                {
                    EMessageBox.ShowWarning("Path to admiralty file could not be found!", "Admiralty constants");
                }
            }

            // location is rebuilt from the edited Easting and Northing with z = 0, before the
            // refresh redraws the marker.
            this.location = new EVector3D(Easting, Northing, 0);
            this.InvokeRefresh();
        }


        /// <summary>
        /// Writes a "Key : value" text report using the invariant culture, followed by one
        /// "Constant :name,amplitude,phase" line per constant; the speed is not written. The ready
        /// message comes after the try/catch, so it appears both on success and after a caught
        /// error, but not when writeFile returns null.
        /// </summary>
        public void save()
        {
            try
            {
                TextWriter wr = EFile.writeFile(m_sSavefile);
                if (wr == null)
                    return;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Tide Information");
                sb.AppendLine("PortID : " + PortID.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Name : " + Name.ToString(CultureInfo.InvariantCulture));
                if (isSecondaryPort)
                {
                    sb.AppendLine("Standard port : " + m_primaryPort.ToString(CultureInfo.InvariantCulture));
                }

                sb.AppendLine("Easting : " + Easting.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Northing : " + Northing.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("MeanSeaLevel : " + MeanSeaLevel.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("UTCTimeOffset : " + utcTimeOffset.TotalMinutes.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("LAT : " + LAT.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("ScaleFactor : " + PortScaleFactor.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Offset days : " + PortOffsetTime.Days.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Offset hours : " + PortOffsetTime.Hours.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Offset mins : " + PortOffsetTime.Minutes.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Offset secs : " + PortOffsetTime.Seconds.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine("Admirality constants path : " + m_sAdmiralityConstantsFile);
                sb.AppendLine("Use Admirality method : " + useAdmiralityMethod.ToString(CultureInfo.InvariantCulture));
                // The admiralty phase and amplitude values are rounded to three decimals with F3,
                // while every other number keeps full precision.
                sb.AppendLine("SW phase f4 : " + admiral_Phasef4.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("SW amp F4 : " + admiral_AmpF4.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("SW phase f6 : " + admiral_Phasef6.ToString("F3", CultureInfo.InvariantCulture));
                sb.AppendLine("SW amp F6 : " + admiral_AmpF6.ToString("F3", CultureInfo.InvariantCulture));


                foreach (var constant in calc.Constants)
                {
                    string constantName = constant.Item1;
                    string tAmplitude_m = constant.Item2.Amplitude_m.ToString(CultureInfo.InvariantCulture);
                    string tPhaseshift_deg = constant.Item2.Phaseshift_deg.ToString(CultureInfo.InvariantCulture);
                    var constStr = "Constant :" + constantName + "," + tAmplitude_m + "," + tPhaseshift_deg;
                    sb.AppendLine(constStr);
                }

                wr.WriteLine(sb);
                wr.Close();
            }
            catch (Exception excpt)
            {
                EMessageBox.ShowError(m_sSavefile + "\n\n" + excpt.Message, "Error");
            }
            EUtil.showFileReadyMessage(this.m_sSavefile, "Tide Save Complete");
        }
        /// <summary>
        /// Asks the camera for the centimetre size of 12 logical units at point p, so the marker's
        /// size depends on the current view.
        /// </summary>
        protected double getSphereSize_cm(GLParameters glp, EVector3D p)
        {
            return glp.Camera.LogicSizeFast_cm(12, p);
        }
        /// <summary>
        /// Draws relative to the camera target, translating by the difference in centimetres. Each
        /// push is matched by a pop in reverse order, and a non-empty EModel.Name is copied into
        /// Name as a side effect of drawing.
        /// </summary>
        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);
            var cameraPosition = glp.Camera.TargetENZ_cm;

            if (location == null)
                return;

            eGl.PushMatrix();

            // tidal Position on screen
            var p = location * 100;
            eGl.glTranslate(p.x - cameraPosition.x,
                       p.y - cameraPosition.y,
                       p.z - cameraPosition.z);

            glp.CameraLightBeg();
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit);

            eGl.glColor(m_MarkerColor.R, m_MarkerColor.G, m_MarkerColor.B, m_MarkerColor.A);
            glp.DrawSphere(
                getSphereSize_cm(glp, p) * 1.01
                );
            glp.DrawString(EModel.Name, 1, 2);
            if (this.EModel.Name.Length > 0)
                Name = this.EModel.Name;
            eGl.PopAttributes();
            glp.CameraLightEnd();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Each field is passed by ref with a key and a default. The constants are stored as
        /// Dictstringlist. When calc has no constants after that step, it is rebuilt from the list
        /// and the stored field values are pushed back into calc.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeColor(ref m_MarkerColor, "PortMarkerColor", AlvetroWebColors.getNextProfileColor());
            ser.SerializeVector(ref location, "PortLocation", new EVector3D(0, 0, 0));
            ser.SerializeString(ref Name, "portname", " ");
            ser.SerializeDouble(ref Easting, "eastingcorrdinate", 0.0);
            ser.SerializeDouble(ref Northing, "northingcorrdinate", 0.0);
            ser.SerializeDouble(ref MeanSeaLevel, "meansea", 0.0);
            ser.SerializeTimeSpan(ref utcTimeOffset, "UTCTimeOffset", TimeSpan.Zero);
            ser.SerializeDouble(ref LAT, "LAT", 0.0);
            ser.SerializeString(ref m_sSavefile, "saveFolder", @"c:\temp\");
            ser.SerializeString(ref m_sAdmiralityConstantsFile, "admirilityFilePath", "");
            ser.SerializeString(ref m_primaryPort, "primaryPort", "");
            ser.SerializeDouble(ref admiral_Phasef4, "pf4", 0.0);
            ser.SerializeDouble(ref admiral_Phasef6, "pf6", 0.0);
            ser.SerializeDouble(ref admiral_AmpF4, "aF4", 0.0);
            ser.SerializeDouble(ref admiral_AmpF6, "aF6", 0.0);
            ser.SerializeDouble(ref PortScaleFactor, "scaleFactor", 1.0);
            ser.SerializeTimeSpan(ref PortOffsetTime, "OffsetTime", TimeSpan.Zero);

            // Fills an empty list from calc, so constants assigned without the calculator setter,
            // such as those of a new secondary port, are still written.
            if (Dictstringlist.Count == 0)
            {
                List<string> tmp = new List<string>();
                foreach (var c in calc.Constants)
                {
                    var stringconst = c.Item1 + ";" + c.Item2.Amplitude_m.ToString() + ";" + c.Item2.Phaseshift_deg.ToString() + ";" + c.Item2.Speed_degperhour.ToString();
                    tmp.Add(stringconst);
                }

                Dictstringlist = tmp;
            }

            ser.SerializeStringList(ref Dictstringlist, "Dictstringlist");

            // Each entry is split on ';'. Only the name, amplitude and phase are used, and a value
            // that fails to parse becomes 0. An entry with fewer than three parts makes tmp[2]
            // throw.
            if (calc.Constants.Count == 0)
            {
                foreach (var item in Dictstringlist)
                {
                    var tmp = item.Split(';');
                    string tName = tmp[0];
                    double tAmp, tPhase;
                    double.TryParse(tmp[1], out tAmp);
                    double.TryParse(tmp[2], out tPhase);

                    calc.AddConstant(tName, tAmp, tPhase);
                }

                calc.meanSealevel = MeanSeaLevel;
                calc.LAT = LAT;
                calc.F4 = admiral_AmpF4;
                calc.F6 = admiral_AmpF6;
                calc.f4 = admiral_Phasef4;
                calc.f6 = admiral_Phasef6;
                calc.scaleFactor = PortScaleFactor;
                calc.offset = PortOffsetTime;
                calc.absoluteFilePathToAdmiralityConstants = m_sAdmiralityConstantsFile;
            }
        }

        /// <summary>
        /// A static copy of the type name, returned by GetTypeName, so it can be read without an
        /// instance.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "Tide";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Scales the meter location to the centimetre units used by the scene.
        /// </summary>
        public override EVector3D GetCenterPositionENZ_cm()
        {
            return location * 100;
        }

        /// <summary>
        /// The box holds only the marker's centre point in centimetres.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox bb = new EBoundingBox();
            bb.Add(location * 100);
            return bb;
        }


    }
}
