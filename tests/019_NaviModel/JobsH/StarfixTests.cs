using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsH
{
    // H48: connect to Starfix: the folder is searched recursively; each folder with .pos files is a project under
    // the Starfix node, each .pos file a session of it. The entry stops at the program-feature check (see below).
    public class StarfixTests
    {
        [Fact]
        public void AStarfixFolderGivesAProjectPerFolderOfPosFilesAndASessionPerFile()
        {
            var w = MainWindow.Instance;
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sfx-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            foreach (var f in new[] { "North/Line1.pos", "North/Line2.pos", "South/Day2/Line7.pos", "Notes/readme.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
                File.WriteAllText(Path.Combine(root, f), "12:00:00.000 500000.00 6700000.00 0.00\r\n");
            }
            // The entry checks the program feature ConnectToStarfix, which the licence table (not in the sources)
            // grants no product: the job stops there with the program's message.
            w.Do(() => GlobalSingleton.DataModel.onConnectToStarfix(root));
            Assert.Contains(w.Messages, m => m.StartsWith("Missing Program Feature") && m.Contains("ConnectToStarfix"));

            // Behind that check, what the entry then runs: a folder with no .pos files adds nothing; the survey folder
            // gives the projects and sessions.
            var connect = typeof(DataModel).GetMethod("connectToStarfix", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(w.Do(() => (bool)connect.Invoke(GlobalSingleton.DataModel, new object[] { Path.Combine(root, "Notes") })));
            Assert.Null(w.Do(() => GlobalSingleton.DataModel.getSelectable<StarfixRoot>()));
            Assert.True(w.Do(() => (bool)connect.Invoke(GlobalSingleton.DataModel, new object[] { root })));
            var tree = w.Do(() => GlobalSingleton.DataModel.getSelectable<StarfixRoot>()?.getChildren<StarfixSessionGroup>()
                .Select(p => p.GetName() + ":" + string.Join(",", p.getChildren<StarfixSession>().Select(s => s.GetName()).OrderBy(s => s)))
                .OrderBy(s => s).ToList());
            Assert.Equal(new[] { "Day2:Line7", "North:Line1,Line2" }, tree);
        }
    }
}
