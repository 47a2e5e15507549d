/*
 * Builds the settings for a cross-profile PDF export and keeps them between sessions in Recent.
 * The constructor fills the controls from stored values and from the start, end and unit it is
 * given. The OK handler writes the values back to Recent, then packs them into an ExportPDFOptions
 * object. Loading and saving the twelve layer check boxes both go through the recent overloads, so
 * both directions use the same keys. The expander handler resizes the form when the layer panel
 * opens or closes.
 */
using System;
using System.Windows.Forms;

using System.Drawing;
using System.IO;

using Alvetro.Utils;
using SelroNor;

namespace NaviModel
{
	/// <summary>
	/// Dialog that collects cross-profile PDF export settings and stores them in Recent for the
	/// next session.
	/// </summary>
	public class ExportPDFCrossProfiles : Form
	{
		/// <summary>
		/// Stays null until buttonOk_Click runs, so a caller can tell a cancelled dialog from a
		/// confirmed one.
		/// </summary>
		public ExportPDFOptions		ExportOptions {get; set;}
		/// <summary>
		/// Set from the constructor argument, then replaced in buttonOk_Click by whatever the Start
		/// box parses to.
		/// </summary>
		private double				m_dStart;
		private double				m_dEnd;
		/// <summary>
		/// Decides how start, end and step are formatted, and which "XPDF-Step" key holds the step.
		/// </summary>
		private ExportPDFOptions.unit	m_Unit;
		/// <summary>
		/// Starts at 0 and only grows, because expander1_StateChanged keeps the largest expander
		/// height seen.
		/// </summary>
		private int					m_nMaxHeight;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox	textBoxPDFLocation;
		private System.Windows.Forms.Button	buttonOk;
		private System.Windows.Forms.Label		label1;
		private System.Windows.Forms.Label		label2;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label		label3;
		private System.Windows.Forms.Button		buttonBrowse;
		private SelroNor.Expander expander1;
		private System.Windows.Forms.Label		label9;
		private System.Windows.Forms.TextBox	textBoxStart;
		private System.Windows.Forms.TextBox	textBoxEnd;
		private System.Windows.Forms.Label		label10;
		private System.Windows.Forms.TextBox	textBoxWidth;
		private System.Windows.Forms.Label		label11;
		private System.Windows.Forms.Label		label8;
		private System.Windows.Forms.TextBox	textBoxStep;
		private System.Windows.Forms.Panel panel1;
		private SelroNor.CheckBoxWithColorSelect checkBox_01_DTM;
		private SelroNor.CheckBoxWithColorSelect checkBox_02_Points;
		private SelroNor.CheckBoxWithColorSelect checkBox_03_Pipe;
		private SelroNor.CheckBoxWithColorSelect checkBox_04_PtRaw;
		private SelroNor.CheckBoxWithColorSelect checkBox_05_PtFil;
		private SelroNor.CheckBoxWithColorSelect checkBox_06_Runline;
		private SelroNor.CheckBoxWithColorSelect checkBox_07_Tin;
		private SelroNor.CheckBoxWithColorSelect checkBox_08_LOuter;
		private SelroNor.CheckBoxWithColorSelect checkBox_09_LInner;
		private SelroNor.CheckBoxWithColorSelect checkBox_10_RInner;
		private SelroNor.CheckBoxWithColorSelect checkBox_11_ROuter;
		private SelroNor.CheckBoxWithColorSelect checkBox_12_Cover;

		public ExportPDFCrossProfiles(double dStart, double dEnd, ExportPDFOptions.unit unit)
		{
			// Must run first, because every line below reads or writes controls that this call
			// creates.
			InitializeComponent();

			// Names are replaced after InitializeComponent, so a lookup by control name must use
			// these strings.
			textBoxPDFLocation.Name	= "PDF Location";
			textBoxStart.Name	= "Start";
			textBoxEnd.Name			= "End";
			textBoxStep.Name		= "Step";
			textBoxWidth.Name		= "Width";
			buttonOk.Name			= "OK";
			buttonBrowse.Name		= "Browse";

			m_dStart = dStart;
			m_dEnd = dEnd;
			m_Unit = unit;

			// Only the folder is remembered. Trimming the trailing backslash keeps a single
			// separator, so "C:\" gives "C:\Profile 0 - 100.pdf".
			textBoxPDFLocation.Text = Recent.getString("CrossProfilePDFLocation", "C:\\").TrimEnd(new char[]{'\\'}) + "\\Profile " + dStart.ToString() + " - " + dEnd.ToString() + ".pdf";
			// The stored double is truncated to an int before it goes into the spinner.
			numericUpDown1.Value  = (decimal)(int)Recent.getDouble("CrossProfilePDFSplit", 0);

			// Integer division runs before the multiply, so each channel drops to 19/20 rounded
			// down in steps of 19. For example, 240 becomes 228 and 255 also becomes 228.
			Color background = Color.FromArgb(255, this.BackColor.R/20*19, this.BackColor.G/20*19, this.BackColor.B/20*19);

			// The header gets the same darkened background as the panel, so both look like one
			// block.
			ExpanderHelper.CreateLabelHeader(expander1, "PDF properties", background, NaviModel.Properties.Resources.Collapse_16, NaviModel.Properties.Resources.Expand_16, 25, null);
			// The panel from the designer becomes the expander's content and is placed 20 px down,
			// under the header.
			expander1.Content = panel1;
			panel1.BackColor = background;
			panel1.Location = new Point(0, 20);
			panel1.Width = expander1.Width;
			// The designer creates the expander expanded, so the dialog opens with the layer list
			// collapsed.
			expander1.Expanded = false;

			// This read replaces the value loaded from "CrossProfilePDFSplit", so "XPDF-SplitPDF"
			// decides what the spinner shows.
			numericUpDown1.Value		= (decimal)Recent.getInt("XPDF-SplitPDF", 0);
			// Meter values are formatted in the XY unit, and any other unit is formatted with its
			// own unit name.
			if (unit == ExportPDFOptions.unit.Meter)
			{
				textBoxStart.Text			= EUtil.FormatWithXYUnit(dStart, true);
				textBoxEnd.Text				= EUtil.FormatWithXYUnit(dEnd, true);
			}
			else
			{
				textBoxStart.Text			= EUtil.Format(dStart, unit.ToString());
				textBoxEnd.Text				= EUtil.Format(dEnd, unit.ToString());
			}


			// The step is stored per unit under "XPDF-Step" plus the unit name. Kp (in km) defaults
			// to 0.001 and Meter to 1.0.
			double def = 1.0;
			// Kp gets the smaller default, and its step is formatted in Kp, not in the XY unit.
			if (unit == ExportPDFOptions.unit.Kp)
			{
				def = 0.001;
				textBoxStep.Text		= EUtil.Format(Recent.getDouble("XPDF-Step"+unit.ToString(), def), unit.ToString());
			}
			else
			{
				textBoxStep.Text		= EUtil.FormatWithXYUnit(Recent.getDouble("XPDF-Step"+unit.ToString(), def), true);
			}
			// The profile width is stored under one key for all units and defaults to 10.
			textBoxWidth.Text		= EUtil.FormatWithXYUnit(Recent.getDouble("XPDF-ProfileWidth", 10), true);

			// Loads each layer's checked state and colour.
			recent(true);

		}

		private void buttonBrowse_Click(object sender, System.EventArgs e)
		{

			// Returns the chosen path, or null when the dialog is cancelled.
			string path = EFile.saveFileDialog("PDF File (*.pdf)|*.pdf");

			// Null means the save dialog was cancelled, so the typed path is kept.
			if (path == null) {return;}

			textBoxPDFLocation.Text = path;
		}

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// The split count is stored under two keys. This one is the key that the constructor's
			// last read uses.
			Recent.setInt("XPDF-SplitPDF",				(int)numericUpDown1.Value);
			// Only the directory is stored, because the constructor rebuilds the file name from
			// start and end.
			Recent.setString("CrossProfilePDFLocation",	Path.GetDirectoryName(textBoxPDFLocation.Text));
			Recent.setDouble("CrossProfilePDFSplit",	(int)numericUpDown1.Value);


			// Parse writes into the ref variable, so the 1.0 it starts with is the value used if
			// Parse leaves it unchanged.
			double dStep = 1.0;
			EUtil.Parse(textBoxStep.Text, ref dStep);
			// The key uses m_Unit, so a step saved in Kp does not overwrite the step saved in
			// Meter.
			Recent.setDouble("XPDF-Step" + m_Unit.ToString(), dStep);
			// Saves each layer's checked state and colour.
			recent(false);


			// The width starts at 0, not at the stored default of 10, if Parse leaves it
			// unchanged.
			double dWidth = 0;
			EUtil.Parse(textBoxWidth.Text, ref dWidth);
			Recent.setDouble("XPDF-ProfileWidth", dWidth);
			
			// Start and end are parsed again from the text boxes, so edits made in the dialog
			// replace the values passed to the constructor.
			EUtil.Parse(textBoxStart.Text, ref m_dStart);
			EUtil.Parse(textBoxEnd.Text, ref m_dEnd);

			// ExportOptions is set only here, so it stays unset unless OK is clicked.
			ExportOptions = new ExportPDFOptions
				{
					m_Draw_01_DTM			= checkBox_01_DTM.IsChecked,
					m_Draw_02_Points		= checkBox_02_Points.IsChecked,
					m_RawPointsColor		= checkBox_02_Points.Color,
					m_Draw_03_Pipe			= checkBox_03_Pipe.IsChecked,
					m_PipeColor				= checkBox_03_Pipe.Color,
					m_Draw_04_PtRaw			= checkBox_04_PtRaw.IsChecked,
					m_RawPipColor			= checkBox_04_PtRaw.Color,
					m_Draw_05_PtFil			= checkBox_05_PtFil.IsChecked,
					m_FilteredPipColor      = checkBox_05_PtFil.Color,
					m_Draw_06_Runline		= checkBox_06_Runline.IsChecked,
					m_RunlineColor			= checkBox_06_Runline.Color,
					m_Draw_07_Tin			= checkBox_07_Tin.IsChecked,
					m_TinColor				= checkBox_07_Tin.Color,
					m_Draw_08_LOuter		= checkBox_08_LOuter.IsChecked,
					m_LOuterColor			= checkBox_08_LOuter.Color,
					m_Draw_09_LInner		= checkBox_09_LInner.IsChecked,
					m_LInnerColor			= checkBox_09_LInner.Color,
					m_Draw_10_RInner		= checkBox_10_RInner.IsChecked,
					m_RInnerColor			= checkBox_10_RInner.Color,
					m_Draw_11_ROuter		= checkBox_11_ROuter.IsChecked,
					m_ROuterColor			= checkBox_11_ROuter.Color,
					m_Draw_12_Cover			= checkBox_12_Cover.IsChecked,
					m_CoverColor			= checkBox_12_Cover.Color,

					m_bDrawTarget			= false, //because it is a cross profile
					m_nPDFSplit				= (int)numericUpDown1.Value,  
					m_sPDFPath				= textBoxPDFLocation.Text,
					m_bgColor				= Color.White, 
					m_textColor				= Color.Black,
					m_dStart				= m_dStart,
					m_dEnd					= m_dEnd,
					m_Unit					= m_Unit,
					m_dStep					= dStep,
					m_dProfileWidth			= dWidth
				};
		}

		/// <summary>
		/// Animates the form height in ten 10% steps. With m_nMaxHeight 180 the expander part grows
		/// 18, 36 … 180 px on expand and shrinks back on collapse. Update() repaints after each
		/// step.
		/// </summary>
		private void expander1_StateChanged(object sender, System.EventArgs e)
		{
			// Only expander1 is wired to this handler, so the cast always sees that control.
			bool bExpanded = ((Expander)sender).Expanded;

			// Keeps the largest expander height seen, so collapsing does not reset the target
			// height.
			m_nMaxHeight = Math.Max(m_nMaxHeight, expander1.Height-5);
			// Below 100 px the form is resized in one step with no animation.
			if (m_nMaxHeight < 100)
			{
				// With Top 115 and a maximum of 80, the form height becomes 245.
				this.Height = expander1.Top + 50 + m_nMaxHeight;
				return;
			}

			for (int i = 1; i <= 10; i++)
			{
				// With m_nMaxHeight 180 and i = 3, nCur is 54. At i = 10 it equals the full
				// maximum.
				int nCur = (int)(m_nMaxHeight * ((double)i*0.1));

				if (bExpanded)
				{
					this.Height = expander1.Top + 50 + nCur;
				}
				else
				{
					// On collapse the extra height falls by nCur each step. At i = 10 the form
					// ends at Top + 50 + the expander's current height.
					this.Height = expander1.Top + 50 + expander1.Height + (m_nMaxHeight - nCur);
				}

				// The loop never yields to the message queue, so without this each step would not
				// be drawn and only the final size would show.
				this.Update();
			}
		}


		/// <summary>
		/// Each layer uses a bool key and that key plus "Color" for its colour.
		/// </summary>
		private void recent(bool load)
		{

			// Each key here must match the key the same box is loaded with. Renaming one loses its
			// stored state and colour.
			recent(	"XPDF-DTM",				checkBox_01_DTM,			load);
			recent(	"XPDF-RawPoints",		checkBox_02_Points,			load);
			recent(	"XPDF-Pipe",			checkBox_03_Pipe,			load);
			recent(	"XPDF-RawPip",			checkBox_04_PtRaw,			load);
			recent(	"XPDF-FilteredPip",		checkBox_05_PtFil,			load);
			recent(	"XPDF-Runline",			checkBox_06_Runline,		load);
			recent(	"XPDF-Tin",				checkBox_07_Tin,			load);
			recent(	"XPDF-LOuter",			checkBox_08_LOuter,			load);
			recent(	"XPDF-LInner",			checkBox_09_LInner,			load);
			recent(	"XPDF-RInner",			checkBox_10_RInner,			load);
			recent(	"XPDF-ROuter",			checkBox_11_ROuter,			load);
			recent(	"XPDF-Cover",			checkBox_12_Cover,			load);
		}

		/// <summary>
		/// A missing key loads as checked, even though the designer sets every box unchecked. A
		/// missing colour keeps the designer colour.
		/// </summary>
		private void recent(string name, CheckBoxWithColorSelect cb, bool load)
		{
			if (load)
			{
				// true is the default used when the key has never been saved.
				cb.IsChecked					= Recent.getBool(name, true);
				// The current colour is passed as the default, so a box with no stored colour
				// keeps the one set in the designer.
				cb.Color					= Recent.getColor(name + "Color", cb.Color);
			}
			else
			{
				// Saves the state even when it is unchanged, so the key exists after the first OK.
				Recent.setBool(name,		cb.IsChecked);
				Recent.setColor(name + "Color",	    cb.Color);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components is declared but never assigned in the code shown, so this check is
				// what stops a null dereference.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxPDFLocation = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxStart = new System.Windows.Forms.TextBox();
			this.textBoxEnd = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.textBoxWidth = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.textBoxStep = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.checkBox_07_Tin = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_12_Cover = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_11_ROuter = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_10_RInner = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_09_LInner = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_08_LOuter = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_06_Runline = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_05_PtFil = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_04_PtRaw = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_03_Pipe = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_02_Points = new SelroNor.CheckBoxWithColorSelect();
			this.checkBox_01_DTM = new SelroNor.CheckBoxWithColorSelect();
			this.expander1 = new SelroNor.Expander();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxPDFLocation
			// 
			this.textBoxPDFLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxPDFLocation.Location = new System.Drawing.Point(88, 12);
			this.textBoxPDFLocation.Name = "textBoxPDFLocation";
			this.textBoxPDFLocation.Size = new System.Drawing.Size(211, 20);
			this.textBoxPDFLocation.TabIndex = 2;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(305, 36);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "PDF Location:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(7, 89);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(69, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Split PDF per";
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(88, 87);
			this.numericUpDown1.Maximum = new decimal(new int[] {
            276447232,
            23283,
            0,
            0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(81, 20);
			this.numericUpDown1.TabIndex = 6;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(175, 89);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 13);
			this.label3.TabIndex = 7;
			this.label3.Text = "profile";
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBrowse.Location = new System.Drawing.Point(305, 10);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 8;
			this.buttonBrowse.Text = "Browse...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(7, 39);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 13);
			this.label9.TabIndex = 15;
			this.label9.Text = "Start:";
			// 
			// textBoxStart
			// 
			this.textBoxStart.Location = new System.Drawing.Point(88, 36);
			this.textBoxStart.Name = "textBoxStart";
			this.textBoxStart.Size = new System.Drawing.Size(81, 20);
			this.textBoxStart.TabIndex = 16;
			// 
			// textBoxEnd
			// 
			this.textBoxEnd.Location = new System.Drawing.Point(217, 36);
			this.textBoxEnd.Name = "textBoxEnd";
			this.textBoxEnd.Size = new System.Drawing.Size(81, 20);
			this.textBoxEnd.TabIndex = 18;
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(176, 39);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(29, 13);
			this.label10.TabIndex = 17;
			this.label10.Text = "End:";
			// 
			// textBoxWidth
			// 
			this.textBoxWidth.Location = new System.Drawing.Point(88, 62);
			this.textBoxWidth.Name = "textBoxWidth";
			this.textBoxWidth.Size = new System.Drawing.Size(81, 20);
			this.textBoxWidth.TabIndex = 20;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(7, 65);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(67, 13);
			this.label11.TabIndex = 19;
			this.label11.Text = "Profile width:";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(176, 65);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(35, 13);
			this.label8.TabIndex = 0;
			this.label8.Text = "Step:";
			// 
			// textBoxStep
			// 
			this.textBoxStep.Location = new System.Drawing.Point(217, 62);
			this.textBoxStep.Name = "textBoxStep";
			this.textBoxStep.Size = new System.Drawing.Size(81, 20);
			this.textBoxStep.TabIndex = 22;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.checkBox_07_Tin);
			this.panel1.Controls.Add(this.checkBox_12_Cover);
			this.panel1.Controls.Add(this.checkBox_11_ROuter);
			this.panel1.Controls.Add(this.checkBox_10_RInner);
			this.panel1.Controls.Add(this.checkBox_09_LInner);
			this.panel1.Controls.Add(this.checkBox_08_LOuter);
			this.panel1.Controls.Add(this.checkBox_06_Runline);
			this.panel1.Controls.Add(this.checkBox_05_PtFil);
			this.panel1.Controls.Add(this.checkBox_04_PtRaw);
			this.panel1.Controls.Add(this.checkBox_03_Pipe);
			this.panel1.Controls.Add(this.checkBox_02_Points);
			this.panel1.Controls.Add(this.checkBox_01_DTM);
			this.panel1.Location = new System.Drawing.Point(12, 158);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(368, 187);
			this.panel1.TabIndex = 23;
			// 
			// checkBox_07_Tin
			// 
			this.checkBox_07_Tin.Color = System.Drawing.Color.Cyan;
			this.checkBox_07_Tin.IsChecked = false;
			this.checkBox_07_Tin.Location = new System.Drawing.Point(14, 154);
			this.checkBox_07_Tin.Name = "checkBox_07_Tin";
			this.checkBox_07_Tin.Size = new System.Drawing.Size(165, 21);
			this.checkBox_07_Tin.TabIndex = 39;
			this.checkBox_07_Tin.TextString = "Tin Model";
			// 
			// checkBox_12_Cover
			// 
			this.checkBox_12_Cover.Color = System.Drawing.Color.Gold;
			this.checkBox_12_Cover.IsChecked = false;
			this.checkBox_12_Cover.Location = new System.Drawing.Point(185, 106);
			this.checkBox_12_Cover.Name = "checkBox_12_Cover";
			this.checkBox_12_Cover.Size = new System.Drawing.Size(165, 21);
			this.checkBox_12_Cover.TabIndex = 38;
			this.checkBox_12_Cover.TextString = "Cover";
			// 
			// checkBox_11_ROuter
			// 
			this.checkBox_11_ROuter.Color = System.Drawing.Color.DarkGreen;
			this.checkBox_11_ROuter.IsChecked = false;
			this.checkBox_11_ROuter.Location = new System.Drawing.Point(185, 82);
			this.checkBox_11_ROuter.Name = "checkBox_11_ROuter";
			this.checkBox_11_ROuter.Size = new System.Drawing.Size(165, 21);
			this.checkBox_11_ROuter.TabIndex = 37;
			this.checkBox_11_ROuter.TextString = "Right Seabed Outer";
			// 
			// checkBox_10_RInner
			// 
			this.checkBox_10_RInner.Color = System.Drawing.Color.Green;
			this.checkBox_10_RInner.IsChecked = false;
			this.checkBox_10_RInner.Location = new System.Drawing.Point(185, 58);
			this.checkBox_10_RInner.Name = "checkBox_10_RInner";
			this.checkBox_10_RInner.Size = new System.Drawing.Size(165, 21);
			this.checkBox_10_RInner.TabIndex = 36;
			this.checkBox_10_RInner.TextString = "Right Seabed Inner";
			// 
			// checkBox_09_LInner
			// 
			this.checkBox_09_LInner.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.checkBox_09_LInner.IsChecked = false;
			this.checkBox_09_LInner.Location = new System.Drawing.Point(185, 34);
			this.checkBox_09_LInner.Name = "checkBox_09_LInner";
			this.checkBox_09_LInner.Size = new System.Drawing.Size(165, 21);
			this.checkBox_09_LInner.TabIndex = 35;
			this.checkBox_09_LInner.TextString = "Left Seabed Inner";
			// 
			// checkBox_08_LOuter
			// 
			this.checkBox_08_LOuter.Color = System.Drawing.Color.DarkRed;
			this.checkBox_08_LOuter.IsChecked = false;
			this.checkBox_08_LOuter.Location = new System.Drawing.Point(185, 10);
			this.checkBox_08_LOuter.Name = "checkBox_08_LOuter";
			this.checkBox_08_LOuter.Size = new System.Drawing.Size(165, 21);
			this.checkBox_08_LOuter.TabIndex = 34;
			this.checkBox_08_LOuter.TextString = "Left Seabed Outer";
			// 
			// checkBox_06_Runline
			// 
			this.checkBox_06_Runline.Color = System.Drawing.Color.DarkOliveGreen;
			this.checkBox_06_Runline.IsChecked = false;
			this.checkBox_06_Runline.Location = new System.Drawing.Point(14, 130);
			this.checkBox_06_Runline.Name = "checkBox_06_Runline";
			this.checkBox_06_Runline.Size = new System.Drawing.Size(165, 21);
			this.checkBox_06_Runline.TabIndex = 33;
			this.checkBox_06_Runline.TextString = "Runline";
			// 
			// checkBox_05_PtFil
			// 
			this.checkBox_05_PtFil.Color = System.Drawing.Color.Blue;
			this.checkBox_05_PtFil.IsChecked = false;
			this.checkBox_05_PtFil.Location = new System.Drawing.Point(14, 106);
			this.checkBox_05_PtFil.Name = "checkBox_05_PtFil";
			this.checkBox_05_PtFil.Size = new System.Drawing.Size(165, 21);
			this.checkBox_05_PtFil.TabIndex = 32;
			this.checkBox_05_PtFil.TextString = "Filtered Pipetracker";
			// 
			// checkBox_04_PtRaw
			// 
			this.checkBox_04_PtRaw.Color = System.Drawing.Color.Lime;
			this.checkBox_04_PtRaw.IsChecked = false;
			this.checkBox_04_PtRaw.Location = new System.Drawing.Point(14, 82);
			this.checkBox_04_PtRaw.Name = "checkBox_04_PtRaw";
			this.checkBox_04_PtRaw.Size = new System.Drawing.Size(165, 21);
			this.checkBox_04_PtRaw.TabIndex = 31;
			this.checkBox_04_PtRaw.TextString = "Raw Pipetracker";
			// 
			// checkBox_03_Pipe
			// 
			this.checkBox_03_Pipe.Color = System.Drawing.Color.Silver;
			this.checkBox_03_Pipe.IsChecked = false;
			this.checkBox_03_Pipe.Location = new System.Drawing.Point(14, 58);
			this.checkBox_03_Pipe.Name = "checkBox_02_Pipe";
			this.checkBox_03_Pipe.Size = new System.Drawing.Size(165, 21);
			this.checkBox_03_Pipe.TabIndex = 30;
			this.checkBox_03_Pipe.TextString = "Pipe";
			// 
			// checkBox_02_Points
			// 
			this.checkBox_02_Points.Color = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
			this.checkBox_02_Points.IsChecked = false;
			this.checkBox_02_Points.Location = new System.Drawing.Point(14, 34);
			this.checkBox_02_Points.Name = "checkBox_03_Points";
			this.checkBox_02_Points.Size = new System.Drawing.Size(165, 21);
			this.checkBox_02_Points.TabIndex = 29;
			this.checkBox_02_Points.TextString = "Raw Points";
			// 
			// checkBox_01_DTM
			// 
			this.checkBox_01_DTM.Color = System.Drawing.Color.SandyBrown;
			this.checkBox_01_DTM.IsChecked = false;
			this.checkBox_01_DTM.Location = new System.Drawing.Point(14, 10);
			this.checkBox_01_DTM.Name = "checkBox_01_DTM";
			this.checkBox_01_DTM.Size = new System.Drawing.Size(165, 21);
			this.checkBox_01_DTM.TabIndex = 28;
			this.checkBox_01_DTM.TextString = "DTM";
			// 
			// expander1
			// 
			this.expander1.Content = null;
			this.expander1.Expanded = true;
			this.expander1.Header = null;
			this.expander1.Location = new System.Drawing.Point(10, 115);
			this.expander1.Name = "expander1";
			this.expander1.Size = new System.Drawing.Size(370, 185);
			this.expander1.TabIndex = 13;
			this.expander1.StateChanged += new System.EventHandler(this.expander1_StateChanged);
			// 
			// ExportPDFCrossProfiles
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(389, 360);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.textBoxStep);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.textBoxWidth);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.textBoxEnd);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.textBoxStart);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.expander1);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.textBoxPDFLocation);
			this.Name = "ExportPDFCrossProfiles";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Export PDF Cross Profiles Settings";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
