/*
 * Lays out a form from top to bottom with labels, text boxes, browse buttons and check boxes,
 * filled from m_VolumereportInformation. When the form closes with OK, the edited values are
 * written back and saved. Each add helper places its control at the running top offset and then
 * moves the offset down. So the order of calls in the constructor is the order on screen, and the
 * final offset sets the window's height.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// The volume report dialog (GenerateVolumeReport): shows the two surfaces and the boundary the
    /// report compares, and edits the report options kept in VolumeReport.txt: the output file,
    /// which reports to make, the image to include and the project details printed in the report.
    /// OK saves the options; m_VolumereportInformation then holds them for the report command.
    /// </summary>
    public class VolumeReportWindow : Form
    {
        /// <summary>
        /// The form reads this object's current values into the controls and writes them back on
        /// OK.
        /// </summary>
        public VolumeReportOptions m_VolumereportInformation = new VolumeReportOptions();

        /// <summary>
        /// The y position in pixels for the next row. Labels add 22, text rows 28 and check boxes
        /// 26.
        /// </summary>
        int top = 10;

        public VolumeReportWindow(string surface0Name, string surface1Name, string boundaryName, string defaultDir)
        {
            var o = m_VolumereportInformation;
            var g = o.m_General;
            Text = "Volume Report";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            addLabel("Surface 1: " + surface0Name);
            addLabel("Surface 2: " + surface1Name);
            addLabel("Boundary: " + boundaryName);

            // A stored file name keeps its folder; otherwise the report goes to the default folder.
            string fn = o.sFilename;
            // With defaultDir "D:\proj", a stored "C:\old\r.pdf" becomes "D:\proj\r.pdf". An empty
            // name, or one ending in a folder separator, becomes "D:\proj\VolumeReport.pdf". With
            // no defaultDir, a stored full name is kept as it is.
            if (string.IsNullOrEmpty(fn) || Path.GetFileName(fn) == "")
                fn = Path.Combine(defaultDir ?? "", "VolumeReport.pdf");
            else if (!string.IsNullOrEmpty(defaultDir))
                fn = Path.Combine(defaultDir, Path.GetFileName(fn));
            var file = addText("Report file", fn);
            // Passing a factory means each click gets a fresh dialog that starts from the box's
            // current file name.
            addBrowse(file, () => new SaveFileDialog { Filter = "PDF|*.pdf", FileName = Path.GetFileName(file.Text), InitialDirectory = defaultDir });
            var image = addText("Image to include", o.sImageToInclude);
            addBrowse(image, () => new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp|All files|*.*" });

            var standard = addCheck("Standard report", o.bStandardReport);
            var enhanced = addCheck("Enhanced report", o.bEnhancedReport);
            var project = addText("Project name", g.sProjectName);
            var id = addText("Project ID", g.sProjectID);
            var client = addText("Client", g.sClient);
            var company = addText("Company", g.sCompany);
            var area = addText("Area", g.sArea);
            var date = addText("Date", g.sDate);
            var comments = addText("Comments", g.sComments);

            // The buttons go 5 px below the last row, and the client height leaves 40 px under
            // that row for them.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 250, Top = top + 5, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 340, Top = top + 5, Width = 80 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(430, top + 40);

            // Values are copied only on OK. saveSettings runs after every field has been assigned,
            // so it stores the complete set.
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                o.sFilename = file.Text;
                o.sImageToInclude = image.Text;
                o.bStandardReport = standard.Checked;
                o.bEnhancedReport = enhanced.Checked;
                g.sProjectName = project.Text;
                g.sProjectID = id.Text;
                g.sClient = client.Text;
                g.sCompany = company.Text;
                g.sArea = area.Text;
                g.sDate = date.Text;
                g.sComments = comments.Text;
                o.saveSettings();
            };
        }

        void addLabel(string text)
        {
            Controls.Add(new Label { Text = text, Left = 10, Top = top, Width = 410 });
            top += 22;
        }

        TextBox addText(string label, string value)
        {
            Controls.Add(new Label { Text = label, Left = 10, Top = top + 3, Width = 110 });
            // A null stored value shows as an empty box. On OK an empty string is written back.
            var box = new TextBox { Text = value ?? "", Left = 125, Top = top, Width = 260 };
            Controls.Add(box);
            top += 28;
            return box;
        }

        void addBrowse(TextBox box, Func<FileDialog> dialog)
        {
            // The browse button sits at x 390, level with its box and the same height.
            var b = new Button { Text = "...", Left = 390, Top = box.Top, Width = 30, Height = box.Height };
            b.Click += (s, e) =>
            {
                // The dialog is disposed after each use. When it is cancelled, the box keeps its
                // text.
                using (var d = dialog())
                    if (d.ShowDialog(this) == DialogResult.OK)
                        box.Text = d.FileName;
            };
            Controls.Add(b);
        }

        CheckBox addCheck(string text, bool value)
        {
            var c = new CheckBox { Text = text, Checked = value, Left = 125, Top = top, Width = 260 };
            Controls.Add(c);
            top += 26;
            return c;
        }
    }
}
