/*
 * Round-trips a 3D model through DatabaseModel3D_SQL: a writer opened as newDb receives the
 * pipeline position, nodes and a material, and is finished with onDone and WaitToFinish. A second
 * instance opened as viewer on the same folder then reads everything back. Errors from either
 * instance go through the errors.Add callback, so a failed write shows up as a logged string
 * rather than an exception. Each test works in a fresh random temp folder and deletes it
 * afterwards, and one test checks that the folder-level existence check needs both the model file
 * and the point-cloud file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.BasicStructure.Models3D.Util;
using Alvetro.Common.MGeometry;
using Models3D;
using Xunit;
using static Alvetro.Common.PointCloud.DatabasePipeline;

namespace Tests.Models3D
{
    public class DatabaseModel3DTests
    {
        /// <summary>
        /// Builds a node with fixed geometry (one triangle of three points, box from 0 to 1,2,3,
        /// nine normals, UVs 0, 0.5 up to 4), so that each test only varies id, name, parent and
        /// children. ChildrenNr follows the children array, and every node links point cloud 42 to
        /// rows 3 and 5.
        /// </summary>
        private static Node3D Node(int id, string name, int parent, params int[] children) => new Node3D
        {
            InternalID = id, Name = name, Points = 3, FaceIndices = 3, ChildrenNr = children.Length,
            MinBB = new float[] { 0, 0, 0 }, MaxBB = new float[] { 1, 2, 3 },
            Normals = Enumerable.Repeat(1f, 9).ToArray(), UVs = Enumerable.Range(0, 9).Select(i => i * 0.5f).ToArray(),
            Faces = new uint[] { 0, 1, 2 }, MaterialID = 7, Children = children, ParentID = parent, Revision = 2,
            PointcloudInternalIDsAndRowsPair = new Dictionary<long, HashSet<int>> { { 42L, new HashSet<int> { 3, 5 } } },
        };

        [Fact]
        public void ModelWrittenThroughThePipeline_IsReadBackFromItsSQLiteStore()
        {
            // The model folder sits under a random subfolder, which is what the cleanup deletes,
            // so runs never share a database.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "house");
            var errors = new List<string>();
            try
            {
                var writer = new DatabaseModel3D_SQL(dir, "house", DatabaseState.newDb, out bool ok, errors.Add);
                Assert.True(ok);
                // The position given to the pipeline here comes back from LoadAbsolutePos at the
                // end of the test.
                writer.ExecutePipeline(new EVector3D(100, 200, 3), null);
                writer.AddNodes(Node(1, "root", 0, 2));
                // Node 2 names node 1 as its parent and node 1 lists 2 as its child; both links
                // are read back below.
                writer.AddNodes(Node(2, "hull", 1));
                writer.AddMaterial(new DatabaseModel3DUtilities.Material3D
                {
                    MaterialID = 7, Name = "steel", TexPath = "a.png", TexBumpPath = "", Shininess = 0.5f,
                    AmbientRGBA = new float[] { 0.1f, 0.2f, 0.3f, 1 }, DiffuseRGBA = new float[] { 0.4f, 0.5f, 0.6f, 1 },
                    SpecularRGBA = new float[] { 0.7f, 0.8f, 0.9f, 1 }, Revision = 1,
                });
                // onDone and WaitToFinish come before the finished check and before a viewer opens
                // the same files.
                writer.onDone();
                writer.WaitToFinish();
                Assert.True(writer.DatabaseFinished());

                var reader = new DatabaseModel3D_SQL(dir, "house", DatabaseState.viewer, out ok, errors.Add);
                Assert.True(ok);
                List<Node3D> nodes = reader.LoadAllNodesInfo();
                // Nodes come back in the order they were added, with array fields such as
                // children, bounding box and faces intact.
                Assert.Equal(new[] { "root", "hull" }, nodes.Select(n => n.Name));
                Assert.Equal(new[] { 2 }, nodes[0].Children);
                Assert.Equal(1, nodes[1].ParentID);
                Assert.Equal(new float[] { 1, 2, 3 }, nodes[1].MaxBB);
                Assert.Equal(new uint[] { 0, 1, 2 }, nodes[1].Faces);

                var info = reader.LoadNode3DInfo(2);
                Assert.Equal(Enumerable.Range(0, 9).Select(i => i * 0.5f), info.UVs);
                // The linked rows are sorted before comparing because they were stored in a
                // HashSet, whose order is not defined.
                Assert.Equal(new[] { 3, 5 }, reader.LoadNodeLinkedInfo(2)[42L].OrderBy(r => r));

                var material = reader.LoadMaterials().Single();
                Assert.Equal("steel", material.Name);
                Assert.Equal(new float[] { 0.4f, 0.5f, 0.6f, 1 }, material.DiffuseRGBA);
                EVector3D pos = reader.LoadAbsolutePos("house");
                Assert.Equal(new[] { 100.0, 200.0, 3.0 }, new[] { pos.x, pos.y, pos.z });
                // The reader is closed before the finally block deletes the folder.
                Assert.True(reader.CloseDatabase());
                Assert.Empty(errors);
            }
            finally { SQLiteCleanup(Path.GetDirectoryName(dir)); }
        }

        [Fact]
        public void DuplicateNodeName_RollsBackTheWholeBatchAndLogsTheError()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "m");
            var errors = new List<string>();
            try
            {
                var writer = new DatabaseModel3D_SQL(dir, "m", DatabaseState.newDb, out bool ok, errors.Add);
                writer.ExecutePipeline(new EVector3D(), null);
                writer.AddNodes(Node(1, "same", 0));
                // The second node reuses the name "same"; as the assertions show, the whole batch
                // then fails, neither node is stored, and the failure arrives as a logged string.
                writer.AddNodes(Node(2, "same", 0));
                writer.onDone();
                writer.WaitToFinish();

                var reader = new DatabaseModel3D_SQL(dir, "m", DatabaseState.viewer, out ok, errors.Add);
                Assert.Empty(reader.LoadAllNodesInfo());
                reader.CloseDatabase();
                Assert.Contains(errors, e => e.StartsWith("Failed to update nodes"));
            }
            finally { SQLiteCleanup(Path.GetDirectoryName(dir)); }
        }

        [Fact]
        public void SqlStructureExists_NeedsBothTheModelAndThePointCloudFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "site");
            Directory.CreateDirectory(dir);
            try
            {
                // An empty file with the model extension alone is not enough; adding one with the
                // point-cloud extension, both named after the folder, makes the check pass, and
                // empty files are enough for it.
                File.WriteAllText(Path.Combine(dir, "site" + DatabaseModel3D_SQL.databaseExt), "");
                Assert.False(DatabaseModel3DUtilities.SqlStructureExists(dir));
                File.WriteAllText(Path.Combine(dir, "site" + Alvetro.Common.PointCloud.DatabaseSQL.databaseExt), "");
                Assert.True(DatabaseModel3DUtilities.SqlStructureExists(dir));
            }
            finally { Directory.Delete(Path.GetDirectoryName(dir), true); }
        }

        private static void SQLiteCleanup(string dir)
        {
            // Collecting and running finalizers lets unreferenced SQLite connection objects
            // release their file handles before the delete. An IOException from a file that is
            // still held is swallowed, so cleanup never fails the test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
