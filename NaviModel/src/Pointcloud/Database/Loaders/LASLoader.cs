/*
 * Imports a LAS or LAZ point cloud file into a point cloud database pipeline, doing the whole
 * import inside the constructor. It first reads the header and variable length records through
 * laszip and builds the attribute layout for the point data format, with any extra-bytes
 * attributes appended. It then registers itself and a source name with the pipeline and streams
 * the points. Points are read in two passes, first every overviewStep-th point and then the rest.
 * Each pass fills an 800-point buffer: coordinates go through the SourceTransform and attribute
 * values are written by per-attribute handler delegates before records go to the pipeline. The
 * handler list must stay in layout order, since each handler writes its value by position.
 */
using Alvetro.Common.PointCloud;
using Alvetro.Utils;
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Collections.Generic;
using laszip.net;
using System.Linq;
using Alvetro.Common.BasicStructure;
using System.Threading;
using System.IO;
using System.Data;

namespace NaviModel.Pointcloud.Database.Loaders {
    /// <summary>
    /// All calculations are done in local coordinates 
    /// </summary>
    public class LASLoader {
        private DatabasePipeline pcDatabase;
        private string filepath = "";
        private AttributesInfo attributesInfo;
        /// <summary>
        /// Source id assigned by StoreSource in the constructor; it must be set before any record
        /// is built, since every DatabaseRecord is tagged with it.
        /// </summary>
        private int srcID;
        /// <summary>
        /// Converts laszip coordinates to the stored units; when null is passed, it falls back to
        /// the project-unit-to-meter import transform.
        /// </summary>
        private SourceTransform transform;
        /// <summary>
        /// Taken from the pipeline. Both parsing passes stop at the next point once cancellation is
        /// requested, and the partly filled buffer is still flushed.
        /// </summary>
        private CancellationTokenSource cancelToken;

        /// <summary>
        /// Handler delegates, one per standard attribute, built by CreateAttributeHandlers. Each
        /// takes the current laszip point, that point's attribute row and a slot index, writes the
        /// value into the slot as a double and widens the attribute's running min and max.
        /// </summary>
        private Action<laszip_point, double[], int> red;
        private Action<laszip_point, double[], int> green;
        private Action<laszip_point, double[], int> blue;
        private Action<laszip_point, double[], int> intensity;
        private Action<laszip_point, double[], int> returnNumber;
        private Action<laszip_point, double[], int> numberOfReturns;
        private Action<laszip_point, double[], int> scanAngleRank;
        private Action<laszip_point, double[], int> scanAngle;
        private Action<laszip_point, double[], int> userData;
        private Action<laszip_point, double[], int> classification;
        private Action<laszip_point, double[], int> pointSourceId;
        private Action<laszip_point, double[], int> gpsTime;
        private Action<laszip_point, double[], int> classificationFlags;
        /// <summary>
        /// Reused while each extra-bytes handler is built; every new delegate is added to the
        /// handler list at once, so overwriting this field later does not change handlers already
        /// in the list.
        /// </summary>
        private Action<laszip_point, double[], int> handleAttribute;
        /// <summary>
        /// Maps each extra-bytes attribute to the type declared in the file. ParseExtraAttributes
        /// fills it, and CreateAttributeHandlers reads it to decode and step over each field. It is
        /// keyed by attribute instance, so the lookup needs the same objects that AttributesInfo
        /// lists.
        /// </summary>
        private Dictionary<EAttribute, DbType> extraBytesTypes = new Dictionary<EAttribute, DbType>();

        /// <summary>
        /// Runs the entire import synchronously. The order matters: the attribute layout must exist
        /// before the pipeline is started with it, and StoreSource must assign srcID before
        /// TraversePointRecords builds records.
        /// </summary>
        public LASLoader(string filepath, string pcName, DatabasePipeline pcDatabase, SourceTransform transform, progressCallback cb) {

            // Set transform, sets to meter if not specified
            this.transform = transform ?? EUtil.GetImportTransformFromProjectUnitToMeter();
            this.filepath = filepath;
            this.pcDatabase = pcDatabase;
            // The token belongs to the pipeline, so cancelling the pipeline also stops this
            // loader's parsing loops.
            this.cancelToken = pcDatabase.GetCancellationToken;

            // Read the header components of the file
            var lasResults = AssignResults(filepath);

            // Create attribute info
            attributesInfo = GetAttributesInfo(lasResults);

            // Setup database pipeline for DB operations.
            pcDatabase.ExecutePipeline(attributesInfo, (state, message, progress) => DatabaseManager.UpdateProgress(state, message, progress, cb));
            
            // This module is the provider of records.
            pcDatabase.AddProviderSource(this);

            // Set name of provider in DB
            pcDatabase.StoreSource(pcName, out srcID);

            // Traverse LAS data by reading points one by one
            TraversePointRecords(lasResults);
        }

        /// <summary>
        /// Seek the points from the file based on where the point data offset is.
        /// </summary>
        /// <param name="lasResults"></param>
        private void TraversePointRecords(LASHeaderResults lasResults) {

            // The attribute info is null when the point format is not supported.
            if (attributesInfo == null) {
                // Shows the error through the UI dispatcher. The method then returns before any
                // reader is opened and before onDone is called.
                GlobalSingleton.MF_BeginInvoke(() => {
                    EMessageBox.ShowError("Failed to load LAS file: " + filepath + " because its point format version is not currently supported.\nTry convert to a point format from 0-10", "LAS reading failed");
                });
                return;
            }

            ulong numPoints = lasResults.numPoints;
            laszip_dll laszip = new laszip_dll();

            // Built only after attributesInfo is known, because each handler captures attributes
            // looked up from it.
            List<Action<laszip_point, double[], int>> attributeHandlers = CreateAttributeHandlers(lasResults.pointDataFormat);

            bool isCompressed = false;
            // A fresh reader is opened here; the header was read through a separate laszip_dll
            // instance.
            laszip.laszip_open_reader(filepath, out isCompressed);
            // The overview pass runs first, so a sparse subset reaches the pipeline before the
            // dense remainder. Example with overviewStep 4 and 10 points: the first pass stores
            // points 0, 4 and 8, and the second stores 1, 2, 3, 5, 6, 7 and 9.
            ParsePoints(laszip, numPoints, attributeHandlers, true);
            ParsePoints(laszip, numPoints, attributeHandlers, false);

            // Tells the pipeline this provider has finished. It is reached after cancellation too,
            // because the passes only break out of their loops.
            pcDatabase.onDone(this);
            laszip.laszip_close_reader();
            laszip.laszip_clean();
        }

        /// <summary>
        /// Reads every point of the file from the start and stores only those belonging to the
        /// selected pass. Each stored point is transformed straight into the buffer's coordinate
        /// arrays at Counter, and the handlers fill its attribute row. The buffer is flushed to the
        /// database every Capacity points and once more at the end.
        /// </summary>
        private void ParsePoints(laszip_dll laszip, ulong numPoints, List<Action<laszip_point, double[], int>> attributeHandlers, bool parseOverview) {
            ulong overviewStep = DatabaseManager.overviewStep;
            uint firstPointOffset = 0;
            var point = new double[3];

            // Each pass rewinds to point 0, so the whole file is decoded once per pass.
            laszip.laszip_seek_point(firstPointOffset);

            // Create both point and attribute buffers.
            LoaderPointsBuffer pb = new LoaderPointsBuffer(800, attributesInfo.Attributes_Excl_XYZ.Count);

            for (ulong i = 0; i < numPoints; i++) {
                if (cancelToken.IsCancellationRequested) {
                    break;
                }

                // Skip the points that belong to the other pass.
                if (parseOverview ? (i % overviewStep != 0) : (i == 0 || i % overviewStep == 0)) {
                    // Skipped points must still be read, because the reader advances one point per
                    // read call; without this read, the next stored point would be the wrong one.
                    laszip.laszip_read_point();
                    continue;
                }
             
                // Process data for each point
                laszip.laszip_read_point();
                // Fills point with the coordinates of the point just read, already scaled and
                // offset by laszip from the stored integers.
                laszip.laszip_get_coordinates(point);

                // Point must be converted from local to global
                transform.transform2m(point[0], point[1], point[2], out pb.XArray[pb.Counter], out pb.YArray[pb.Counter], out pb.ZArray[pb.Counter]);

                // Handle all the attributes
                int attributeOffset = 0;
                // attributeOffset grows by one per handler, so handler k writes slot k of the row.
                // AddRecordsInBuffer reads slot j as Attributes_Excl_XYZ[j], which is why the
                // handler order must match that list.
                foreach (var handleAttribute in attributeHandlers) {
                    handleAttribute(laszip.point, pb.AttributesArray[pb.Counter], attributeOffset++);
                }

                // Increment number of points in buffer
                pb.Counter++;

                // When buffer is full, write to DB.
                if (pb.Counter >= pb.Capacity) {
                    // The buffered points are copied into records before Counter is reset, since
                    // the next points overwrite the same arrays.
                    AddRecordsInBuffer(pb);

                    // Reset counter in buffer before filling up again.
                    pb.Counter = 0;
                }
            }

            // Flushes the remainder. For example, 3000 stored points with capacity 800 give three
            // full flushes and a final one of 600.
            if (pb.Counter > 0) {
                AddRecordsInBuffer(pb);
            }
        }
        
        /// <summary>
        /// Turns the first Counter buffered points into DatabaseRecords. A fresh AttributesBuffer
        /// sized to Counter holds the attribute values, and each record refers to its own index i
        /// in it. SetValueAsDouble then copies the row values in layout order before the record is
        /// handed to the pipeline.
        /// </summary>
        private void AddRecordsInBuffer(LoaderPointsBuffer pb) {

            AttributesBuffer attributesBuffer = new AttributesBuffer(pb.Counter, attributesInfo);

            for (int i = 0; i < pb.Counter; i++) {
                var record = new DatabaseRecord(pb.XArray[i], pb.YArray[i], pb.ZArray[i], attributesBuffer, i) {
                            sourceID = srcID
                        };

                // Copy computed attributes based from the block
                for (int j = 0; j < attributesInfo.Attributes_Excl_XYZ.Count; j++) {
                    attributesInfo.Attributes_Excl_XYZ[j].SetValueAsDouble(record, pb.AttributesArray[i][j]);
                }

                pcDatabase.AddRecords(record, true);
            }
        }

        /// <summary>
        /// Mutable holder for the running min and max while GetMinMaxManually scans the points.
        /// </summary>
        private class Vector {
            public double x, y, z;
            public Vector(double x, double y, double z) {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }

        /// <summary>
        /// Header values collected by AssignResults. A default instance, with zero points and no
        /// VLR list, comes back when the reader cannot be opened or has no header.
        /// </summary>
        public struct LASHeaderResults {
            public EVector3 min;
            public EVector3 max;
            public EVector3 scale;
            public EVector3 offset;
            public List<VLR> vlrs;
            public ulong fileSize;
            public ulong numPoints;
            public byte pointDataFormat;
            public ushort bytesPerPoint;
            /// <summary>
            /// Kept from the header, but point reading seeks by point index rather than by this
            /// byte offset.
            /// </summary>
            public uint firstPointOffset;
        }

        /// <summary>
        /// Copy of one variable length record; AssignResults fills only recordID,
        /// recordLengthAfterHeader and data.
        /// </summary>
        public struct VLR {
            public char[] userID;
            public ushort recordID;
            public ushort recordLengthAfterHeader;
            public char[] description;
            public byte[] data;
        }

        /// <summary>
        /// Opens the file with its own laszip reader only to read the header and VLRs. It takes the
        /// bounding box from the header unless both corners are zero, in which case every point is
        /// scanned to find it.
        /// </summary>
        private LASHeaderResults AssignResults(string filepath) {
            LASHeaderResults results = new LASHeaderResults();
            laszip_dll laszip = new laszip_dll();

            bool isCompressed = false;
            int res = laszip.laszip_open_reader(filepath, out isCompressed);
            if (CheckError(laszip, res)) return default;

            // Read header
            var header = laszip.header;
            if (header == null) return default;

            // Read header
            results.numPoints = Math.Max(header.number_of_point_records, header.extended_number_of_point_records);
            // numPoints above takes the larger of the legacy and extended counts, since a LAS 1.4
            // file may leave the legacy 32-bit count at zero and store its count only in the
            // extended field.
            results.bytesPerPoint = header.point_data_record_length;
            results.scale = new EVector3(header.x_scale_factor, header.y_scale_factor, header.z_scale_factor);
            results.offset = new EVector3(header.x_offset, header.y_offset, header.z_offset);
            results.pointDataFormat = header.point_data_format;
            // The file size comes from the file system, not from the header.
            results.fileSize = (ulong)new FileInfo(filepath).Length;
            results.firstPointOffset = header.offset_to_point_data;

            // Read variable length records
            int count_vlr = (int)header.number_of_variable_length_records;
            // Only records that have data are copied, so the list can hold fewer than count_vlr
            // entries.
            results.vlrs = new List<VLR>(count_vlr);
            if (header.vlrs != null) {
                for (int i = 0; i < count_vlr; i++) {
                    laszip_vlr blaszip_vlr = header.vlrs[i];

                    if (blaszip_vlr != null && blaszip_vlr.data != null) {
                        VLR vlr = new VLR();
                        vlr.recordID = blaszip_vlr.record_id;
                        vlr.recordLengthAfterHeader = blaszip_vlr.record_length_after_header;
                        // The copy is sized from the record length in the header, and the whole
                        // data array is copied into it from index 0.
                        vlr.data = new byte[vlr.recordLengthAfterHeader];
                        blaszip_vlr.data.CopyTo(vlr.data, 0);
                        results.vlrs.Add(vlr);
                    }
                }
            }

            // Read bounding box
            var min = new EVector3(header.min_x, header.min_y, header.min_z);
            var max = new EVector3(header.max_x, header.max_y, header.max_z);

            // Read actual bounding box
            var tmpMin = new Vector(double.MaxValue, double.MaxValue, double.MaxValue);
            var tmpMax = new Vector(double.MinValue, double.MinValue, double.MinValue);

            // If min and max bounding box is wrong, we need to traverse the las file manually
            if (min.IsZero() && max.IsZero()) {
                // Both corners at zero is taken as a header without a bounding box, so the box is
                // found from the points themselves.
                GetMinMaxManually(filepath, tmpMin, tmpMax, results.numPoints, results.firstPointOffset);
                results.min = new EVector3(tmpMin.x, tmpMin.y, tmpMin.z);
                results.max = new EVector3(tmpMax.x, tmpMax.y, tmpMax.z);
            }
            else {
                results.min = new EVector3(header.min_x, header.min_y, header.min_z);
                results.max = new EVector3(header.max_x, header.max_y, header.max_z);
            }

            return results;
        }

        /// <summary>
        /// When res is non-zero, laszip's way of reporting failure, the method logs the laszip
        /// error message under the file's name and returns true.
        /// </summary>
        private bool CheckError(laszip_dll laszip, int res) {
            // Check whether there occured an error
            if (res != 0) {
                string errorMessage = laszip.laszip_get_error();
                var pcName = Path.GetFileNameWithoutExtension(filepath);
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError("ERROR: " + pcName + ": laszip error = " + errorMessage + "."));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans every point once with a separate reader and widens tmpMin and tmpMax in place, so
        /// the caller reads the box from the objects it passed in. The box is in the coordinates
        /// laszip returns, before any SourceTransform is applied.
        /// </summary>
        private void GetMinMaxManually(string filepath, Vector tmpMin, Vector tmpMax, ulong numPoints, uint firstPointOffset) {
            var laszip = new laszip_dll();

            var isCompressed = false;
            var res = laszip.laszip_open_reader(filepath, out isCompressed);

            // The reader seeks by point index, so start at the first point.
            laszip.laszip_seek_point(0);

            var point = new double[3];

            for (ulong i = 0; i < numPoints; i++) {
                // Process data for each point
                laszip.laszip_read_point();
                laszip.laszip_get_coordinates(point);

                double x = point[0];
                double y = point[1];
                double z = point[2];

                // Example: points with x = 5, 2 and 9 leave tmpMin.x at 2 and tmpMax.x at 9.
                if (x < tmpMin.x) tmpMin.x = x;
                if (x > tmpMax.x) tmpMax.x = x;
                if (y < tmpMin.y) tmpMin.y = y;
                if (y > tmpMax.y) tmpMax.y = y;
                if (z < tmpMin.z) tmpMin.z = z;
                if (z > tmpMax.z) tmpMax.z = z;
            }

            laszip.laszip_close_reader();
            laszip.laszip_clean();
        }

        /// <summary>
        /// Returns null when the point data format is not handled, which TraversePointRecords
        /// treats as an unsupported file.
        /// </summary>
        public AttributesInfo GetAttributesInfo(LASHeaderResults results) {
            var outputAttributes = ComputeOutputAttributes(results);
            if (outputAttributes == null) {
                return null;
            }
            return new AttributesInfo(outputAttributes);
        }

        /// <summary>
        /// Builds the attribute list for the header's point data format and appends any extra-bytes
        /// attributes after the standard ones. Formats 0 to 5 carry the scan angle rank byte, while
        /// formats 6 to 10 carry classification flags and the wider scan angle instead. Any other
        /// format is logged and yields null.
        /// </summary>
        public List<EAttribute> ComputeOutputAttributes(LASHeaderResults results) {
            List<EAttribute> outputAttributes = new List<EAttribute>();

            byte pointDataFormat = results.pointDataFormat;

            // New attribute objects are created on every call, so each returned list has its own
            // min and max state.
            var attributeIntensity = new EAttributeInt("intensity");
            var attributeReturns = new EAttributeByte("returns");
            var attributeReturnNumber = new EAttributeByte("return number");
            var attributeNumberOfReturns = new EAttributeByte("number of returns");
            var attributeClassification = new EAttributeByte("classification");
            var attributeScanAngleRank = new EAttributeByte("scan angle rank");
            var attributeUserData = new EAttributeByte("user data");
            var attributePointSourdceId = new EAttributeInt("point source id");
            var attributeGpsTime = new EAttributeDouble("gps-time");
            var attributeR = new EAttributeInt("red");
            var attributeG = new EAttributeInt("green");
            var attributeB = new EAttributeInt("blue");
            var attributeWavePacketDescriptorIndex = new EAttributeByte("wave packet descriptor index");
            var attributeByteOffsetToWaveformData = new EAttributeDouble("byte offset to waveform data");
            var attributeWaveformPacketSizeInBytes = new EAttributeInt("waveform packet size");
            var attributeRetunPointWaveformLocation = new EAttributeInt("return point waveform location");
            var attributeWaveformParameters = new EAttributeFloat("xyz(t)");
            var attributeClassificationFlags = new EAttributeByte("classification flags");
            var attributeScanAngle = new EAttributeInt("scan angle");

            // The capacity passed to each list equals its count of standard attributes.
            // CreateAttributeHandlers relies on these counts, plus three for x, y and z, to find
            // where extras begin.
            if (pointDataFormat == 0) {
                outputAttributes = new List<EAttribute>(7) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId
                };
            }
            else if (pointDataFormat == 1) {
                outputAttributes = new List<EAttribute>(8) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId, attributeGpsTime
                };
            }
            else if (pointDataFormat == 2) {
                outputAttributes = new List<EAttribute>(10) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId, attributeR, attributeG, attributeB
                };
            }
            else if (pointDataFormat == 3) {
                outputAttributes = new List<EAttribute>(11) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId, attributeGpsTime, attributeR, attributeG, attributeB
                };
            }
            else if (pointDataFormat == 4) {
                // Waveform fields of formats 4 and 5 are listed so they keep their slots; their
                // handlers later store 0 for each point.
                outputAttributes = new List<EAttribute>(13) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId, attributeGpsTime, attributeWavePacketDescriptorIndex, attributeByteOffsetToWaveformData, attributeWaveformPacketSizeInBytes, attributeRetunPointWaveformLocation, attributeWaveformParameters
                };
            }
            else if (pointDataFormat == 5) {
                outputAttributes = new List<EAttribute>(16) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassification, attributeScanAngleRank, attributeUserData, attributePointSourdceId, attributeGpsTime, attributeR, attributeG, attributeB, attributeWavePacketDescriptorIndex, attributeByteOffsetToWaveformData, attributeWaveformPacketSizeInBytes, attributeRetunPointWaveformLocation, attributeWaveformParameters
                };
            }
            else if (pointDataFormat == 6) {
                outputAttributes = new List<EAttribute>(9) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassificationFlags, attributeClassification, attributeUserData, attributeScanAngle, attributePointSourdceId, attributeGpsTime
                };
            }
            else if (pointDataFormat == 7) {
                outputAttributes = new List<EAttribute>(12) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassificationFlags, attributeClassification, attributeUserData, attributeScanAngle, attributePointSourdceId, attributeGpsTime, attributeR, attributeG, attributeB
                };
            }
            else if (pointDataFormat == 8) {
                // Format 8 uses the same list as format 7.
                outputAttributes = new List<EAttribute>(12) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassificationFlags, attributeClassification, attributeUserData, attributeScanAngle, attributePointSourdceId, attributeGpsTime, attributeR, attributeG, attributeB
                };
            }
            else if (pointDataFormat == 9) {
                // Format 9 uses the same list as format 6.
                outputAttributes = new List<EAttribute>(9) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassificationFlags, attributeClassification, attributeUserData, attributeScanAngle, attributePointSourdceId, attributeGpsTime
                };
            }
            else if (pointDataFormat == 10) {
                // Format 10 uses the same list as format 7.
                outputAttributes = new List<EAttribute>(12) {
                    attributeIntensity, attributeReturnNumber, attributeNumberOfReturns, attributeClassificationFlags, attributeClassification, attributeUserData, attributeScanAngle, attributePointSourdceId, attributeGpsTime, attributeR, attributeG, attributeB
                };
            }
            else {
                var pcName = Path.GetFileNameWithoutExtension(filepath);
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError("ERROR: " + pcName + ": LasFile-Reading Attributes Error."));
                return null;
            }

            // Extend with extra las ecxtra if they are present
            List<EAttribute> extraAttributes = ParseExtraAttributes(results);
            // Extras go last, so their layout positions start right after the standard attributes
            // and x, y, z.
            outputAttributes.AddRange(extraAttributes);

            return outputAttributes;
        }

        /// <summary>
        ///     Parse all extra attributes in the las file
        ///     vlr with the name "LASF_Spec" also has the recordId = 4. We can check if this recordId is continuous with the
        ///     length of the data.
        /// </summary>
        private List<EAttribute> ParseExtraAttributes(LASHeaderResults results) {
            // Declared outside the try block, so attributes parsed before an exception are still
            // returned.
            var outputAttributes = new List<EAttribute>();

            try {
                byte[] bytes = new byte[0];
                // Only the first VLR with record id 4 is used.
                foreach (var vlr in results.vlrs) {
                    if (vlr.recordID == 4) {
                        bytes = vlr.data;
                        break;
                    }
                }

                // Without such a record, bytes stays empty and no extras are added.
                if (bytes.Length > 0) {
                    // The extra attributes are stored in 192 byte chunks
                    int extraAttributes = bytes.Length / 192;

                    // Integer division drops a trailing partial record; for example, 400 bytes
                    // give two records and the last 16 bytes are ignored.
                    for (int i = 0; i < extraAttributes; i++) {
                        int startIndex = (i * 192);
                        // Within each record, the code reads the data type byte at offset 2 and
                        // the name from the 32 bytes starting at offset 4.
                        byte typeID = bytes[startIndex + 2];
                        char[] userNameBytes = new char[32]; // We know the string name has a max length of 32 chars.
                        Array.Copy(bytes, startIndex + 4, userNameBytes, 0, 32);
                        // The name ends at the first NUL character, or uses all 32 chars if there
                        // is none.
                        int index = userNameBytes.Length;
                        for (int j = 0; j < userNameBytes.Length; j++) {
                            if (userNameBytes[j] == '\0') {
                                index = j;
                                break;
                            }
                        }
                        char[] actualnameBytesChopped = new char[index];
                        Array.Copy(userNameBytes, 0, actualnameBytesChopped, 0, index);
                        string name = new string(actualnameBytesChopped);

                        //first, replace whitespaces by underscore.
                        name = name.Replace(" ", "_");

                        //then trim the string clean.
                        name = name.Trim();

                        // Example: a stored name "my field" becomes "my_field". Trim runs after
                        // the replacement, so it only removes other whitespace at the ends.
                        var typeInfo = GetLasTypeInfo(typeID);

                        // Unknown type ids are logged by GetLasTypeInfo and that record is
                        // skipped, so later extras still get attributes.
                        if (typeInfo != null) {
                            var attribute = EAttribute.NewAttributeByTypeSize(name, typeInfo.Value.type);
                            // The declared type is stored per attribute so CreateAttributeHandlers
                            // can decode the field and step over it in the extra bytes.
                            extraBytesTypes[attribute] = typeInfo.Value.type;
                            outputAttributes.Add(attribute);
                        }
                    }
                }
            } catch (Exception e) {
                // Any failure is logged through the UI dispatcher, and parsing stops at the
                // failing record.
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError($"Failed to parse extra attributes from LAS file for this reason: {e.Message}"));
            }
            
            return outputAttributes;
        }

        /// <summary>
        /// Declared type and element count for one extra-bytes type id.
        /// </summary>
        private struct LasTypeInfo {
            public DbType type;
            public int numElements;
        }

        /// <summary>
        /// Maps a type id from 0 to 30 to a DbType and an element count. Ids 0 to 10 give one
        /// element, 11 to 20 give two and 21 to 30 give three, with the base types repeating in
        /// each band. Example: id 14 gives Int16 with 2 elements. Any other id is logged and gives
        /// null.
        /// </summary>
        private LasTypeInfo? GetLasTypeInfo(byte typeID) {
            // The lookup table is rebuilt on each call.
            Dictionary<byte, DbType> lasTypeInfo = new Dictionary<byte, DbType>() {
                { 0, DbType.Byte }, { 1, DbType.Byte }, { 2, DbType.SByte },
                { 3, DbType.UInt16 }, { 4, DbType.Int16 }, { 5, DbType.UInt32 },
                { 6, DbType.Int32 }, { 7, DbType.UInt64 }, { 8, DbType.Int64 },
                { 9, DbType.Single }, { 10, DbType.Double }, { 11, DbType.Byte },
                { 12, DbType.SByte }, { 13, DbType.UInt16 }, { 14, DbType.Int16 },
                { 15, DbType.UInt32 }, { 16, DbType.Int32 }, { 17, DbType.UInt64 },
                { 18, DbType.Int64 }, { 19, DbType.Single }, { 20, DbType.Double },
                { 21, DbType.Byte }, { 22, DbType.SByte }, { 23, DbType.UInt16 },
                { 24, DbType.Int16 }, { 25, DbType.UInt32 }, { 26, DbType.Int32 },
                { 27, DbType.UInt64 }, { 28, DbType.Int64 }, { 29, DbType.Single },
                { 30, DbType.Double }
            };

            if (lasTypeInfo.ContainsKey(typeID)) {
                DbType dbType = lasTypeInfo[typeID];

                // Determine numElements
                int numElements = 0;
                if (typeID <= 10) {
                    numElements = 1;
                }
                else if(typeID <= 20) {
                    numElements = 2;
                }
                else if (typeID <= 30) {
                    numElements = 3;
                }
            
                return new LasTypeInfo {
                    type = dbType,
                    numElements = numElements
                };
            }
            else {
                var pcName = Path.GetFileNameWithoutExtension(filepath);
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError($"ERROR: {pcName}: unkown extra attribute type: {typeID}."));
                return null;
            }
        }

        /// <summary>
        /// Builds the ordered list of delegates that fill one point's attribute row. Standard
        /// attributes are matched by name through attributeMap in layout order. After them comes
        /// one decoder per extra-bytes attribute, reading the point's extra_bytes at an offset
        /// summed from the declared type sizes. Returns null when the format has no known start
        /// index for extras.
        /// </summary>
        private List<Action<laszip_point, double[], int>> CreateAttributeHandlers(byte pointDataFormat) {
            List<Action<laszip_point, double[], int>> output = new List<Action<laszip_point, double[], int>>();
            EAttribute attributeIntensity;
            EAttribute attributeReturnNumber;
            EAttribute attributeNumberOfReturns;
            EAttribute attributeScanAngleRank;
            EAttribute attributeScanAngle;
            EAttribute attributeUserData;
            EAttribute attributeClassification;
            EAttribute attributePointSourceId;
            EAttribute attributeGpsTime;
            EAttribute attributeR;
            EAttribute attributeG;
            EAttribute attributeB;
            EAttribute attributeClassificationFlags;

            int currentDataOffset = 0;

            int offsetR = attributesInfo.GetOffSet("red");
            attributesInfo.GetAttribute("red", out attributeR);
            // The colour handlers write only when the layout gives a non-negative offset for their
            // attribute.
            red = (laszip_point point, double[] list, int idx) => {
                if (offsetR >= 0) {
                    ushort value = point.rgb[0];
                    list[idx] = value;
                    // Each handler widens the min and max of the EAttribute captured from the
                    // layout, so the range spans every point stored in both passes.
                    attributeR.min = Math.Min(attributeR.min, value);
                    attributeR.max = Math.Max(attributeR.max, value);
                }
            };

            int offsetG = attributesInfo.GetOffSet("green");
            attributesInfo.GetAttribute("green", out attributeG);
            green = (laszip_point point, double[] list, int idx) => {
                if (offsetG >= 0) {
                    ushort value = point.rgb[1];
                    list[idx] = value;
                    attributeG.min = Math.Min(attributeG.min, value);
                    attributeG.max = Math.Max(attributeG.max, value);
                }
            };

            int offsetB = attributesInfo.GetOffSet("blue");
            attributesInfo.GetAttribute("blue", out attributeB);
            blue = (laszip_point point, double[] list, int idx) => {
                if (offsetB >= 0) {
                    ushort value = point.rgb[2];
                    list[idx] = value;
                    attributeB.min = Math.Min(attributeB.min, value);
                    attributeB.max = Math.Max(attributeB.max, value);
                }
            };

            int offsetIntensity = attributesInfo.GetOffSet("intensity");
            attributesInfo.GetAttribute("intensity", out attributeIntensity);
            // Unlike the colour handlers, this and the remaining standard handlers write without
            // an offset check.
            intensity = (laszip_point point, double[] list, int idx) => {
                ushort value = point.intensity;
                list[idx] = value;
                attributeIntensity.min = Math.Min(attributeIntensity.min, value);
                attributeIntensity.max = Math.Max(attributeIntensity.max, value);
            };

            int offsetReturnNumber = attributesInfo.GetOffSet("return number");
            attributesInfo.GetAttribute("return number", out attributeReturnNumber);
            returnNumber = (laszip_point point, double[] list, int idx) => {
                byte value = point.return_number;
                list[idx] = value;
                attributeReturnNumber.min = Math.Min(attributeReturnNumber.min, value);
                attributeReturnNumber.max = Math.Max(attributeReturnNumber.max, value);
            };

            int offsetNumberOfReturns = attributesInfo.GetOffSet("number of returns");
            attributesInfo.GetAttribute("number of returns", out attributeNumberOfReturns);
            numberOfReturns = (laszip_point point, double[] list, int idx) => {
                byte value = point.number_of_returns_of_given_pulse;
                list[idx] = value;
                attributeNumberOfReturns.min = Math.Min(attributeNumberOfReturns.min, value);
                attributeNumberOfReturns.max = Math.Max(attributeNumberOfReturns.max, value);
            };

            int offsetScanAngleRank = attributesInfo.GetOffSet("scan angle rank");
            attributesInfo.GetAttribute("scan angle rank", out attributeScanAngleRank);
            scanAngleRank = (laszip_point point, double[] list, int idx) => {
                sbyte value = point.scan_angle_rank;
                list[idx] = value;
                attributeScanAngleRank.min = Math.Min(attributeScanAngleRank.min, value);
                attributeScanAngleRank.max = Math.Max(attributeScanAngleRank.max, value);
            };

            int offsetScanAngle = attributesInfo.GetOffSet("scan angle");
            attributesInfo.GetAttribute("scan angle", out attributeScanAngle);
            // Formats 6 to 10 store the scan angle as a 16-bit value, read here from
            // extended_scan_angle instead of the scan angle rank byte.
            scanAngle = (laszip_point point, double[] list, int idx) => {
                short value = point.extended_scan_angle;
                list[idx] = value;
                attributeScanAngle.min = Math.Min(attributeScanAngle.min, value);
                attributeScanAngle.max = Math.Max(attributeScanAngle.max, value);
            };

            int offsetUserData = attributesInfo.GetOffSet("user data");
            attributesInfo.GetAttribute("user data", out attributeUserData);
            userData = (laszip_point point, double[] list, int idx) => {
                byte value = point.user_data;
                list[idx] = value;
                attributeUserData.min = Math.Min(attributeUserData.min, value);
                attributeUserData.max = Math.Max(attributeUserData.max, value);
            };

            int offsetClassification = attributesInfo.GetOffSet("classification");
            attributesInfo.GetAttribute("classification", out attributeClassification);
            classification = (laszip_point point, double[] list, int idx) => {
                var value = point.classification;
                list[idx] = value;
                attributeClassification.min = Math.Min(attributeClassification.min, value);
                attributeClassification.max = Math.Max(attributeClassification.max, value);
            };

            int offsetPointSourceId = attributesInfo.GetOffSet("point source id");
            attributesInfo.GetAttribute("point source id", out attributePointSourceId);
            pointSourceId = (laszip_point point, double[] list, int idx) => {
                var value = point.point_source_ID;
                list[idx] = value;
                attributePointSourceId.min = Math.Min(attributePointSourceId.min, value);
                attributePointSourceId.max = Math.Max(attributePointSourceId.max, value);
            };

            int offsetGpsTime = attributesInfo.GetOffSet("gps-time");
            attributesInfo.GetAttribute("gps-time", out attributeGpsTime);
            gpsTime = (laszip_point point, double[] list, int idx) => {
                var value = point.gps_time;
                list[idx] = value;
                attributeGpsTime.min = Math.Min(attributeGpsTime.min, value);
                attributeGpsTime.max = Math.Max(attributeGpsTime.max, value);
            };

            int offsetClassificationFlags = attributesInfo.GetOffSet("classification flags");
            attributesInfo.GetAttribute("classification flags", out attributeClassificationFlags);
            classificationFlags = (laszip_point point, double[] list, int idx) => {
                byte value = point.extended_classification_flags;
                list[idx] = value;
                attributeClassificationFlags.min = Math.Min(attributeClassificationFlags.min, value);
                attributeClassificationFlags.max = Math.Max(attributeClassificationFlags.max, value);
            };

            // The waveform fields are not read from the point, so their slots are filled with 0.
            Action<laszip_point, double[], int> noValue = (laszip_point point, double[] list, int idx) => {
                list[idx] = 0;
            };

            // Creates a map of attribute handlers (against their names)
            Dictionary<string, Action<laszip_point, double[], int>> attributeMap = new Dictionary<string, Action<laszip_point, double[], int>>() {
                { "red", red }, { "green", green }, { "blue", blue }, { "intensity", intensity }, { "return number", returnNumber }, { "number of returns", numberOfReturns }, { "classification", classification }, { "scan angle rank", scanAngleRank }, { "scan angle", scanAngle }, { "user data", userData }, { "point source id", pointSourceId }, { "gps-time", gpsTime }, { "classification flags", classificationFlags },
                { "wave packet descriptor index", noValue }, { "byte offset to waveform data", noValue }, { "waveform packet size", noValue }, { "return point waveform location", noValue }, { "xyz(t)", noValue }
            };

            // Add the handlers of the standard attributes in the order they are stored.
            foreach (var attribute in attributesInfo.Attributes_Incl_XYZ) {
                currentDataOffset += attribute.size;

                // We must skip these attributes, since they have already been handeled above
                if (attribute.name == AttributesInfo.x || attribute.name == AttributesInfo.y || attribute.name == AttributesInfo.z) continue;

                // Check if the attributes dictionary contains the given attribute name, AND whether it is created
                // in the output attributes. If both of these conditions are true, we may handle this attribute, 
                // since we have already created a handler for it.
                bool hasHandler = attributeMap.Keys.Contains(attribute.name);
                EAttribute outputAttribute;
                attributesInfo.GetAttribute(attribute.name, out outputAttribute);
                // Both a handler and an attribute in the layout are required. The waveform fields
                // get a handler that stores 0, so every standard attribute keeps its slot.
                if (hasHandler && outputAttribute != null) {
                    // Extra attributes normally have no name in attributeMap and are skipped here;
                    // they get their handlers in the next loop, after all standard ones.
                    output.Add(attributeMap[attribute.name]);
                }
            }

            // Handle the remaining attributes here
            Dictionary<int, int> pointDataFormatDataRecordOffset = new Dictionary<int, int>(8) { { 0, 10 }, { 1, 11 }, { 2, 13 }, { 3, 14 }, { 4, 16 }, { 5, 19 }, { 6, 12 }, { 7, 15 }, { 8, 15 }, { 9, 12 }, { 10, 15 } };

            // Each value in the table is the standard attribute count for that format plus three
            // for x, y and z, which gives the layout index of the first extra. Example: format 2
            // has 10 standard attributes, so its extras start at index 13.
            if (!pointDataFormatDataRecordOffset.ContainsKey(pointDataFormat)) {
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError(filepath + ": las format not supported: " + pointDataFormat.ToString()));
                return null;
            }

            int idxOffSet = pointDataFormatDataRecordOffset[pointDataFormat];
            // Restarts at 0 because extra_bytes holds only the extra fields, so the first extra
            // begins at its byte 0.
            currentDataOffset = 0;
            // Extra bytes start here
            for (int i = idxOffSet; i < attributesInfo.Attributes_Incl_XYZ.Count; i++) {
                EAttribute inputAttribute = attributesInfo.Attributes_Incl_XYZ[i];
                int idxInputAttribute = attributesInfo.GetOffSet(inputAttribute.name);
                int attributeSize = inputAttribute.size;
                // Each extra is read as the type the file declares, which may be narrower than
                // the attribute that stores it.
                DbType fileType = extraBytesTypes[inputAttribute];

                if (inputAttribute != null) {
                    
                    // The running offset is copied so each closure keeps its own start byte;
                    // capturing currentDataOffset itself would give every handler the loop's final
                    // value.
                    int tmpSourceOffset = currentDataOffset;
                    handleAttribute = (point, attributes, idx) => {
                        byte[] data = point.extra_bytes;
                        // Decodes the field as its declared file type from the point's extra bytes
                        // at that offset, then stores it as a double.
                        double value = DatabasePipelineUtil.AsDouble(data, tmpSourceOffset, fileType);
                        attributes[idx] = value;

                        // Update min and max for attribute
                        inputAttribute.min = Math.Min(inputAttribute.min, value);
                        inputAttribute.max = Math.Max(inputAttribute.max, value);
                    };

                    output.Add(handleAttribute);
                }
                // Advances by the declared type's size. Example: for a UInt16 extra followed by a
                // Double extra, the second field is read at byte 2 if GetAttributeTypeSize gives 2
                // for UInt16.
                currentDataOffset += EAttribute.GetAttributeTypeSize(fileType);
            }

            return output;
       
        }
    }
}
