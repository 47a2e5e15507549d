using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A panel with a header above its content; collapsed, only the header shows and the panel
    /// shrinks to it. StateChanged is raised when Expanded changes.
    /// </summary>
    public class Expander : Panel
    {
        private Control header, content;
        private bool expanded = true;
        private int expandedHeight;

        public event EventHandler StateChanged;

        public Control Header
        {
            get => header;
            set
            {
                if (header != null)
                    Controls.Remove(header);
                header = value;
                if (header != null)
                {
                    header.Dock = DockStyle.Top;
                    Controls.Add(header);
                }
            }
        }

        public Control Content
        {
            get => content;
            set
            {
                if (content != null)
                    Controls.Remove(content);
                content = value;
                if (content != null)
                {
                    content.Visible = expanded;
                    Controls.Add(content);
                    content.BringToFront();
                }
            }
        }

        public bool Expanded
        {
            get => expanded;
            set
            {
                if (expanded == value)
                    return;
                if (!value)
                    expandedHeight = Height;
                expanded = value;
                if (content != null)
                    content.Visible = value;
                int headerHeight = header?.Height ?? 0;
                Height = value ? Math.Max(expandedHeight, headerHeight + (content?.Height ?? 0)) : headerHeight;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class ExpanderHelper
    {
        /// <summary>
        /// Gives the expander a header label of the given height: the text after an image showing
        /// what a click does (collapseImage while expanded, expandImage while collapsed); a click toggles.
        /// </summary>
        public static Label CreateLabelHeader(Expander expander, string text, Color background, Image collapseImage, Image expandImage, int height, Font font = null)
        {
            var label = new Label
            {
                Text = text,
                Height = height,
                BackColor = background,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(collapseImage?.Width ?? 0, 0, 0, 0),
                Cursor = Cursors.Hand,
            };
            if (font != null)
                label.Font = font;
            Action show = () => label.Image = expander.Expanded ? collapseImage : expandImage;
            label.Click += (s, e) => expander.Expanded = !expander.Expanded;
            expander.StateChanged += (s, e) => show();
            show();
            expander.Header = label;
            return label;
        }
    }
}
