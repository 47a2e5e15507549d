/*
 * A docked view that follows the synchronised time through an imaging series. On each time change
 * it finds the nearest image and, if that image is not already shown, loads it alone or together
 * with its neighbours. The images are swapped in on the UI thread, where the old bitmaps are
 * disposed. onPaint splits the form into equal cells by direction and fits each bitmap into its
 * cell. The series reference, direction and neighbour count are serialised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.VideoImaging
{
    /// <summary>
    /// A view of an imaging series at the synchronised time: for directions 0, 1 and 2 a mosaic of
    /// the images around that time stacked downwards, to the right or upwards (older first), for
    /// direction 3 the nearest image alone.
    /// </summary>
    public partial class StackPaintViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner
    {
        private readonly NMReference<ImagingSeries> series_wr = new NMReference<ImagingSeries>();
        /// <summary>
        /// 1 lays images out left to right, 2 bottom to top, 3 shows only the nearest image, and
        /// any other value lays them out top to bottom.
        /// </summary>
        public int direction;
        /// <summary>Images shown on each side of the nearest one in a mosaic.</summary>
        public int neighbours = 3;

        private List<Bitmap> images = new List<Bitmap>();
        /// <summary>
        /// −1 makes the first sync always load.
        /// </summary>
        private int shownIndex = -1;
        private FreeDrawGraphicsForm f;

        public StackPaintViewNode() { }

        public StackPaintViewNode(ImagingSeries series, int direction, string title)
        {
            series_wr.Target = series;
            this.direction = direction;
            EModel.Name = title;
        }

        public static string s_GetTypeName()
        {
            return "ImagingSeriesStackPaintView";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override string getSyncName()
        {
            return "StackPaintViewNode";
        }

        public override void SetMySyncDateTime(DateTime dt)
        {
            var info = series_wr.Target?.getNearestImage(dt);
            // Loading is skipped when there is no series or image, or when the nearest image is
            // the one already shown.
            if (info == null || info.index == shownIndex)
                return;
            shownIndex = info.index;
            var series = series_wr.Target;
            int n = direction == 3 ? 0 : neighbours;
            var loaded = new List<Bitmap>();
            // The range is clamped to the series; for example, index 1 with 3 neighbours in 10
            // images loads indices 0 to 4.
            for (int i = Math.Max(0, info.index - n); i <= Math.Min(series.ImagePaths.Count - 1, info.index + n); i++)
            {
                // Images that fail to load are left out, so the mosaic may have fewer cells.
                try { loaded.Add(EUtil.FastLoadImageFromFile(series.ImagePaths[i])); }
                catch (Exception) { }
            }
            // The bitmaps are swapped and the old ones disposed on the UI thread, so a paint never
            // draws a disposed bitmap.
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
            {
                images.ForEach(b => b.Dispose());
                images = loaded;
                getForm().Invalidate();
            }));
        }

        public override EDockForm getForm()
        {
            if (f == null)
                f = new FreeDrawGraphicsForm(this, DockState.DockRight);
            return f;
        }

        public void onPaint(GraphicsWrapper gw)
        {
            int n = images.Count;
            // Cells are equal shares of the form. For example, with 3 images and direction 2,
            // image 0, the oldest, goes to the bottom third starting at 2/3 of the height.
            for (int i = 0; i < n; i++)
            {
                var bm = images[i];
                ERectangle cell;
                if (direction == 1)
                    cell = new ERectangle(gw.Width * i / (double)n, 0, gw.Width / (double)n, gw.Height);
                else if (direction == 2)
                    cell = new ERectangle(0, gw.Height * (n - 1 - i) / (double)n, gw.Width, gw.Height / (double)n);
                else
                    cell = new ERectangle(0, gw.Height * i / (double)n, gw.Width, gw.Height / (double)n);
                // Each bitmap is fitted inside its cell using its own width and height.
                gw.DrawBitmap(bm, cell.FitImageInside(bm.Width, bm.Height));
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // The bitmaps are released when the node is removed.
            images.ForEach(b => b.Dispose());
            images.Clear();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addInt("Neighbour images", "neighbours", "", 1, "Images shown on each side of the nearest one in a mosaic");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(series_wr, "Series");
            // Missing values read as direction 0 and 3 neighbours.
            ser.SerializeInt(ref direction, "Direction", 0);
            ser.SerializeInt(ref neighbours, "Neighbours", 3);
        }

        public void keydown(KeyEventArgs e) { }
        public void keydown(PreviewKeyDownEventArgs e) { }
        public void mousedown(MouseEventArgs e) { }
        public void mouseleave() { }
        public void mousemove(MouseEventArgs e) { }
        public void mouseup(MouseEventArgs e) { }
        public void mousewheel(MouseEventArgs e) { }
    }
}
