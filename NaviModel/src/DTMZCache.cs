/*
 * Samples survey heights along a polyline for a profile. On the main thread, getPointsAlongLine
 * does not compute anything itself. It fingerprints its inputs with DirtyCheck, queues a
 * "ProfileLoad" draw command when they changed, and returns the points from the last load.
 * loadPointsAlongLine later runs that command, replaces currentPoints, clears loading and
 * refreshes all views. The dirty and loading flags keep a new load from being queued while one is
 * pending. A change seen meanwhile stays in dirty and is queued on a later call.
 */
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System.Collections.Generic;

namespace NaviModel {
    public class DTMZCache {
        bool dirty = false;
        bool loading = false;

        public double getDTMZ(double e, double n, int pixelSize_cm, BaseSurvey sur)
        {
            List<EVector3D> line = new List<EVector3D>();
            line.Add(new EVector3D(e, n, 0));
            // A second vertex one pixel away makes the two stations carry the requested pixel size.
            line.Add(new EVector3D(e + pixelSize_cm, n, 0));
            // On the main thread this returns the cached profile, so the z can belong to an
            // earlier request, or be 0 when nothing has loaded yet.
            line = getPointsAlongLine(line, 2, sur, sur.GetSurface());
            if (line.Count > 0)
                return line[0].z;
            else
                return 0;
        }

        protected List<EVector3D> currentPoints = new List<EVector3D>();
        protected DirtyCheck dc = new DirtyCheck();

        internal List<EVector3D> getPointsAlongLine(List<EVector3D> line_cm, int num, BaseSurvey sur, string mode)
        {
            if (sur == null)
                return new List<EVector3D>();
            
            // Off the main thread the points are computed at once and the cache is left alone.
            if (!ECrashLog.IS_MAIN())
                return getPointsAlongLineNow(line_cm, num, sur, mode);
            dc.begin();
            dc.add(line_cm);
            dc.add(num);
            dc.add(mode);
            // Adding the revision makes edits to a DB survey trigger a reload even when the line
            // is unchanged.
            if (sur is DBSurvey)
                dc.add(((DBSurvey)sur).lastRev);
            if (dc.isDirty())
                dirty = true;
            if (dirty && !loading)
            {
                dirty = false;
                loading = true;
                GlobalSingleton.glp?.m_DrawCmds.Add("ProfileLoad", new simpleCommand(loadPointsAlongLine), new object[] { Geometry.scale(line_cm, 1), num, sur, mode} );
            }

            return currentPoints;
        }

        private void loadPointsAlongLine(object o, progressCallback cb)
        {
            object[] oo = o as object[];
            List<EVector3D> line_cm = (List<EVector3D>)oo[0];
            int num = (int)oo[1];
            BaseSurvey sur = (BaseSurvey)oo[2];
            string mode = (string)oo[3];
            currentPoints = getPointsAlongLineNow(line_cm, num, sur, mode);
            loading = false;
            GlobalSingleton.updateAllViews();
        }

        public static List<EVector3D> getPointsAlongLineNow(List<EVector3D> line_cm, int num, BaseSurvey sur, string surface)
        {
            int pixelSize = 0;
            if (line_cm == null || line_cm.Count == 0 || num < 1)
                return new List<EVector3D>();
            List<EVector3D> points = new List<EVector3D>(num);
            if (num == 1)
            {
                // A single sample is the first vertex alone, and the pixel size stays 0.
                points.Add(line_cm[0]);
            }
            else
            {
                List<double> dal = Geometry.calculateDal(line_cm);
                double d = dal[dal.Count - 1];
                // Samples are spaced evenly by arc length. Example: a 1000 cm line with num 11
                // samples at 0, 100, ..., 1000, with pixelSize 100. Pixel sizes below 1 are raised
                // to 1.
                pixelSize = (int)(d / (num - 1));
                if (pixelSize < 1) pixelSize = 1;
                for (int i = 0; i < num; i++)
                {
                    double wanted = d * i / (num - 1);
                    points.Add(Geometry.PointAlongLine(line_cm, dal, wanted));
                }
            }
            // The heights are read back from the z of these same point objects.
            sur.GetDTMZ(points, pixelSize, null, surface);
            return points;
        }
    }
}
