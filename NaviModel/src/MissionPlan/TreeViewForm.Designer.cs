using SelroNor;

namespace NaviModel.MissionPlan
{
    public class TreeViewForm : EDockForm
    {
        #region Fields
        private TreeViewViewNodeBase owner;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private TreeViewControl _treeViewControl;
        #endregion

        #region Constructors
        public TreeViewForm(TreeViewViewNodeBase p)
        {
            InitializeComponent();
            owner = p;

            _treeViewControl = new TreeViewControl(owner);
            elementHost1.Child = _treeViewControl;
        }
        #endregion

        public override ESelectable getOwner()
        {
            return owner;
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        /**
         * <summary>Clean up any resources being used.</summary>
         * <param name="disposing">If true, disposes managed resources also.</param>
         */
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /**
         * <summary>
         * Required method for Designer support - create the window.
         * </summary>
         */
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost1.Location = new System.Drawing.Point(0, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(800, 450);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // TreeViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.elementHost1);
            this.Name = "TreeViewForm";
            this.Text = "MissionControlForm";
            this.ResumeLayout(false);

        }
    }
}
