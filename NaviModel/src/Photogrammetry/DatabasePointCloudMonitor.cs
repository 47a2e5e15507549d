/*
 * Writes batches of SLAM landmarks into a point-cloud database pipeline. Each batch arrives as
 * flat xyz and rgb arrays and is turned into one database record per point, carrying color, a
 * fixed intensity and the batch id. Batches that arrive while isCreatingDB is set are held in a
 * queue and written, in order, before the next batch added after it clears. Loop updates feed the
 * same path, and a world transform can be applied once the cloud is ready.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.PointCloud;
using IDL.ALVETRO.VSLAM;
using NaviModel.Pointcloud.Database;
using Application = System.Windows.Forms.Application;

namespace NaviModel.Photogrammetry;

public partial class DatabasePointCloudMonitor : ILandmarkDatabase, IDisposable {
    public CancellationTokenSource cancelToken;
    public DatabasePipeline pcDatabase;
    public SlamDB pc;
    private readonly ISLAMLogger logger;
    private readonly SlamDBUtility slamDBUtility;
    private int sourceID;
    private bool isCreatingDB;
    private TF H_0_world;

    /// <summary>
    /// Deletes every file directly in the folder whose full path contains pointcloudDbName as a
    /// substring, so unrelated files sharing that text go too; a failed deletion prints a message
    /// and the rest continue.
    /// </summary>
    public static void CheckIfAlreadyExistsAndDelete(string pointcloudTestFolder, string pointcloudDbName) {
        if (!Directory.Exists(pointcloudTestFolder))
            return;
        var enumerateFiles = Directory.EnumerateFiles(pointcloudTestFolder);
        if (enumerateFiles == null)
            return;
        foreach (var path in enumerateFiles)
            try {
                if (path.Contains(pointcloudDbName))
                    File.Delete(path);
            }
            catch {
                Console.WriteLine($"Error trying to delete {Path.Combine(pointcloudTestFolder, pointcloudDbName)}");
            }
    }

    public void OnDone() {
        if (pcDatabase == null)
            return;
        pcDatabase?.onDone(this);
    }

    /// <summary>
    /// Holds batches, with their ids, in arrival order while isCreatingDB is set.
    /// </summary>
    private readonly Queue<KeyValuePair<ColoredPoints_t, ulong>>
        pointsAddedBeforeCreationQueue = new();

    public DatabasePointCloudMonitor(string name, int lcNumber = 0, ISLAMLogger logger = null) {
        this.logger = logger;
        slamDBUtility = new SlamDBUtility(new GlobalSingletonWrapper(), logger);
        CreateNewDatabase(name, lcNumber);
        H_0_world = new TF();
    }

    public EBoundingBox GetBoundingBox() => pc.GetBoundingBox();

    /// <summary>
    /// Five attributes: red, green and blue as bytes, intensity as double and id as int; DoAdd
    /// looks them up by these same names.
    /// </summary>
    private AttributesInfo GetAttributesInfo() =>
        new(new List<EAttribute> {
            new EAttributeByte(AttributesInfo.red),
            new EAttributeByte(AttributesInfo.green),
            new EAttributeByte(AttributesInfo.blue),
            new EAttributeDouble(AttributesInfo.intensity),
            new EAttributeInt("id")
        });

    public void Add(ColoredPoints_t landmarks, ulong id) {
        // With no pipeline the batch is dropped, not queued.
        if (pcDatabase == null)
            return;

        //if we are creating a DB write the landmarks to be added as soon as it's created
        if (isCreatingDB) {
            logger?.LogMessage("Adding to a DB that is still being created");
            pointsAddedBeforeCreationQueue.Enqueue(new KeyValuePair<ColoredPoints_t, ulong>(landmarks, id));
            return;
        }

        // Queued batches are written before the new one so records reach the database in arrival
        // order.
        while (pointsAddedBeforeCreationQueue.Count > 0) {
            var pair = pointsAddedBeforeCreationQueue.Dequeue();
            DoAdd(pair.Key, pair.Value);
        }

        DoAdd(landmarks, id);
    }

    private void DoAdd(ColoredPoints_t landmarks, ulong id) {
        // One buffer sized to the point count is shared by every record of this batch.
        var records = new AttributesBuffer(landmarks.num_points(), pcDatabase.attributesInfo);
        pcDatabase.attributesInfo.GetAttribute(AttributesInfo.red, out var redAttribute);
        pcDatabase.attributesInfo.GetAttribute(AttributesInfo.green, out var greenAttribute);
        pcDatabase.attributesInfo.GetAttribute(AttributesInfo.blue, out var blueAttribute);
        pcDatabase.attributesInfo.GetAttribute(AttributesInfo.intensity, out var intensityAttribute);
        pcDatabase.attributesInfo.GetAttribute("id", out var idAttribute);
        //get vectors from ColoredPoints_t
        var xyz = landmarks.points_xyz().ToArrayCopy();
        var color = landmarks.colors_rgb().ToArrayCopy();
        var idIn3D = 0;
        // Example: xyz [1,2,3,4,5,6] gives records (1,2,-3) at index 0 and (4,5,-6) at index 1,
        // colored from color[0..2] and color[3..5], so the color array must be at least as long as
        // xyz.
        for (var i = 0; i < xyz.Length; i += 3) {
            var tX = xyz[i];
            var tY = xyz[i + 1];
            var tZ = -xyz[i + 2];
            // idIn3D restarts at 0 for each batch, while the batch id goes into the id attribute.
            var dbRecord = new DatabaseRecord(tX, tY, tZ, records, idIn3D++) { sourceID = sourceID };
            dbRecord.SetByteValue(redAttribute, color[i]);
            dbRecord.SetByteValue(greenAttribute, color[i + 1]);
            dbRecord.SetByteValue(blueAttribute, color[i + 2]);
            // Every point gets an intensity of 1.
            dbRecord.SetDoubleValue(intensityAttribute, 1);
            dbRecord.SetDoubleValue(idAttribute, id);
            pcDatabase.AddRecords(dbRecord, false);
        }
    }

    /// <summary>
    /// The update's new landmarks are added under the update's id, through the same buffering as
    /// Add.
    /// </summary>
    public void Update(LoopUpdate loopUpdate) {
        var id = loopUpdate.id();
        Add(loopUpdate.new_landmarks(), id);
    }

    public void AddDrawingOffset(TF H_0_world) {
        // Blocks the calling thread, polling every second, until the cloud's color-mode attributes
        // and root exist; the parameter shadows the field, which stays unchanged.
        while (pc.ColorMode.AttributesInfo == null || pc.root == null)
            Thread.Sleep(1000);
        pc.SetWorldTransformation(H_0_world);
    }

    /// <summary>
    /// Does nothing when pc is null; pcDatabase is not touched here.
    /// </summary>
    public void Dispose() => pc?.BeforeDeleteSelectable();
}
