/*
 * A WinForms dialog that collects the folder, name and cell size for a new DTM database, plus the
 * surfaces to compute, and hands them out through getNewModelSettings. The constructor builds the
 * controls, loads the shared dtmsettings object from a local ini file, binds the fields through
 * GuiLinker and registers validators. GuiLinker calls SerializeControls in both directions: toward
 * the controls it shows the folder as an alias, and back from them it rounds the cell size and
 * resolves the alias to a real folder. Option buttons are added to the right of Cancel. The
 * Surfaces dialog and every option action refresh the multi-line options label, which also resizes
 * the window. On OK the fields are validated, the settings are written back to the ini, and a
 * missing directory can be created before the dialog closes.
 */
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.DBIO {

	public class IndexDTMWindow : Form,GuiObject {
		/// <summary>
		/// Holds error checks for the folder and cell size boxes. Ok_Button_Click reads them
		/// through getErrors, where null means every field passed.
		/// </summary>
		FieldValidator validator = new FieldValidator ();

		/// <summary>
		/// Returns a cell size in centimetres. Auto_Button_Click treats a result of 0 as no
		/// suggestion.
		/// </summary>
		Func<int> autoCellSize;
		string name;
		/// <summary>
		/// Removes illegal characters from the typed name, joins it with the selected folder and
		/// passes the result through EUtil.ensureExtension with ".db".
		/// </summary>
		public string m_sPath {
			get {
				string nameSafe = EUtil.NameWithoutIllegalCharacters (name);
				return EUtil.ensureExtension (Path.Combine(fs.Folder, nameSafe), ".db");
			}
		}
		Alvetro.Utils.AliasLibrary aliasLibrary;
		Alvetro.Utils.SelectFolder fs;

		DtmSettings dtmsettings = new DtmSettings ();

		bool _scanEnabled;
		bool _EC3DEnabled;
		/// <summary>
		/// Extra option actions. Each one gets a button and adds its own line to the options label.
		/// </summary>
		List<OptionAction> voptions;
		/// <summary>
		/// InitializeComponent must run first because every later step touches controls. The
		/// parameter voptions hides the field of the same name, so the field is set through
		/// this.voptions. It is assigned before updateOptionsLabel and insertOptionButtons, which
		/// both loop over it.
		/// </summary>
		public IndexDTMWindow (string path, bool SCANenabled, bool EC3DEnabled,AliasLibrary alias=null,List<OptionAction> voptions=null) {
			_scanEnabled = SCANenabled;
			_EC3DEnabled = EC3DEnabled;
			InitializeComponent ();

			if (voptions == null) {
				this.voptions = new List<OptionAction> ();
			} else {
				this.voptions = voptions;
			}
			Icon = EUtil.getApplicationIcon();
			ShowInTaskbar = false;

			optionsLabel.ForeColor = AlvetroThemeColors.LinkColor;

			aliasLibrary = alias ?? new AliasLibrary ();
			// The folder comes from the directory part of path and the name from its file part.
			// For example, a path of folder\Survey.db gives the name "Survey".
			fs = new SelectFolder ("dtmfolder", "", onFolderSelected);
			fs.Folder = Path.GetDirectoryName (path);
			name = getName (path);

			// Load dtm settings
			ESettingsFile.LoadLocal ("DtmSettings.ini", new DtmSettingsIni(dtmsettings));
			updateOptionsLabel ();
			EUtil.addShade (panel1);

			// Runs after the ini load, so the loaded cell size appears in the text box.
			GuiLinker.copyToControls (this);
			GuiLinker.initChangeHandling (this, this);

			validator.addErrorBullet (FolderTextBox, new GoodFolderChecker ( aliasLibrary));
			// Accepts cell sizes from 0.01 to 10000. Values outside that range are reported when
			// OK is pressed.
			validator.addErrorBullet (CellSize_TextBox, Validators.MinMaxValidator (0.01, 10000));

			insertOptionButtons ();
		}
		/// <summary>
		/// OK and Cancel must be the first two entries, because addButton takes the button width
		/// from v[0] and the gap from the space between v[0] and v[1].
		/// </summary>
		void insertOptionButtons() {
			List<Button> vbutton= new List<Button> ();
			vbutton.Add (Ok_Button);
			vbutton.Add (cancelButton);
			addButton ("Surfaces...",onDtmSettings ,vbutton);
			foreach (var o in voptions) {
				// Wraps each action in Q so that the options label is rebuilt after the action
				// runs.
				addButton (o.getButtonText(),new Q(o.execute,this).execute , vbutton);
			}
		}


		/// <summary>
		/// Pairs an option action with its host window so the host's label is refreshed after the
		/// action.
		/// </summary>
		class Q {
			Action exe;
			IndexDTMWindow host;
			public Q(Action exe,IndexDTMWindow host) {
				this.exe = exe;
				this.host = host;
			}
			public void execute() {
				exe ();
				host.updateOptionsLabel ();
			}
		}
		/// <summary>
		/// Edits the window's own settings object, then redraws the summary and window height.
		/// </summary>
		void onDtmSettings() {
			onDtmSettings (dtmsettings);
			updateOptionsLabel ();
		}
		/// <summary>
		/// Copies the caller's settings into a fresh object by saving them to the ini and loading
		/// into ds1, so the dialog edits only the copy. If the user accepts, the copy is saved and
		/// loaded back into the caller's object in place. If the user cancels, the caller's object
		/// is left as it was and the ini holds its values.
		/// </summary>
		public static void onDtmSettings(DtmSettings dtmsettings) {
			var path = "DtmSettings.ini";

			// Write the regular settings 
			var ds1 = new DtmSettings ();
			var f1 = new DtmSettingsIni (dtmsettings);
			var f2 = new DtmSettingsIni (ds1);

			ESettingsFile.SaveLocal (path, f1);
			ESettingsFile.LoadLocal (path, f2);

			// As work around invite the user to update the settings
			var af = new DtmSettingsAF (ds1);
			var af1 = new AutoForm (af,"Surfaces" );
			if (af1.ShowDialog ()) {
				ESettingsFile.SaveLocal (path, f2);
				ESettingsFile.LoadLocal (path, f1);
			}
		}

		/// <summary>
		/// Shifts every existing button left by one button width plus the gap, then puts the new
		/// button right of the last one. With the designer layout, OK at 362 and Cancel at 443 with
		/// width 75 give a gap of 6. Both move 81 left, and the new button lands at 443, Cancel's
		/// old spot.
		/// </summary>
		void addButton(string text,Action optionsButton_Click, List<Button> v) {
			int w = v [0].Width;
			int space = v [1].Left - v [0].Right;
			int he = (cancelButton).Height;

			foreach (var t in v) {
				t.Location = new Point (t.Location.X - (w + space),t.Location.Y);
			}

			// Add another button
			int left = v.Last ().Right + space;
			int top = v.Last ().Top;
			var but = Gui.newButton();
			but.Text = text;
			but.Location = new Point (left, top);
			but.Width = w;
			but.Height = he;
			but.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			// The click handler drops sender and args and calls the action with no arguments.
			but.Click += (object sender, System.EventArgs e) => { optionsButton_Click(); };

			Controls.Add (but);
			v.Add (but);
		}

		/// <summary>
		/// Removes a trailing ".db" of any case. For example, "Survey.DB" becomes "Survey", while
		/// "Survey.dbx" stays as it is.
		/// </summary>
		string getName(string path) {
			string name = Path.GetFileName (path);
			if (name.ToLower ().EndsWith (".db"))
				name = name.Substring (0, name.Length - 3);
			return name;
		}
		/// <summary>
		/// Called by SelectFolder after browsing, so the new folder appears in the text box.
		/// </summary>
		void onFolderSelected() {
			GuiLinker.copyToControls (this);
		}

		/// <summary>
		/// When writing to the controls, filename starts as the alias of the real folder. When
		/// reading from them, it receives the typed text, which is mapped back to a real folder.
		/// The cell size is rounded to two decimals, so 1.2345 m becomes 1.23 m, matching the
		/// centimetre values used later.
		/// </summary>
		public void SerializeControls (GuiLinker g) {
			string filename="";
			if (g.toControls) {
				filename = aliasLibrary.getAlias (fs.Folder);
			}
			g.String (ref filename, FolderTextBox);
			g.String (ref name, NameTextBox);
			//2.0.0.0
			g.DoubleWithXYUnit(ref dtmsettings.cellSize_m, CellSize_TextBox,true);
			if (!g.toControls) {
				dtmsettings.cellSize_m = Math.Round(dtmsettings.cellSize_m, 2);
				fs.Folder=aliasLibrary.getReal(filename);
			}
		}
		/// <summary>
		/// Cell sizes are passed in centimetres. The intensity size is -1 when it matches the main
		/// cell size.
		/// </summary>
		public NewDtmSettings getNewModelSettings() {
			return new NewDtmSettings(m_sPath, dtmsettings.cellSize_cm,dtmsettings.intensityCellSize_cm,dtmsettings.surfaces);
		}

		private void Browse_button_Click (object sender, EventArgs e) {
			fs.onClick (Browse_button);

		}

		/// <summary>
		/// The ini is saved before the directory check, so the settings persist even if the user
		/// then refuses to create the folder. The check uses the directory part of the folder text.
		/// Any exception while checking it is caught and the dialog still closes with OK.
		/// </summary>
		private void Ok_Button_Click (object sender, EventArgs e) {
			string errors = validator.getErrors ();
			if (errors != null) {
				EMessageBox.ShowError(errors, "Field Validation");
				return;
			}

			fs.saveRecent ();

			// Save the dtm settings
			ESettingsFile.SaveLocal ("DtmSettings.ini", new DtmSettingsIni(dtmsettings));

			try {
				FileInfo fi = new FileInfo (FolderTextBox.Text);
				if (!Directory.Exists (fi.DirectoryName)) {
					if (EMessageBox.Show ("Directory " + fi.DirectoryName + " does not exist, create?", "Directory not found", MessageBoxButtons.YesNo) == DialogResult.Yes) {
						try {
							EFile.CreateDirectory (fi.DirectoryName);
						} catch (Exception e1) {
							MessageBox.Show ("Couldn't create directory: " + e1.Message);
							return;
						}

					} else
						return;
				}
			} catch (Exception) {

			}
			DialogResult = DialogResult.OK;
			Close ();
		}
		/// <summary>
		/// The Auto button is enabled only while a sizer is set.
		/// </summary>
		public void setAutoCellSizer (Func<int> ac) {
			autoCellSize = ac;
			if (ac != null)
				Auto_Button.Enabled = true;
			else
				Auto_Button.Enabled = false;
		}
		public void setAutoCellSizerIntensity (Func<int> ac) {
		}
		/// <summary>
		/// Converts the sizer's centimetres to metres, so 150 becomes 1.5, then refreshes the
		/// controls.
		/// </summary>
		private void Auto_Button_Click (object sender, EventArgs e) {
			if (autoCellSize != null) {
				int s=autoCellSize ();
				if (s!=0) {
					dtmsettings.cellSize_m=s*0.01;
					GuiLinker.copyToControls (this);
				}
			}
		}
		/// <summary>
		/// Settings shared by this window, the Surfaces dialog and the ini file. Lengths are in
		/// metres, and the intensity size defaults to 1 m.
		/// </summary>
		public class DtmSettings {
			public double cellSize_m;

			//2.0.0.0
			public bool differentIntensityCellSize;
			public double intensityCellSize_m=1;
			public bool sammeIntensityCellSize { get { return !differentIntensityCellSize; } }


			/// <summary>
			/// Rounds to whole centimetres with Math.Round's default round-half-to-even. For
			/// example, 0.256 m gives 26, and 0.125 m gives 12.5, which rounds to 12.
			/// </summary>
			public int cellSize_cm {
				get { return (int)(Math.Round(cellSize_m * 100)); }
			}
			/// <summary>
			/// Returns -1 when the intensity grid uses the main cell size. Otherwise it returns the
			/// intensity size in centimetres.
			/// </summary>
			public int intensityCellSize_cm {
				get {
					if (sammeIntensityCellSize)
						return -1;
					return (int)(Math.Round(intensityCellSize_m * 100)); 
				}
			}


			public SurfaceOptions surfaces=new SurfaceOptions();

			/// <summary>
			/// Makes one line per chosen surface in a fixed order, with newlines only between
			/// lines. The result is empty when nothing is chosen and the intensity size is not
			/// separate.
			/// </summary>
			internal string getDescription() {
				string n = "\n";
				string s = "";
				if (surfaces.minimum) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Minimum Surface";
				}
				if (surfaces.maximum) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Maximum Surface";
				}
				if (surfaces.median) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Median Surface";
				}
				if (surfaces.std) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Std Surface";
				}
				if (surfaces.variance) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Variance Surface";
				}
				if (surfaces.backscatter) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Backscatter Surface";
				}

				if (surfaces.backscatterEqualized) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Backscatter Equalized Surface";
				}

				if (surfaces.quality) {
					if (s.Length > 0)
						s = s + n;
					s = s + "Calculate Quality Surface";
				}

				if (differentIntensityCellSize) {
					if (s.Length > 0)
						s = s + n;
					// Shows the size in the global XY unit rather than in metres.
					s = s + "Intensity cell size " + GlobalUnitScheme.GetXYValue(intensityCellSize_m) + " " + GlobalUnitScheme.GetXYUnitShortName ();

				}

				return s;
			}
		}

		public class SurfaceOptions {
			public bool minimum;
			public bool maximum;
			public bool median;
			public bool std;
			public bool variance;
			public bool backscatter;

			//2.0.0.0
			public bool backscatterEqualized;
			public bool quality;
		}
		/// <summary>
		/// Joins the settings summary with each option's non-empty description. Shows a placeholder
		/// when there is nothing to list.
		/// </summary>
		private void updateOptionsLabel() {
			string s = "";


			s += dtmsettings.getDescription ();
			foreach (var o in voptions) {
				var d=o.getDescription ();
				if (!String.IsNullOrEmpty (d)) {
					if (s.Length > 0)
						s = s + "\n";
					s += d;
				}
			}

			if (String.IsNullOrEmpty (s)) {
				s = "<Default Options>";
			}

			optionsLabel.Text = s;

			// We need to resize the window depending on the number of lines
			int originalHeight = Temp.getInt ("OriginalIndexFormSize", -1);
			if (originalHeight == -1) {
				originalHeight = this.Height;
				Temp.setInt ("OriginalIndexFormSize", originalHeight);
			}


			var extraLines = s.Split ('\n').Length - 1;

			this.Height = originalHeight +  extraLines * 13;
			return;
		}

		/// <summary>
		/// Puts the surface and intensity fields on an AutoForm. The intensity field gets the
		/// current differentIntensityCellSize value as its last argument.
		/// </summary>
		class DtmSettingsAF:AutoForm.Host {
			DtmSettings s;
			public DtmSettingsAF(DtmSettings s) {
				this.s = s;
			}
			public void ExposeGui(AutoControl.Handler v) {
				v.Check("Minimum",ref s.surfaces.minimum);
				v.Check ("Maximum",ref s.surfaces.maximum);
				v.Check ("Median",ref s.surfaces.median);
				v.Check ("Std",ref s.surfaces.std);
				v.Check ("Variance",ref s.surfaces.variance);
				v.Check("Backscatter",ref s.surfaces.backscatter);
				v.Check("Backscatter Equalized", ref s.surfaces.backscatterEqualized);
				v.Check ("Quality",ref s.surfaces.quality);
				v.Check ("Different intensity cell size", ref s.differentIntensityCellSize);
				v.DoubleWithXYUnit ("Intensity cell size",ref s.intensityCellSize_m, 1, null, true, -1, s.differentIntensityCellSize);
			}
		}

		/// <summary>
		/// One ListSettings serves both saving and loading, because every field is passed by ref.
		/// Each field's current value is given as the third argument.
		/// </summary>
		public class DtmSettingsIni:ISettingsObject {
			public DtmSettings s;
			public DtmSettingsIni(DtmSettings s) {
				this.s = s;
			}
			public void ListSettings(ESettingsFile sf)	{
				sf.Double (ref s.cellSize_m, "cellsize", s.cellSize_m);
				sf.Boolean (ref s.differentIntensityCellSize, "differentintensitycellsize", s.differentIntensityCellSize);
				sf.Double (ref s.intensityCellSize_m, "cellsizeintensity", s.intensityCellSize_m);
				sf.Boolean (ref s.surfaces.minimum, "Minimum", s.surfaces.minimum);
				sf.Boolean (ref s.surfaces.maximum, "Maximum", s.surfaces.maximum);
				sf.Boolean (ref s.surfaces.median, "Median", s.surfaces.median);
				sf.Boolean (ref s.surfaces.std, "Std", s.surfaces.std);
				sf.Boolean (ref s.surfaces.variance, "Variance", s.surfaces.variance);
				sf.Boolean (ref s.surfaces.backscatter, "Backscatter", s.surfaces.backscatter);
				sf.Boolean (ref s.surfaces.backscatterEqualized, "BackscatterEqualized", s.surfaces.backscatterEqualized);
				sf.Boolean (ref s.surfaces.quality, "Quality", s.surfaces.quality);
			}
		}

		/// <summary>
		/// Utilities
		/// </summary>
		private class GoodFolderChecker:Validator {
			private AliasLibrary a;
			public GoodFolderChecker(AliasLibrary a) {
				this.a = a;
			}
			/// <summary>
			/// Resolves an alias to its real folder before checking that the folder exists, so
			/// aliases shown in the text box pass.
			/// </summary>
			public override string validate(string text) {
				var k = a.getReal (text);
				return new ExistingFolderValidator ().validate (k);
			}
		}

		private IContainer components;
		public Button Auto_Button;
		private TextBox CellSize_TextBox;
		private Label CellSizeLabel;
		private Button Ok_Button;
		private TextBox FolderTextBox;
		private Label FolderLabel;
		private Button Browse_button;
		protected Label optionsLabel;
		private Panel panel1;
		private Button cancelButton;
		private Label NameLabel;
		private TextBox NameTextBox;

		/// <summary>
		/// Frees the designer components together with the form.
		/// </summary>
		protected override void Dispose (bool disposing) {
			if (disposing && components != null) {
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// The Ok and Cancel positions set here are the base that addButton shifts when it adds
		/// option buttons.
		/// </summary>
		private void InitializeComponent () {
			this.Auto_Button = Gui.newButton ();
			this.CellSize_TextBox = new TextBox ();
			this.CellSizeLabel = new Label ();
			this.Ok_Button = Gui.newButton ();
			this.FolderTextBox = new TextBox ();
			this.FolderLabel = new Label ();
			this.Browse_button = Gui.newButton ();
			this.optionsLabel = new Label ();
			this.panel1 = new Panel ();
			this.NameLabel = new Label ();
			this.NameTextBox = new TextBox ();
			this.cancelButton = Gui.newButton ();
			this.panel1.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// Auto_Button
			// 
			this.Auto_Button.Enabled = false;
			this.Auto_Button.Location = new Point (143, 71);
			this.Auto_Button.Name = "Auto_Button";
			this.Auto_Button.Size = new Size (75, 20);
			this.Auto_Button.TabIndex = 2;
			this.Auto_Button.Text = "Auto detect";
			this.Auto_Button.UseVisualStyleBackColor = true;
			this.Auto_Button.Click += new EventHandler (this.Auto_Button_Click);
			// 
			// CellSize_TextBox
			// 
			this.CellSize_TextBox.Location = new Point (74, 71);
			this.CellSize_TextBox.Name = "CellSize_TextBox";
			this.CellSize_TextBox.Size = new Size (63, 20);
			this.CellSize_TextBox.TabIndex = 1;
			// 
			// CellSizeLabel
			// 
			this.CellSizeLabel.AutoSize = true;
			this.CellSizeLabel.Location = new Point (16, 75);
			this.CellSizeLabel.Name = "CellSizeLabel";
			this.CellSizeLabel.Size = new Size (45, 13);
			this.CellSizeLabel.TabIndex = 2;
			this.CellSizeLabel.Text = "Cell size";
			// 
			// Ok_Button
			// 
			this.Ok_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.Ok_Button.Location = new Point (362, 124);
			this.Ok_Button.Name = "Ok_Button";
			this.Ok_Button.Size = new Size (75, 24);
			this.Ok_Button.TabIndex = 0;
			this.Ok_Button.Text = "OK";
			this.Ok_Button.UseVisualStyleBackColor = true;
			this.Ok_Button.Click += new EventHandler (this.Ok_Button_Click);
			// 
			// FolderTextBox
			// 
			this.FolderTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.FolderTextBox.Location = new Point (74, 44);
			this.FolderTextBox.Name = "FolderTextBox";
			this.FolderTextBox.Size = new Size (384, 20);
			this.FolderTextBox.TabIndex = 3;
			// 
			// FolderLabel
			// 
			this.FolderLabel.AutoSize = true;
			this.FolderLabel.Location = new Point (16, 47);
			this.FolderLabel.Name = "FolderLabel";
			this.FolderLabel.Size = new Size (36, 13);
			this.FolderLabel.TabIndex = 12;
			this.FolderLabel.Text = "Folder";
			// 
			// Browse_button
			// 
			this.Browse_button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.Browse_button.Location = new Point (464, 44);
			this.Browse_button.Name = "Browse_button";
			this.Browse_button.Size = new Size (28, 20);
			this.Browse_button.TabIndex = 4;
			this.Browse_button.Text = "...";
			this.Browse_button.UseVisualStyleBackColor = true;
			this.Browse_button.Click += new EventHandler (this.Browse_button_Click);
			// 
			// optionsLabel
			// 
			this.optionsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.optionsLabel.ForeColor = Color.FromArgb (0, 0, 192);
			this.optionsLabel.Location = new Point (232, 74);
			this.optionsLabel.Name = "optionsLabel";
			this.optionsLabel.Size = new Size (260, 20);
			this.optionsLabel.TabIndex = 8;
			// Placeholder text, replaced by updateOptionsLabel during construction.
			this.optionsLabel.Text = "1\r\n2\r\n3\r\n4";
			this.optionsLabel.TextAlign = ContentAlignment.TopRight;
			// 
			// panel1
			// 
			this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel1.BackColor = SystemColors.Control;
			this.panel1.Controls.Add (this.NameLabel);
			this.panel1.Controls.Add (this.NameTextBox);
			this.panel1.Controls.Add (this.Browse_button);
			this.panel1.Controls.Add (this.optionsLabel);
			this.panel1.Controls.Add (this.CellSize_TextBox);
			this.panel1.Controls.Add (this.CellSizeLabel);
			this.panel1.Controls.Add (this.FolderTextBox);
			this.panel1.Controls.Add (this.Auto_Button);
			this.panel1.Controls.Add (this.FolderLabel);
			this.panel1.Location = new Point (9, 10);
			this.panel1.Margin = new Padding (2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size (512, 109);
			this.panel1.TabIndex = 0;
			// 
			// NameLabel
			// 
			this.NameLabel.AutoSize = true;
			this.NameLabel.Location = new Point (16, 20);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new Size (35, 13);
			this.NameLabel.TabIndex = 14;
			this.NameLabel.Text = "Name";
			// 
			// NameTextBox
			// 
			this.NameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.NameTextBox.Location = new Point (74, 17);
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new Size (418, 20);
			this.NameTextBox.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			// Closes the dialog with Cancel without any handler, so nothing is saved.
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point (443, 124);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size (75, 24);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// IndexDTMWindow
			// 
			this.AcceptButton = this.Ok_Button;
			this.AutoScaleDimensions = new SizeF (6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size (530, 155);
			this.Controls.Add (this.cancelButton);
			this.Controls.Add (this.panel1);
			this.Controls.Add (this.Ok_Button);
			// Caps how far updateOptionsLabel can stretch the window height.
			this.MaximumSize = new Size (1200, 497);
			this.MinimumSize = new Size (332, 132);
			this.Name = "IndexDTMWindow";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "New DTM";
			this.panel1.ResumeLayout (false);
			this.panel1.PerformLayout ();
			this.ResumeLayout (false);
		}
	}
}
