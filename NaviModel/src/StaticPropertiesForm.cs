/*
 * Dockable panel holding one PropertyGrid that fills the form. Every value edited in the grid
 * triggers a refresh of the global data model. Closing the panel hides it instead of disposing it.
 */
using SelroNor;
using System.ComponentModel;
using System.Windows.Forms;

namespace NaviModel
{
    public class StaticPropertiesForm : EDockForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PropertyGrid _PropGrid;

        /// <summary>
        /// Static, so docking layout code can match a saved panel without an instance. The override
        /// below returns the same key.
        /// </summary>
        public static string s_GetPersistString()
        {
            return "ViewSettingsForm";
        }

        protected override string GetPersistString()
        {
            return s_GetPersistString();
        }

        public PropertyGrid PropGrid
        {
            get
            {
                return _PropGrid;
            }
        }

        public StaticPropertiesForm()
        {
            InitializeComponent();

            _PropGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            // Each committed edit calls GlobalSingleton.DataModel.Update, whatever object the grid
            // is showing.
            _PropGrid.PropertyValueChanged += _PropGrid_PropertyValueChanged;
            // Grid colours come from PropertyForm.initColors.
            PropertyForm.initColors(_PropGrid);            
        }

        private void _PropGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            GlobalSingleton.DataModel.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._PropGrid = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // _PropGrid
            // 
            this._PropGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PropGrid.Location = new System.Drawing.Point(0, 0);
            this._PropGrid.Name = "_PropGrid";
            this._PropGrid.Size = new System.Drawing.Size(175, 245);
            this._PropGrid.TabIndex = 0;
            // 
            // StaticPropertiesForm
            // 
            this.ClientSize = new System.Drawing.Size(175, 245);
            this.Controls.Add(this._PropGrid);
            this.DockAreas = ((WeifenLuo.WinFormsUI.Docking.DockAreas)(((((WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop) 
            | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom)));
            this.HideOnClose = true;
            this.Name = "StaticPropertiesForm";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
            this.TabText = "View Settings";
            this.ResumeLayout(false);

        }

        #endregion        
    }
}
