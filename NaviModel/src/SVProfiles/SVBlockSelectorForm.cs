/*
 * Lays out one block select control per block in a single-row table, with a side panel of two
 * buttons that fix or release every block at once. Callbacks given at construction are stored once
 * and handed to each control that AddBlockControls builds, so the callback constructor has to run
 * before controls are added. AddBlockControls rebuilds the table's columns from scratch each time,
 * and the two buttons act only on whatever controls that latest call left in the table.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using NaviModel;

#endregion

namespace NaviModel.SVProfiles
{
    /// <summary>
    /// Shows one SVBlockSelectControl per block, side by side in equal columns, with buttons that
    /// fix or release every block at once.
    /// </summary>
    public class SVBlockSelectorForm : EDockForm
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and is then passed on as null to
        /// each block control.
        /// </summary>
        private readonly Action<NMSVProfile> _selectedSvProfileOnSelectCallback;
        private readonly Action<SVPBlockNM> _selectedBlockOnSelectCallback;

        #region Private data members

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panelBlockControls;
        private System.Windows.Forms.Panel panelSideR;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSelectorControls;
        private System.Windows.Forms.Button buttonDeselectAll;
        private System.Windows.Forms.Button buttonSelectAll;

        #endregion

        /// <summary>
        /// Builds the designer layout, whose table has no child controls, so the buttons have
        /// nothing to act on until AddBlockControls runs.
        /// </summary>
        public SVBlockSelectorForm()
        {
            // Must run first, since the lines after it override properties that the designer code
            // also sets.
            InitializeComponent();
            Text = "Block selector";
            Icon = EUtil.getApplicationIcon();
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Both callbacks are handed to every block control that AddBlockControls creates later.
        /// </summary>
        public SVBlockSelectorForm(NMSVProfileManager profileManager, Action<NMSVProfile> selectedSvProfileOnSelectCallback, Action<SVPBlockNM> selectedBlockOnSelectCallback) : this()
        {
            _selectedSvProfileOnSelectCallback = selectedSvProfileOnSelectCallback;
            _selectedBlockOnSelectCallback = selectedBlockOnSelectCallback;
        }

        /// <summary>
        /// Replaces all block controls. selectedBlocksColor is read by position, so it needs at
        /// least as many entries as selectedBlocks or the indexer throws.
        /// </summary>
        public void AddBlockControls(List<ISVPBlock> selectedBlocks, List<Color> selectedBlocksColor)
        {
            // Removes the previous controls from the table without disposing them.
            tableLayoutPanelSelectorControls.Controls.Clear();
            // Also drops the designer's two 50 percent columns, so the loop below adds exactly one
            // style per block.
            tableLayoutPanelSelectorControls.ColumnStyles.Clear();
            int selectedCount = selectedBlocks.Count;
            // An empty list leaves the table with no controls and no column styles.
            if (selectedCount <= 0) return;

            // Matches the column count to the style count added below, so every control gets its
            // own column in one row.
            tableLayoutPanelSelectorControls.ColumnCount = selectedCount;
            // Columns share the width evenly: three blocks give 33.33 percent each.
            float columnWidth = 100f / selectedCount;

            int col = 0;
            foreach (ISVPBlock block in selectedBlocks)
            {
                SVBlockSelectControl control = new SVBlockSelectControl(block, _selectedSvProfileOnSelectCallback, _selectedBlockOnSelectCallback);
                // With two blocks and one color, this throws on the second block after the first
                // control was already added to the table.
                control.SetBlockColor(selectedBlocksColor[col]);
                control.Dock = DockStyle.Fill;
                tableLayoutPanelSelectorControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, columnWidth));
                // col picks both the column and the color, so block n sits in column n with color
                // n.
                tableLayoutPanelSelectorControls.SetColumn(control, col++);
                tableLayoutPanelSelectorControls.Controls.Add(control);
            }
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            ToggleFixedState(true);
        }

        /// <summary>
        /// Sets IsFixed on every block control in the table; any other child control is skipped.
        /// </summary>
        private void ToggleFixedState(bool isFixed)
        {
            // Only the controls from the latest AddBlockControls call are in the table, so blocks
            // shown earlier are not touched.
            foreach (var childControl in tableLayoutPanelSelectorControls.Controls)
            {
                if (childControl is SVBlockSelectControl blockSelectorControl)
                    blockSelectorControl.IsFixed = isFixed;
            }
        }

        private void buttonDeselectAll_Click(object sender, EventArgs e)
        {
            ToggleFixedState(false);
        }

        #region WindowsDesignerCode

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.panel2 = new System.Windows.Forms.Panel();
            this.panelBlockControls = new System.Windows.Forms.Panel();
            this.tableLayoutPanelSelectorControls = new System.Windows.Forms.TableLayoutPanel();
            this.panelSideR = new System.Windows.Forms.Panel();
            this.buttonDeselectAll = new System.Windows.Forms.Button();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.panel2.SuspendLayout();
            this.panelBlockControls.SuspendLayout();
            this.panelSideR.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panelBlockControls);
            this.panel2.Controls.Add(this.panelSideR);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(800, 230);
            this.panel2.TabIndex = 1;
            // 
            // panelBlockControls
            // 
            this.panelBlockControls.AutoScroll = true;
            this.panelBlockControls.Controls.Add(this.tableLayoutPanelSelectorControls);
            this.panelBlockControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBlockControls.Location = new System.Drawing.Point(0, 0);
            this.panelBlockControls.Name = "panelBlockControls";
            this.panelBlockControls.Size = new System.Drawing.Size(724, 230);
            this.panelBlockControls.TabIndex = 1;
            // 
            // tableLayoutPanelSelectorControls
            // 
            this.tableLayoutPanelSelectorControls.AutoScroll = true;
            this.tableLayoutPanelSelectorControls.AutoSize = true;
            this.tableLayoutPanelSelectorControls.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanelSelectorControls.ColumnCount = 2;
            this.tableLayoutPanelSelectorControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSelectorControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSelectorControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSelectorControls.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelSelectorControls.Name = "tableLayoutPanelSelectorControls";
            this.tableLayoutPanelSelectorControls.RowCount = 1;
            this.tableLayoutPanelSelectorControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSelectorControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSelectorControls.Size = new System.Drawing.Size(724, 230);
            this.tableLayoutPanelSelectorControls.TabIndex = 0;
            // 
            // panelSideR
            // 
            this.panelSideR.Controls.Add(this.buttonDeselectAll);
            this.panelSideR.Controls.Add(this.buttonSelectAll);
            this.panelSideR.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelSideR.Location = new System.Drawing.Point(724, 0);
            this.panelSideR.Name = "panelSideR";
            this.panelSideR.Size = new System.Drawing.Size(76, 230);
            this.panelSideR.TabIndex = 0;
            // 
            // buttonDeselectAll
            // 
            this.buttonDeselectAll.Location = new System.Drawing.Point(3, 27);
            this.buttonDeselectAll.Name = "buttonDeselectAll";
            this.buttonDeselectAll.Size = new System.Drawing.Size(70, 23);
            this.buttonDeselectAll.TabIndex = 1;
            this.buttonDeselectAll.Text = "Deselect all";
            this.buttonDeselectAll.UseVisualStyleBackColor = true;
            this.buttonDeselectAll.Click += new System.EventHandler(this.buttonDeselectAll_Click);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Location = new System.Drawing.Point(3, 3);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(70, 23);
            this.buttonSelectAll.TabIndex = 0;
            this.buttonSelectAll.Text = "Select all";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // SVBlockSelectorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 230);
            this.Controls.Add(this.panel2);
            this.Name = "SVBlockSelectorForm";
            this.Text = "Block selector";
            this.panel2.ResumeLayout(false);
            this.panelBlockControls.ResumeLayout(false);
            this.panelBlockControls.PerformLayout();
            this.panelSideR.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
