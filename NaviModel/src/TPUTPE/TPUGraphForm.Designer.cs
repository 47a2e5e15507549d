namespace NaviModel.TPUTPE
{
    partial class TPUGraphForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.graphPainterControl1 = new SelroNor.GraphPainterControl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.graphPainterControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(619, 504);
            this.panel1.TabIndex = 0;
            // 
            // graphPainterControl1
            // 
            this.graphPainterControl1.allowEdit = false;
            this.graphPainterControl1.allowZoomAll = true;
            this.graphPainterControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphPainterControl1.Location = new System.Drawing.Point(0, 0);
            this.graphPainterControl1.Name = "graphPainterControl1";
            this.graphPainterControl1.Size = new System.Drawing.Size(619, 504);
            this.graphPainterControl1.TabIndex = 0;
            // 
            // TPUGraphForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(619, 504);
            this.Controls.Add(this.panel1);
            this.Name = "TPUGraphForm";
            this.Text = "TPUGraphForm";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private SelroNor.GraphPainterControl graphPainterControl1;
    }
}
