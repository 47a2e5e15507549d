/*
 * Sets up a database pipeline with the sonar attribute set and streams a point file into it
 * through a ReaderHub that runs as a queued command. The constructor prepares the pipeline, wraps
 * it in a CommonLoaderParser, and builds the reader with its transform and abort handler. It then
 * registers the reader as a provider source, stores the source id on the reader and only then
 * queues it. While reading, the reader hands each batch of beams to the parser's addPoints.
 * addPoints converts the beams to meter-based records that carry intensity, quality, range and
 * angle, and adds them to the pipeline.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.GDAL;
using System;

namespace NaviModel.Pointcloud.Database.Loaders
{
    public class CommonLoader
    {
        public CommonLoader(string filepath, string pcName, DatabasePipeline pcDatabase, SourceTransform transform, progressCallback cb)
        {
            DatabasePipeline pcDatabaseLaser = null;

            // Pseudo sonar attributes
            AttributesInfo attributesInfoInput = DatabaseManager.GetSonarAttributes();
            // The pipeline is configured with the sonar attributes before any parser or reader is
            // built, and its progress reports are forwarded to the caller's callback.
            pcDatabase.ExecutePipeline(attributesInfoInput, (state, message, progress) =>
            {
                DatabaseManager.UpdateProgress(state, message, progress, cb);
            });

            CommonLoaderParser parser = new CommonLoaderParser(pcDatabase);

            // With no laser pipeline, the reader gets a null laser parser.
            CommonLoaderParser laserParser = pcDatabaseLaser != null ? new CommonLoaderParser(pcDatabaseLaser) : null;

            var reader = new ReaderHub(filepath, parser, laserParser);

            // When no transform is given, the reader falls back to the import transform that
            // converts project units to meters.
            reader.transform = transform ?? EUtil.GetImportTransformFromProjectUnitToMeter();

             // If the command is aborted, the pipelines are still told the reader has finished, so
             // jobs they started get closed.
             reader.commandAborted = new Action(() =>
             {
                 CloseStartedPointcloudJobs(pcDatabase, pcDatabaseLaser, reader);
             });

            if (pcDatabase != null)
            {
                pcDatabase.AddProviderSource(reader);
                // StoreSource returns the id of the new source, and the reader keeps it so the
                // records it delivers can be tagged with it.
                pcDatabase.StoreSource(pcName, out int srcID);
                reader.srcID_mbe = srcID;
            }
            if (pcDatabaseLaser != null)
            {
                pcDatabaseLaser.AddProviderSource(reader);
                pcDatabaseLaser.StoreSource(pcName, out int srcID);
                reader.srcID_laser = srcID;
            }

            // The reader is queued only after its source ids are set.
            GlobalSingleton.CmdManager.AddCommand(reader);
        }

        /// <summary>
        /// Each pipeline that is not null is told the same source object is done.
        /// </summary>
        public void CloseStartedPointcloudJobs(DatabasePipeline pcDatabaseMBE, DatabasePipeline pcDatabaseLaser, object sourceObj)
        {
            if (pcDatabaseMBE != null)
            {
                pcDatabaseMBE.onDone(sourceObj);
            }
            if (pcDatabaseLaser != null)
            {
                pcDatabaseLaser.onDone(sourceObj);
            }
        }

        public class CommonLoaderParser : ReaderHub.PointEater
        {
            private DatabasePipeline pcDatabase;

            public CommonLoaderParser(DatabasePipeline pcDatabase)
            {
                this.pcDatabase = pcDatabase;
            }

            public void addPoints(int nBeams,
                                  uint time,
                                  uint headid,
                                  double[] x_cm,
                                  double[] y_cm,
                                  double[] z_cm,
                                  bool[] deleted,
                                  bool[] filtered,
                                  float[] backscatter,
                                  float[] quality,
                                  float[] range_sec,
                                  float[] angle_deg,
                                  int srcID,
                                  ref ulong pointsCounter)
            {
                // An empty batch, or a cancelled pipeline, adds nothing and leaves the counter
                // unchanged.
                if (nBeams == 0 || pcDatabase.GetCancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // One buffer sized to nBeams is shared by every record in this call, and each
                // record uses its beam index b as its slot.
                var attributesBuffer = new AttributesBuffer(nBeams, pcDatabase.attributesInfo);

                pcDatabase.attributesInfo.GetAttribute(AttributesInfo.intensity, out EAttribute a_intensity);
                pcDatabase.attributesInfo.GetAttribute(AttributesInfo.quality, out EAttribute a_quality);
                pcDatabase.attributesInfo.GetAttribute(AttributesInfo.range_sec, out EAttribute a_range_sec);
                pcDatabase.attributesInfo.GetAttribute(AttributesInfo.angle_deg, out EAttribute a_angle_deg);

                for (int b = 0; b < nBeams; b++)
                {
                    // Input is in centimeters: 250 cm becomes 2.5 m. A missing array gives 0 for
                    // that axis.
                    double x_m = x_cm != null ? x_cm[b] * 0.01 : 0;
                    double y_m = y_cm != null ? y_cm[b] * 0.01 : 0;
                    double z_m = z_cm != null ? z_cm[b] * 0.01 : 0;

                    byte db_deleted = deleted != null && deleted[b] ? (byte)1 : (byte)0;
                    // A true filtered flag marks the record deleted. Otherwise the deleted flag
                    // decides: with filtered null and deleted[b] true, the record is still
                    // deleted.
                    bool isFiltered = filtered != null && filtered[b] ? 1 == 1 : db_deleted == 1;

                    var intensity = backscatter != null ? backscatter[b] : 0;
                    var q = quality != null ? quality[b] : 0;
                    var range = range_sec != null ? range_sec[b] : 0;
                    var date = angle_deg != null ? angle_deg[b] : 0;

                    var record = new DatabaseRecord(x_m, y_m, z_m, attributesBuffer, b)
                    {
                        sourceID = srcID,
                        deleted =  isFiltered
                    };

                    record.SetFloatValue(a_intensity, intensity);
                    record.SetFloatValue(a_quality, q);
                    record.SetFloatValue(a_range_sec, range);
                    record.SetFloatValue(a_angle_deg, date);

                    pcDatabase?.AddRecords(record, true);

                    // The counter is passed by ref, so it keeps a running total across calls, one
                    // per beam added.
                    pointsCounter++;
                }
            }

            public void onDone(object source = null)
            {
                pcDatabase?.onDone(source);
            }
        }
    }
}
