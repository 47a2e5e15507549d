/*
 * Imports delimited text points through a DBSurvey import template into the survey database. The
 * constructor registers a file id from the bare file name and binds a z-order point indexer and a
 * map-commit command to it. LoadFromTemplate turns each row into x, y, depth and an optional
 * intensity. Each point is written to the indexer and invalidates the maps at its position.
 * EndImport must come last: it finishes the indexer, registers a backscatter map if any row had
 * intensity, and builds maps from the points.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System;
using System.IO;
using System.Linq;

namespace NaviModel
{
    public class DBSurveyTemplateImporter
    {
        private readonly NaviModelBaseDB db;
        private dbRawPointIndexer_ZOrderContinuity writer;
        private bool anybackscatter;
        private commitMapData ImportCmd;

        public DBSurveyTemplateImporter(NaviModelBaseDB db, string fn)
        {
            // Only the last path segment is kept, split on either separator; "C:\data/run1.xyz"
            // gives "run1.xyz".
            var s = fn.Split('\\', '/').Last();
            this.db = db;
            var fileid = db.getFileID(s, true);
            writer = new dbRawPointIndexer_ZOrderContinuity(db, fileid);
            ImportCmd = new commitMapData(db);
        }

        public void LoadFromTemplate(DBSurvey.ImportTemplate t, StreamReader sr)
        {
            // x and y carry over between rows but are only used when the current row parsed them.
            double x = 0, y = 0, depth;
            SimpleGeodesy sg = null;
            if (t.m_bGeographic)
            {
                // For geographic templates, longitude and latitude are converted to easting and
                // northing in metres through the global geodesy.
                sg = GlobalSingleton.DataModel.GetGeodesy();
            }

            for (; ; )
            {
                string line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }
                string[] ss = t.SplitLine(line);
                bool ok = true;
                if (sg != null)
                {
                    // Both fields are always parsed; ok stays true only if each one succeeds.
                    ok &= t.ParseDouble(ss, t.m_sE, out var lon);
                    ok &= t.ParseDouble(ss, t.m_sN, out var lat);
                    if (ok)
                    {
                        var v = sg.LonLat2EN_m(new EVector2D(lon, lat));
                        x = v.x;
                        y = v.y;
                    }
                    
                }
                else
                {
                    ok &= t.ParseDoubleWithXYUnit(ss, t.m_sE, out x);
                    ok &= t.ParseDoubleWithXYUnit(ss, t.m_sN, out y);
                }
                if (ok)
                {
                    // A row whose depth does not parse is skipped.
                    if (!t.ParseDoubleWithZUnit(ss, t.m_sD, out depth))
                    {
                        continue;
                    }
                    // Rows without a parsable intensity still import, with float.MaxValue as their
                    // intensity.
                    var backScatter = t.ParseDouble(ss, t.m_sI, out var v, 1E300);
                    float i = float.MaxValue;
                    if (backScatter)
                    {
                        // This flag is set once for the whole import and is read by EndImport.
                        anybackscatter = true;
                        i = (float)v;
                    }
                    Import(x, y, depth, i);
                }
            }
        }

        private void Import(double x, double y, double z, float i)
        {
            writer.addPoint(x, y, z, i);
            // Every point adds its position to ImportCmd, so createMapsFromPoints can work from
            // the invalidated areas.
            db.InvalidateMaps(ImportCmd, x, y, z);
        }

        public void EndImport()
        {
            // The indexer is finished before maps are built, so that the maps see every written
            // point.
            writer.done();
            if (anybackscatter)
            {
                // The backscatter map file id is only registered when at least one row carried an
                // intensity.
                db.getFileID("Backscatter.map", true);
            }
            db.createMapsFromPoints(null, ImportCmd);
        }
    }
}
