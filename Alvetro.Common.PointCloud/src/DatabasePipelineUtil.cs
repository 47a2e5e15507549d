/*
 * Static helpers for a point-cloud database pipeline. AsDouble decodes one numeric field from a
 * raw record buffer according to its DbType. The nested classes carry import settings, node
 * buffers, blob rows, visibility flags and touch-search state between callers. GetTouchPoint_cm
 * scans one node's coordinate arrays for the nearest point along a view ray that lies within a
 * tolerance derived from a pixel distance. It writes the hit into a shared FoundInfo, so calling
 * it over several nodes with the same FoundInfo keeps only the closest hit.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvetro.Common.PointCloud
{
    public static class DatabasePipelineUtil
    {

        #region methods

        /// <summary>
        /// A null callback drops the message without raising anything.
        /// </summary>
        public static void LogErrorMessage(Action<string> logError, string message)
        {
            if (logError != null)
            {
                logError.Invoke(message);
            }
        }

        /// <summary>
        /// Reads the value at a byte offset in the DbType's width and widens it to double.
        /// Multi-byte types use BitConverter, so they follow the machine's byte order, and the long
        /// offset is narrowed to int for those reads. Any other DbType returns 0, which looks the
        /// same as a stored zero.
        /// </summary>
        public static double AsDouble(byte[] data, long offset, DbType type)
        {
            if (type == DbType.SByte)
            {
                // The sbyte cast makes a stored 0xFF read as -1 rather than 255.
                return (sbyte)data[offset];
            }
            else if (type == DbType.Byte)
            {
                return data[offset];
            }
            else if (type == DbType.Int16)
            {
                return BitConverter.ToInt16(data, (int)offset);
            }
            else if (type == DbType.UInt16)
            {
                return BitConverter.ToUInt16(data, (int)offset);
            }
            else if (type == DbType.Int32)
            {
                return BitConverter.ToInt32(data, (int)offset);
            }
            else if (type == DbType.UInt32)
            {
                return BitConverter.ToUInt32(data, (int)offset);
            }
            else if (type == DbType.Int64)
            {
                return BitConverter.ToInt64(data, (int)offset);
            }
            else if (type == DbType.UInt64)
            {
                // Values above 2^53 cannot all be represented exactly once widened to double.
                return BitConverter.ToUInt64(data, (int)offset);
            }
            else if (type == DbType.Single)
            {
                return BitConverter.ToSingle(data, (int)offset);
            }
            else if (type == DbType.Double)
            {
                return BitConverter.ToDouble(data, (int)offset);
            }
            return 0;
        }

        #region used for Touch & Paint

        #region Structers

        /// <summary>
        /// Holds the coordinate-system and scaling settings, which are set once in the constructor
        /// and exposed through read-only properties.
        /// </summary>
        public class PointcloudImportOptions
        {
            int epsg;
            string wellKnownText;
            double zConventionScale;
            double xyScale;
            double zScale;

            public int Epsg
            {
                get
                {
                    return epsg;
                }
            }

            public string WellKnownText
            {
                get
                {
                    return wellKnownText;
                }
            }

            public double ZconventionScale
            {
                get
                {
                    return zConventionScale;
                }
            }

            public double XYscale
            {
                get
                {
                    return xyScale;
                }
            }

            public double Zscale
            {
                get
                {
                    return zScale;
                }
            }

            public PointcloudImportOptions(int epsg, string wellKnownText, double zConventionScale, double xyScale, double zScale)
            {
                this.epsg = epsg;
                this.wellKnownText = wellKnownText;
                this.zConventionScale = zConventionScale;
                this.xyScale = xyScale;
                this.zScale = zScale;
            }
        }

        /// <summary>
        /// The name is hashed into InternalID. Data and Visibilities are allocated at full capacity
        /// up front, so AmountOfPoints counts the filled slots rather than the array length. For
        /// example, 1000 records of 20 bytes give a 20000-byte Data array and a 1000-byte
        /// Visibilities array, one flag per record.
        /// </summary>
        public class SplittedNode
        {
            public long InternalID;
            public int SourceID;
            public int AmountOfPoints;
            public byte[] Data;
            public byte[] Visibilities;
            public int startingIndex;

            public EBoundingBox Bbox = new EBoundingBox();

            public SplittedNode(string name, int maximumRecordsPerNode, int recordByteSize, int sourceID, int startingIndex)
            {
                InternalID = UtilMethods.GetUniqueHashCode(name);
                Data = new byte[maximumRecordsPerNode * recordByteSize];
                Visibilities = new byte[maximumRecordsPerNode];
                SourceID = sourceID;
                this.startingIndex = startingIndex;
            }
        }

        /// <summary>
        /// The constructor stores the given arrays by reference, so later changes to them show
        /// through this object.
        /// </summary>
        public class BlobData
        {
            public long internalID;
            public byte[] data;
            public byte[] visibilities;
            public int startingIndex;
            public int amountOfPoints;
            public int sourceID;

            public BlobData(long internalID, byte[] data, byte[] visibilities, int startingIndex, int amountOfPoints, int sourceID)
            {
                this.internalID = internalID;
                this.data = data;
                this.visibilities = visibilities;
                this.startingIndex = startingIndex;
                this.amountOfPoints = amountOfPoints;
                this.sourceID = sourceID;
            }
        }

        /// <summary>
        /// Inputs for a touch search. In GetTouchPoint_cm, checkDist receives the pixel tolerance
        /// and a candidate point. Its result is squared and compared with the squared point-to-ray
        /// distance, so it must be in the same units as the coordinates.
        /// </summary>
        public class MapViewCriteria
        {
            public EVector3D source;
            public EVector3D direction;
            public Func<double, EVector3D, double> checkDist;
            public double mouseTouchDistance_px;

            public MapViewCriteria(EVector3D source, EVector3D direction, Func<double, EVector3D, double> checkDist, double mouseTouchDistance_px)
            {
                this.source = source;
                this.direction = direction;
                this.checkDist = checkDist;
                this.mouseTouchDistance_px = mouseTouchDistance_px;
            }
        }

        /// <summary>
        /// distance starts at double.MaxValue so that the first qualifying point is always
        /// accepted. Reusing the same instance across nodes carries the best hit forward.
        /// </summary>
        public class FoundInfo
        {
            public EVector3D touchedPoint;
            public double distance = double.MaxValue;
            public Dictionary<string, string> attInfo = new Dictionary<string, string>();
        }

        public class DistributionHelper
        {
            public int splPos;
            public Dictionary<string, OctreeNodeBasic> nodesToUpdate = new Dictionary<string, OctreeNodeBasic>();
            public Dictionary<string, int> splittedNodePosPair = new Dictionary<string, int>();
            public List<SplittedNode> splittedNodes = new List<SplittedNode>();
        }

        public class VisibilityFlagHelper
        {
            public byte[] visibilityFlags;
            public int amount;

            public VisibilityFlagHelper(byte[] visibilityFlags, int amount)
            {
                this.visibilityFlags = visibilityFlags;
                this.amount = amount;
            }
        }

        public class DataHelper
        {
            public byte[] data;
            public byte[] visibilities;
            public int startingIndex;
            public Dictionary<int, RowInfo> rowInfo;
        }

        public class RowInfo
        {
            public int amount;
            public int sourceID;

            public RowInfo(int amount, int sourceID)
            {
                this.amount = amount;
                this.sourceID = sourceID;
            }
        }

        /// <summary>
        /// These values are stored as single bytes in visibility arrays and compared against them.
        /// </summary>
        public enum Flag
        {
            Rejected = 0,
            Accepted = 1
        }

        /// <summary>
        /// The parameterless constructor leaves pcImportInfo null and version empty.
        /// </summary>
        public class PointcloudInfo
        {
            public int revision;
            public long totalPoints;
            public PointcloudImportOptions pcImportInfo;
            public string version = "";

            public PointcloudInfo()
            {
            }

            public PointcloudInfo(int revision, long totalPoints, int epsg, string crs, double zConventionScale, double xyScale, double zScale, string version)
            {
                this.revision = revision;
                this.totalPoints = totalPoints;
                this.pcImportInfo = new PointcloudImportOptions(epsg, crs, zConventionScale, xyScale, zScale);
                this.version = version;
            }
        }
        #endregion Structers

        /// <summary>
        /// Tests every point in the node against the ray from source along direction. A point
        /// qualifies when it is not flagged Accepted, lies in front of source, falls within the
        /// tolerance, and projects nearer than the current best. On each improvement, info gets the
        /// point, its projection parameter, its coordinates in metres and its per-point attribute
        /// values.
        /// </summary>
        public static void GetTouchPoint_cm(MapViewCriteria criteria, FoundInfo info, OctreeLoader.OcNodeInfo nodeInfo)
        {
            EVector3D source = criteria.source;
            EVector3D direction = criteria.direction;
            Func<double, EVector3D, double> checkDist = criteria.checkDist;
            double mouseTouchDistance_px = criteria.mouseTouchDistance_px;
            // This local copy is updated together with info.distance whenever a hit improves, so
            // later points in this node are compared against the newest best.
            double distance = info.distance;
            Dictionary<string, string> attInfo = info.attInfo;
            double[] easting = nodeInfo.easting;
            double[] northing = nodeInfo.northing;
            double[] depth = nodeInfo.depth;
            // If any coordinate array is missing, info is left untouched.
            if (easting == null || northing == null || depth == null)
            {
                return;
            }
            // The count comes from easting, so northing, depth, visibilityFlags and every
            // attribute array must be at least this long.
            int amountOfPointInNode = easting.Length;
            byte[] visibilityFlags = nodeInfo.visibilityFlags;

            Dictionary<string, double[]> nodeAttInfo = nodeInfo.nodeAttInfo;

            EVector3D point = new EVector3D();

            for (int i = 0; i < amountOfPointInNode; i++)
            {
                // Points flagged Accepted are excluded. Only points with other flag values, such
                // as Rejected, can be touched.
                if (visibilityFlags[i] == (byte)Flag.Accepted)
                {
                    continue;
                }

                point.x = easting[i];
                point.y = northing[i];
                point.z = depth[i];

                // The dot product measures how far the point projects along direction from source.
                // A negative value means the point is behind the viewer.
                double lineParameter = direction.dot(point - source);
                if (lineParameter < 0)
                {
                    continue;
                }
                double checkDistance = checkDist(mouseTouchDistance_px, point);
                // Squared distances avoid a square root. For example, a tolerance of 5 becomes 25,
                // so a squared distance of 16 passes.
                double pointToRayDist = point.SquaredDistanceToLine(source, direction);

                // The strict comparison means a later point at an equal projection does not
                // replace an earlier hit.
                if (pointToRayDist < checkDistance * checkDistance && lineParameter < distance) // if new distance is smaller
                {
                    // Earlier attributes are cleared so that only the new best point's values
                    // remain.
                    attInfo.Clear();
                    info.distance = lineParameter;
                    distance = lineParameter;
                    info.touchedPoint = new EVector3D(point);

                    // Coordinates are stored in centimetres, so a stored 123456 is reported as
                    // 1234.56. The format uses the current culture.
                    attInfo.Add("Easting", string.Format("{0}", point.x * 0.01)); // cm to m
                    attInfo.Add("Northing", string.Format("{0}", point.y * 0.01)); // cm to m
                    attInfo.Add("Depth", string.Format("{0}", point.z * 0.01)); // cm to m

                    // Each attribute array is indexed by the same point index i as the
                    // coordinates.
                    foreach (string name in nodeAttInfo.Keys) // Info = < Name, Value >
                    {
                        double[] value = nodeAttInfo[name];
                        attInfo.Add(name, string.Format("{0}", value[i]));
                    }
                }
            }
        }
        #endregion Touch & Paint

        #endregion methods
    }
}
