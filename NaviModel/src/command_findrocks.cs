/*
 * Detects rocks on a database surface with a slope-based method and saves them as events in an XML
 * file named after the database. The command file gives the slope, an optional boundary from
 * digitized lines, and height, diameter and volume ranges. These are packed into a
 * FindRocks.Settings, and the search result is converted to EventInfo records in metres.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    class command_findrocks
    {
        class findrocks_parameters
        {
            public string dbfile;
            public string exportfolder;
            public string linesfolder;
            /// <summary>
            /// Half the corridor width around the digitized lines; it is only used when linesfolder
            /// exists.
            /// </summary>
            public double maxDistance_m;
            public double slope = 12;

            /// <summary>
            /// Each range is checked to have min strictly below max; the minimums default to 0 and
            /// the maximums to 1000.
            /// </summary>
            public double minH;
            public double maxH = 1000;

            public double minD;
            public double maxD = 1000;

            public double minV;
            public double maxV = 1000;
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getAndLogParameter<findrocks_parameters>(xml_file, "FindRocks", exposeQ);
            veryfyInput(p);
            
            Directory.CreateDirectory(p.exportfolder);
            
            NaviModel.FindRocksNS.FindRocks.Settings s = new NaviModel.FindRocksNS.FindRocks.Settings
            {                
                slope = p.slope,
                boundary = getBoundary(p),
                db = DbFactory.opendb(p.dbfile),
                Method = NaviModel.FindRocksNS.FindRocks.SlopeMethod.RelativSlopeColormode,
                H = new NaviModel.FindRocksNS.FindRocks.SizeFilter(true, p.minH, p.maxH),
                D = new NaviModel.FindRocksNS.FindRocks.SizeFilter(true, p.minD, p.maxD),
                V = new NaviModel.FindRocksNS.FindRocks.SizeFilter(true, p.minV, p.maxV),
            };

            var finder = new NaviModel.FindRocksNS.FindRocks(s);
            var rocks = finder.Execute(progress.onProgress);
            Log.message("Found " + rocks.Count.ToString() + " rocks");
            string dbname = s.db.getDbName();
            // The output file is the database name plus ".xml" in the export folder, and a
            // previous file of that name is replaced.
            NaviModel.Event.EventExport.saveEventsAsXml(Path.Combine(p.exportfolder, dbname) + ".xml", getinfo(rocks), "Rocks", "Rock");
        }

        /// <summary>
        /// The .dig files are sorted by name before being joined into one line, so file naming
        /// decides the line order. The corridor is built in metres at twice maxDistance_m, e.g. 5
        /// gives a width of 10, then scaled by 100 into centimetres. Without the folder the
        /// boundary is null.
        /// </summary>
        private static EPolygon2D getBoundary(findrocks_parameters p)
        {
            if (Directory.Exists(p.linesfolder))
            {
                var files = Directory.GetFiles(p.linesfolder, "*.dig").ToList();
                files.Sort();
                var track = CommandUtil.lineFromDigitizedLines(files);
                return new EPolygon2D(Geometry.scale(Geometry.createCorridor(p.maxDistance_m * 2, track, 10),100.0));
            }
            return null;
        }

        private static List<NaviModel.Event.EventExport.EventInfo> getinfo(List<NaviModel.FindRocksNS.FindRocks.Rock> rocks)
        {
            List<NaviModel.Event.EventExport.EventInfo> tt = new List<NaviModel.Event.EventExport.EventInfo>();
            for (int i = 0; i < rocks.Count; i++)
            {
                tt.Add(getEventInfo(rocks[i]));
            }
            return tt;
        }

        /// <summary>
        /// The top point and outline are stored in centimetres and are scaled by 0.01; the other
        /// measures are copied as they are.
        /// </summary>
        private static Event.EventExport.EventInfo getEventInfo(FindRocksNS.FindRocks.Rock rock)
        {
            return new Event.EventExport.EventInfo()
            {
                pin_m = rock.top_point_cm *0.01,
                width_m = rock.width_m,
                length_m = rock.length_m,
                area_m2 = rock.area_m2,
                height_m = rock.height_m,
                volume_m3 = rock.volume_m3,
                heading_deg = rock.heading_deg,
                outline_m = Geometry.scale(rock.rockEdge_cm, 0.01)
            };
        }



        private static void exposeQ(findrocks_parameters p, CliSerializer q)
        {
            q.AttributeString("dbfile", ref p.dbfile);
            q.AttributeString("ExportFolder", ref p.exportfolder);
            q.Double("Slope", ref p.slope,"deg");
            q.AttributeString("boundary/linesfolder",ref p.linesfolder);
            // Distance and size limits are read with DoubleWithXY, slope and volume with Double
            // and an explicit unit.
            q.DoubleWithXY("boundary/MaxDistance", ref p.maxDistance_m);
            q.DoubleWithXY("Filter/MinHeight", ref p.minH);
            q.DoubleWithXY("Filter/MaxHeight", ref p.maxH);            
            q.DoubleWithXY("Filter/MinDiameter", ref p.minD);
            q.DoubleWithXY("Filter/MaxDiameter", ref p.maxD);
            q.Double("Filter/MinVolume", ref p.minV, "m3");
            q.Double("Filter/MaxVolume", ref p.maxV, "m3");
        }

        private static void veryfyInput(findrocks_parameters p)
        {
            if (File.Exists(p.dbfile) == false) throw new Exception("File does not exist: " + p.dbfile);
            if (p.minH >= p.maxH) throw new Exception("Illegal height filter");
            if (p.minD >= p.maxD) throw new Exception("Illegal diameter filter");
            if (p.minV >= p.maxV) throw new Exception("Illegal volume filter");
        }

    }
}
