/*
 * Measures how well survey data from the given model databases covers a corridor of fixed width
 * around a centreline. It logs the analysis, optionally saves gap events, and fails with an
 * exception listing every range that is both below the coverage threshold and longer than the gap
 * limit. exposeQ recognises revision 0 XML and migrates it into the current parameter layout. The
 * centreline is the runline, unless a track file exists, in which case the track points are placed
 * along the runline.
 */
using Alvetro.Common.MGeometry;
using static NaviModel.Event.EventExport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NaviModel
{
    public class command_corridorcoverage
    {
        class corridorcoverage_parameters
        {
            /// <summary>
            /// Passed whole to CombinedSurface.fromDbFiles, which reads the "count.map" layer.
            /// </summary>
            public string dbfiles;
            public string runline;
            public string track;
            public bool trimtodata;
            public double corridorWidth_m;
            public double error_coverage_pct = 90;
            public double error_gaplength_m = 10;
            public string eventsfn;

            public void serialize(CliSerializer q)
            {
                q.AttributeString("dbfiles", ref dbfiles);
                q.AttributeString("runline", ref runline);
                q.AttributeString("track", ref track);
                q.AttributeBool("TrimToData", ref trimtodata);
                q.DoubleWithXY("CorridorWidth", ref corridorWidth_m);
                q.DoubleWithXY("ErrorIf/gap_longer_than", ref error_gaplength_m);
                q.AttributeDouble("ErrorIf/with_coverage_less_than_pct", ref error_coverage_pct);
                q.AttributeString("output/eventsxmlfile", ref eventsfn);
            }
        }

        /// <summary>
        /// Revision 0 layout: runline file and TrimToData sit under a runline element, and there is
        /// no track or events output.
        /// </summary>
        class corridorcoverage_parameters_0
        {
            public string dbfiles;
            public string runline;
            public bool trimtodata;
            public double corridorWidth_m;
            public double error_coverage_pct = 90;
            public double error_gaplength_m = 10;

            public void serialize(CliSerializer q)
            {
                q.AttributeString("dbfiles", ref dbfiles);
                q.AttributeString("runline/file", ref runline);
                q.AttributeBool("runline/TrimToData", ref trimtodata);
                q.DoubleWithXY("CorridorWidth", ref corridorWidth_m);
                q.DoubleWithXY("ErrorIf/gap_longer_than", ref error_gaplength_m);
                q.AttributeDouble("ErrorIf/with_coverage_less_than_pct", ref error_coverage_pct);
            }

            /// <summary>
            /// track is set to null so getLine falls back to the runline. eventsfn is not set here,
            /// so a migrated file saves no gap events.
            /// </summary>
            public void migrate_0_to_1(corridorcoverage_parameters p1)
            {
                p1.dbfiles = dbfiles;
                p1.runline = runline;
                p1.track = null;
                p1.trimtodata = trimtodata;
                p1.corridorWidth_m = corridorWidth_m;
                p1.error_gaplength_m = error_gaplength_m;
                p1.error_coverage_pct = error_coverage_pct;
            }
        }

        public static void execute(string xml_file)
        {
            var progress = new ConsoleProgress();
            var parameters = CommandUtil.getAndLogParameter<corridorcoverage_parameters>(xml_file, "CorridorCoverage", (p, q) => { exposeQ(p, q); });

            veryfyInput(parameters);
            CombinedSurface mapsurface = CombinedSurface.fromDbFiles(parameters.dbfiles, "count.map");
            // The axis is sampled at the map cell size in metres; for example, CellSize_cm 50
            // gives 0.5 m.
            CurvedAxis line = getLine(parameters, mapsurface.CellSize_cm * 0.01);

            var calc = new CorridorCoverageCalculator(parameters.corridorWidth_m, line, mapsurface);
            CorridorCoverageResult res = calc.compute(progress.onProgress);
            if (parameters.trimtodata)
                res = res.TrimToData();

            string[] analysis = res.getAnalysis().Split('\n');
            foreach (string l in analysis)
                Alvetro.Utils.Log.message("stats:" + l);

            // A range must be both below the coverage threshold and strictly longer than the gap
            // limit. With 90 % and 10 m, a 12 m range at 70 % counts, but a 10 m range does not.
            var badKps = res.getRangesBelow(parameters.error_coverage_pct).Where(k => k.length_m > parameters.error_gaplength_m).ToList();
            if (badKps.Any())
            {
                if (!string.IsNullOrEmpty(parameters.eventsfn))
                {
                    List<EventInfo> events = new List<EventInfo>();
                    foreach (var b in badKps)
                    {
                        var ei = new EventInfo();
                        // Each gap event is pinned at the centre KP of its range, at zero offset
                        // and zero height on the axis.
                        ei.pin_m = line.stz2xyz(b.kpcenter, 0, 0);
                        ei.length_m = b.length_m;
                        events.Add(ei);
                    }
                    // Events are saved before the exception below is thrown, so the file is
                    // written even though the command fails.
                    saveEventsAsXml(parameters.eventsfn, events, "Gaps", "Gap");
                }

                // The placeholders "7", "6 x" and "80" are replaced in turn by the gap count, the
                // formatted gap limit and the coverage threshold to one decimal.
                string msg = "7 range(s) longer than 6 x, and with coverage less than 80% were found: ";
                msg = msg.Replace("7", "" + badKps.Count);
                msg = msg.Replace("6 x", Alvetro.Utils.EUtil.FormatWithXYUnit(parameters.error_gaplength_m, true));
                msg = msg.Replace("80", parameters.error_coverage_pct.ToString("F1"));

                StringBuilder sb = new StringBuilder();
                sb.Append(msg);
                for (int x = 0; x < badKps.Count; x++)
                {
                    if (x > 0)
                        sb.Append(", ");
                    var kpr = badKps[x];
                    string stkp = Alvetro.Utils.EUtil.FormatWithKPUnit(kpr.kpcenter);
                    string len = Alvetro.Utils.EUtil.FormatWithXYUnit(kpr.length_m, true);
                    sb.Append(stkp + " (" + len + ")");
                }
                sb.AppendLine();

                throw new Exception(sb.ToString());
            }
        }

        private static CurvedAxis getLine(corridorcoverage_parameters p, double recdistance_m)
        {
            var centerlineFromRunline = CommandUtil.loadRunline(p.runline, recdistance_m);
            // File.Exists is false for a null or empty path, so without a track the runline itself
            // is returned.
            if (File.Exists(p.track))
            {
                bool _;
                var trackData = ETrack.LoadTrack(p.track, out _);
                // Convert from ALVETRO Navigation Format to ALVETRO Model Format
                var trajectorySamples = new List<EVector3D>();
                var trajectoryDistances = new List<double>();
                for (int i = 0; i < trackData.Count; i++)
                {
                    // Each track point is scaled by 0.01, and its station along the runline (the x
                    // of xyz2stz) becomes its distance on the new axis.
                    EVector3D point = (EVector3D)trackData[i] * 0.01;
                    trajectorySamples.Add(point);
                    trajectoryDistances.Add(centerlineFromRunline.xyz2stz(point).x);
                }
                return new CurvedAxis(trajectorySamples, trajectoryDistances);
            }
            return centerlineFromRunline;
        }

        private static void exposeQ(corridorcoverage_parameters p1, CliSerializer q)
        {
            const int LATEST_REVISION = 1;
            // When loading, the revision defaults to 0, so a file without a revision attribute is
            // read as revision 0. Saving always writes revision 1.
            int revisionNo = q.load ? 0 : LATEST_REVISION; // defaults to 0 to make lacking revision detectable
            q.AttributeInt("revision", ref revisionNo);

            if (q.load && revisionNo == 0)
            {
                // revision 0
                var version0 = new corridorcoverage_parameters_0();
                version0.serialize(q);
                version0.migrate_0_to_1(p1);
            }
            else
            {
                p1.serialize(q);
            }

        }

        private static void veryfyInput(corridorcoverage_parameters p)
        {
            // The runline is required, while the track is optional. Corridor width must be
            // strictly positive.
            if (!File.Exists(p.runline))
                throw new Exception("Runline {" + p.runline + "} does not exist");
            if (p.corridorWidth_m <= 0)
                throw new Exception("Corridor width must be > 0");
        }
    }
}
