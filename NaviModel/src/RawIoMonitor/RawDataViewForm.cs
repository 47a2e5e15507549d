/*
 * Shows raw I/O data in a dockable panel: a dock form wraps an ElementHost whose WPF child is
 * built on the caller's view model.
 */
using WeifenLuo.WinFormsUI.Docking;

using static SelroNor.AutoControl;
using SelroNor;

using EM = NaviModel;
using System.Windows.Forms.Integration;


namespace NaviModel.RawIoMonitor
{
    public class RawDataViewForm : EDockForm
    {
		private System.ComponentModel.IContainer components;
		private ElementHost elementHost1;

		public RawDataViewForm(RawDataViewModel vm)
		{
			// Must run first, since it creates elementHost1 and sets its Child to null before the
			// constructor assigns the WPF view.
			InitializeComponent();
			Icon = Alvetro.Utils.EUtil.getFormIconFromImage(Workspace.Functions.GetThemeIcon("robot_off"));
			ShowInTaskbar = false;
			// The WPF view is hosted through ElementHost and gets the same view model the caller
			// passed in.
			this.elementHost1.Child = new NaviModel.WPF.RawIOMonitor.RawDataViewControl(vm);
			// Allows floating and docking on all four sides; it opens docked at the bottom.
			this.DockAreas = DockAreas.Float;
			this.DockAreas |= DockAreas.DockLeft;
			this.DockAreas |= DockAreas.DockRight;
			this.DockAreas |= DockAreas.DockTop;
			this.DockAreas |= DockAreas.DockBottom;
			this.Text = "Raw Data";
			this.ShowHint = DockState.DockBottom;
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
		/// The host sits at (-1,-1) with size 802x452, one pixel past each edge of the 800x450
		/// client area.
		/// </summary>
		private void InitializeComponent()
		{
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.SuspendLayout();
			// 
			// elementHost1
			// 
			this.elementHost1.Location = new System.Drawing.Point(-1, -1);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(802, 452);
			this.elementHost1.TabIndex = 0;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.Child = null;
			// 
			// RawDataViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.elementHost1);
			this.Name = "RawDataViewForm";
			this.Text = "RawDataViewForm";
			this.ResumeLayout(false);
		}
	}
}
