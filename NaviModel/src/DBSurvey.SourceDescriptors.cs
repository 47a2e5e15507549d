/*
 * Export sources for a survey: its raw points as a cloud and any of its surfaces as a grid. Each
 * descriptor makes a Job when an export starts, and the Job's run streams points into the writer
 * with progress through the callback. The raw point job filters by accepted or rejected and fills
 * colour and intensity from the chosen options. The surface job loads the surface tile by tile and
 * writes the centre of every cell that has a value.
 */
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>All raw points of the survey as an export source: all, accepted or rejected ones, with the survey's colour and intensity options.</summary>
        class DtmPointsSourceDescriptor : SourceDescriptor
        {
            private readonly DBSurvey sur;

            /// <summary>
            /// The survey's label is the source name.
            /// </summary>
            public DtmPointsSourceDescriptor(DBSurvey sur) : base("DTM points", sur.GetLabel(), "", PointArrangement.Cloud)
            {
                this.sur = sur;
            }

            public override IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca)
            {
                // selected is the radio index: 0 All, 1 Accepted, 2 Rejected, so 1 gives accepted
                // = true and rejected = false; settings of another type count as All.
                int selected = (ss as Settings)?.selected ?? 0;
                return new Job(sur, selected == 0 || selected == 1, selected == 0 || selected == 2, ca);
            }

            public override void getRgbOptions(List<string> v) { v.AddRange(sur.getColorModesStringList()); }

            /// <summary>
            /// The last two names match the ones the Job constructor checks for.
            /// </summary>
            public override void getIntensityOptions(List<string> v)
            {
                v.AddRange(sur.getColorModesStringList());
                v.Add("Point backscatter");
                v.Add("Point quality");
            }

            public override SourceSettings createSettings() { return new Settings(); }

            class Settings : SourceSettings
            {
                public int selected;

                public override void ExposeGui(AutoControl.Handler v)
                {
                    v.Radio("Type", ref selected, new string[] { "All", "Accepted", "Rejected" });
                }
            }

            class Job : IPointIterator
            {
                private readonly DBSurvey sur;
                private readonly bool accepted, rejected;
                private readonly AbstractSurfaceGetterIntensity igetter;
                private readonly AbstractSurfaceGetterColor cgetter;

                public Job(DBSurvey sur, bool accepted, bool rejected, CustomArgs ca)
                {
                    this.sur = sur;
                    this.accepted = accepted;
                    this.rejected = rejected;
                    // The colour getter is always made and is used for every point written.
                    cgetter = CGetter.create(sur, ca.rgboption);
                    // Backscatter and quality have their own getters; any other name goes to the
                    // survey's colour mode getters.
                    if (ca.iiioption == "Point backscatter")
                        igetter = new PointBackscatterGetter();
                    else if (ca.iiioption == "Point quality")
                        igetter = new PointQualityGetter();
                    else
                    {
                        ColormodeValueGetter cmvg = ColormodeValueGetter.create(sur, ca.iiioption);
                        // With no getter for the name, run writes an intensity of 0.
                        igetter = cmvg != null ? new CmvGetter(cmvg) : null;
                    }
                }

                public string run(progressCallback cb, IPointEater writer)
                {
                    // One iteratept is filled again for every point and then passed to the writer.
                    var p = new iteratept();
                    foreach (List<DatabaseRecord> l in sur.tree.db.pointDB.iteratePoints(cb))
                        foreach (DatabaseRecord r in l)
                        {
                            // A point is skipped only when its kind was not asked for.
                            if ((!accepted && r.IsAccepted) || (!rejected && r.IsRejected))
                                continue;
                            p.x = r.X;
                            p.y = r.Y;
                            p.z = r.Z;
                            p.i = igetter != null ? igetter.getIntensity(r) : 0;
                            p.c = cgetter.getColor(r);
                            writer.writep(p);
                        }
                    // Returns null once every point has been written.
                    return null;
                }
            }
        }

        /// <summary>One surface of the survey as an export source: the centre of every cell with a value, the value as z and intensity.</summary>
        class DtmSurfaceSourceDescriptor : SourceDescriptor
        {
            private readonly DBSurvey sur;

            public DtmSurfaceSourceDescriptor(DBSurvey sur, string surfaceName) : base("DTM surface", surfaceName, "", PointArrangement.Grid)
            {
                this.sur = sur;
            }

            public override IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca)
            {
                // name is the surface name given to the base constructor.
                return new Job(sur.tree.db, name);
            }

            public override void getRgbOptions(List<string> v) { }

            public override void getIntensityOptions(List<string> v) { }

            class Job : IPointIterator
            {
                private readonly NaviModelBaseDB db;
                private readonly string mapfn;
                /// <summary>
                /// Stays 1 unless the surface info gives a map scale.
                /// </summary>
                private readonly double scale = 1;

                public Job(NaviModelBaseDB db, string surfaceName)
                {
                    this.db = db;
                    StockSurface.SurfaceInfo info = StockSurface.getInfo(surfaceName);
                    // A known stock surface gives its own map file; any other name is turned into
                    // a file name.
                    mapfn = info != null ? info.mapfn : TranslateSurfaceName.toFilename(surfaceName);
                    // With a mapscale of 100, a stored 2500 is written as z = 25.
                    if (info != null && info.mapscale != 0)
                        scale = 1.0 / info.mapscale;
                }

                public string run(progressCallback cb, IPointEater writer)
                {
                    int mapid = db.getFileID(mapfn, false);
                    int size = db.m_mapInfo.mapsize;
                    // cellSize is multiplied by 0.01 to get metres.
                    double cell_m = db.cellSize * 0.01;
                    List<int[]> tiles = db.getAllMaps(mapid, 32);
                    var p = new iteratept { c = Color.White };
                    for (int t = 0; t < tiles.Count; t++)
                    {
                        // Progress is the share of tiles done.
                        cb?.Invoke((double)t / tiles.Count, "Exporting " + mapfn);
                        int[] map = db.loadMap(mapid, tiles[t]);
                        // Tiles that fail to load are skipped.
                        if (map == null)
                            continue;
                        for (int i = 0; i < map.Length; i++)
                        {
                            // int.MinValue marks an empty cell, so nothing is written for it.
                            if (map[i] == int.MinValue)
                                continue;
                            // With size 256, tile [2, 1], i = 300 and 0.5 m cells, the column is
                            // 44 and the row is 1, giving x = (512 + 44.5) · 0.5 = 278.25 and y =
                            // (256 + 1.5) · 0.5 = 128.75.
                            p.x = (tiles[t][0] * size + i % size + 0.5) * cell_m;
                            p.y = (tiles[t][1] * size + i / size + 0.5) * cell_m;
                            p.z = map[i] * scale;
                            // The intensity repeats z, as a float.
                            p.i = (float)p.z;
                            writer.writep(p);
                        }
                    }
                    return null;
                }
            }
        }
    }
}
