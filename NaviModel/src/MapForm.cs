using System;

using SelroNor;

using CaltaTec;

using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
	/// <summary>
	/// Summary description for SceneForm.
	/// </summary>
	public class MapForm : EDockForm
	{
	    MapView3D _MapView;

		public NM3DViewNode owner;

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		    try
		    {
		        _MapView = new MapView3D();
            }
		    catch(Exception e)
            {
                throw new Exception("Could not create mapView", e);
            }
			this.SuspendLayout();
			// 
			// _MapView
			// 
	        this._MapView.Dock = System.Windows.Forms.DockStyle.Fill;
			this._MapView.Location = new System.Drawing.Point(0, 0);
			this._MapView.Name = "_MapView";
			this._MapView.Size = new System.Drawing.Size(318, 260);
			this._MapView.TabIndex = 0;
			// 
			// SceneForm
			// 
			this.ClientSize = new System.Drawing.Size(318, 260);
			this.Controls.Add(this._MapView);
			this.Name = "MapForm";
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ResumeLayout(false);
		}
		#endregion

		public override ESelectable getOwner()
		{
			return owner;
		}

		public static string s_GetPersistString() { return "SceneForm"; }

		/// <summary>
		/// The persist string combines this form's fixed key with its owner, so a saved layout can
		/// reattach the window to the right node.
		/// </summary>
		protected override string GetPersistString()
		{
			return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
		}

		/// <summary>
		/// Construction failures are reported to the user instead of thrown, so the form still
		/// opens; _MapView may then be null and the select, refresh and update handlers below skip it.
		/// </summary>
		public MapForm()
		{
			TabText = "3D window";
            try
            {
                //try to create glcontrol etc.
                InitializeComponent();
            }
            catch (Exception e)
            {
                Alvetro.Utils.EMessageBox.ShowError("Couldn't initialize 3D window, please update your graphics driver!", e.Message);
            }

		    // Allows docking as a document tab in addition to the areas the base class already
		    // permits.
		    DockAreas |= DockAreas.Document;
			ShowHint = DockState.Document;
			HideOnClose = false;
		}

	    public MapView3D Map3D
	    {
	        get { return _MapView; }
	    }

	    public override void OnSelect(ESelectable selectedObject)
		{
		    if (Map3D != null)
		        Map3D.GlParam.updateView();
		}

		public override void OnRefresh(ESelectable selectedObject)
		{
		    if (Map3D != null)
		        Map3D.GlParam.updateView();
		}

		public override void OnUpdate(object param)
		{
		    if (Map3D != null)
		        Map3D.GlParam.updateView();
		}
        /// <summary>
        /// Only a data-loaded notification rebinds the view to the current data model; other codes
        /// are ignored.
        /// </summary>
        public override void Notify(NotifyCode nCode, SelroNor.IDocument doc)
        {
            if (nCode == NotifyCode.OnDataLoaded)
            {
                Map3D.SetDrawRoot(GlobalSingleton.DataModel);
				Map3D.OnTimer();
			}
        }
    }
}
