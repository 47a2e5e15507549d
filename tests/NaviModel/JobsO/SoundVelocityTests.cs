using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NaviModel.SVProfiles;
using NaviModel.SVToolbox;
using System.Reflection;
using Alvetro.Utils;
using SelroNor;
using Xunit;
using static Tests.JobsO.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsO
{
    // N67. Sound velocity, in the main window behind the licence check. Its profiles come from NaviEdit's SQL Server.
    public class SoundVelocityTests
    {
        [Fact] // N67: log command "svprofilemanager" puts the SV profile manager in the project, its one source NaviEdit's current
               // database ((local)/NaviEdit when none is set); "Sound velocity profiles..." opens the profile selector, whose
               // select-all chain connects to that source: there is no SQL Server here, so the connection's error ends the job.
        public void ProfileManagerConnectsToItsNaviEditSource()
        {
            W.Command("svprofilemanager");
            var manager = W.Until(() => DM.getSelectable<NMSVProfileManager>());
            Assert.Equal("SV profile manager", W.Do(() => manager.GetLabel()));
            var raised = ContextNow(manager, "Sound velocity profiles...");
            while (raised is System.Reflection.TargetInvocationException) raised = raised.InnerException;
            Assert.IsAssignableFrom<System.Data.Common.DbException>(raised);
            Assert.Contains("NEDBAccess.GetConnection", raised.StackTrace);
        }

        [Fact] // N67: log command "svtoolbox" asks for a survey (a model of two dropped XYZ files, 8 x 8 m each, overlapping by
               // 4 m) and for its blocks (both): the toolbox joins the project and outlines each block from the model's soundings
               // (the blocks of a NaviEdit database, which this job is for, can't be read here).
        public void ToolboxOutlinesTheBlocksOfThePickedSurvey()
        {
            string d = Dir();
            double e0 = Tests.JobsB.Job.E0, n0 = Tests.JobsB.Job.N0;
            W.Dtm("svt", Tests.JobsB.Job.Xyz(Path.Combine(d, "a.xyz"), e0, n0, 8, (i, j) => 10),
                Tests.JobsB.Job.Xyz(Path.Combine(d, "b.xyz"), e0 + 4, n0, 8, (i, j) => 12));
            var toolbox = Toolbox("svt");
            var finder = (OverlapFinder)typeof(SVToolboxManagerUI).GetField("_overlapFinder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(toolbox);
            W.Until(() => finder.OverlapItemsCount == 2 ? finder : null, 120);
            Assert.Equal(new[] { "a.xyz", "b.xyz" }, finder.OverlapItemList.Select(o => o.Label).OrderBy(l => l));
            foreach (var (block, east) in new[] { ("a.xyz", e0), ("b.xyz", e0 + 4) })
            {
                var outline = finder.OverlapItemList.Single(o => o.Label == block).Outline.SelectMany(r => r).ToList();
                Assert.Equal(new[] { east, east + 8, n0, n0 + 8 }, new[] { outline.Min(v => v.x), outline.Max(v => v.x), outline.Min(v => v.y), outline.Max(v => v.y) });
            }
        }
    }
}
