using System.ComponentModel;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel
{
    partial class ShadedReliefExportForm
    {
        private IContainer components;

        /// <summary>
        /// auto generated part of the code :)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ShadedReliefExportForm));
            this.buttonOK = new global::System.Windows.Forms.Button();
            this.button3 = new global::System.Windows.Forms.Button();
            this.colorDialogTerrain = new global::System.Windows.Forms.ColorDialog();
            this.colorDialogBackground = new global::System.Windows.Forms.ColorDialog();
            this.tabControl1 = new global::System.Windows.Forms.TabControl();
            this.tabPage_Image = new global::System.Windows.Forms.TabPage();
            this.panel4 = new global::System.Windows.Forms.Panel();
            this.groupBox1 = new global::System.Windows.Forms.GroupBox();
            this.textLightHeight = new global::System.Windows.Forms.TextBox();
            this.label9 = new global::System.Windows.Forms.Label();
            this.textLightAzimuth = new global::System.Windows.Forms.TextBox();
            this.label8 = new global::System.Windows.Forms.Label();
            this.label2 = new global::System.Windows.Forms.Label();
            this.label5 = new global::System.Windows.Forms.Label();
            this.label10 = new global::System.Windows.Forms.Label();
            this.textLightShininess = new global::System.Windows.Forms.TextBox();
            this.textLightBrightness = new global::System.Windows.Forms.TextBox();
            this.textLightShade = new global::System.Windows.Forms.TextBox();
            this.checkLightEnabled = new global::System.Windows.Forms.CheckBox();
            this.panel3 = new global::System.Windows.Forms.Panel();
            this.colorGroupBox = new global::System.Windows.Forms.GroupBox();
            this.label4 = new global::System.Windows.Forms.Label();
            this.labelImageFormat = new global::System.Windows.Forms.Label();
            this.imageFormatComboBox = new global::System.Windows.Forms.ComboBox();
            this.textBackground = new global::System.Windows.Forms.TextBox();
            this.checkAutoRange = new global::System.Windows.Forms.CheckBox();
            this.label3 = new global::System.Windows.Forms.Label();
            this.checkFade = new global::System.Windows.Forms.CheckBox();
            this.textTerrainColor = new global::System.Windows.Forms.TextBox();
            this.label17 = new global::System.Windows.Forms.Label();
            this.buttonBackground = new global::System.Windows.Forms.Button();
            this.label16 = new global::System.Windows.Forms.Label();
            this.buttonTerrainColor = new global::System.Windows.Forms.Button();
            this.label15 = new global::System.Windows.Forms.Label();
            this.paletteComboBox = new global::System.Windows.Forms.ComboBox();
            this.label11 = new global::System.Windows.Forms.Label();
            this.radioSolid = new global::System.Windows.Forms.RadioButton();
            this.textStep = new global::System.Windows.Forms.TextBox();
            this.radioDepth = new global::System.Windows.Forms.RadioButton();
            this.textFrom = new global::System.Windows.Forms.TextBox();
            this.tabPage_Grid = new global::System.Windows.Forms.TabPage();
            this.panel5 = new global::System.Windows.Forms.Panel();
            this.panel13 = new global::System.Windows.Forms.Panel();
            this.textBoxGridSpecialFormat = new global::System.Windows.Forms.TextBox();
            this.panel12 = new global::System.Windows.Forms.Panel();
            this.buttonGridAddTag = new global::System.Windows.Forms.Button();
            this.panel11 = new global::System.Windows.Forms.Panel();
            this.label18 = new global::System.Windows.Forms.Label();
            this.gridFlipCheckBox = new global::System.Windows.Forms.CheckBox();
            this.tabPage_Points = new global::System.Windows.Forms.TabPage();
            this.panel6 = new global::System.Windows.Forms.Panel();
            this.panel16 = new global::System.Windows.Forms.Panel();
            this.textBoxPointsSpecialFormat = new global::System.Windows.Forms.TextBox();
            this.panel15 = new global::System.Windows.Forms.Panel();
            this.buttonPointsAddTag = new global::System.Windows.Forms.Button();
            this.panel14 = new global::System.Windows.Forms.Panel();
            this.checkBoxFiltered = new global::System.Windows.Forms.CheckBox();
            this.pointsFlipCheckBox = new global::System.Windows.Forms.CheckBox();
            this.checkBoxAccepted = new global::System.Windows.Forms.CheckBox();
            this.checkBoxDeleted = new global::System.Windows.Forms.CheckBox();
            this.label19 = new global::System.Windows.Forms.Label();
            this.tabPage_Contours = new global::System.Windows.Forms.TabPage();
            this.panel7 = new global::System.Windows.Forms.Panel();
            this.contourOptionsControl = new ContourOptionsControl();
            this.tabPage_Bathy = new global::System.Windows.Forms.TabPage();
            this.panel8 = new global::System.Windows.Forms.Panel();
            this.bathyOptionControl1 = new BathyOptionControl();
            this.tabPage_Obj = new global::System.Windows.Forms.TabPage();
            this.panel9 = new global::System.Windows.Forms.Panel();
            this.objOptionControl1 = new ObjOptionControl();
            this.tabPage_Raster = new global::System.Windows.Forms.TabPage();
            this.panel10 = new global::System.Windows.Forms.Panel();
            this.autoFormControl1 = new global::SelroNor.AutoFormControl();
            this.imageList1 = new global::System.Windows.Forms.ImageList(this.components);
            this.label21 = new global::System.Windows.Forms.Label();
            this.textCellsize = new global::System.Windows.Forms.TextBox();
            this.tabControl1.SuspendLayout();
            this.tabPage_Image.SuspendLayout();
            this.panel4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.colorGroupBox.SuspendLayout();
            this.tabPage_Grid.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel13.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel11.SuspendLayout();
            this.tabPage_Points.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel16.SuspendLayout();
            this.panel15.SuspendLayout();
            this.panel14.SuspendLayout();
            this.tabPage_Contours.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tabPage_Bathy.SuspendLayout();
            this.panel8.SuspendLayout();
            this.tabPage_Obj.SuspendLayout();
            this.panel9.SuspendLayout();
            this.tabPage_Raster.SuspendLayout();
            this.panel10.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonOK.Location = new System.Drawing.Point(189, 486);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new global::System.EventHandler(this.buttonOK_Click);
            // 
            // button3
            // 
            this.button3.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom;
            this.button3.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.button3.Location = new System.Drawing.Point(282, 486);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 1;
            this.button3.Text = "Cancel";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage_Image);
            this.tabControl1.Controls.Add(this.tabPage_Grid);
            this.tabControl1.Controls.Add(this.tabPage_Points);
            this.tabControl1.Controls.Add(this.tabPage_Contours);
            this.tabControl1.Controls.Add(this.tabPage_Bathy);
            this.tabControl1.Controls.Add(this.tabPage_Obj);
            this.tabControl1.Controls.Add(this.tabPage_Raster);
            this.tabControl1.ImageList = this.imageList1;
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(530, 467);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.Selecting += new global::System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
            // 
            // tabPage_Image
            // 
            this.tabPage_Image.Controls.Add(this.panel4);
            this.tabPage_Image.Controls.Add(this.panel3);
            this.tabPage_Image.ImageIndex = 1;
            this.tabPage_Image.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Image.Name = "tabPage_Image";
            this.tabPage_Image.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPage_Image.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Image.TabIndex = 1;
            this.tabPage_Image.Text = "Image";
            this.tabPage_Image.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.groupBox1);
            this.panel4.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(3, 301);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(516, 137);
            this.panel4.TabIndex = 35;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textLightHeight);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.textLightAzimuth);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.textLightShininess);
            this.groupBox1.Controls.Add(this.textLightBrightness);
            this.groupBox1.Controls.Add(this.textLightShade);
            this.groupBox1.Controls.Add(this.checkLightEnabled);
            this.groupBox1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(516, 137);
            this.groupBox1.TabIndex = 33;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Light settings";
            // 
            // textLightHeight
            // 
            this.textLightHeight.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textLightHeight.Location = new System.Drawing.Point(148, 91);
            this.textLightHeight.Name = "textLightHeight";
            this.textLightHeight.Size = new System.Drawing.Size(101, 20);
            this.textLightHeight.TabIndex = 13;
            // 
            // label9
            // 
            this.label9.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(50, 66);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(70, 13);
            this.label9.TabIndex = 10;
            this.label9.Text = "Light Azimuth";
            // 
            // textLightAzimuth
            // 
            this.textLightAzimuth.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textLightAzimuth.Location = new System.Drawing.Point(148, 59);
            this.textLightAzimuth.Name = "textLightAzimuth";
            this.textLightAzimuth.Size = new System.Drawing.Size(101, 20);
            this.textLightAzimuth.TabIndex = 11;
            // 
            // label8
            // 
            this.label8.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(50, 94);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(64, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "Light Height";
            // 
            // label2
            // 
            this.label2.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(255, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Shininess";
            // 
            // label5
            // 
            this.label5.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(255, 62);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 16;
            this.label5.Text = "Brightness";
            // 
            // label10
            // 
            this.label10.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(255, 94);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(38, 13);
            this.label10.TabIndex = 18;
            this.label10.Text = "Shade";
            // 
            // textLightShininess
            // 
            this.textLightShininess.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textLightShininess.Location = new System.Drawing.Point(344, 27);
            this.textLightShininess.Name = "textLightShininess";
            this.textLightShininess.Size = new System.Drawing.Size(122, 20);
            this.textLightShininess.TabIndex = 15;
            // 
            // textLightBrightness
            // 
            this.textLightBrightness.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textLightBrightness.Location = new System.Drawing.Point(344, 59);
            this.textLightBrightness.Name = "textLightBrightness";
            this.textLightBrightness.Size = new System.Drawing.Size(122, 20);
            this.textLightBrightness.TabIndex = 17;
            // 
            // textLightShade
            // 
            this.textLightShade.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textLightShade.Location = new System.Drawing.Point(344, 91);
            this.textLightShade.Name = "textLightShade";
            this.textLightShade.Size = new System.Drawing.Size(122, 20);
            this.textLightShade.TabIndex = 19;
            // 
            // checkLightEnabled
            // 
            this.checkLightEnabled.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.checkLightEnabled.AutoSize = true;
            this.checkLightEnabled.Location = new System.Drawing.Point(53, 29);
            this.checkLightEnabled.Name = "checkLightEnabled";
            this.checkLightEnabled.Size = new System.Drawing.Size(85, 17);
            this.checkLightEnabled.TabIndex = 9;
            this.checkLightEnabled.Text = "Enable Light";
            this.checkLightEnabled.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.colorGroupBox);
            this.panel3.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(516, 298);
            this.panel3.TabIndex = 34;
            // 
            // colorGroupBox
            // 
            this.colorGroupBox.Controls.Add(this.label4);
            this.colorGroupBox.Controls.Add(this.labelImageFormat);
            this.colorGroupBox.Controls.Add(this.imageFormatComboBox);
            this.colorGroupBox.Controls.Add(this.textBackground);
            this.colorGroupBox.Controls.Add(this.checkAutoRange);
            this.colorGroupBox.Controls.Add(this.label3);
            this.colorGroupBox.Controls.Add(this.checkFade);
            this.colorGroupBox.Controls.Add(this.textTerrainColor);
            this.colorGroupBox.Controls.Add(this.label17);
            this.colorGroupBox.Controls.Add(this.buttonBackground);
            this.colorGroupBox.Controls.Add(this.label16);
            this.colorGroupBox.Controls.Add(this.buttonTerrainColor);
            this.colorGroupBox.Controls.Add(this.label15);
            this.colorGroupBox.Controls.Add(this.paletteComboBox);
            this.colorGroupBox.Controls.Add(this.label11);
            this.colorGroupBox.Controls.Add(this.radioSolid);
            this.colorGroupBox.Controls.Add(this.textStep);
            this.colorGroupBox.Controls.Add(this.radioDepth);
            this.colorGroupBox.Controls.Add(this.textFrom);
            this.colorGroupBox.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.colorGroupBox.Location = new System.Drawing.Point(0, 0);
            this.colorGroupBox.Name = "colorGroupBox";
            this.colorGroupBox.Size = new System.Drawing.Size(516, 298);
            this.colorGroupBox.TabIndex = 34;
            this.colorGroupBox.TabStop = false;
            this.colorGroupBox.Text = "Color settings";
            // 
            // label4
            // 
            this.label4.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(57, 241);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Background Color";
            // 
            // labelImageFormat
            // 
            this.labelImageFormat.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.labelImageFormat.AutoSize = true;
            this.labelImageFormat.Location = new System.Drawing.Point(57, 217);
            this.labelImageFormat.Margin = new global::System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelImageFormat.Name = "labelImageFormat";
            this.labelImageFormat.Size = new System.Drawing.Size(71, 13);
            this.labelImageFormat.TabIndex = 6;
            this.labelImageFormat.Text = "Image Format";
            // 
            // imageFormatComboBox
            // 
            this.imageFormatComboBox.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.imageFormatComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imageFormatComboBox.FormattingEnabled = true;
            this.imageFormatComboBox.IntegralHeight = false;
            this.imageFormatComboBox.Location = new System.Drawing.Point(155, 214);
            this.imageFormatComboBox.Margin = new global::System.Windows.Forms.Padding(2);
            this.imageFormatComboBox.Name = "imageFormatComboBox";
            this.imageFormatComboBox.Size = new System.Drawing.Size(177, 21);
            this.imageFormatComboBox.TabIndex = 36;
            // 
            // textBackground
            // 
            this.textBackground.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textBackground.Location = new System.Drawing.Point(155, 238);
            this.textBackground.Name = "textBackground";
            this.textBackground.Size = new System.Drawing.Size(177, 20);
            this.textBackground.TabIndex = 37;
            // 
            // checkAutoRange
            // 
            this.checkAutoRange.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.checkAutoRange.AutoSize = true;
            this.checkAutoRange.Location = new System.Drawing.Point(379, 168);
            this.checkAutoRange.Name = "checkAutoRange";
            this.checkAutoRange.Size = new System.Drawing.Size(78, 17);
            this.checkAutoRange.TabIndex = 35;
            this.checkAutoRange.Text = "Auto range";
            this.checkAutoRange.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(56, 39);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Terrain Color";
            // 
            // checkFade
            // 
            this.checkFade.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.checkFade.AutoSize = true;
            this.checkFade.Location = new System.Drawing.Point(379, 129);
            this.checkFade.Name = "checkFade";
            this.checkFade.Size = new System.Drawing.Size(81, 17);
            this.checkFade.TabIndex = 32;
            this.checkFade.Text = "Fade colors";
            this.checkFade.UseVisualStyleBackColor = true;
            // 
            // textTerrainColor
            // 
            this.textTerrainColor.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textTerrainColor.Location = new System.Drawing.Point(215, 60);
            this.textTerrainColor.Name = "textTerrainColor";
            this.textTerrainColor.Size = new System.Drawing.Size(117, 20);
            this.textTerrainColor.TabIndex = 23;
            // 
            // label17
            // 
            this.label17.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(152, 63);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(31, 13);
            this.label17.TabIndex = 29;
            this.label17.Text = "Color";
            // 
            // buttonBackground
            // 
            this.buttonBackground.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.buttonBackground.BackColor = global::System.Drawing.Color.Red;
            this.buttonBackground.FlatAppearance.BorderSize = 0;
            this.buttonBackground.FlatStyle = global::System.Windows.Forms.FlatStyle.Flat;
            this.buttonBackground.Location = new System.Drawing.Point(338, 239);
            this.buttonBackground.Name = "buttonBackground";
            this.buttonBackground.Size = new System.Drawing.Size(17, 17);
            this.buttonBackground.TabIndex = 38;
            this.buttonBackground.UseVisualStyleBackColor = false;
            this.buttonBackground.Click += new global::System.EventHandler(this.buttonBackground_Click);
            // 
            // label16
            // 
            this.label16.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(151, 129);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(40, 13);
            this.label16.TabIndex = 28;
            this.label16.Text = "Palette";
            // 
            // buttonTerrainColor
            // 
            this.buttonTerrainColor.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.buttonTerrainColor.BackColor = global::System.Drawing.Color.Red;
            this.buttonTerrainColor.FlatAppearance.BorderSize = 0;
            this.buttonTerrainColor.FlatStyle = global::System.Windows.Forms.FlatStyle.Flat;
            this.buttonTerrainColor.Location = new System.Drawing.Point(338, 61);
            this.buttonTerrainColor.Name = "buttonTerrainColor";
            this.buttonTerrainColor.Size = new System.Drawing.Size(17, 17);
            this.buttonTerrainColor.TabIndex = 24;
            this.buttonTerrainColor.UseVisualStyleBackColor = false;
            this.buttonTerrainColor.Click += new global::System.EventHandler(this.buttonTerrainColor_Click);
            // 
            // label15
            // 
            this.label15.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(151, 182);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(29, 13);
            this.label15.TabIndex = 27;
            this.label15.Text = "Step";
            // 
            // paletteComboBox
            // 
            this.paletteComboBox.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.paletteComboBox.DropDownHeight = 300;
            this.paletteComboBox.FormattingEnabled = true;
            this.paletteComboBox.IntegralHeight = false;
            this.paletteComboBox.Location = new System.Drawing.Point(214, 126);
            this.paletteComboBox.Name = "paletteComboBox";
            this.paletteComboBox.Size = new System.Drawing.Size(141, 21);
            this.paletteComboBox.TabIndex = 31;
            // 
            // label11
            // 
            this.label11.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(151, 156);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(30, 13);
            this.label11.TabIndex = 26;
            this.label11.Text = "From";
            // 
            // radioSolid
            // 
            this.radioSolid.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.radioSolid.AutoSize = true;
            this.radioSolid.Location = new System.Drawing.Point(155, 37);
            this.radioSolid.Name = "radioSolid";
            this.radioSolid.Size = new System.Drawing.Size(48, 17);
            this.radioSolid.TabIndex = 22;
            this.radioSolid.Text = "Solid";
            this.radioSolid.UseVisualStyleBackColor = true;
            // 
            // textStep
            // 
            this.textStep.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textStep.Location = new System.Drawing.Point(214, 179);
            this.textStep.Name = "textStep";
            this.textStep.Size = new System.Drawing.Size(141, 20);
            this.textStep.TabIndex = 34;
            // 
            // radioDepth
            // 
            this.radioDepth.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.radioDepth.AutoSize = true;
            this.radioDepth.Checked = true;
            this.radioDepth.Location = new System.Drawing.Point(154, 103);
            this.radioDepth.Name = "radioDepth";
            this.radioDepth.Size = new System.Drawing.Size(58, 17);
            this.radioDepth.TabIndex = 30;
            this.radioDepth.TabStop = true;
            this.radioDepth.Text = "Palette";
            this.radioDepth.UseVisualStyleBackColor = true;
            // 
            // textFrom
            // 
            this.textFrom.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.textFrom.Location = new System.Drawing.Point(214, 153);
            this.textFrom.Name = "textFrom";
            this.textFrom.Size = new System.Drawing.Size(141, 20);
            this.textFrom.TabIndex = 33;
            // 
            // tabPage_Grid
            // 
            this.tabPage_Grid.Controls.Add(this.panel5);
            this.tabPage_Grid.ImageIndex = 0;
            this.tabPage_Grid.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Grid.Name = "tabPage_Grid";
            this.tabPage_Grid.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Grid.TabIndex = 2;
            this.tabPage_Grid.Text = "Grid";
            this.tabPage_Grid.UseVisualStyleBackColor = true;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.panel13);
            this.panel5.Controls.Add(this.panel12);
            this.panel5.Controls.Add(this.panel11);
            this.panel5.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(522, 441);
            this.panel5.TabIndex = 43;
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.textBoxGridSpecialFormat);
            this.panel13.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel13.Location = new System.Drawing.Point(0, 50);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(522, 362);
            this.panel13.TabIndex = 54;
            // 
            // textBoxGridSpecialFormat
            // 
            this.textBoxGridSpecialFormat.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.textBoxGridSpecialFormat.Location = new System.Drawing.Point(0, 0);
            this.textBoxGridSpecialFormat.Multiline = true;
            this.textBoxGridSpecialFormat.Name = "textBoxGridSpecialFormat";
            this.textBoxGridSpecialFormat.Size = new System.Drawing.Size(522, 362);
            this.textBoxGridSpecialFormat.TabIndex = 52;
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.buttonGridAddTag);
            this.panel12.Dock = global::System.Windows.Forms.DockStyle.Bottom;
            this.panel12.Location = new System.Drawing.Point(0, 412);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(522, 29);
            this.panel12.TabIndex = 55;
            // 
            // buttonGridAddTag
            // 
            this.buttonGridAddTag.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.buttonGridAddTag.Location = new System.Drawing.Point(3, 3);
            this.buttonGridAddTag.Name = "buttonGridAddTag";
            this.buttonGridAddTag.Size = new System.Drawing.Size(75, 23);
            this.buttonGridAddTag.TabIndex = 53;
            this.buttonGridAddTag.Text = "Add Tag";
            this.buttonGridAddTag.UseVisualStyleBackColor = true;
            this.buttonGridAddTag.Click += new global::System.EventHandler(this.buttonGridAddTag_Click);
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.label18);
            this.panel11.Controls.Add(this.gridFlipCheckBox);
            this.panel11.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(522, 50);
            this.panel11.TabIndex = 53;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(4, 34);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(42, 13);
            this.label18.TabIndex = 51;
            this.label18.Text = "Format:";
            // 
            // gridFlipCheckBox
            // 
            this.gridFlipCheckBox.AutoSize = true;
            this.gridFlipCheckBox.Location = new System.Drawing.Point(6, 11);
            this.gridFlipCheckBox.Name = "gridFlipCheckBox";
            this.gridFlipCheckBox.Size = new System.Drawing.Size(52, 17);
            this.gridFlipCheckBox.TabIndex = 51;
            this.gridFlipCheckBox.Text = "Flip Z";
            this.gridFlipCheckBox.UseVisualStyleBackColor = true;
            // 
            // tabPage_Points
            // 
            this.tabPage_Points.Controls.Add(this.panel6);
            this.tabPage_Points.ImageIndex = 0;
            this.tabPage_Points.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Points.Name = "tabPage_Points";
            this.tabPage_Points.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Points.TabIndex = 5;
            this.tabPage_Points.Text = "Points";
            this.tabPage_Points.UseVisualStyleBackColor = true;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.panel16);
            this.panel6.Controls.Add(this.panel15);
            this.panel6.Controls.Add(this.panel14);
            this.panel6.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(522, 441);
            this.panel6.TabIndex = 50;
            // 
            // panel16
            // 
            this.panel16.Controls.Add(this.textBoxPointsSpecialFormat);
            this.panel16.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel16.Location = new System.Drawing.Point(0, 50);
            this.panel16.Name = "panel16";
            this.panel16.Size = new System.Drawing.Size(522, 363);
            this.panel16.TabIndex = 52;
            // 
            // textBoxPointsSpecialFormat
            // 
            this.textBoxPointsSpecialFormat.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.textBoxPointsSpecialFormat.Location = new System.Drawing.Point(0, 0);
            this.textBoxPointsSpecialFormat.Multiline = true;
            this.textBoxPointsSpecialFormat.Name = "textBoxPointsSpecialFormat";
            this.textBoxPointsSpecialFormat.Size = new System.Drawing.Size(522, 363);
            this.textBoxPointsSpecialFormat.TabIndex = 65;
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.buttonPointsAddTag);
            this.panel15.Dock = global::System.Windows.Forms.DockStyle.Bottom;
            this.panel15.Location = new System.Drawing.Point(0, 413);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(522, 28);
            this.panel15.TabIndex = 53;
            // 
            // buttonPointsAddTag
            // 
            this.buttonPointsAddTag.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.buttonPointsAddTag.Location = new System.Drawing.Point(3, 2);
            this.buttonPointsAddTag.Name = "buttonPointsAddTag";
            this.buttonPointsAddTag.Size = new System.Drawing.Size(75, 23);
            this.buttonPointsAddTag.TabIndex = 66;
            this.buttonPointsAddTag.Text = "Add Tag";
            this.buttonPointsAddTag.UseVisualStyleBackColor = true;
            this.buttonPointsAddTag.Click += new global::System.EventHandler(this.buttonPointsAddTag_Click);
            // 
            // panel14
            // 
            this.panel14.Controls.Add(this.checkBoxFiltered);
            this.panel14.Controls.Add(this.pointsFlipCheckBox);
            this.panel14.Controls.Add(this.checkBoxAccepted);
            this.panel14.Controls.Add(this.checkBoxDeleted);
            this.panel14.Controls.Add(this.label19);
            this.panel14.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.panel14.Location = new System.Drawing.Point(0, 0);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(522, 50);
            this.panel14.TabIndex = 51;
            // 
            // checkBoxFiltered
            // 
            this.checkBoxFiltered.AutoSize = true;
            this.checkBoxFiltered.Location = new System.Drawing.Point(266, 11);
            this.checkBoxFiltered.Name = "checkBoxFiltered";
            this.checkBoxFiltered.Size = new System.Drawing.Size(60, 17);
            this.checkBoxFiltered.TabIndex = 64;
            this.checkBoxFiltered.Text = "Filtered";
            this.checkBoxFiltered.UseVisualStyleBackColor = true;
            // 
            // pointsFlipCheckBox
            // 
            this.pointsFlipCheckBox.AutoSize = true;
            this.pointsFlipCheckBox.Location = new System.Drawing.Point(6, 11);
            this.pointsFlipCheckBox.Name = "pointsFlipCheckBox";
            this.pointsFlipCheckBox.Size = new System.Drawing.Size(52, 17);
            this.pointsFlipCheckBox.TabIndex = 61;
            this.pointsFlipCheckBox.Text = "Flip Z";
            this.pointsFlipCheckBox.UseVisualStyleBackColor = true;
            // 
            // checkBoxAccepted
            // 
            this.checkBoxAccepted.AutoSize = true;
            this.checkBoxAccepted.Checked = true;
            this.checkBoxAccepted.CheckState = global::System.Windows.Forms.CheckState.Checked;
            this.checkBoxAccepted.Location = new System.Drawing.Point(85, 11);
            this.checkBoxAccepted.Name = "checkBoxAccepted";
            this.checkBoxAccepted.Size = new System.Drawing.Size(72, 17);
            this.checkBoxAccepted.TabIndex = 62;
            this.checkBoxAccepted.Text = "Accepted";
            this.checkBoxAccepted.UseVisualStyleBackColor = true;
            // 
            // checkBoxDeleted
            // 
            this.checkBoxDeleted.AutoSize = true;
            this.checkBoxDeleted.Location = new System.Drawing.Point(176, 11);
            this.checkBoxDeleted.Name = "checkBoxDeleted";
            this.checkBoxDeleted.Size = new System.Drawing.Size(69, 17);
            this.checkBoxDeleted.TabIndex = 63;
            this.checkBoxDeleted.Text = "Rejected";
            this.checkBoxDeleted.UseVisualStyleBackColor = true;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(4, 34);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(42, 13);
            this.label19.TabIndex = 53;
            this.label19.Text = "Format:";
            // 
            // tabPage_Contours
            // 
            this.tabPage_Contours.Controls.Add(this.panel7);
            this.tabPage_Contours.ImageIndex = 0;
            this.tabPage_Contours.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Contours.Name = "tabPage_Contours";
            this.tabPage_Contours.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Contours.TabIndex = 3;
            this.tabPage_Contours.Text = "Contours";
            this.tabPage_Contours.UseVisualStyleBackColor = true;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.contourOptionsControl);
            this.panel7.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(522, 441);
            this.panel7.TabIndex = 56;
            // 
            // contourOptionsControl
            // 
            this.contourOptionsControl.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.contourOptionsControl.Location = new System.Drawing.Point(0, 0);
            this.contourOptionsControl.Margin = new global::System.Windows.Forms.Padding(4);
            this.contourOptionsControl.Name = "contourOptionsControl";
            this.contourOptionsControl.Size = new System.Drawing.Size(522, 441);
            this.contourOptionsControl.TabIndex = 57;
            // 
            // tabPage_Bathy
            // 
            this.tabPage_Bathy.Controls.Add(this.panel8);
            this.tabPage_Bathy.ImageIndex = 0;
            this.tabPage_Bathy.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Bathy.Name = "tabPage_Bathy";
            this.tabPage_Bathy.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Bathy.TabIndex = 4;
            this.tabPage_Bathy.Text = "Bathy Plot";
            this.tabPage_Bathy.UseVisualStyleBackColor = true;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.bathyOptionControl1);
            this.panel8.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(0, 0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(522, 441);
            this.panel8.TabIndex = 14;
            // 
            // bathyOptionControl1
            // 
            this.bathyOptionControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.bathyOptionControl1.Location = new System.Drawing.Point(0, 0);
            this.bathyOptionControl1.Margin = new global::System.Windows.Forms.Padding(4);
            this.bathyOptionControl1.Name = "bathyOptionControl1";
            this.bathyOptionControl1.Size = new System.Drawing.Size(522, 441);
            this.bathyOptionControl1.TabIndex = 15;
            // 
            // tabPage_Obj
            // 
            this.tabPage_Obj.Controls.Add(this.panel9);
            this.tabPage_Obj.ImageIndex = 0;
            this.tabPage_Obj.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Obj.Name = "tabPage_Obj";
            this.tabPage_Obj.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Obj.TabIndex = 61;
            this.tabPage_Obj.Text = "Wavefront Obj";
            this.tabPage_Obj.UseVisualStyleBackColor = true;
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.objOptionControl1);
            this.panel9.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel9.Location = new System.Drawing.Point(0, 0);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(522, 441);
            this.panel9.TabIndex = 64;
            // 
            // objOptionControl1
            // 
            this.objOptionControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.objOptionControl1.Location = new System.Drawing.Point(0, 0);
            this.objOptionControl1.Margin = new global::System.Windows.Forms.Padding(4);
            this.objOptionControl1.Name = "objOptionControl1";
            this.objOptionControl1.Size = new System.Drawing.Size(522, 441);
            this.objOptionControl1.TabIndex = 65;
            // 
            // tabPage_Raster
            // 
            this.tabPage_Raster.Controls.Add(this.panel10);
            this.tabPage_Raster.ImageIndex = 0;
            this.tabPage_Raster.Location = new System.Drawing.Point(4, 22);
            this.tabPage_Raster.Name = "tabPage_Raster";
            this.tabPage_Raster.Size = new System.Drawing.Size(522, 441);
            this.tabPage_Raster.TabIndex = 62;
            this.tabPage_Raster.Text = "Raster";
            this.tabPage_Raster.UseVisualStyleBackColor = true;
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.autoFormControl1);
            this.panel10.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel10.Location = new System.Drawing.Point(0, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(522, 441);
            this.panel10.TabIndex = 0;
            // 
            // autoFormControl1
            // 
            this.autoFormControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.autoFormControl1.Location = new System.Drawing.Point(0, 0);
            this.autoFormControl1.Name = "autoFormControl1";
            this.autoFormControl1.Size = new System.Drawing.Size(522, 441);
            this.autoFormControl1.TabIndex = 1;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = global::System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "sphere_green.png");
            this.imageList1.Images.SetKeyName(1, "sphere_red.png");
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(0, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(100, 23);
            this.label21.TabIndex = 0;
            // 
            // textCellsize
            // 
            this.textCellsize.Location = new System.Drawing.Point(0, 0);
            this.textCellsize.Name = "textCellsize";
            this.textCellsize.Size = new System.Drawing.Size(100, 20);
            this.textCellsize.TabIndex = 0;
            // 
            // ShadedReliefExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(546, 519);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.button3);
            this.MinimumSize = new System.Drawing.Size(562, 558);
            this.Name = "ShadedReliefExportForm";
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Area Export";
            this.tabControl1.ResumeLayout(false);
            this.tabPage_Image.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.colorGroupBox.ResumeLayout(false);
            this.colorGroupBox.PerformLayout();
            this.tabPage_Grid.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.panel13.PerformLayout();
            this.panel12.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            this.tabPage_Points.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel16.ResumeLayout(false);
            this.panel16.PerformLayout();
            this.panel15.ResumeLayout(false);
            this.panel14.ResumeLayout(false);
            this.panel14.PerformLayout();
            this.tabPage_Contours.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.tabPage_Bathy.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.tabPage_Obj.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.tabPage_Raster.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private Button buttonOK;
        private Button button3;
        private ColorDialog colorDialogTerrain;
        private ColorDialog colorDialogBackground;
        private TabControl tabControl1;
        private TabPage tabPage_Image;
        private TabPage tabPage_Grid;
        private TabPage tabPage_Contours;
        private TabPage tabPage_Bathy;
        private TabPage tabPage_Points;
        private TabPage tabPage_Obj;
        private ImageList imageList1;
        private Label label21;
        private TextBox textCellsize;
        private TabPage tabPage_Raster;
        private Panel panel4;
        private GroupBox groupBox1;
        public TextBox textLightHeight;
        private Label label9;
        public TextBox textLightAzimuth;
        private Label label8;
        private Label label2;
        private Label label5;
        private Label label10;
        public TextBox textLightShininess;
        public TextBox textLightBrightness;
        public TextBox textLightShade;
        public CheckBox checkLightEnabled;
        private Panel panel3;
        private GroupBox colorGroupBox;
        private Label label4;
        private Label labelImageFormat;
        private ComboBox imageFormatComboBox;
        public TextBox textBackground;
        private CheckBox checkAutoRange;
        private Label label3;
        private CheckBox checkFade;
        public TextBox textTerrainColor;
        private Label label17;
        private Button buttonBackground;
        private Label label16;
        private Button buttonTerrainColor;
        private Label label15;
        private ComboBox paletteComboBox;
        private Label label11;
        private RadioButton radioSolid;
        private TextBox textStep;
        private RadioButton radioDepth;
        private TextBox textFrom;
        private Panel panel5;
        private Panel panel6;
        private Panel panel7;
        private Panel panel8;
        private Panel panel9;
        private Panel panel10;
        private AutoFormControl autoFormControl1;
        private ObjOptionControl objOptionControl1;
        private BathyOptionControl bathyOptionControl1;
        private ContourOptionsControl contourOptionsControl;
        private Panel panel13;
        private TextBox textBoxGridSpecialFormat;
        private Panel panel12;
        private Button buttonGridAddTag;
        private Panel panel11;
        private Label label18;
        private CheckBox gridFlipCheckBox;
        private Panel panel16;
        private TextBox textBoxPointsSpecialFormat;
        private Panel panel15;
        private Button buttonPointsAddTag;
        private Panel panel14;
        private CheckBox checkBoxFiltered;
        private CheckBox pointsFlipCheckBox;
        private CheckBox checkBoxAccepted;
        private CheckBox checkBoxDeleted;
        private Label label19;
    }

}
