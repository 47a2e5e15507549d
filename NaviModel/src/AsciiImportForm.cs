using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Imports ASCII files as project objects: the user picks the kind of object (one builder of
    /// SetImportables), sets its import template (columns, separators) beside a preview of the first
    /// file's lines, and Import reads every file with it into a new object each (importedObjects).
    /// </summary>
    public class AsciiImportForm : Form
    {
        /// <summary>The kinds of object (the builders' names), in the order given to SetImportables.</summary>
        public readonly ListBox ImportableList = new ListBox { Dock = DockStyle.Left, Width = 180 };

        /// <summary>The objects the last import made (one per file), null before OK.</summary>
        public List<Importable> importedObjects;

        private readonly PropertyGrid templateGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly TextBox preview = new TextBox { Dock = DockStyle.Bottom, Height = 160, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new System.Drawing.Font("Courier New", 9) };
        private List<EImportableBuilder> builders = new List<EImportableBuilder>();
        private List<EImportTemplate> templates = new List<EImportTemplate>();
        private List<string> files = new List<string>();

        public AsciiImportForm()
        {
            Text = "ASCII Import";
            Width = 800;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "Import" };
            ok.Click += (s, e) => onImport();
            var browse = new Button { Text = "Files..." };
            browse.Click += (s, e) => onBrowse();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            buttons.Controls.Add(browse);
            var save = new Button { Text = "Save Template..." };
            save.Click += (s, e) => onSaveTemplate();
            buttons.Controls.Add(save);
            Controls.Add(templateGrid);
            Controls.Add(ImportableList);
            Controls.Add(preview);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ImportableList.SelectedIndexChanged += (s, e) => showSelected();
        }

        /// <summary>The files to import (also chosen with "Files..."); the first one is previewed.</summary>
        public void OpenPath(List<string> files)
        {
            this.files = files;
            showSelected();
        }

        private void onBrowse()
        {
            using (var d = new OpenFileDialog { Multiselect = true, Filter = "All Files|*.*" })
            {
                if (d.ShowDialog(this) == DialogResult.OK)
                    OpenPath(d.FileNames.ToList());
            }
        }

        /// <summary>Saves the selected kind's template in the template folder as "object name.name.txt".</summary>
        private void onSaveTemplate()
        {
            int i = ImportableList.SelectedIndex;
            if (i < 0)
                return;
            string name = EUtil.GetUserString("Template name", "Save Template");
            if (string.IsNullOrEmpty(name))
                return;
            Directory.CreateDirectory(GetTemplateFolder());
            new ESerializer(Path.Combine(GetTemplateFolder(), builders[i].GetObjectName() + "." + name + ".txt"), true).Save(templates[i], "ImportTemplate");
        }

        public void SetImportables(List<EImportableBuilder> importables)
        {
            builders = importables;
            templates = importables.Select(b => b.CreateImportableTemplate()).ToList();
            ImportableList.Items.Clear();
            ImportableList.Items.AddRange(importables.Select(b => (object)b.GetObjectName()).ToArray());
        }

        private void showSelected()
        {
            int i = ImportableList.SelectedIndex;
            templateGrid.SelectedObject = i < 0 ? null : templates[i];
            var lines = new List<string>();
            if (i >= 0 && files.Count > 0)
                builders[i].GetPreviewLines(files[0], lines);
            preview.Lines = lines.ToArray();
        }

        private void onImport()
        {
            int i = ImportableList.SelectedIndex;
            if (i < 0 || files.Count == 0)
                return;
            EImportableBuilder builder = builders[i];
            builder.files = files;
            importedObjects = new List<Importable>();
            foreach (string file in files)
            {
                Importable imp = builder.CreateImportableInstance();
                if (imp == null)
                    continue;
                templates[i].result = new ImportResult();
                imp.LoadFromTemplate(templates[i], file);
                if (templates[i].result.errorMessage != null)
                    EMessageBox.ShowError(templates[i].result.errorMessage, "Import " + Path.GetFileName(file));
                importedObjects.Add(imp);
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>The folder of the saved import templates, named "object name.template name.txt".</summary>
        public static string GetTemplateFolder()
        {
            return Path.Combine(EUtil.GetProgramDataFolder(), "ImportTemplates");
        }

        /// <summary>
        /// File extension (no dot) → the template file to import such files with, from the
        /// templates whose FileExtension names it (several separated by ';' or ',').
        /// </summary>
        public static Hashtable GetFileAssociations()
        {
            var table = new Hashtable();
            string folder = GetTemplateFolder();
            if (!Directory.Exists(folder))
                return table;
            foreach (string file in Directory.GetFiles(folder, "*.txt"))
            {
                var template = new EImportTemplate();
                new ESerializer(file).Load(template, "ImportTemplate", null);
                foreach (string ext in template.FileExtension.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    table[ext.Trim().TrimStart('.')] = file;
            }
            return table;
        }
    }
}
