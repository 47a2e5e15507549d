/*
 * A modal dialog where the user picks two surfaces, an operator and a grid cell size for a DTM
 * calculation. The results are exposed through public fields. The constructor turns each DBSurvey
 * into one entry per displayer found for its tree's db, adds other surveys as single entries with
 * a null displayer, and puts the same entries in both survey combo boxes. Changing either
 * selection recomputes m_nCellsize, leaving the cell size box reparses it, and the OK click copies
 * the choices into db1, db2 and calculationMode. Callers should read these fields only after the
 * dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Alvetro.Common.DTM.Maps;

using static NaviModel.DataModel;

namespace NaviModel
{
    public class DifferenceModelForm : Form
    {
        /// <summary>
        /// Cell size in centimetres, used for a missing selection and when the computed size is 0.
        /// </summary>
        private const int defaultCellSize_cm = 10;
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private ComboBox comboBoxSurvey1;
        private ComboBox comboBoxSurvey2;
        private Button buttonOK;
        /// <summary>
        /// db1 comes from the upper combo box, which is labelled "Surface 2:" on screen. db2 comes
        /// from the lower one, labelled "Surface 1:".
        /// </summary>
        public DBSurvey.DBGeo db1;
        public DBSurvey.DBGeo db2;
        public DTMCalculationMode calculationMode;
        /// <summary>
        /// Starts equal to the default. It is overwritten by every survey selection change and by
        /// every successful parse of the cell size box.
        /// </summary>
        public int m_nCellsize = 10;
        private TextBox cellSizeTextBox;
        private Label label4;
        private Label labelOperator;
        private ComboBox comboBoxOperator;

        public DifferenceModelForm(List<BaseSurvey> vSurveys)
        {
            this.InitializeComponent();
            // These replace the designer-assigned Name values, so any lookup by control name must
            // use these strings.
            this.comboBoxSurvey1.Name = "Survey 1";
            this.comboBoxSurvey2.Name = "Survey 2";
            this.buttonOK.Name = "OK";
            this.cellSizeTextBox.Name = "Cell Size";

            this.ShowInTaskbar = false;

            // With a null list the dialog still works, but both survey lists stay empty.
            if (vSurveys == null)
            {
                return;
            }
            List<DBSurvey.DBGeo> vDBGeoSurveys = new List<DBSurvey.DBGeo>();
            int nDBSurveyCount = 0;
            foreach (var survey in vSurveys)
            {
                if (survey == null)
                {
                    continue;
                }

                if (survey is DBSurvey)
                {
                    // A null tree passes null to getDisplayers. A null result skips the survey
                    // entirely and does not count it.
                    var displayers = GeometryMapDisplayer.getDisplayers( (survey as DBSurvey).tree?.db );
                    if (displayers != null)
                    {
                        foreach (var displayer in displayers)
                        {
                            vDBGeoSurveys.Add(new DBSurvey.DBGeo(survey, displayer));
                        }
                        // This counts DBSurveys whose displayer list was non-null, even if that
                        // list was empty.
                        nDBSurveyCount++;
                    }
                }
                else
                {
                    vDBGeoSurveys.Add(new DBSurvey.DBGeo(survey, null));
                }
            }

            // The lists stay empty unless at least one DBSurvey returned displayers, even when
            // other surveys were collected.
            if (nDBSurveyCount < 1)
            {
                return;
            }

            // Both boxes hold the same DBGeo instances, so the same surface can be chosen on both
            // sides.
            foreach (DBSurvey.DBGeo dBGeoSurvey in vDBGeoSurveys)
            {
                this.comboBoxSurvey1.Items.Add(dBGeoSurvey);
                this.comboBoxSurvey2.Items.Add(dBGeoSurvey);
            }

            // With a single entry, nothing is preselected. For items "A Average", "B", "C
            // Average", box 1 gets index 0 and box 2 gets index 2.
            if (vDBGeoSurveys.Count > 1)
            {
                // Setting SelectedIndex raises SelectedIndexChanged, which fills the cell size
                // box. Without a match nothing is selected and the box stays empty.
                selectItemContainingAverage(comboBoxSurvey1, 1);
                selectItemContainingAverage(comboBoxSurvey2, 2);
            }
        }

        /// <summary>
        /// number is a 1-based occurrence: 2 picks the second "Average" item. If there are fewer
        /// matches, the selection is left as it was.
        /// </summary>
        private static void selectItemContainingAverage(ComboBox cb, int number)
        {
            int importCount = 0;
            for (int i = 0; i < cb.Items.Count; i++)
            {
                var item = cb.Items[i];
                // The test is case-sensitive and needs "Average" at the very end of the item's
                // ToString() text.
                if (item.ToString().EndsWith("Average"))
                {
                    importCount++;
                    if (importCount == number)
                    {
                        cb.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// buttonOK also carries DialogResult.OK, so these fields are set by the time ShowDialog
        /// returns OK.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Without a selection db1 and db2 keep their earlier values. An operator index other
            // than 0 or 1 leaves calculationMode unchanged.
            if (this.comboBoxSurvey1.SelectedItem != null)
            {
                this.db1 = (DBSurvey.DBGeo)this.comboBoxSurvey1.SelectedItem;
            }
            if (this.comboBoxSurvey2.SelectedItem != null)
            {
                this.db2 = (DBSurvey.DBGeo)this.comboBoxSurvey2.SelectedItem;
            }
            if (this.comboBoxOperator.SelectedIndex == 0)
            {
                this.calculationMode = DTMCalculationMode.Difference;
            }
            else if (this.comboBoxOperator.SelectedIndex == 1)
            {
                this.calculationMode = DTMCalculationMode.Additive;
            }
        }

        /// <summary>
        /// Both survey boxes share this handler, so a change to either one reads both selections.
        /// Any cell size the user typed earlier is replaced.
        /// </summary>
        private void comboBoxSurvey_SelectedIndexChanged(object sender, EventArgs e)
        {
            int nCellSize1_cm = defaultCellSize_cm;
            int nCellSize2_cm = defaultCellSize_cm;

            if (this.comboBoxSurvey1.SelectedItem != null)
            {
                nCellSize1_cm = ((DBSurvey.DBGeo)this.comboBoxSurvey1.SelectedItem).sur.GetCellsize();
            }
            if (this.comboBoxSurvey2.SelectedItem != null)
            {
                nCellSize2_cm = ((DBSurvey.DBGeo)this.comboBoxSurvey2.SelectedItem).sur.GetCellsize();
            }

            // The coarser of the two cell sizes wins, so 25 and 50 give 50. A missing selection
            // counts as the 10 default, and a result of 0 also falls back to 10.
            this.m_nCellsize = Math.Max(nCellSize1_cm, nCellSize2_cm);
            if (this.m_nCellsize == 0)
            {
                this.m_nCellsize = defaultCellSize_cm;
            }

            // The stored size is in whole centimetres and is shown scaled by 0.01, so 50 is
            // displayed as 0.5.
            this.cellSizeTextBox.Text = Alvetro.Utils.EUtil.FormatWithXYUnit(this.m_nCellsize * 0.01, true);
        }

        private void textBox1_Leave(object sender, EventArgs e)
        {
            double value = 0;
            // The parse is given the same 0.01 factor that is used for display, so input and shown
            // text share one scale.
            if (Alvetro.Utils.EUtil.Parse(this.cellSizeTextBox.Text, ref value, 0.01))
            {
                // Rounded to whole units and kept at least 1, so zero or negative input becomes 1.
                this.m_nCellsize = (int) Math.Round(value);
                if (this.m_nCellsize < 1) this.m_nCellsize = 1;
                // The box is rewritten so it shows the rounded, clamped value that was actually
                // stored.
                this.cellSizeTextBox.Text = Alvetro.Utils.EUtil.FormatWithXYUnit(this.m_nCellsize*.01, true);
            }
            else
            {
                // On a parse failure the box keeps focus with its text selected, and m_nCellsize
                // keeps its last value.
                this.cellSizeTextBox.Focus();
                this.cellSizeTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit dispose. The base call handles the child
            // controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The operator items must stay in the order Difference, Additive, because
        /// button1_Click maps index 0 and 1 to those modes. SelectedIndex 0 makes Difference the
        /// default.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.comboBoxSurvey1 = new ComboBox();
            this.comboBoxSurvey2 = new ComboBox();
            this.buttonOK = new Button();
            this.cellSizeTextBox = new TextBox();
            this.label4 = new Label();
            this.labelOperator = new Label();
            this.comboBoxOperator = new ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(327, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Chose surfaces (Surface 2 operator Surface 1)";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(13, 37);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Surface 2:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(13, 64);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Surface 1:";
            // 
            // comboBoxSurvey1
            // 
            this.comboBoxSurvey1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxSurvey1.FormattingEnabled = true;
            this.comboBoxSurvey1.Location = new Point(71, 34);
            this.comboBoxSurvey1.Name = "comboBoxSurvey1";
            this.comboBoxSurvey1.Size = new Size(343, 21);
            this.comboBoxSurvey1.TabIndex = 3;
            this.comboBoxSurvey1.SelectedIndexChanged += new EventHandler(this.comboBoxSurvey_SelectedIndexChanged);

            // 
            // comboBoxSurvey2
            // 
            this.comboBoxSurvey2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxSurvey2.FormattingEnabled = true;
            this.comboBoxSurvey2.Location = new Point(71, 61);
            this.comboBoxSurvey2.Name = "comboBoxSurvey2";
            this.comboBoxSurvey2.Size = new Size(343, 21);
            this.comboBoxSurvey2.TabIndex = 4;
            this.comboBoxSurvey2.SelectedIndexChanged += new EventHandler(this.comboBoxSurvey_SelectedIndexChanged);

            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(339, 87);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.button1_Click);
            // 
            // cellSizeTextBox
            // 
            this.cellSizeTextBox.Location = new Point(71, 89);
            this.cellSizeTextBox.Name = "cellSizeTextBox";
            this.cellSizeTextBox.Size = new Size(79, 20);
            this.cellSizeTextBox.TabIndex = 6;
            this.cellSizeTextBox.Leave += new EventHandler(this.textBox1_Leave);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(13, 92);
            this.label4.Name = "label4";
            this.label4.Size = new Size(48, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Cell size:";
            // 
            // labelOperator
            // 
            this.labelOperator.AutoSize = true;
            this.labelOperator.Location = new Point(170, 92);
            this.labelOperator.Name = "labelOperator";
            this.labelOperator.Size = new Size(48, 13);
            this.labelOperator.TabIndex = 8;
            this.labelOperator.Text = "Operator:";
            // 
            // comboBoxOperator
            // 
            this.comboBoxOperator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxOperator.FormattingEnabled = true;
            this.comboBoxOperator.Items.AddRange(new object[] { "Difference", "Additive" });
            this.comboBoxOperator.Location = new Point(220, 88);
            this.comboBoxOperator.Name = "comboBoxOperator";
            this.comboBoxOperator.Size = new Size(90, 21);
            this.comboBoxOperator.SelectedIndex = 0;
            this.comboBoxOperator.TabIndex = 9;
            // 
            // DifferenceModelForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(426, 129);
            this.Controls.Add((Control)this.comboBoxOperator);
            this.Controls.Add((Control)this.labelOperator);
            this.Controls.Add((Control)this.cellSizeTextBox);
            this.Controls.Add((Control)this.buttonOK);
            this.Controls.Add((Control)this.comboBoxSurvey2);
            this.Controls.Add((Control)this.comboBoxSurvey1);
            this.Controls.Add((Control)this.label3);
            this.Controls.Add((Control)this.label2);
            this.Controls.Add((Control)this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(1000, 157);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(329, 157);
            this.Name = "DifferenceModelForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "DTM calculation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
