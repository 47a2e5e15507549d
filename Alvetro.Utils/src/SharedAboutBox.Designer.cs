namespace Alvetro.Utils
{
    partial class SharedAboutBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedAboutBox));
            this.moreButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.oemLogo = new System.Windows.Forms.PictureBox();
            this.applicationLabel = new System.Windows.Forms.Label();
            this.productLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.applicationIconPicture = new System.Windows.Forms.PictureBox();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.newVersionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.oemLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.applicationIconPicture)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // moreButton
            // 
            this.moreButton.Location = new System.Drawing.Point(13, 340);
            this.moreButton.Name = "moreButton";
            this.moreButton.Size = new System.Drawing.Size(30, 23);
            this.moreButton.TabIndex = 0;
            this.moreButton.Text = "...";
            this.moreButton.UseVisualStyleBackColor = true;
            this.moreButton.Click += new System.EventHandler(this.moreButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(414, 340);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // oemLogo
            // 
            this.oemLogo.BackColor = System.Drawing.Color.Transparent;
            this.oemLogo.BackgroundImage = global::Alvetro.Utils.Properties.Resources.Trimble_Powered_Logo;
            this.oemLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.oemLogo.Location = new System.Drawing.Point(29, 290);
            this.oemLogo.Name = "oemLogo";
            this.oemLogo.Size = new System.Drawing.Size(200, 29);
            this.oemLogo.TabIndex = 3;
            this.oemLogo.TabStop = false;
            // 
            // applicationLabel
            // 
            this.applicationLabel.BackColor = System.Drawing.Color.Transparent;
            this.applicationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F);
            this.applicationLabel.ForeColor = System.Drawing.Color.White;
            this.applicationLabel.Location = new System.Drawing.Point(72, 105);
            this.applicationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.applicationLabel.Name = "applicationLabel";
            this.applicationLabel.Size = new System.Drawing.Size(321, 22);
            this.applicationLabel.TabIndex = 4;
            this.applicationLabel.Text = "Helmsman\'s Display";
            // 
            // productLabel
            // 
            this.productLabel.AutoSize = true;
            this.productLabel.BackColor = System.Drawing.Color.Transparent;
            this.productLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.productLabel.ForeColor = System.Drawing.Color.White;
            this.productLabel.Location = new System.Drawing.Point(71, 78);
            this.productLabel.Margin = new System.Windows.Forms.Padding(0);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new System.Drawing.Size(197, 29);
            this.productLabel.TabIndex = 5;
            this.productLabel.Text = "NaviPac 3.3.3.3.3";
            // 
            // infoLabel
            // 
            this.infoLabel.BackColor = System.Drawing.Color.Transparent;
            this.infoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.infoLabel.ForeColor = System.Drawing.Color.White;
            this.infoLabel.Location = new System.Drawing.Point(74, 150);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(350, 119);
            this.infoLabel.TabIndex = 8;
            this.infoLabel.Text = "Version 3.1.3.8\r\nCopyright Notice\r\nDongle info\r\n1\r\n2\r\n3\r\n4\r\n5\r\n";
            this.infoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // applicationIconPicture
            // 
            this.applicationIconPicture.BackColor = System.Drawing.Color.Transparent;
            this.applicationIconPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.applicationIconPicture.Location = new System.Drawing.Point(29, 83);
            this.applicationIconPicture.Name = "applicationIconPicture";
            this.applicationIconPicture.Size = new System.Drawing.Size(41, 41);
            this.applicationIconPicture.TabIndex = 9;
            this.applicationIconPicture.TabStop = false;
            // 
            // mainPanel
            // 
            this.mainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainPanel.AutoSize = true;
            this.mainPanel.BackColor = System.Drawing.Color.Transparent;
            this.mainPanel.Controls.Add(this.infoLabel);
            this.mainPanel.Controls.Add(this.newVersionLabel);
            this.mainPanel.Controls.Add(this.oemLogo);
            this.mainPanel.Controls.Add(this.closeButton);
            this.mainPanel.Controls.Add(this.applicationIconPicture);
            this.mainPanel.Controls.Add(this.moreButton);
            this.mainPanel.Controls.Add(this.productLabel);
            this.mainPanel.Controls.Add(this.applicationLabel);
            this.mainPanel.Location = new System.Drawing.Point(-1, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(576, 366);
            this.mainPanel.TabIndex = 11;
            // 
            // newVersionLabel
            // 
            this.newVersionLabel.BackColor = System.Drawing.Color.Transparent;
            this.newVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F);
            this.newVersionLabel.ForeColor = System.Drawing.Color.White;
            this.newVersionLabel.Location = new System.Drawing.Point(255, 179);
            this.newVersionLabel.Margin = new System.Windows.Forms.Padding(0);
            this.newVersionLabel.Name = "newVersionLabel";
            this.newVersionLabel.Size = new System.Drawing.Size(321, 22);
            this.newVersionLabel.TabIndex = 10;
            this.newVersionLabel.Text = "new app label";
            this.newVersionLabel.Visible = false;
            // 
            // SharedAboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(490, 358);
            this.Controls.Add(this.mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(506, 397);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(506, 397);
            this.Name = "SharedAboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.Load += new System.EventHandler(this.SharedAboutBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.oemLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.applicationIconPicture)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button moreButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.PictureBox oemLogo;
        private System.Windows.Forms.Label applicationLabel;
        private System.Windows.Forms.Label productLabel;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.PictureBox applicationIconPicture;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Label newVersionLabel;
    }
}
