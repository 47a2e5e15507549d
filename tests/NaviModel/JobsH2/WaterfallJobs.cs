using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NaviModel.DeepLearning;
using NaviModel.Event;
using Newtonsoft.Json;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsH2
{
    // O68: the side-scan waterfall's automatic eventing with the NaviSuite Deep Learning server (here on 127.0.0.1).
    public class WaterfallJobs
    {
        // A dropped waterfall (JobsB2's three scans 2 m apart eastwards, 8 samples each) gets "Automatic Eventing Enabled" in
        // its properties and "Yes" to running it on the loaded data: its history is rendered into a PNG 4096 pixels wide,
        // posted to a sss_targets model, and each target the server finds above the "Medium" confidence (5) becomes a
        // waterfall event of the type "Side Scan Sonar (DeepLearning)" at its scan (20000 rows back from the newest scan are
        // the middle scan here, at E0 + 2); a target below the confidence is left out.
        [Fact]
        public void AutomaticEventingMakesAnEventOfEachConfidentTarget()
        {
            const string targets = "{\"targets\": [[{\"row\": 20000}, {\"column\": 2048}, {\"respons\": 9}], [{\"row\": 20000}, {\"column\": 1024}, {\"respons\": 3}]]}";
            using (var http = DeepLearningJobs.Sonar(targets))
            {
                int port = http.Port;
                var posts = http.Asked.Where(a => a.Method == "POST");
                W.Answer();
                // Automatic eventing takes the first model with the signature: earlier servers' connections leave first.
                Tests.JobsK.Steps.Remove("DeepLearningConnection");
                Tests.JobsO.Steps.Connect(port, "NaviSuiteDeepLearning", "Sonar server");
                W.Until(() => DM.getSelectables<DeepLearningConnection>().FirstOrDefault(c => c.Ready && c.Address.Port == port)?.GetChild("Sonar"));
                string fn = (string)typeof(Tests.JobsB2.WaterfallJobTests).GetMethod("Write", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Path.Combine(Dir(), "sss.waterfall"), 1 });
                W.Answer("Waterfall", "Yes");
                W.Drop(fn);
                var waterfall = W.Until(() => DM.getSelectables<NaviModel.Waterfall.Waterfall>().FirstOrDefault(x => x.GetChannel(0)?.FilePath == fn && x.GetChannel(0).LastHeader != null));
                Property(waterfall, "Automatic Eventing Enabled", true);
                var type = W.Until(() => DM.getSelectables<EventType>().FirstOrDefault(t => t.EModel.Name == "Side Scan Sonar (DeepLearning)"));
                var events = W.Until(() => type.getSelectables<WaterfallEvent>() is var l && l.Count > 0 ? l : null);
                Assert.StartsWith("Automatic Eventing: Run automatic eventing on already loaded data?", W.Message("Automatic Eventing"));
                Assert.Single(events);
                var at = W.Do(() => events[0].Location_m);
                Assert.Equal(Tests.JobsB2.Steps.E0 + 2, at.x, 1);
                Assert.Equal(Tests.JobsB2.Steps.N0, at.y, 1);
                var png = posts.Single(p => p.Path == "/models/sonar:sss_targets:json").Body;
                int i = Enumerable.Range(0, png.Length - 4).First(k => png[k] == 'I' && png[k + 1] == 'H' && png[k + 2] == 'D' && png[k + 3] == 'R');
                Assert.Equal(4096, (png[i + 4] << 24) | (png[i + 5] << 16) | (png[i + 6] << 8) | png[i + 7]);
            }
        }
    }
}
