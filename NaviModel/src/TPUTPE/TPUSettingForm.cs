/*
 * Shows the uncertainty inputs for position, gyro, roll, pitch, heave, the echo sounder and
 * environmental sources in a categorized property grid, and keeps every edited value in fields of
 * the form itself. The full constructor first stores its arguments in those fields, then points
 * dynamicGrid at this instance and calls SetupDynamicGrid, which adds one category after another
 * and binds each editable row to a field by its name as a string. The finished dynamicGrid is then
 * given to propertyGridEx1. Sensor names and m_bisResonMultibeam must be stored before
 * SetupDynamicGrid runs, because it reads them only at that moment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// Dockable panel for editing the 1 sigma inputs of the total propagated uncertainty; edits
    /// land directly in the public fields.
    /// </summary>
    public class TPUSettingForm : EDockForm
    {
        /// <summary>
        /// Row container shown by propertyGridEx1; only the full constructor fills it, so with the
        /// parameterless constructor it stays empty.
        /// </summary>
        private SelroNor.dynamicGridContent dynamicGrid = new SelroNor.dynamicGridContent();

        #region Variables
        /// <summary>
        /// Public fields are read back by the caller after editing; initial values of 0.1 apply
        /// only when the parameterless constructor is used.
        /// </summary>
        public string m_BlockName = "";
        /// <summary>
        /// Name strings are passed by value to the read-only Sensor rows, so changing a name after
        /// SetupDynamicGrid has run does not alter the row already added.
        /// </summary>
        public string m_PositionH_Name = "";
        public double m_PositionH_Observation = 0.1;
        public string m_PositionV_Name = "";
        public double m_PositionV_Observation = 0.1;

        /// <summary>
        /// Sensor names are private and only set by the full constructor; they appear to the user
        /// only as read-only rows.
        /// </summary>
        private string m_GyroSensorName = "";
        public double m_Gyro_1_Observation = 0.1;
        /// <summary>
        /// C-O values have no initializer and start at zero until the full constructor sets them.
        /// </summary>
        public double m_Gyro_1_C_O_Measurement;

        private string m_RollSensorName = "";
        public double m_Roll_2_Observation = 0.1;
        public double m_Roll_2_C_O_Measurement;


        private string m_PitchSensorName = "";
        public double m_Pitc_3_Observation = 0.1;
        public double m_Pitc_3_C_O_Measurement;

        private string m_HeaveSensorName = "";
        /// <summary>
        /// Heave rows use the $Z unit token, unlike the degree sign used for the gyro, roll and
        /// pitch rows.
        /// </summary>
        public double m_Heav_4_Observation = 0.1;
        public double m_Heav_4_C_O_Measurement;

        private string m_SVPSensorName = "";
        /// <summary>
        /// Edited under the Environmental category with unit m/s.
        /// </summary>
        public double m_MeasurementUncertaintySVP = 0.1;

        private string m_Tide_Name = "";
        public double m_MeasurementUncertaintyTide = 0.1;

        private string m_RealTimeSV_Name = "";
        /// <summary>
        /// Edited by the Sound velocity row in the MBES category, not under Environmental.
        /// </summary>
        public double m_MeasurementUncertaintyRealTimeSV = 0.1;

        private string m_EchoSounderName = "";
        /// <summary>
        /// Labels differ from names: the Across track beam width row edits the receive field and
        /// the Along track beam width row edits the transmit field.
        /// </summary>
        public double m_1_recieveBeamWidth_deg = 0.1;
        public double m_2_transmitBeamWidth_deg = 0.1;
        /// <summary>
        /// Both range resolutions appear as Range accuracy rows with the $XY unit token.
        /// </summary>
        public double m_3_RangeSampligResolution = 0.1;
        public double m_4_RangeSampligResolutionForPhase_m = 0.1;

        /// <summary>
        /// These three rows use literal unit text (ms, kHz, degree sign) rather than a $ token.
        /// </summary>
        public double m_5_PulseLength_ms = 0.1;
        public double m_6_PhaseDetectionCutOff_deg = 0.1;
        public double m_7_SamplingSpeed_kHz = 0.1;
        /// <summary>
        /// Only editable when m_bisResonMultibeam is true.
        /// </summary>
        public bool m_8_UsePhaseDetectionFromData = true;//bool
        /// <summary>
        /// The constructor reads this once, inside SetupDynamicGrid, to decide whether the phase
        /// detection row exists; changing it later does not add or remove that row.
        /// </summary>
        public bool m_bisResonMultibeam = false;//bool

        #endregion
        #region constructor
        /// <summary>
        /// This constructor never builds the grid, so the panel shows no rows.
        /// </summary>
        public TPUSettingForm()
        {
            InitializeComponent();
            // dockPanel1 exists only after InitializeComponent has run, so this line must follow
            // that call.
            dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
            MainForm.setDocking(this, DockState.DockBottom);
        }

        /// <summary>
        /// Argument order differs from field order and many arguments share type double, so a
        /// swapped pair compiles silently; check positions against the assignments below.
        /// </summary>
        public TPUSettingForm(string blockName,
           double RangeSampligResolutionForPhase, 
           double RangeSampligResolution, 
           double PulseLength, 
           double SamplingSpeed_kHz, 
           double PhaseDetectionCutOff_deg, 
           double transmitBeamWidth_deg,
           double recieveBeamWidth_deg,
           string EchoSounderSensorName,

           string Position_Name,
           double PosObservationH, 
           string PositionVertical_Name,
           double PosObservationV,

           string RealTimeSV_Name, double RealTimeSVMeasurementUncertainty, string Tide_Name, double TideMeasurementUncertainty,

           string RollSensorName, 
           double Roll_2_Observation,     //rollAccuracy

           string PitchSensorName, double Pitc_3_Observation,

           string HeaveSensorName, double Heav_4_Observation,

           string GyroSensorName, double Gyro_1_Observation,  //headgyroAccuracy

           string SVPSensorName,
           double SVPMeasurementUncertainty,

           bool isResonMultibeam, bool UsePhaseDetectionFromData,
           double C_O_2_RollMeasurement, double C_O_3_PitchMeasurement, double C_O_1_GyroMeasurement, double C_O_4_HeaveMeasurement)
        {
            // Must come first, since dockPanel1 and propertyGridEx1 are created here and used
            // further down.
            InitializeComponent();

            this.m_BlockName = blockName;
            this.m_PositionH_Name = Position_Name;
            this.m_PositionH_Observation = PosObservationH;
            this.m_PositionV_Name = PositionVertical_Name;
            this.m_PositionV_Observation = PosObservationV;

                        


            dockPanel1.DocumentStyle = DocumentStyle.DockingWindow;
            // Docking is set before the field values are stored, which is harmless since the grid
            // is built only later.
            MainForm.setDocking(this, DockState.DockBottom);

            this.m_Gyro_1_Observation = Gyro_1_Observation;
            this.m_GyroSensorName = GyroSensorName;

            this.m_Roll_2_Observation = Roll_2_Observation;
            this.m_RollSensorName = RollSensorName;

            this.m_Pitc_3_Observation = Pitc_3_Observation;
            this.m_PitchSensorName = PitchSensorName;

            this.m_Heav_4_Observation = Heav_4_Observation;
            this.m_HeaveSensorName = HeaveSensorName;


            this.m_MeasurementUncertaintyTide = TideMeasurementUncertainty;
            this.m_Tide_Name = Tide_Name;

            this.m_MeasurementUncertaintyRealTimeSV = RealTimeSVMeasurementUncertainty;
            this.m_RealTimeSV_Name = RealTimeSV_Name; ;


            // For example, the second constructor argument lands in
            // m_4_RangeSampligResolutionForPhase_m and the third in m_3_RangeSampligResolution,
            // while the four trailing C-O arguments arrive in the order roll, pitch, gyro, heave.
            m_1_recieveBeamWidth_deg = recieveBeamWidth_deg;
            m_2_transmitBeamWidth_deg = transmitBeamWidth_deg;
            m_3_RangeSampligResolution = RangeSampligResolution;
            m_4_RangeSampligResolutionForPhase_m = RangeSampligResolutionForPhase;

            m_5_PulseLength_ms = PulseLength;
            m_6_PhaseDetectionCutOff_deg = PhaseDetectionCutOff_deg;
            m_7_SamplingSpeed_kHz = SamplingSpeed_kHz;


            m_8_UsePhaseDetectionFromData = UsePhaseDetectionFromData;
            // Must be assigned before SetupDynamicGrid runs, since the if there reads it to decide
            // whether to add the bool row.
            m_bisResonMultibeam = isResonMultibeam;

            this.m_SVPSensorName = SVPSensorName;
            this.m_MeasurementUncertaintySVP = SVPMeasurementUncertainty;
            // Names must be set before the grid is built; a name stored afterwards would leave its
            // Sensor row showing the empty initial string.
            this.m_EchoSounderName = EchoSounderSensorName;



            // The grid reads and writes the fields named in SetupDynamicGrid on this object by
            // name, so it must be set before the grid is built and each name string must match a
            // public field here.
            dynamicGrid.currentClientObject = this;

            // Adds eight categories in order: Horizontal Position, Vertical Position, Gyro, Roll,
            // Pitch, Heave, MBES, Environmental.
            SetupDynamicGrid(dynamicGrid);

            // Assigned only after every row has been added, so the grid receives the complete
            // content.
            propertyGridEx1.SelectedObject = dynamicGrid;
            propertyGridEx1.PropertySort = PropertySort.Categorized;
            propertyGridEx1.ToolbarVisible = false;
            propertyGridEx1.HelpVisible = true;

            Alvetro.Utils.AlvetroThemeColors.FixPropertyGridColors(propertyGridEx1);
            #endregion
            #region C_O
            // The C-O fields are assigned after the grid is built, so the grid must read them on
            // display rather than copy them at add time, or it would show their default of zero.
            this.m_Gyro_1_C_O_Measurement = C_O_1_GyroMeasurement;
            this.m_Roll_2_C_O_Measurement = C_O_2_RollMeasurement;
            this.m_Pitc_3_C_O_Measurement = C_O_3_PitchMeasurement;
            this.m_Heav_4_C_O_Measurement = C_O_4_HeaveMeasurement;
            #endregion
        }

        /// <summary>
        /// Rows appear in the order added here, each after the category most recently added, so
        /// reordering calls moves rows between categories.
        /// </summary>
        public void SetupDynamicGrid(dynamicGridContent dgc)
        {
            #region Horiontal positioning
            // Each category here opens with a read-only Sensor row and then editable rows whose
            // second argument is the field name to bind.
            dgc.addCategory("Horizontal Position");
            dgc.addStringReadOnly("Sensor", m_PositionH_Name);

            // The field name is a plain string the compiler does not check, so renaming
            // m_PositionH_Observation without updating this literal breaks the row without a build
            // error.
            dgc.addDouble("Observation", "m_PositionH_Observation", "$XY", 1.0, "The 1*σ (68% confidence) of the horizontal position observation");
            #endregion
            #region Vertical positioning
            dgc.addCategory("Vertical Position");
            dgc.addStringReadOnly("Sensor", m_PositionV_Name);

            dgc.addDouble("Observation", "m_PositionV_Observation", "$XY", 1.0, "The 1*σ (68% confidence) of the vertical position observation");
            #endregion
            #region Gyro
            dgc.addCategory("Gyro");
            dgc.addStringReadOnly("Sensor", m_GyroSensorName);

            dgc.addDouble("Observation", "m_Gyro_1_Observation", "\u00B0", 1.0, "The 1*σ (68% confidence) of the gyro observation");

            dgc.addDouble("C-O", "m_Gyro_1_C_O_Measurement", "\u00B0", 1.0, "The C-O for the gyro");
            #endregion
            #region Roll
            dgc.addCategory("Roll");
            dgc.addStringReadOnly("Sensor", m_RollSensorName);

            dgc.addDouble("Observation", "m_Roll_2_Observation", "\u00B0", 1.0, "The 1*σ (68% confidence) of the roll observation");
            dgc.addDouble("C-O", "m_Roll_2_C_O_Measurement", "\u00B0", 1.0, "The C-O for the roll ");

            #endregion
            #region Pitch
            dgc.addCategory("Pitch");
            dgc.addStringReadOnly("Sensor", m_PitchSensorName);

            dgc.addDouble("Observation", "m_Pitc_3_Observation", "\u00B0", 1.0, "The 1*σ (68% confidence) of the pitch observation");
            dgc.addDouble("C-O", "m_Pitc_3_C_O_Measurement", "\u00B0", 1.0, "The C-O for the pitch");
            #endregion
            #region Heave
            dgc.addCategory("Heave");
            dgc.addStringReadOnly("Sensor", m_HeaveSensorName);

            dgc.addDouble("Observation", "m_Heav_4_Observation", "$Z", 1.0, "The 1*σ (68% confidence) of the heave observation");
            dgc.addDouble("C-O", "m_Heav_4_C_O_Measurement", "$Z", 1.0, "The C-O for the heave");
            #endregion
            #region Multibeam
            dgc.addCategory("MBES");
            dgc.addStringReadOnly("Sensor", m_EchoSounderName);


            // Seven MBES rows are always added; the eighth, the bool, depends on
            // m_bisResonMultibeam.
            dgc.addDouble("Across track beam width", "m_1_recieveBeamWidth_deg", "\u00B0", 1.0, "The across track beam width");
            dgc.addDouble("Along track beam width", "m_2_transmitBeamWidth_deg", "\u00B0", 1.0, "The along track beam width");
            dgc.addDouble("Range accuracy", "m_3_RangeSampligResolution", "$XY", 1.0, "The range sampling resolution");
            dgc.addDouble("Range accuracy for phase", "m_4_RangeSampligResolutionForPhase_m", "$XY", 1.0, "The range sampling resolution for phase detection");
            dgc.addDouble("Pulse length", "m_5_PulseLength_ms", "ms", 1.0, "The pulse length uncertainty of the echosounder");
            dgc.addDouble("Amplitude detection zone", "m_6_PhaseDetectionCutOff_deg", "\u00B0", 1.0, "The angle where from amplitude equation is used within and outside the phase equation. Reson has information about detection method");
            dgc.addDouble("Multibeam frequency", "m_7_SamplingSpeed_kHz", "kHz", 1.0, "The sampling speed frequency for the echosounder");

            // The phase detection switch is only offered for this multibeam type; otherwise the
            // row is absent and m_8_UsePhaseDetectionFromData keeps its constructor value unseen.
            if (m_bisResonMultibeam)
            {            
                // The only non-numeric editable row; it binds m_8_UsePhaseDetectionFromData by
                // name.
                dgc.addBool("Use phase detection from data", "m_8_UsePhaseDetectionFromData", "Base phase detection on the method recorded in the multibeam data or use the angle detection zone");
            }

            // This row edits the real-time sound velocity uncertainty and sits in the MBES
            // category, separate from the profile value under Environmental.
            dgc.addDouble("Sound velocity", "m_MeasurementUncertaintyRealTimeSV", "m/s", 1.0, "The 1*σ (68% confidence) of the sound velocity profile observation");  
            #endregion
            #region Environmental            
            // Both rows in this category come from the Double helper, so they share its short
            // generic description.
            dgc.addCategory("Environmental");
            // The tide and profile sensor names are passed but not shown, so this category has no
            // read-only sensor rows.
            Double(dgc, "Tide", m_Tide_Name, "m_MeasurementUncertaintyTide", "$XY");
            Double(dgc, "Sound velocity profile", m_SVPSensorName, "m_MeasurementUncertaintySVP", "m/s");                                  
            #endregion
        }
        /// <summary>
        /// Adds one editable 1 sigma row labelled text and bound to the field named by
        /// nameofdouble; sensorname is not used.
        /// </summary>
        private void Double(dynamicGridContent dgc, string text, string sensorname, string nameofdouble, string unit)
        {
            // Every row added here gets the same description text, whatever text and unit are
            // passed.
            dgc.addDouble(text, nameofdouble, unit, 1.0, "The 1*σ (68% confidence)");
        }
        /// <summary>
        /// Releases designer components before the base form disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so it stays null and this
            // branch is skipped.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs whether disposing is true or false, so the base form always gets its cleanup
            // call.
            base.Dispose(disposing);
        }
        /// <summary>
        /// Nests panel1, then CenterSettingPanel, then propertyGridEx1 and dockPanel1, all
        /// Fill-docked at 487 by 597. It then builds a plain dock theme from the skin and gradient
        /// objects. Layout is suspended while the controls are added and resumed at the end without
        /// forcing a layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            WeifenLuo.WinFormsUI.Docking.DockPanelSkin dockPanelSkin2 = new WeifenLuo.WinFormsUI.Docking.DockPanelSkin();
            WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin autoHideStripSkin2 = new WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient6 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient6 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin dockPaneStripSkin2 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient dockPaneStripGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient7 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient7 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient8 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient dockPaneStripToolWindowGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient9 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient10 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient9 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient11 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient12 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
            this.panel1 = new System.Windows.Forms.Panel();
            this.CenterSettingPanel = new System.Windows.Forms.Panel();
            this.propertyGridEx1 = new SelroNor.PropertyGridEx();
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.panel1.SuspendLayout();
            this.CenterSettingPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.CenterSettingPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(487, 597);
            this.panel1.TabIndex = 0;
            // 
            // CenterSettingPanel
            // 
            this.CenterSettingPanel.Controls.Add(this.propertyGridEx1);
            this.CenterSettingPanel.Controls.Add(this.dockPanel1);
            this.CenterSettingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CenterSettingPanel.Location = new System.Drawing.Point(0, 0);
            this.CenterSettingPanel.Name = "CenterSettingPanel";
            this.CenterSettingPanel.Size = new System.Drawing.Size(487, 597);
            this.CenterSettingPanel.TabIndex = 3;
            // 
            // propertyGridEx1
            // 
            this.propertyGridEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridEx1.LineColor = System.Drawing.SystemColors.ControlDark;
            this.propertyGridEx1.Location = new System.Drawing.Point(0, 0);
            this.propertyGridEx1.Name = "propertyGridEx1";
            this.propertyGridEx1.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGridEx1.Size = new System.Drawing.Size(487, 597);
            this.propertyGridEx1.TabIndex = 2;
            // 
            // dockPanel1
            // 
            this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel1.Location = new System.Drawing.Point(0, 0);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.Size = new System.Drawing.Size(487, 597);
            dockPanelGradient6.EndColor = System.Drawing.SystemColors.ControlLight;
            dockPanelGradient6.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            autoHideStripSkin2.DockStripGradient = dockPanelGradient6;
            tabGradient6.EndColor = System.Drawing.SystemColors.Control;
            tabGradient6.StartColor = System.Drawing.SystemColors.Control;
            tabGradient6.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            autoHideStripSkin2.TabGradient = tabGradient6;
            autoHideStripSkin2.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            dockPanelSkin2.AutoHideStripSkin = autoHideStripSkin2;
            tabGradient7.EndColor = System.Drawing.SystemColors.ControlDark;
            tabGradient7.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient7.TextColor = System.Drawing.SystemColors.HighlightText;
            dockPaneStripGradient2.ActiveTabGradient = tabGradient7;
            dockPanelGradient7.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient7.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripGradient2.DockStripGradient = dockPanelGradient7;
            tabGradient8.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient8.StartColor = System.Drawing.SystemColors.Control;
            tabGradient8.TextColor = System.Drawing.SystemColors.ControlText;
            dockPaneStripGradient2.InactiveTabGradient = tabGradient8;
            dockPaneStripSkin2.DocumentGradient = dockPaneStripGradient2;
            dockPaneStripSkin2.TextFont = new System.Drawing.Font("Segoe UI", 9F);
            tabGradient9.EndColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(155)))), ((int)(((byte)(188)))));
            tabGradient9.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient9.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            tabGradient9.TextColor = System.Drawing.Color.White;
            dockPaneStripToolWindowGradient2.ActiveCaptionGradient = tabGradient9;
            tabGradient10.EndColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient10.StartColor = System.Drawing.SystemColors.ControlLightLight;
            tabGradient10.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(122)))), ((int)(((byte)(165)))));
            dockPaneStripToolWindowGradient2.ActiveTabGradient = tabGradient10;
            dockPanelGradient9.EndColor = System.Drawing.SystemColors.Control;
            dockPanelGradient9.StartColor = System.Drawing.SystemColors.Control;
            dockPaneStripToolWindowGradient2.DockStripGradient = dockPanelGradient9;
            tabGradient11.EndColor = System.Drawing.SystemColors.ControlDark;
            tabGradient11.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            tabGradient11.StartColor = System.Drawing.SystemColors.Control;
            tabGradient11.TextColor = System.Drawing.SystemColors.GrayText;
            dockPaneStripToolWindowGradient2.InactiveCaptionGradient = tabGradient11;
            tabGradient12.EndColor = System.Drawing.SystemColors.Control;
            tabGradient12.StartColor = System.Drawing.SystemColors.Control;
            tabGradient12.TextColor = System.Drawing.SystemColors.GrayText;
            dockPaneStripToolWindowGradient2.InactiveTabGradient = tabGradient12;
            dockPaneStripSkin2.ToolWindowGradient = dockPaneStripToolWindowGradient2;
            dockPanelSkin2.DockPaneStripSkin = dockPaneStripSkin2;
            this.dockPanel1.Theme = new WeifenLuo.WinFormsUI.Docking.PlainTheme(dockPanelSkin2);
            this.dockPanel1.TabIndex = 3;
            // 
            // TPUSettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 597);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "TPUSettingForm";
            this.Text = "TPU calculation setup 1 sigma 68% confidence";
            this.panel1.ResumeLayout(false);
            this.CenterSettingPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Stays null in the shown code, which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel CenterSettingPanel;
        /// <summary>
        /// Displays dynamicGrid; it is given a selected object only in the full constructor.
        /// </summary>
        private SelroNor.PropertyGridEx propertyGridEx1;
        /// <summary>
        /// Shares CenterSettingPanel with propertyGridEx1, and both fill it; its DocumentStyle is
        /// set by each constructor.
        /// </summary>
        private WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel1;
    }
}
