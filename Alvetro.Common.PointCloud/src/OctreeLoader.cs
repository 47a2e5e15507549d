/*
 * Reads one octree node's packed point records from the database pipeline and turns them into
 * per-coordinate double arrays plus per-attribute arrays. It can optionally move the points by a
 * point cloud transformation, in meters or in centimeters. The constructor captures the pipeline's
 * attribute layout and builds one deserializer that is reused for X, Y and Z. GetNodeInfo_m loads
 * raw bytes into a DataHelper, and RetrieveNodeData hands them to Decode, which walks the fields
 * in layout order. A failed load marks the node for refresh; a failed decode or an empty node
 * returns an OcNodeInfo with null coordinate arrays and an error text instead of throwing.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static Alvetro.Common.PointCloud.DatabasePipelineUtil;

namespace Alvetro.Common.PointCloud
{
    public class OctreeLoader
    {
        /// <summary>
        /// Layout entries for the X, Y and Z fields; only their sizes are used, to move the byte
        /// offset from one coordinate field to the next during decoding.
        /// </summary>
        private EAttribute attE;
        private EAttribute attN;
        private EAttribute attD;

        /// <summary>
        /// Reads one double per point from an interleaved buffer; the arguments are the buffer, the
        /// point count and the field's byte offset within a record.
        /// </summary>
        private Func<byte[], int, int, double[]> xyzDeserializeAction;
        private DatabasePipeline database;

        // Defining objects capable of loading points from a node into xyz and attributes values batch by batch
        // The load action will load every point of a node into batches, and will call the data received event to pass the information
        // This is the preferred way of loading points since it is flexible
        public OctreeLoader(DatabasePipeline database)
        {
            {
                this.database = database;

                var attInfo = database.attributesInfo;
                {
                    attE = attInfo.AttributeX;
                    attN = attInfo.AttributeY;
                    attD = attInfo.AttributeZ;
                }

                // The record size is captured when the loader is built, so later changes to the
                // pipeline's layout are not seen by this deserializer.
                var bytes = attInfo.Bytes;
                // Each point occupies one record of attInfo.Bytes bytes, so point i's field starts
                // at i * bytes + offset. With 40-byte records and X, Y at offsets 0 and 8, point
                // 3's Y is read at byte 128. It always reads 8 bytes, so coordinate fields are
                // expected to be stored as doubles.
                xyzDeserializeAction = (buffer, numPoints, offset) =>
                {
                    double[] result = new double[numPoints];
                    for (int i = 0; i < numPoints; ++i)
                    {
                        var loc = i * bytes;
                        var value = BitConverter.ToDouble(buffer, loc + offset);
                        result[i] = value;
                    }
                    return result;
                };
            }
        }
        /// <summary>
        /// Returns the node's points in stored units with no transformation;
        /// OctreeNodeBasic.GetNodeData_m reads nodes through this.
        /// </summary>
        public OcNodeInfo GetNodeInfoRaw_m(OctreeNodeBasic node)
        {
            return GetNodeInfo_m(node);
        }

        private OcNodeInfo GetNodeInfo_m(OctreeNodeBasic node)
        {
            int amountOfPoints = node.amountOfPoints;

            var dataHelper = new DataHelper();
            var attributesInfo = database.attributesInfo;

            // A failed load only flags the node for refresh. Decoding still runs on whatever the
            // DataHelper holds, and any failure there shows up as the error text of the result.
            if (!database.LoadDataFromDatabase(amountOfPoints, attributesInfo.Bytes, node.internalID, dataHelper))
            {
                node.needRefresh = true;
            }

            return RetrieveNodeData(node.name, dataHelper, amountOfPoints, attributesInfo);
        }


        /// <summary>
        /// Loads the node and rewrites its coordinate arrays in place, in meters. With no point
        /// offset, each point is translated and then passed with the pivot to RotateVector. With an
        /// offset, the point is first moved from world to local coordinates by subtracting the
        /// offset, then shifted by the pivot. Example: easting 105.0 with offset x 100.0, pivot x
        /// 50 cm and translation x 200 cm becomes 5.0 + 0.5 + 2.0 = 7.5 before rotation and scale.
        /// </summary>
        public OcNodeInfo GetNodeInfoAppliedTransformation_m(OctreeNodeBasic node, IPCTransformation transformation)
        {
            OcNodeInfo nodeInfo = GetNodeInfo_m(node);

            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;

            // Translation and pivot are stored in centimeters and scaled by 0.01 here, so every
            // term added to a point is in meters.
            double tx = transformation.TranslationX_cm * 0.01f; // to world units (meters)
            double ty = transformation.TranslationY_cm * 0.01f;
            double tz = transformation.TranslationZ_cm * 0.01f;

            var T = transformation.RotationScaleMatrix;
            var pivot = transformation.Pivot_cm * 0.01f; // from centimeter to meters

            // A failed decode leaves easting null; counter becomes 0, and the error result is
            // returned unchanged.
            int counter = easting?.Length ?? 0;
            // One vector is reused for all points; each iteration overwrites x, y and z before use
            // and takes p back from RotateVector.
            EVector3D p = new EVector3D();
            var offset = transformation.PointOffset_m;


            if (offset is null)
            {
                for (int i = 0; i < counter; ++i)
                {
                    p.x = easting[i];
                    p.y = northing[i];
                    p.z = depth[i];

                    p.x += tx;
                    p.y += ty;
                    p.z += tz;

                    p = T.RotateVector(p, pivot);
                    easting[i] = p.x;
                    northing[i] = p.y;
                    depth[i] = p.z;
                }
            }
            else
            {
                for (int i = 0; i < counter; ++i)
                {
                    p.x = easting[i] - offset.x;
                    p.y = northing[i] - offset.y;
                    p.z = depth[i] - offset.z;
                    p.x += pivot.x;
                    p.y += pivot.y;
                    p.z += pivot.z;

                    p.x += tx;
                    p.y += ty;
                    p.z += tz;

                    p = T.RotateVector(p, pivot);
                    easting[i] = p.x;
                    northing[i] = p.y;
                    depth[i] = p.z;
                }
            }

            return nodeInfo;
        }

        /// <summary>
        /// Same steps as the meter variant, but point coordinates are multiplied by 100 while
        /// translation and pivot are used as stored, so the result is in centimeters. Example:
        /// easting 105.25 with offset x 100.0 gives 525 cm before pivot and translation are added.
        /// </summary>
        public OcNodeInfo GetNodeInfoAppliedTransformation_cm(OctreeNodeBasic node, IPCTransformation transformation)
        {
            OcNodeInfo nodeInfo = GetNodeInfo_m(node);

            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;

            double tx = transformation.TranslationX_cm;
            double ty = transformation.TranslationY_cm;
            double tz = transformation.TranslationZ_cm;

            var T = transformation.RotationScaleMatrix;
            var pivot = transformation.Pivot_cm;

            int counter = easting?.Length ?? 0;
            EVector3D p = new EVector3D();
            // The offset is in meters, so it is subtracted before the multiplication by 100.
            var offset = transformation.PointOffset_m;


            if (offset is null)
            {
                for (int i = 0; i < counter; ++i)
                {
                    p.x = easting[i] * 100.0;
                    p.y = northing[i] * 100.0;
                    p.z = depth[i] * 100.0;

                    p.x += tx;
                    p.y += ty;
                    p.z += tz;

                    p = T.RotateVector(p, pivot);
                    easting[i] = p.x;
                    northing[i] = p.y;
                    depth[i] = p.z;
                }
            }
            else
            {
                for (int i = 0; i < counter; ++i)
                {
                    p.x = (easting[i] - offset.x) * 100.0;
                    p.y = (northing[i] - offset.y) * 100.0;
                    p.z = (depth[i] - offset.z) * 100.0;
                    p.x += pivot.x;
                    p.y += pivot.y;
                    p.z += pivot.z;

                    p.x += tx;
                    p.y += ty;
                    p.z += tz;

                    p = T.RotateVector(p, pivot);
                    easting[i] = p.x;
                    northing[i] = p.y;
                    depth[i] = p.z;
                }
            }

            return nodeInfo;
        }

        /// <summary>
        /// Wraps Decode so callers get a result instead of an exception. A zero point count or any
        /// thrown exception yields an empty result with null coordinate arrays and an error text
        /// that names the node.
        /// </summary>
        private OcNodeInfo RetrieveNodeData(string nodeName, DataHelper dataHelper, int amountOfPoints, AttributesInfo attInfo)
        {
            string error;

            try
            {
                // Notice that it is not possible to load a node that has no points, according to the actions definitions above
                if (amountOfPoints == 0)
                {
                    error = "Node: " + nodeName + " had 0 points";
                }
                else
                {
                    return Decode(dataHelper, amountOfPoints, attInfo);
                }
            }
            catch (Exception ex)
            {
                error = "Failed to retrieve the points of " + nodeName + " node with this message: " + ex.Message;
            }

            // Callers detect failure through the non-empty error or the null coordinate arrays;
            // amountOfPoints is 0 here because the flag array is empty.
            return new OcNodeInfo(new Dictionary<string, double[]>(0)
                , new byte[] { }
                , new Dictionary<int, RowInfo>()
                , null, null, null, error);
        }

        /// <summary>
        /// Same error handling as RetrieveNodeData, but only X, Y and Z are decoded. The caller
        /// must already have filled dataHelper, as GetNodeData_m_FastWithoutAttributesValues does.
        /// </summary>
        public OcNodeInfo RetrieveNodeDataFastWithoutAttributesValues(string nodeName, DataHelper dataHelper, int amountOfPoints)
        {
            string error;

            try
            {
                // Notice that it is not possible to load a node that has no points, according to the actions definitions above
                if (amountOfPoints == 0)
                {
                    error = "Node: " + nodeName + " had 0 points";
                }
                else
                {
                    return DecodeWithoutAttributes(dataHelper, amountOfPoints);
                }
            }
            catch (Exception ex)
            {
                error = "Failed to retrieve the points of " + nodeName + " node with this message: " + ex.Message;
            }

            return new OcNodeInfo(new Dictionary<string, double[]>(0)
                , new byte[] { }
                , new Dictionary<int, RowInfo>()
                , null, null, null, error);
        }

        /// <summary>
        /// Here we deserialize the binary buffer to access the point cloud coordinates (XYZ) and the attributes values of the points
        /// Field ordering inside the buffer is ordered this way: XYZ and then all attributes, coordinates are doubles and attributes might be different
        /// </summary>
        /// <param name="dataHelper"></param>
        /// <param name="numPoints"></param>
        /// <param name="attInfo"></param>
        /// <returns></returns>
        public OcNodeInfo Decode(DataHelper dataHelper, int numPoints, AttributesInfo attInfo)
        {
            // An empty buffer gives an empty result with null arrays and an empty error, so
            // callers must check the arrays as well as the error.
            byte[] buffer = dataHelper.data;
            byte[] visibilities = dataHelper.visibilities;

            if (buffer.Length == 0)
            {
                return new OcNodeInfo(new Dictionary<string, double[]>(0)
               , new byte[] { }
               , new Dictionary<int, RowInfo>()
               , null, null, null, "");
            }

            // Fields are read in layout order: X, then Y, then Z, then each remaining attribute.
            // byteOffset is the running position of the current field inside one record.
            int byteOffset = 0;
            double[] easting = xyzDeserializeAction(buffer, numPoints, byteOffset);
            byteOffset += attE.size;
            double[] northing = xyzDeserializeAction(buffer, numPoints, byteOffset);
            byteOffset += attN.size;
            double[] depth = xyzDeserializeAction(buffer, numPoints, byteOffset);
            byteOffset += attD.size;

            var attributes = attInfo.Attributes_Excl_XYZ;
            Dictionary<string, double[]> attValuesInfo = new Dictionary<string, double[]>(attributes.Count);
            var byteSize = attInfo.Bytes;
            // Each attribute deserializer gets the same record stride as the coordinates, and its
            // own size moves the offset to the next field.
            foreach (var attribute in attributes)
            {
                // Keys are lowercased. If two attributes differ only in case, the first one's
                // values are kept, but the second still advances the offset.
                var attName = attribute.name.ToLower();
                var datav2 = attribute.DeserializeByteArrayToDoubleArray(buffer, numPoints, byteOffset, byteSize);

                byteOffset += attribute.size;

                if (!attValuesInfo.ContainsKey(attName))
                {
                    attValuesInfo.Add(attName, datav2);
                }
            }

            return new OcNodeInfo(attValuesInfo
                , visibilities
                , dataHelper.rowInfo
                , easting, northing, depth, "");
        }

        /// <summary>
        /// Reads only the three coordinate fields and returns an empty attribute dictionary,
        /// skipping per-attribute deserialization.
        /// </summary>
        public OcNodeInfo DecodeWithoutAttributes(DataHelper dataHelper, int numPoints)
        {
            byte[] buffer = dataHelper.data;
            byte[] visibilities = dataHelper.visibilities;

            if (buffer.Length == 0)
            {
                return new OcNodeInfo(new Dictionary<string, double[]>(0)
               , new byte[] { }
               , new Dictionary<int, RowInfo>()
               , null, null, null, "");
            }

            int byteOffset = 0;
            double[] easting = xyzDeserializeAction(buffer, numPoints, byteOffset);
            byteOffset += attE.size;
            double[] northing = xyzDeserializeAction(buffer, numPoints, byteOffset);
            byteOffset += attN.size;
            double[] depth = xyzDeserializeAction(buffer, numPoints, byteOffset);

            return new OcNodeInfo(new Dictionary<string, double[]>()
                , visibilities
                , dataHelper.rowInfo
                , easting, northing, depth, "");
        }


        /// <summary>
        /// Per-node decode result. easting, northing and depth hold one entry per point, and
        /// nodeAttInfo maps a lowercased attribute name to per-point values. rowInfo is keyed by
        /// blob ID.
        /// </summary>
        public struct OcNodeInfo
        {
            public Dictionary<int, RowInfo> rowInfo;

            public double[] easting;
            public double[] northing;
            public double[] depth;
            public Dictionary<string, double[]> nodeAttInfo;

            /// <summary>
            /// One byte per point; GetNodeData_m treats the value 1 as a deleted point.
            /// </summary>
            public byte[] visibilityFlags;

            public int amountOfPoints;

            /// <summary>
            /// Empty on success; otherwise it describes a zero-point node or a caught decode
            /// exception.
            /// </summary>
            public string error;

            public OcNodeInfo(Dictionary<string, double[]> nodeAttInfo
                , byte[] visibilityFlags
                , Dictionary<int, RowInfo> rowInfo
                , double[] easting, double[] northing, double[] depth, string error = "")
            {
                this.rowInfo = rowInfo;
                this.nodeAttInfo = nodeAttInfo;
                this.easting = easting;
                this.northing = northing;
                this.depth = depth;
                this.visibilityFlags = visibilityFlags;
                this.error = error;
                // The point count comes from the visibility flag array, so visibilityFlags must
                // not be null; error results pass an empty array and get 0.
                amountOfPoints = visibilityFlags.Length;
            }
        }
    }
}
