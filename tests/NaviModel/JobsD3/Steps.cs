using System.Collections.Generic;
using Alvetro.Common.Utils;
using System.IO;
using System.Linq;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD3
{
    // Steps of the D3 track tests beside the window's own.
    static class Steps
    {
        public static string File(string name, params string[] lines)
        {
            string fn = Path.Combine(MainWindow.Dir(), name);
            System.IO.File.WriteAllLines(fn, lines);
            return fn;
        }

        /// <summary>
        /// A drop of track files: the drop's option (ETrackDragDrop), then what the option does behind its LoadTrack
        /// feature check, which the licence table grants no product (JobsD checks that stop): each file through
        /// ETrack.LoadTrack, the records of those it takes into DataModel.addTrackData, whose questions get answers.
        /// </summary>
        public static void Drop(string[] answers, params string[] files)
        {
            var options = new List<DropGeneration2_jek.DropOption>();
            ETrackDragDrop.getDropOptions(files, options);
            Assert.Equal("Add track data from files", options.Single().getDescription());
            var w = MainWindow.Instance;
            w.Answer(answers);
            w.Do(() =>
            {
                Temp.setInt("UserAnswerToRelativeRep", -1);
                var recs = new List<TrackRecord>();
                bool any = false;
                foreach (var f in files)
                {
                    var r = ETrack.LoadTrack(f, out bool asTrack);
                    if (r != null && asTrack) { any = true; recs.AddRange(r); }
                }
                if (any)
                    MainWindow.DM.addTrackData(recs, files.Length == 1 ? Path.GetFileNameWithoutExtension(files[0]) : "Track");
            });
        }

        public static ETrack Track(string name) =>
            MainWindow.Instance.Until(() => MainWindow.DM.getSelectables<ETrack>().FirstOrDefault(t => t.EModel.Name == name));

        public static List<TrackRecord> Records(ETrack t) => MainWindow.Instance.Do(() => t.getRecords().OrderBy(r => r.time).ToList());
    }
}
