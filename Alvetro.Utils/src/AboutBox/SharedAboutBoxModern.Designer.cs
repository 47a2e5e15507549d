namespace Alvetro.Utils.AboutBox
{
    partial class SharedAboutBoxModern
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
            this.button_panel = new System.Windows.Forms.Panel();
            this.moreBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.detailsGrid = new System.Windows.Forms.DataGridView();
            this.attribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.image_panel = new System.Windows.Forms.Panel();
            this.productVersionLabel = new System.Windows.Forms.Label();
            this.oemLogo = new System.Windows.Forms.PictureBox();
            this.productNameLabel = new System.Windows.Forms.Label();
            this.poweredby = new System.Windows.Forms.Label();
            this.button_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.detailsGrid)).BeginInit();
            this.image_panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.oemLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // button_panel
            // 
            this.button_panel.Controls.Add(this.moreBtn);
            this.button_panel.Controls.Add(this.closeBtn);
            this.button_panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.button_panel.Location = new System.Drawing.Point(0, 365);
            this.button_panel.Name = "button_panel";
            this.button_panel.Size = new System.Drawing.Size(486, 42);
            this.button_panel.TabIndex = 0;
            // 
            // moreBtn
            // 
            this.moreBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.moreBtn.Location = new System.Drawing.Point(12, 7);
            this.moreBtn.Name = "moreBtn";
            this.moreBtn.Size = new System.Drawing.Size(25, 23);
            this.moreBtn.TabIndex = 2;
            this.moreBtn.Text = "...";
            this.moreBtn.UseVisualStyleBackColor = true;
            this.moreBtn.Click += new System.EventHandler(this.moreBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.Location = new System.Drawing.Point(399, 7);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(75, 23);
            this.closeBtn.TabIndex = 0;
            this.closeBtn.Text = "&Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // detailsGrid
            // 
            this.detailsGrid.AllowUserToAddRows = false;
            this.detailsGrid.AllowUserToDeleteRows = false;
            this.detailsGrid.AllowUserToResizeRows = false;
            this.detailsGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.detailsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.detailsGrid.ColumnHeadersVisible = false;
            this.detailsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.attribute,
            this.value});
            this.detailsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.detailsGrid.Location = new System.Drawing.Point(0, 295);
            this.detailsGrid.Name = "detailsGrid";
            this.detailsGrid.ReadOnly = true;
            this.detailsGrid.RowHeadersVisible = false;
            this.detailsGrid.Size = new System.Drawing.Size(486, 70);
            this.detailsGrid.TabIndex = 2;
            this.detailsGrid.TabStop = false;
            // 
            // attribute
            // 
            this.attribute.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.attribute.Frozen = true;
            this.attribute.HeaderText = "Attribute";
            this.attribute.Name = "attribute";
            this.attribute.ReadOnly = true;
            this.attribute.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.attribute.Width = 5;
            // 
            // value
            // 
            this.value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.value.FillWeight = 400F;
            this.value.HeaderText = "Value";
            this.value.Name = "value";
            this.value.ReadOnly = true;
            this.value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // image_panel
            // 
            this.image_panel.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.image_panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.image_panel.Controls.Add(this.poweredby);
            this.image_panel.Controls.Add(this.productVersionLabel);
            this.image_panel.Controls.Add(this.oemLogo);
            this.image_panel.Controls.Add(this.productNameLabel);
            this.image_panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.image_panel.Location = new System.Drawing.Point(0, 0);
            this.image_panel.Name = "image_panel";
            this.image_panel.Size = new System.Drawing.Size(486, 295);
            this.image_panel.TabIndex = 1;
            // 
            // productVersionLabel
            // 
            this.productVersionLabel.AutoSize = true;
            this.productVersionLabel.BackColor = System.Drawing.Color.Transparent;
            this.productVersionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.productVersionLabel.ForeColor = System.Drawing.Color.White;
            this.productVersionLabel.Location = new System.Drawing.Point(262, 256);
            this.productVersionLabel.Name = "productVersionLabel";
            this.productVersionLabel.Size = new System.Drawing.Size(57, 20);
            this.productVersionLabel.TabIndex = 1;
            this.productVersionLabel.Text = "0.0.0.0";
            // 
            // oemLogo
            // 
            this.oemLogo.BackColor = System.Drawing.Color.Transparent;
            this.oemLogo.Location = new System.Drawing.Point(38, 0);
            this.oemLogo.Name = "oemLogo";
            this.oemLogo.Size = new System.Drawing.Size(163, 100);
            this.oemLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.oemLogo.TabIndex = 1;
            this.oemLogo.TabStop = false;
            // 
            // productNameLabel
            // 
            this.productNameLabel.AutoSize = true;
            this.productNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.productNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.productNameLabel.ForeColor = System.Drawing.Color.White;
            this.productNameLabel.Location = new System.Drawing.Point(261, 226);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new System.Drawing.Size(167, 29);
            this.productNameLabel.TabIndex = 0;
            this.productNameLabel.Text = "Product Name";
            // 
            // poweredby
            // 
            this.poweredby.AutoSize = true;
            this.poweredby.BackColor = System.Drawing.Color.Transparent;
            this.poweredby.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.poweredby.ForeColor = System.Drawing.Color.White;
            this.poweredby.Location = new System.Drawing.Point(18, 184);
            this.poweredby.Name = "poweredby";
            this.poweredby.Size = new System.Drawing.Size(157, 31);
            this.poweredby.TabIndex = 2;
            this.poweredby.Text = "Powered by";
            this.poweredby.Visible = false;
            // 
            // SharedAboutBoxModern
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(486, 407);
            this.Controls.Add(this.detailsGrid);
            this.Controls.Add(this.image_panel);
            this.Controls.Add(this.button_panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(502, 370);
            this.Name = "SharedAboutBoxModern";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.SharedAboutBoxModern_Shown);
            this.button_panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.detailsGrid)).EndInit();
            this.image_panel.ResumeLayout(false);
            this.image_panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.oemLogo)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel button_panel;
        private System.Windows.Forms.Button moreBtn;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.Panel image_panel;
        private System.Windows.Forms.DataGridView detailsGrid;
        private System.Windows.Forms.Label productNameLabel;
        private System.Windows.Forms.PictureBox oemLogo;
        private System.Windows.Forms.Label productVersionLabel;
        private System.Windows.Forms.DataGridViewTextBoxColumn attribute;
        private System.Windows.Forms.DataGridViewTextBoxColumn value;
        private System.Windows.Forms.Label poweredby;
    }
}
