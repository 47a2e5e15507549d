/*
 * Drives the two meshing jobs through FakeToolPlatform. Each test registers only the tools whose
 * output files the job reads next and leaves the rest to exit 0. It then runs execute and checks
 * the recorded tool order, the argument details and the files written under the cache folder.
 * Write stands in for any tool output with a one-vertex OBJ body, so the model checks can see what
 * the job puts in front of it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PhotogrammetryUtils;
using PhotogrammetryUtils.NodeAliceVision;
using Xunit;

namespace Tests.PhotogrammetryUtilsPart
{
    public class MeshingTests
    {
        /// <summary>
        /// A row-major 4x4 with identity rotation and translation 10, 20, 30; each of its four rows
        /// becomes one #EIVAt line in the expected header.
        /// </summary>
        static readonly double[] H = { 1, 0, 0, 10, 0, 1, 0, 20, 0, 0, 1, 30, 0, 0, 0, 1 };

        /// <summary>
        /// The sfm lies in dir, names its images img1.png to imgN.png and carries H as H_0_n0.
        /// </summary>
        static string Sfm(string dir, int images)
        {
            string sfm = Path.Combine(dir, "data.sfm");
            FakeToolPlatform.WriteSfm(sfm, H, Enumerable.Range(1, images).Select(i => "img" + i + ".png").ToArray());
            return sfm;
        }

        /// <summary>
        /// Creates the parent folder first, since the tools' subfolders under the cache don't exist
        /// yet.
        /// </summary>
        static void Write(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "v 1 2 3\n");
        }

        [Fact]
        public void DefaultGraph_RunsTheDenseStepsInOrderAndGivesTheTexturedModelItsTransform()
        {
            var platform = FakeToolPlatform.Install();
            string dir = FakeToolPlatform.NewFolder(), cache = Path.Combine(dir, "dense");
            platform.Tools["aliceVision_prepareDenseScene.exe"] = a =>
            {
                // Seven .exr files, one per image, matching the seven views in the sfm.
                foreach (var i in Enumerable.Range(1, 7)) Write(Path.Combine(cache, "PrepareDenseScene", i + ".exr"));
                return "exit 0";
            };
            platform.Tools["aliceVision_meshing.exe"] = a => { Write(Path.Combine(cache, "Meshing", "mesh.obj")); return "exit 0"; };
            platform.Tools["aliceVision_texturing.exe"] = a => { Write(Path.Combine(cache, "Texturing", "texturedMesh.obj")); return "exit 0"; };
            var graph = new DefaultMeshroomGraph(Sfm(dir, 7), cache, "model.obj");
            // Zero asks the graph for its default camera count, which is checked below as 4.
            graph.nodeDepthMapEstimation.sgmMaxCams = 0;

            // Passes a no-op progress callback; the call returns true here because every tool
            // exits with 0.
            Assert.True(graph.execute((f, m) => { }, CancellationToken.None));

            // Each Calls entry begins with the tool name, so splitting on spaces and taking the
            // first part keeps just that name.
            var tools = platform.Calls.Select(c => c.Split(' ')[0]).ToList();
            Assert.Equal(new[] { "aliceVision_prepareDenseScene.exe", "aliceVision_depthMapEstimation.exe", "aliceVision_depthMapEstimation.exe",
                "aliceVision_depthMapFiltering.exe", "aliceVision_meshing.exe", "aliceVision_meshFiltering.exe", "aliceVision_texturing.exe" }, tools);
            // a zero setting is replaced by its default; the 7 images are split in two ranges of 4
            var depth = platform.Calls.Where(c => c.StartsWith("aliceVision_depthMapEstimation")).OrderBy(c => c).ToList();
            // The trailing space makes sure 4 is the whole value and not the start of a larger
            // number.
            Assert.All(depth, c => Assert.Contains("--sgmMaxTCams 4 ", c));
            Assert.EndsWith("--rangeStart 1 --rangeSize 4", depth[0]);
            Assert.EndsWith("--rangeStart 5 --rangeSize 4", depth[1]);
            // the meshed and the textured model carry H_0_n0 as the OBJ reader's transformation rows
            Assert.Equal(7, graph.numImages);
            // The textured result is expected in Texturing under the name given to the
            // constructor, not as texturedMesh.obj.
            string model = File.ReadAllText(Path.Combine(cache, "Texturing", "model.obj"));
            Assert.StartsWith("#EIVAt 1 0 0 10\n#EIVAt 0 1 0 20\n#EIVAt 0 0 1 30\n#EIVAt 0 0 0 1\nv 1 2 3", model);
            // The untextured mesh gets the same header written into its own file.
            Assert.StartsWith("#EIVAt 1 0 0 10\n", File.ReadAllText(Path.Combine(cache, "Meshing", "mesh.obj")));
            Assert.Contains("DefaultMeshroomGraph has finished", platform.Log);
        }

        [Fact]
        public void DefaultGraph_StopsAtTheFirstFailingStep()
        {
            var platform = FakeToolPlatform.Install();
            string dir = FakeToolPlatform.NewFolder();
            // Failing the first step with exit 1 must keep every later tool from being started.
            platform.Tools["aliceVision_prepareDenseScene.exe"] = a => "exit 1";
            var graph = new DefaultMeshroomGraph(Sfm(dir, 2), Path.Combine(dir, "dense"), "model.obj");

            // A null callback is accepted on this path.
            Assert.False(graph.execute(null, CancellationToken.None));

            Assert.Single(platform.Calls);
            Assert.Contains("DefaultMeshroomGraph has failed", platform.Log);
        }

        [Fact]
        public void PoissonMeshingTexturing_TexturesThePoissonMesh()
        {
            var platform = FakeToolPlatform.Install();
            string dir = FakeToolPlatform.NewFolder(), cache = Path.Combine(dir, "poisson");
            platform.Tools["Poisson.exe"] = a => { Write(Path.Combine(cache, "Meshing", "mesh.obj")); return "exit 0"; };
            platform.Tools["aliceVision_texturing.exe"] = a => { Write(Path.Combine(cache, "Texturing", "texturedMesh.obj")); return "exit 0"; };
            // Uses a single image; the points.ply path is only passed through, because the fake
            // Poisson tool ignores its input.
            var job = new PossionMeshingTexturing(Sfm(dir, 1), cache, Path.Combine(dir, "points.ply"), "model.obj");

            Assert.True(job.execute((f, m) => { }, CancellationToken.None));

            Assert.Equal(new[] { "Poisson.exe", "aliceVision_texturing.exe" }, platform.Calls.Select(c => c.Split(' ')[0]));
            // The Poisson call carries depth 8 although the test sets none.
            Assert.Contains(" -d 8", platform.Calls[0]);
            // Texturing reads the mesh that Poisson wrote, quoted and with a path built using
            // backslashes.
            Assert.Contains("--inputMesh \"" + cache + "\\Meshing\\mesh.obj\"", platform.Calls[1]);
            Assert.True(File.Exists(job.texturedModel));
        }
    }
}
