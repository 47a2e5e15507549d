using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Template_Form
{
    /// <summary>
    /// A chooser of template projects: one tile (image and description) per template project found in the
    /// templates folder, in the order the sort index gives; clicking a tile hands its project to LoadSetup.
    /// The templates folder is "Templates" in the program's data folder (the program's own choice of place).
    /// </summary>
    public abstract class TemplateForm : Form
    {
        public enum IMAGE_STATES { ACTIVE, INACTIVE }

        private const int TileWidth = 200, TileHeight = 300, Gap = 12, Columns = 4;

        /// <summary>True when at least one template project was found.</summary>
        public bool Valid { get; private set; }

        public static string TemplatesFolder => Path.Combine(EUtil.GetProgramDataFolder(), "Templates");

        protected TemplateForm(Func<FileInfo, int> getSortIndex)
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            var highlighter = new Highlighter { Visible = false };
            panel.Controls.Add(highlighter);
            List<FileInfo> templates = Directory.Exists(TemplatesFolder) ? GetTemplateProjects(TemplatesFolder).OrderBy(getSortIndex).ToList() : new List<FileInfo>();
            for (int i = 0; i < templates.Count; i++)
            {
                string path = templates[i].FullName;
                var box = new TemplateBoxControl { Location = new Point(Gap + (i % Columns) * (TileWidth + Gap), Gap + (i / Columns) * (TileHeight + Gap)) };
                box.Setup(path, GetImage(path, IMAGE_STATES.ACTIVE), GetImage(path, IMAGE_STATES.INACTIVE), GetDescription(path), highlighter);
                box.OnLoadSetup = LoadSetup;
                panel.Controls.Add(box);
            }
            highlighter.SendToBack();
            Controls.Add(panel);
            int columns = Math.Max(1, Math.Min(Columns, templates.Count));
            ClientSize = new Size(Gap + columns * (TileWidth + Gap), Gap + Math.Min(2, (templates.Count + Columns - 1) / Columns) * (TileHeight + Gap));
            Valid = templates.Count > 0;
        }

        /// <summary>The template projects in directory.</summary>
        public abstract IEnumerable<FileInfo> GetTemplateProjects(string directory);

        /// <summary>The tile's image for a template project when the pointer is on it (ACTIVE) or not.</summary>
        protected abstract Image GetImage(string projectPath, IMAGE_STATES imageState);

        /// <summary>The tile's description lines (the first one is shown bold).</summary>
        protected abstract List<string> GetDescription(string projectPath);

        /// <summary>Called with the template project clicked; true when a project was made from it.</summary>
        protected abstract bool LoadSetup(string projectPath);
    }
}
