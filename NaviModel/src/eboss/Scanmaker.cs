/*
 * Splits each volume into 2D scans, one for every index below numx. Each scan is an image numy
 * wide and numz deep, with voxel size dzv. Volumes are processed in parallel, and the results are
 * joined in volume order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.eboss {
    class ScanMaker {
        public static List<Scan> makescans(List<volume> volumes) {
            // Each task writes only its own slot, so the volume order is kept even though
            // Parallel.For runs the tasks in any order.
            var chunks = new Scan[volumes.Count][];
            Parallel.For(0, volumes.Count, i => {
                chunks[i] = getScansInVolume(volumes[i]);
            });
            return chunks.SelectMany(k => k).ToList();
        }

        private static Scan[] getScansInVolume(volume v) {
            Scan[] scans = new Scan[v.numx];
            for (int across = 0; across < v.numx; across++) {
                Scan scan = new Scan();
                scan.w = v.numy; // wide
                scan.h = v.numz; // depth
                // The image is row-major: numy values per row and numz rows, filled top row first.
                scan.image = new float[scan.w * scan.h];
                scan.voxel_size_z_m = v.dzv;
                int index = 0;
                for (int down = 0; down < scan.h; down++) {
                    for (int along = 0; along < scan.w; along++) {
                        scan.image[index++] = getI(v, along, across, down);
                    }
                }
                scans[across] = scan;
            }
            return scans;
        }

        /// <summary>
        /// Returns 0 outside the volume. The sample layout has numx varying fastest, then numy,
        /// then numz. With numx=4 and numy=3, arguments (2, 1, 1) give 2·4 + 1 + 1·12 = 21.
        /// </summary>
        private static float getI(volume v, int across, int along, int down) {
            if (across < 0 || v.numy <= across) {
                return 0;
            }
            if (along < 0 || v.numx <= along) {
                return 0;
            }
            if (down < 0 || v.numz <= down) {
                return 0;
            }
            int i = 1;
            int j = v.numx;
            int k = v.numx * v.numy;
            int idx = across * j + along * i + down * k;
            return v.samples[idx];
        }
    }

    public class Scan {
        public int w;
        public int h;
        public double voxel_size_z_m;
        public float[] image;

        public Scan() {
        }
    }
}
