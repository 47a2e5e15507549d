/*
 * Fills a caller-owned, row-major buffer of w*h colour ints with views of EBOSS scan data. Each
 * pixel is mapped through transform t to scan coordinates, and its intensity is coloured with the
 * parent NMEBossManager's ColorMapper. Every method runs Parallel.For over columns or rows, and
 * each iteration writes a disjoint set of pixels, so no locking is needed. Writes through the
 * pointer are unchecked, so the buffer must hold at least w*h ints.
 */
using Alvetro.GDAL;
using System.Windows.Forms;

namespace NaviModel.eboss
{
    public class CrossSectionPainter
    {
        public unsafe static void paintTop(int* a, int w, int h, EBOSS eb, transform t, int cursor_depth, int cross_section_thickness) {
            ColorMapper cm = eb.getParent<NMEBossManager>().getColorMapper();
            // One iteration per screen column fetches its scan once, then steps i by w to walk
            // down the column; for w=4, x=1, y=2 the pixel index is 1+2*4=9.
            System.Threading.Tasks.Parallel.For(0, w, (x) => {
                var i = x;
                int across_column = (int)t.x2s(x);
                var scan = eb.getScan(across_column);
                for (int y = 0; y < h; y++) {
                    var along_column = (int)t.y2t(y);
                    var intensity = EBOSS.getIntensityMax(scan, along_column, cursor_depth, cross_section_thickness);
                    a[i] = cm.getcolor(intensity);
                    i += w;
                }
            });
        }
        public unsafe static void paintTopUpwards(int* a, int w, int h, EBOSS eb, transform t, int cursor_depth, int cross_section_thickness) {
            ColorMapper cm = eb.getParent<NMEBossManager>().getColorMapper();
            // Rows are the parallel unit here, so the scan is chosen from y's along coordinate and
            // pixels are written contiguously from index y*w.
            System.Threading.Tasks.Parallel.For(0, h, (y) => {
                int i = y * w;
                int along_column = (int)t.y2t(y);
                var scan = eb.getScan(along_column);
                for (int x = 0; x < w; x++) {
                    var across_column = (int)t.x2s(x);
                    var intensity = EBOSS.getIntensityMax(scan, across_column, cursor_depth, cross_section_thickness);
                    a[i++] = cm.getcolor(intensity);
                }

            });

        }

        public unsafe static void paintFront(int* a, int w, int h, EBOSS eb, transform t, int cursor_depth, int cross_section_thickness) {

            ColorMapper cm = eb.getParent<NMEBossManager>().getColorMapper();
            // One scan at eb.view_along serves every pixel, so it is read once, before the loop.
            var scan = eb.getScan(eb.view_along);
            System.Threading.Tasks.Parallel.For(0, w, (x) => {
                int i = x;
                for (int y = 0; y < h; y++) {
                    int ac = (int)t.x2s(x);
                    int al = (int)t.y2t(y);
                    var intensity = EBOSS.getIntensity(scan, ac, al);
                    a[i] = cm.getcolor(intensity);
                    i += w; 
                }
            });
        }

        public unsafe static void paintSide(int* a, int w, int h, EBOSS eb, transform t) {
            ColorMapper cm = eb.getParent<NMEBossManager>().getColorMapper();
           System.Threading.Tasks.Parallel.For(0, w, (x) => {
                int i = x;
                int across_column = (int)t.x2s(x);
                var scan = eb.getScan(across_column);
                for (int y = 0; y < h; y++) {
                    int along_column = (int)t.y2t(y);
                    // Unlike the top views, this passes no cursor depth or thickness.
                    var intensity = EBOSS.getIntensitySideMax(scan, along_column);
                    a[i] = cm.getcolor(intensity);
                    i += w;
                }
            });
        }
    }

}
