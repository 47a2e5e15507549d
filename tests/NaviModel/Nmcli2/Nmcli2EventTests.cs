/*
 * Tests the nmcli2 commands that read ASCII tracks and events through import templates. Events
 * writes an input file. ExportEvents builds an events template with columns 1–5 as easting,
 * northing, depth, type and name, and runs exporteventcollection. The tests then load the written
 * collections back, or read the comparer's output files. The track test also loads the track
 * directly with the command's template, to check the order and units of its records.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>exporttrack, exporteventcollection and compareeventcollections: ASCII tracks and events through import templates.</summary>
    [Collection("Nmcli2")]
    public class Nmcli2EventTests
    {
        /// <summary>
        /// Writes the text to the named file in dir and returns the file's path.
        /// </summary>
        static string Events(string dir, string name, string text)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
            return Path.Combine(dir, name);
        }

        static string ExportEvents(string dir, string ascii, string outfile)
        {
            // The template's settings are given as name/value pairs, with columns counted from 1.
            var tpl = Nmcli2Job.Template(dir, "events.tpl", "EastingColumn", "1", "NorthingColumn", "2", "DepthColumn", "3", "TypeColumn", "4", "NameColumn", "5");
            Nmcli2Job.Run("exporteventcollection", dir, "<ExportEvents>\n<eventsAsciifile>" + ascii + "</eventsAsciifile>\n<eventsTemplatefile>" + tpl +
                "</eventsTemplatefile>\n<outfile>" + outfile + "</outfile>\n</ExportEvents>\n");
            return outfile;
        }

        // The track is read through the template; ETrack.saveAs then asks for the SaveProject feature, which the program's
        // feature table (not in the sources; its stand-in grants no feature) refuses: the job reports it and writes nothing.
        [Fact]
        public void Exporttrack_ReadsTheTrackThroughItsTemplateAndIsRefusedTheSaveFeature()
        {
            var dir = Nmcli2Job.NewDir();
            // The records are written out of time order on purpose. The sort by time below is what
            // puts them in order.
            var ascii = Events(dir, "nav.txt", "2021-08-17T10:00:02 500002.5 6200001.0 12.5\n2021-08-17T10:00:00 500000.0 6200000.0 12.0\n" +
                "2021-08-17T10:00:01 500001.0 6200000.5 12.25\n");
            // Column 1 holds the time, in the format given here. Columns 2–4 hold easting,
            // northing and depth.
            var tpl = Nmcli2Job.Template(dir, "track.tpl", "EastingColumn", "2", "NorthingColumn", "3", "DepthColumn", "4", "Time", "1", "TimeFormat", "yyyy-MM-ddTHH:mm:ss");
            var outfn = Path.Combine(dir, "track.etr");
            Nmcli2Job.Run("exporttrack", dir, "<ExportTrack>\n<trackAsciifile>" + ascii + "</trackAsciifile>\n<trackTemplatefile>" + tpl +
                "</trackTemplatefile>\n<outfile>" + outfn + "</outfile>\n</ExportTrack>\n");
            // The job reports the refused SaveProject feature, and no output file is left behind.
            Assert.Contains(Nmcli2Job.Messages, m => m.Contains("not supported in this program.\nSaveProject"));
            Assert.False(File.Exists(outfn));

            // Behind the check: the track that ExportToFile loads with the command's template holds the file's records in time order.
            var template = (Alvetro.Utils.EImportTemplate)Nmcli2Job.Call("exporttrack", "LoadTemplate", Nmcli2Job.Parameters("exporttrack", "exporttrack_parameters", ("trackTemplatefile", tpl)));
            template.result = new Alvetro.Utils.ImportResult();
            var track = new NaviModel.ETrack();
            track.LoadFromTemplate(template, ascii);
            var r = track.getRecords().OrderBy(x => x.time).ToList();
            Assert.Equal(new[] { 0, 1, 2 }.Select(s => new DateTime(2021, 8, 17, 10, 0, s)), r.Select(x => x.time));
            // Track coordinates are stored in centimetres, so x/100 gives metres: 50000250 becomes
            // 500002.5.
            Assert.Equal(new[] { 500000.0, 500001.0, 500002.5 }, r.Select(x => Math.Round(x.x / 100, 3)));
            Assert.Equal(new[] { 6200000.0, 6200000.5, 6200001.0 }, r.Select(x => Math.Round(x.y / 100, 3)));
            Assert.Equal(new[] { 12.0, 12.25, 12.5 }, r.Select(x => Math.Round(x.z / 100, 3)));
        }

        [Fact]
        public void Exporttrack_RefusesAMissingAsciiFile()
        {
            var dir = Nmcli2Job.NewDir();
            var tpl = Nmcli2Job.Template(dir, "track.tpl", "EastingColumn", "2");
            var msg = Nmcli2Job.Error("exporttrack", dir, "<ExportTrack>\n<trackAsciifile>" + Path.Combine(dir, "none.txt") + "</trackAsciifile>\n<trackTemplatefile>" +
                tpl + "</trackTemplatefile>\n<outfile>" + Path.Combine(dir, "t.etr") + "</outfile>\n</ExportTrack>\n");
            Assert.Contains("none.txt does not exist", msg);
        }

        [Fact]
        public void Exporteventcollection_WritesEachEventUnderItsType()
        {
            var dir = Nmcli2Job.NewDir();
            // The type column can hold a path such as "Debris/Metal". The last column is the
            // event's name.
            var ascii = Events(dir, "ev.txt", "500010.0 6200020.0 30.5 Debris Can\n500011.0 6200021.0 31.0 Debris/Metal Anchor\n500012.0 6200022.0 32.0 Rock Boulder\n");
            var fn = ExportEvents(dir, ascii, Path.Combine(dir, "sub", "events.xml"));

            // The written file is loaded into a new collection, so the test reads what was saved
            // rather than what is in memory.
            var ec = new NaviModel.Event.EventCollection("check");
            ec.LoadEvents(fn);
            var evs = ec.GetEvents().ToList();
            Assert.Equal(new[] { "Anchor", "Boulder", "Can" }, evs.Select(e => e.EModel.Name).OrderBy(n => n));
            var anchor = evs.Single(e => e.EModel.Name == "Anchor");
            Assert.Equal("Debris/Metal", NaviModel.Event.EventCollectionComparer.EventTypeLite.TypePath(anchor));
            // Location_m is in metres, as the values were given in the file.
            Assert.Equal(new[] { 500011.0, 6200021.0, 31.0 }, new[] { anchor.Location_m.x, anchor.Location_m.y, anchor.Location_m.z });
        }

        [Fact]
        public void Compareeventcollections_MatchesEventsOfATypeWithinTheDistance()
        {
            var dir = Nmcli2Job.NewDir();
            var one = ExportEvents(dir, Events(dir, "one.txt", "100 200 5 Rock R1\n150 200 5 Rock R2\n300 300 5 Pipe P1\n"), Path.Combine(dir, "one.xml"));
            // With a 2 m limit, R1 and S1 lie (0.6, 0.8) apart, which is 1.0 m, and match. P1 and
            // Q1 lie 0.5 m apart and match. R2 and S2 lie 20 m apart and stay unmatched.
            var two = ExportEvents(dir, Events(dir, "two.txt", "100.6 200.8 5 Rock S1\n170 200 5 Rock S2\n300.5 300 5 Pipe Q1\n"), Path.Combine(dir, "two.xml"));
            var outfn = Path.Combine(dir, "out", "result.xml");
            // The output folder is created first. Its name "out" is what appears as
            // ParentDirectoryName in the statistics.
            Directory.CreateDirectory(Path.GetDirectoryName(outfn));
            Nmcli2Job.Run("compareeventcollections", dir, "<CompareEventCollections><Input1 path=\"" + one + "\"/><Input2 path=\"" + two + "\"/><Output path=\"" + outfn +
                "\"/><MaxDistance m=\"2\"/></CompareEventCollections>");

            var stats = File.ReadAllLines(outfn + ".statistics.tsv");
            Assert.Equal("ParentDirectoryName\tType\tCount1\tCount2\tMatched\tOnlyIn1\tOnlyIn2\tMeanDistance_m", stats[0]);
            // Pipe has one match at 0.500 m.
            Assert.Equal("out\tPipe\t1\t1\t1\t0\t0\t0.500", stats[1]);
            // Rock has one match at 1.000 m, plus R2 only in the first file and S2 only in the
            // second.
            Assert.Equal("out\tRock\t2\t2\t1\t1\t1\t1.000", stats[2]);
            Assert.Contains("Matched: 2", File.ReadAllLines(outfn + ".summary.txt"));
            var ec = new NaviModel.Event.EventCollection("check");
            ec.LoadEvents(outfn);
            // The result holds each matched pair once, under the first collection's name (P1, R1),
            // together with the unmatched events of both files (R2, S2).
            Assert.Equal(new[] { "P1", "R1", "R2", "S2" }, ec.GetEvents().Select(e => e.EModel.Name).OrderBy(n => n));
        }
    }
}
