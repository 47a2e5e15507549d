namespace NaviModel{
    partial class CheckboxForm : global::System.Windows.Forms.Form {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.button1 = new global::System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = global::System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new global::System.Drawing.Point(21, 20);
            this.button1.Name = "button1";
            this.button1.Size = new global::System.Drawing.Size(73, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new global::System.EventHandler(this.button1_Click);
            // 
            // CheckboxForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(116, 55);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new global::System.Drawing.Size(112, 79);
            this.Name = "KpAxisShowRangesFormQ";
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Paint += new global::System.Windows.Forms.PaintEventHandler(this.KpAxisHideRanges_Paint);
            this.ResumeLayout(false);
        }

        #endregion

        private global::System.Windows.Forms.Button button1;

    }
}
