/*
 * Levels out vertical offsets between the source files of a survey's point database. Over a grid
 * of square samples covering the survey bounding box, it takes each file's mean depth minus the
 * mean of all points in the square, builds one smoothed difference surface per file, and subtracts
 * that surface from every point of the file. onLevelOut opens the settings form and registers this
 * object for drawing, so DrawGL previews the sample circles around the camera target.
 * levelOutExecute queues wLevelOut on the command manager. wLevelOut optionally backs up the
 * database file, then collects statistics, builds surfaces, rewrites points, rebuilds maps and
 * writes a report entry.
 */
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.DTM.Maps.Helpers;
using System.IO;

namespace NaviModel
{
    public class LevelOut : LevelOutForm.Host, DataModel.DrawListener
    {
        DBSurvey sur;
        DBTree tree;
        public LevelOut(DBSurvey sur)
        {
            this.sur = sur;
            this.tree = sur.tree;
        }

        LevelOutForm m_leveloutForm;
        /// <summary>
        /// Registers for drawing before the form exists; drawLevelout returns early until
        /// m_leveloutForm is set, and levelOutFormClosing undoes the registration.
        /// </summary>
        public void onLevelOut()
        {
            GlobalSingleton.DataModel.addDrawObject(this);
            levelOutSettings los = new levelOutSettings();
            m_leveloutForm = new LevelOutForm(los, this);

            m_leveloutForm.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// The bounding box is captured now, when the command is queued, not when wLevelOut runs.
        /// Clearing the form reference here stops the preview circles from being drawn.
        /// </summary>
        public void levelOutExecute(levelOutSettings los)
        {
            levelOutArgs args = new levelOutArgs();

            args.bb = sur.GetBoundingBox();
            args.los = los;

            GlobalSingleton.CmdManager.Add("Level out", new simpleCommand(wLevelOut), args);
            
            m_leveloutForm = null;
        }

        public void levelOutFormClosing()
        {
            
            m_leveloutForm = null;
            GlobalSingleton.DataModel.removeDrawObject(this);

        }

        /// <summary>
        /// Runs as a queued command, with obj holding the levelOutArgs built in levelOutExecute.
        /// Point coordinates and depths are in centimetres, so the metre settings are converted
        /// first.
        /// </summary>
        void wLevelOut(object obj, progressCallback progress)
        {
            levelOutArgs args = (levelOutArgs)obj;
            NaviModelBaseDB db = tree.db;
            EBoundingBox bb = args.bb;

            if (args.los.makeBackup)
            {
                // Tries numbered names in turn until one does not exist. Name 1 is tried first,
                // then 2, and so on. If the copy fails, the whole level-out is abandoned before
                // any point is changed.
                int bckNumber = 1;
                string backupFile;

                while (true)
                {
                    backupFile = tree.db.FileName + "." + bckNumber + NaviModelDB.DBExtension();

                    if (File.Exists(backupFile))
                        bckNumber++;
                    else
                        break;
                }

                if (!wCopyFile(tree.db.FileName, backupFile, progress))
                    return;
            }
            
            
            // Settings are rounded to whole centimetres. The checks below silently end the command
            // when the sample or grid is under 1 cm or smoothing is negative; a requested backup
            // has already been written by then.
            int sampleSize = (int)Math.Round(args.los.sampleSize_m * 100);
            int gridSize_cm = (int)Math.Round(args.los.gridSize_m * 100);
            int strength = (int)Math.Round(args.los.smoothing);

            if (sampleSize < 1) return;
            if (gridSize_cm < 1) return;
            if (strength < 0) return;

            // The grid is centred on the bounding box centre. For example, dx = 2500 cm and a 1000
            // cm grid give gridW = 3 and xstart = 1000, so samples fall at centre-1000, centre and
            // centre+1000.
            int gridW = (int)(bb.dx / gridSize_cm) + 1;
            int gridH = (int)(bb.dy / gridSize_cm) + 1;
            double xstart = (double)(0.5 * (gridW - 1)) * gridSize_cm;
            double ystart = (double)(0.5 * (gridH - 1)) * gridSize_cm;

            Dictionary<int, blockSurface> dict = new Dictionary<int, blockSurface>();

            int count = 0;
            int maxCount = gridW * gridH;
            double y = bb.Center.y - ystart;
            for (int j = 0; j < gridH; j++)
            {
                double x = bb.Center.x - xstart;
                for (int i = 0; i < gridW; i++)
                {
                    count++;
                    progress(count / (double)(maxCount), "Collecting statistics");

                    EVector2D pos = new EVector2D(x, y);

                    // The square sample is sampleSize wide. Its corner is offset by half the
                    // sample size using integer division.
                    List<rawPointStats.fileStatistics> stats = rawPointStats.getStats(db.getPointsInBox((int)(x - sampleSize / 2), (int)(y - sampleSize / 2), sampleSize, 100000, false));
                    rawPointStats.fileStatistics totalstats = new rawPointStats.fileStatistics();

                    // Every file's points are merged into totalstats before each file's own
                    // statistics are calculated. This gives both a per-file mean and the mean of
                    // all files in the square.
                    foreach (var stat in stats)
                    {
                        totalstats.AddRange(stat);
                        stat.calc();
                    }

                    totalstats.calc();

                    // A file with no points in this square gets no value at this grid position.
                    // Its surface cell there stays empty and is later filled by smoothing.
                    foreach (var stat in stats)
                    {
                        int fileID = stat.fileID;
                        double diff = stat.mean - totalstats.mean;

                        blockSurface bs;
                        if (!dict.TryGetValue(fileID, out bs))
                        {
                            bs = new blockSurface();
                            dict.Add(fileID, bs);
                        }

                        bs.Add(pos, diff);

                    }

                    x += gridSize_cm;
                }

                y += gridSize_cm;
            }

            // Each file's surface uses the same cell size as the sampling grid, so every sample
            // position lands in its own cell.
            List<blockSurface> l = new trackedList<blockSurface>(dict.Values, "DBSurvey.wLevelOut.kk");

            for (int i = 0; i < l.Count; i++)
            {
                progress((i + 1) / (double)l.Count, "Making block surfaces");
                blockSurface bs = l[i];
                bs.makeSurface(gridSize_cm);
                bs.smooth(strength);
            }


            // Changes are applied tile by tile. Each tile's points are materialised into a list
            // before being modified. Points whose sourceID has no surface keep their depth.
            List<int[]> keys = sur.getLeafMapsOfCurrentGeometryMode();
            commitMapData cmd = new commitMapData(db);
            for (int i = 0; i < keys.Count; i++)
            {
                progress((i + 1) / (double)keys.Count, "Applying changes");
                var points = db.iteratePointsInTile(keys[i][0], keys[i][1]).ToList();

                foreach (DatabaseRecord point in points)
                {
                    blockSurface bs2;
                    if (dict.TryGetValue(point.sourceID, out bs2))
                    {
                        double z = bs2.getz(point.E_cm_asInteger, point.N_cm_asInteger);
                        // The surface value is rounded to whole centimetres and subtracted from
                        // the integer depth, then converted to metres. For example, depth 1234 cm
                        // and z = 5.6 give (1234 - 6) * 0.01 = 12.28.
                        double newZ = (point.Depth_cm_asInteger - Math.Round(z)) * 0.01;
                        point.ModifyPosition(point.X, point.Y, newZ);
                    }
                }

                db.modifyPoints(points, cmd, false, null, true);
            }
            // References to the statistics and surfaces are dropped before the map rebuild so
            // their memory can be collected.
            keys = null;
            l = null;
            dict = null;
            GC.Collect();

            db.createMapsFromPoints(progress, cmd);

            // Set the tree as dirty so the geometry properly reloads
            tree.Reset(GlobalSingleton.glp, true);


            // The report labels the grid size as SampleDistance and the sample width as
            // SampleSize.
            string s = (sampleSize * 0.01).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            string ss = (gridSize_cm * 0.01).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
            string strs = strength.ToString();
            db.report("LevelOut, SampleDistance=" + ss + ", SampleSize=" + s + ", Smoothing=" + strs, null);
        }

        /// <summary>
        /// Copies in 64 KiB blocks and reports progress after each block. FileShare.ReadWrite lets
        /// the source be read while it is open elsewhere. FileMode.CreateNew makes the copy fail if
        /// the destination exists. The source's last write time is kept on the copy. Any exception
        /// is shown in a message box and returns false.
        /// </summary>
        bool wCopyFile(string source, string dest, progressCallback progress)
        {
            try
            {
                FileStream stream = new FileStream(source, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                BinaryReader r = new BinaryReader(stream);
                BinaryWriter w = new BinaryWriter(new FileStream(dest, FileMode.CreateNew));
                byte[] buffer = new byte[65536];
                while(stream.Position < stream.Length)
                {
                    int read = r.Read(buffer, 0, buffer.Length);
                    w.Write(buffer, 0, read);
                    progress((stream.Position / (double)stream.Length), "Taking DTM backup..");
                }
                r.Close();
                w.Close();
                FileInfo fi0 = new FileInfo(source);
                FileInfo fi1 = new FileInfo(dest);
                fi1.LastWriteTime = fi0.LastWriteTime;

                return true;
            }
            catch (Exception ex)
            {              
                EMessageBox.Show(ex.Message, "Error copying file");
                return false;
            }
            
        }

        /// <summary>
        /// Snaps the camera target to the nearest multiple of the grid size. It then draws a 17 by
        /// 17 block of 16-segment circles whose radius is half the sample size, in centimetres.
        /// </summary>
        void drawLevelout(GLParameters glp)
        {
            if(m_leveloutForm is null)
                return;
            EVector3D target = glp.Camera.TargetENZ_cm;
            double gridSize = m_leveloutForm.settings.gridSize_m*100;
            double target_grid_E = Math.Round(target.x / gridSize) * gridSize;
            double target_grid_N = Math.Round(target.y / gridSize) * gridSize;

            int areaSize = 8;
            for (int Nidx = -areaSize; Nidx <= areaSize; Nidx++)
            {
                for (int Eidx = -areaSize; Eidx <= areaSize; Eidx++)
                {
                    double E = target_grid_E + Eidx * gridSize;
                    double N = target_grid_N + Nidx * gridSize;
                    sur.drawFastSurfaceCircle(E, N, m_leveloutForm.settings.sampleSize_m*100*0.5, 16, glp);
                }
            }
        }

        public void DrawGL(GLParameters glp)
        {
            drawLevelout(glp);
        }


        /// <summary>
        /// Carries the bounding box and settings through the command manager, which passes them to
        /// wLevelOut as a plain object.
        /// </summary>
        private class levelOutArgs
        {
            public EBoundingBox bb;
            public levelOutSettings los;
        }

        /// <summary>
        /// The constructor loads values from a local settings file. ListSettings names each field
        /// with its default: 10 m grid, 1 m sample, smoothing 1 and backup on.
        /// </summary>
        public class levelOutSettings : ISettingsObject
        {
            public bool makeBackup;
            public double gridSize_m;
            public double sampleSize_m;
            public double smoothing;
            public levelOutSettings()
            {
                ESettingsFile.LoadLocal("LevelOutSettings.txt", this);
            }


            public void ListSettings(ESettingsFile sf)
            {
                sf.Double(ref gridSize_m, "GridSize", 10);
                sf.Double(ref sampleSize_m, "SampleSize", 1);
                sf.Double(ref smoothing, "Smoothing", 1);
                sf.Boolean(ref makeBackup, "Backup", true);
            }

            public void saveSettings()
            {
                ESettingsFile.SaveLocal("LevelOutSettings.txt", this);
            }

           
        }

        /// <summary>
        /// Holds one source file's mean differences at the grid positions and turns them into an
        /// integer raster. getz then interpolates in that raster.
        /// </summary>
        class blockSurface
        {
            List<EVector3D> points = new trackedList<EVector3D>("levelout-blockSurface");
            EBoundingBox bb;
            IntMap differenceMap;
            int cellSize;
            /// <summary>
            /// Pos is the position of the point, diff is the difference between the point itself and the a block mean
            /// </summary>
            /// <param name="pos"></param>
            /// <param name="difference"></param>
            internal void Add(EVector2D pos, double difference)
            {
                points.Add(new EVector3D(pos.x, pos.y, difference));
            }

            void sanityCheck()
            {
                int w = differenceMap.w;
                int h = differenceMap.h;
                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        int val = differenceMap.getPixel(i, j);
                    }
                }
            }

            /// <summary>
            /// The raster spans only this file's own sample positions. The width is floor(dx /
            /// cell) + 1. Cells without a sample stay 0. Differences are truncated to whole units
            /// by the int cast, so 3.9 becomes 3 and -3.9 becomes -3.
            /// </summary>
            internal void makeSurface(int cellSize_cm)
            {

                this.cellSize = cellSize_cm;
                bb = new EBoundingBox();
                bb.Add(points);

                int width = (int)bb.dx / cellSize_cm + 1;
                int height = (int)bb.dy / cellSize_cm + 1;
                differenceMap = new trackedIntMap(width, height, "DBBlockSurface");

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        differenceMap.setPixel(x, y, 0);
                    }
                }

                foreach (EVector3D point in points)
                {
                    double xx = point.x - bb.xmin;
                    double yy = point.y - bb.ymin;
                    int xC = (int)(xx / cellSize_cm);
                    int yC = (int)(yy / cellSize_cm);
                    int val = (int)(point.z);
                    differenceMap.setPixel(xC, yC, val);
                }
            }


            public void makeCheatSurface()
            {
                int width = differenceMap.w;
                int height = differenceMap.h;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int val = x * 100 + y * 50;
                        differenceMap.setPixel(x, y, val);
                    }
                }
            }

            /// <summary>
            /// Clamps the position into the surface bounds, so points outside repeat the edge
            /// values. It then converts the position to fractional cell coordinates; for example,
            /// xmin 0, cell 1000 and e 1500 give ex 1.5.
            /// </summary>
            internal double getz(int e, int n)
            {
                if(e < bb.xmin) e = (int)bb.xmin;
                if(n < bb.ymin) n = (int)bb.ymin;
                if(e > bb.xmax) e = (int)bb.xmax;
                if(n > bb.ymax) n = (int)bb.ymax;
                double ex = ((double)e - bb.xmin) / cellSize;
                double nx = ((double)n - bb.ymin) / cellSize;
                return differenceMap.getInterpolatedPixel(ex, nx);
            }

            /// <summary>
            /// Every cell holding exactly 0 is flagged, including a sample whose difference
            /// truncated to 0. Each of the strength passes replaces flagged cells with the radius-1
            /// average of the previous pass's map and copies other cells unchanged. With strength 0
            /// the map is left as built.
            /// </summary>
            internal void smooth(int strength)
            {
                int w = differenceMap.w;
                int h = differenceMap.h;

                IntMap flagMap = new trackedIntMap(w, h, "smoothFlagMap");
                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        int val = differenceMap.getPixel(i, j);
                        flagMap.setPixel(i, j, val == 0 ? 1 : 0);
                    }
                }

                for (int k = 0; k < strength; k++)
                {
                    IntMap tmpMap = new trackedIntMap(w, h, "BlockSurfaceSmooth");
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            if (flagMap.getPixel(x, y) == 1)
                            {
                                int avgPixel = differenceMap.getAveragePixel(x, y, 1);
                                if (avgPixel != int.MinValue)
                                {
                                    tmpMap.setPixel(x, y, avgPixel);
                                }
                            }
                            else
                            {
                                tmpMap.setPixel(x, y, differenceMap.getPixel(x, y));
                            }
                        }
                    }
                    differenceMap = tmpMap;
                }

                sanityCheck();

            }
        }
    }
}
