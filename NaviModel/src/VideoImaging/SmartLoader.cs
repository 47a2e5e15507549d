/*
 * Loads an image file into an int pixel array, trying two loaders until one is picked for all
 * later calls. Until then, each call runs every candidate on the file, keeps the pixels of the
 * last one that succeeds, and records each candidate's success count and elapsed milliseconds. As
 * soon as any candidate reaches five successes, the fastest on average among those becomes the
 * permanent loader. ClassicLoader goes through a Bitmap, while GdalLoader calls
 * NMUtilities.LoadPixels and gives its float buffer back to the allocator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Alvetro.Common.SystemExtensions;
using Alvetro.Utils;

namespace NaviModel.VideoImaging
{
    public class SmartLoader : ImageLoader
    {
        List<LoaderCandidate> loaders;
        ImageLoader loader;
        const int SUCCESS_COUNT_THRESHOLD = 5;

        public SmartLoader()
        {
            loaders = new List<LoaderCandidate>
            {
                new LoaderCandidate(new ClassicLoader()),
                new LoaderCandidate(new GdalLoader()),
            };
        }

        /// <summary>
        /// After selection every call goes straight to the chosen loader; before that, each call
        /// pays for a timed trial of all candidates.
        /// </summary>
        public int[] loadPixels(string fn, out int resx, out int resy, MemoryAllocator allocator)
        {
            if (loader != null)
                return loader.loadPixels(fn, out resx, out resy, allocator);

            return tryPickLoader(fn, out resx, out resy, allocator);
        }

        int[] tryPickLoader(string fn, out int resx, out int resy, MemoryAllocator allocator)
        {
            resx = 0;
            resy = 0;
            int[] rd = null;
            lock (loaders)
            {

                // Every candidate runs on every file, even after one has succeeded, so all of them
                // gather timings; when both succeed, the later GdalLoader's pixels are returned.
                foreach (var lc in loaders)
                {
                    int w, h;
                    double t0 = HiPerfTimer.GetTime_ms();
                    var temp = lc.loader.loadPixels(fn, out w, out h, allocator);
                    double t1 = HiPerfTimer.GetTime_ms();
                    if (temp != null)
                    {
                        rd = temp;
                        resx = w;
                        resy = h;
                        lc.successCount++;
                        lc.totalLoadTime_ms += t1 - t0;
                    }
                }

                // Counts rise by one per successful call, so the first call that brings any
                // candidate to five triggers the pick. Example: Classic at 50 ms total and Gdal at
                // 40 ms total over five successes average 10 and 8 ms, so Gdal is kept.
                var d = loaders.Where(k => k.successCount == SUCCESS_COUNT_THRESHOLD).ToList();

                if (d.Any())
                    loader = d.MinBy(k => k.avgloadtime).loader;
            }
            return rd;
        }

        class LoaderCandidate
        {
            public ImageLoader loader;
            public int successCount;
            public double totalLoadTime_ms;
            /// <summary>
            /// Read only for candidates with five successes, so the divisor is never zero there.
            /// </summary>
            public double avgloadtime => totalLoadTime_ms / successCount;

            public LoaderCandidate(ImageLoader loader)
            {
                this.loader = loader;
            }
        }
    }
    public class ClassicLoader : ImageLoader
    {
        public int[] loadPixels(string fn, out int resx, out int resy, MemoryAllocator allocator)
        {
            resx = 0;
            resy = 0;
            var bmp = loadBitmap(fn);
            if (bmp == null) return null;

            int w = bmp.Width;
            int h = bmp.Height;
            int size = w * h;
            int[] image = allocator.getIntArray(size);
            EUtil.getPixelsFromBitmap(bmp, image);
            bmp.Dispose();
            
            resx = w;
            resy = h;
            return image;
        }

        static System.Drawing.Bitmap loadBitmap(string fn)
        {
            System.Drawing.Bitmap bmp = null;

            // Any load exception becomes null, which loadPixels and SmartLoader treat as this
            // loader failing for the file.
            try
            {
                bmp = EUtil.FastLoadImageFromFile(fn);
            }
            catch (Exception)
            {
            }

            return bmp;
        }
    }

    public class GdalLoader : ImageLoader
    {
        public int[] loadPixels(string fn, out int resx, out int resy, MemoryAllocator allocator)
        {
            // Q remembers the arrays handed out through the allocator callbacks, so the float
            // scratch buffer can be returned after LoadPixels while the int array goes to the
            // caller as the image.
            var q = new Q(allocator);
            var rd = NMUtilities.LoadPixels(fn, out resx, out resy, q.getFloatArray, q.getIntArray);
            allocator.Return(q.f);
            return rd;
        }

        class Q
        {
            public float[] f;
            public int[] a;
            private MemoryAllocator allocator;

            public Q(MemoryAllocator allocator)
            {
                this.allocator = allocator;
            }

            internal float[] getFloatArray(int size)
            {
                f = allocator.getFloatArray(size);
                return f;
            }

            internal int[] getIntArray(int size)
            {
                a = allocator.getIntArray(size);
                return a;
            }
        }
    }
}
