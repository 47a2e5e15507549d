using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>
    /// Small windows shared by several nodes.
    /// </summary>
    public static class WindowTools
    {
        /// <summary>
        /// Shows the items as thumbnails (picture and name, ToString) in a window on top of the main
        /// window; clicking one calls onClicked with it. An item without a picture shows its name.
        /// </summary>
        public static void openThumbnailSelectWindow<T>(List<T> items, Action<T> onClicked, Func<T, Bitmap> getThumbnail, string title)
        {
            var images = new ImageList { ImageSize = new Size(128, 96), ColorDepth = ColorDepth.Depth32Bit };
            var list = new ListView { Dock = DockStyle.Fill, View = View.LargeIcon, LargeImageList = images, MultiSelect = false };
            for (int i = 0; i < items.Count; i++)
            {
                var item = new ListViewItem(items[i]?.ToString() ?? "") { Tag = i };
                var picture = getThumbnail(items[i]);
                if (picture != null)
                {
                    images.Images.Add(i.ToString(), picture);
                    item.ImageKey = i.ToString();
                }
                list.Items.Add(item);
            }
            list.ItemActivate += (s, e) =>
            {
                if (list.SelectedItems.Count > 0)
                    onClicked(items[(int)list.SelectedItems[0].Tag]);
            };

            var form = new Form { Text = title, ClientSize = new Size(300, 500), FormBorderStyle = FormBorderStyle.SizableToolWindow, StartPosition = FormStartPosition.CenterParent };
            form.Controls.Add(list);
            form.FormClosed += (s, e) => images.Dispose();
            form.Show(GlobalSingleton.MF);
        }
    }
}
