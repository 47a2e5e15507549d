/*
 * Dialog that edits the camera manager and each of its cameras, one categorized property-grid tab
 * apiece, hiding entries that the workspace filter rejects. Building the tabs first takes a backup
 * from the manager. Cancel passes that backup to RestoreFromBackup, while OK just closes and keeps
 * the grid edits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel.VideoDisplay.GUI
{
	public class CameraSettingsWindow : Form
	{
		public CameraSettingsWindow(CamerasManager owner)
		{
			this.owner = owner;

			this.InitializeComponent();

			this.SetupTabs();
			this.Width = 550;
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterParent;

			this.ShowInTaskbar = false;
		}

		/// <summary>
		/// Buttons sit in a row starting at x=151, each 75 wide with a 6 gap, so they land at 151,
		/// 232 and 313.
		/// </summary>
		private void InitializeComponent()
		{
			int leftButtonPos = 151;
			int borderToButton = 6;

			Size buttonSize = new Size(75, 23);

			this.okButton = new Button();
			this.addCamButton = new Button();
			this.tabControl1 = new TabControl();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			// 
			// addCamButton
			// 
			this.addCamButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.addCamButton.Location = new Point(leftButtonPos, 329);
			this.addCamButton.Name = "addCamButton";
			this.addCamButton.Size = buttonSize;
			this.addCamButton.TabIndex = 1;
			this.addCamButton.Text = "Add Camera";
			this.addCamButton.UseVisualStyleBackColor = true;
			this.addCamButton.Click += new EventHandler(this.OnAddCamera_Click);

			leftButtonPos += buttonSize.Width + borderToButton;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(leftButtonPos, 329);
			this.okButton.Name = "okButton";
			this.okButton.Size = buttonSize;
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OnOkButton_Click);
			leftButtonPos += buttonSize.Width + borderToButton;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(leftButtonPos, 329);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = buttonSize;
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.OnCancelCamera_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.tabControl1.Location = new Point(5, 5);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(383, 318);
			this.tabControl1.TabIndex = 0;
			// 
			// CameraSettingsWindow
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(393, 358);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.addCamButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.tabControl1);
			this.Name = "CameraControlsWindow";
			this.Text = "Camera Controls";
			this.ResumeLayout(false);
		}

		void OnOkButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		void OnAddCamera_Click(object sender, EventArgs e)
		{
			owner.OnAddCamera();
		}

		void OnCancelCamera_Click(object sender, EventArgs e)
		{
			owner.RestoreFromBackup(this.ownerBackup);
			this.Close();
		}

		/// <summary>
		/// Rebuilding also replaces the backup, so a later Cancel restores the state at reset time.
		/// </summary>
		public void ResetTabs()
		{
			this.tabControl1?.TabPages.Clear();
			SetupTabs();
		}

		void SetupTabs()
		{
			this.ownerBackup = owner.GetBackup();

			AddToTabPage(owner);

            var cams = owner.GetCameras();
            foreach (CameraInstance cam in cams)
			{
				AddToTabPage(cam);
			}
		}

		void AddToTabPage(ESelectable obj)
		{
			TabPage tp = new TabPage(obj.EModel.Name);
			if (!this.tabControl1.TabPages.Contains(tp))
			{
				this.tabControl1.TabPages.Add(tp);
			}
			PropertyGrid pg = new PropertyGrid();
			pg.ToolbarVisible = false;
			pg.PropertySort = PropertySort.Categorized;
			SelroNor.PropertyForm.initColors(pg);
			tp.Controls.Add(pg);
			pg.Dock = DockStyle.Fill;

            var cameraInstance = obj as CameraInstance;
			if (cameraInstance != null)
			{
                tp.Text = cameraInstance.EModel.Name;
                // A camera's grid is rebuilt whenever that camera raises OnUpdateGrid.
                cameraInstance.OnUpdateGrid += delegate { pg.SelectedObject = GetProperties(obj); };
			}
            pg.SelectedObject = GetProperties(obj);
		}

		dynamicGridContent GetProperties(ESelectable obj)
		{
			dynamicGridContent dgc = new dynamicGridContent();
			dgc.addClass(obj);

			string name = obj.EModel.Name;
            foreach (var entry in dgc.Lst)
			{
                // The visibility key is Category-Name, so category A with name B gives A-B.
                entry.isVisible = GlobalSingleton.CurrentWorkspace.PropertyGridFilter(name, ((CategoryAttribute)entry.categoryAttr).Category + "-" + entry.Name);
			}

			return dgc;
		}

		private CamerasManager owner;
		private NaviModel.VideoDisplay.InterfacesAbstractsStructs.CameraManagerSettingsBackup ownerBackup;

		private Button okButton;
		private Button addCamButton;
		private TabControl tabControl1;
		private Button buttonCancel;
	}
}
