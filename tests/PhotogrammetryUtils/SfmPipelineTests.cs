/*
 * Runs SfmPipeline against a fake vslam_m tool. In one test the tool writes an sfm that names an
 * absolute image path, and the test checks the pipeline's command line, the settings rewrite, the
 * collected assets and the status messages. The other test keeps the tool sleeping and checks that
 * Cancel kills it and leaves no assets. WriteSettings saves a minimal SFMParameters file with port
 * 1, a value the pipeline is expected to replace.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NaviModel.Photogrammetry;
using Newtonsoft.Json.Linq;
using PhotogrammetryUtils;
using Xunit;

namespace Tests.PhotogrammetryUtilsPart
{
    public class SfmPipelineTests
    {
        static string WriteSettings(string dir)
        {
            string yml = Path.Combine(dir, "config.yml");
            File.WriteAllText(yml, new SFMParameters { port = 1, input_data = new SFMParameters.InputDataVideo { path = "run1.mp4" } }.serializeYML());
            return yml;
        }

        [Fact]
        public void Run_EstimatesCameraPositionsAndCollectsTheSfmWithItsImages()
        {
            var platform = FakeToolPlatform.Install();
            string dir = FakeToolPlatform.NewFolder(), cache = Path.Combine(dir, "cache");
            Directory.CreateDirectory(cache);
            // The image lies outside the cache folder, so the pipeline has to copy it in.
            string image = Path.Combine(dir, "D2021-03-04T05-06-07-089.png");
            File.WriteAllText(image, "png");
            platform.Tools["vslam_m.exe"] = args =>
            {
                // H is null, so this sfm has no H_0_n0, and its only view names the image by its
                // absolute path.
                FakeToolPlatform.WriteSfm(Path.Combine(cache, "data.sfm"), null, image);
                return "exit 0";
            };
            string yml = WriteSettings(dir);
            var messages = new List<string>();

            var pipeline = new SfmPipeline(new List<string> { yml }, cache, (f, m) => messages.Add(m));
            pipeline.Start();
            // Wait blocks until the worker is done, so the assertions below see the final state.
            pipeline.Wait();

            Assert.True(pipeline.IsFinished());
            Assert.Equal("vslam_m.exe -v debug --stderrthreshold=2 -O \"" + cache + "\" -I \"" + yml + "\"", platform.Calls.Single());
            // The port written as 1 has been rewritten in the settings file by the pipeline.
            Assert.NotEqual(1, SFMParameters.fromFile(yml).port);
            // Assets map a name to a path relative to the cache: the sfm under the key
            // SparseReconstruction, and each image under its own file name.
            Assert.Equal(new Dictionary<string, string> { ["SparseReconstruction"] = "data.sfm", ["D2021-03-04T05-06-07-089.png"] = "D2021-03-04T05-06-07-089.png" }, pipeline.getAssets());
            // the image now lies beside the sfm, which names it relatively and keeps its other entries
            Assert.True(File.Exists(Path.Combine(cache, "D2021-03-04T05-06-07-089.png")));
            var saved = JObject.Parse(File.ReadAllText(Path.Combine(cache, "data.sfm")));
            Assert.Equal("D2021-03-04T05-06-07-089.png", (string)saved["views"][0]["path"]);
            Assert.Equal("0", (string)saved["poses"][0]["pose"]["locked"]);
            // Distinct is used because the callback may report the same message more than once.
            Assert.Equal(new[] { "Started", "Estimating camera positions" }, messages.Distinct());
            Assert.Equal("Estimating camera positions", pipeline.GetStatus());
        }

        [Fact]
        public void Cancel_KillsTheRunningToolAndLeavesNoAssets()
        {
            var platform = FakeToolPlatform.Install();
            string dir = FakeToolPlatform.NewFolder();
            // sleep 30 keeps the process alive, so Cancel finds it still running.
            platform.Tools["vslam_m.exe"] = args => "sleep 30";
            var pipeline = new SfmPipeline(new List<string> { WriteSettings(dir) }, dir, null);
            pipeline.Start();
            while (!platform.Calls.Any()) System.Threading.Thread.Sleep(10);

            pipeline.Cancel();

            // No wait is needed here, because Cancel returns only after the pipeline has finished.
            Assert.True(pipeline.IsFinished());
            Assert.Empty(pipeline.getAssets());
            Assert.Contains("SLAM process not properly ended", platform.Log);
        }
    }
}
