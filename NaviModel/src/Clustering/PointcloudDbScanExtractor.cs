/*
 * Adapts a MemoryPointCloud to the clustering code. It hands out the cloud's points as scaled
 * EDbScanPoint items, as database records, as centre-relative float triples, or as the cloud's own
 * removal DTO. It maps DTO points back through the cloud's rotation. It also writes a clustering
 * result back as a per-point flag buffer.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;

using NaviModel.EC3D;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.Clustering
{
    public class PointCloudDbScanExtractor : EDbScanSource
    {
        private MemoryPointCloud _pointCloud;
        public PointCloudDbScanExtractor(MemoryPointCloud pc)
        {
            _pointCloud = pc;
        }

        public IEnumerable<EDbScanPoint> GetDbScanPoints()
        {
            List<EVector3D> xyz = _pointCloud.GetAllxyzPoints();

            List<EDbScanPoint> scanPts = new List<EDbScanPoint>();
            foreach (EVector3D ePt in xyz)
            {
                // Same 0.01 scaling as DbScanBase.ToDbScanPoints.
                EDbScanPoint pt = new EDbScanPoint { E_m = ePt.X * 0.01, N_m = ePt.Y * 0.01, Depth_m = ePt.Z * 0.01 };
                scanPts.Add(pt);
            }

            return scanPts;
        }
        public List<EVector3D> GetGlPoints() {
           return _pointCloud.GetAllxyzPoints();
        }

        /// <summary>
        /// Produces x, y, z floats with the cloud centre subtracted and no scaling; Sub changes the
        /// vectors inside the list that GetAllxyzPoints returned.
        /// </summary>
        public float[] GetPointsForRemoval()
        {
            List<EVector3D> xyz = _pointCloud.GetAllxyzPoints();

            float[] bgPoints = new float[xyz.Count * 3];
            for (int i = 0; i < xyz.Count; i++)
            {
                // subtract center
                xyz[i].Sub(_pointCloud.Center);

                bgPoints[i * 3] = (float)xyz[i].X;
                bgPoints[i * 3 + 1] = (float)xyz[i].Y;
                bgPoints[i * 3 + 2] = (float)xyz[i].Z;
            }

            return bgPoints;
        }

        public NaviModel.EC3D.OpenClDto GetPointsForRemovalDto()
        {
            return _pointCloud.FetchPointsForNoiseRemoval();
        }
        public float[] PreparePointsForRemoval(NaviModel.EC3D.OpenClDto dto)
        {

            List<float> result = new List<float>();
         
            return result.ToArray();
        }
        public List<DatabaseRecord> AsDbRawPoints()
        {
            AttributesInfo info = new AttributesInfo();
            List<EVector3D> xyz = _pointCloud.GetAllxyzPoints();

            List<DatabaseRecord> result = new List<DatabaseRecord>();
            foreach (EVector3D vector3D in xyz)
            {
                // Same 0.01 scaling as the scan points; every record starts not deleted, with a
                // one-entry attribute buffer.
                DatabaseRecord record = new DatabaseRecord(vector3D.X * 0.01, vector3D.Y * 0.01, vector3D.Z * 0.01, new AttributesBuffer(1, info));
                record.deleted = false;
                result.Add(record);
            }
            return result;
        }

        /// <summary>
        /// For an entry with sphere centre c, manipulator position m and cloud rotation R, the
        /// offset is R(c - m) - (c - m). Each point p therefore ends at R·p + c + R(c - m) - (c -
        /// m) = R(p + c - m) + m: it is placed relative to c and rotated about m. Entries without
        /// Info add nothing.
        /// </summary>
        public List<EVector3D> GetManipulatedPoints(NaviModel.EC3D.OpenClDto dto)
        {
            List<EVector3D> fullManipulatedPoints = new List<EVector3D>();

            foreach (OpenClDtoInfo dtoInfo in dto.DataBag)
            {
                //Calculate offset
                if (dtoInfo.Info != null)
                {
                    double sphereX = dtoInfo.Info.X;
                    double sphereY = dtoInfo.Info.Y;
                    double sphereZ = dtoInfo.Info.Z;

                    EVector3D sphereCenter = new EVector3D(sphereX, sphereY, sphereZ);

                    float[] origPoints = dtoInfo.GlPoints;
                    int origPointLength = origPoints.Length / 3;

                    EVector3D offsetManipulator = _pointCloud.GetManipulatorPosition();
                    EMatrix3D pcRotation = _pointCloud.rotation;
                    EVector3D offsetModelToSphere = new EVector3D();

                    pcRotation.multiply(sphereCenter - offsetManipulator, offsetModelToSphere);
                    offsetModelToSphere.Sub(sphereCenter - offsetManipulator);

                    for (int i = 0; i < origPointLength; i++)
                    {
                        EVector3D rotatedVectors = new EVector3D();
                        EVector3D originPointsVector = new EVector3D(origPoints[3 * i], origPoints[3 * i + 1], origPoints[3 * i + 2]);
                        pcRotation.multiply(originPointsVector, rotatedVectors);
                        rotatedVectors += sphereCenter;
                        rotatedVectors += offsetModelToSphere;
                        fullManipulatedPoints.Add(rotatedVectors);
                    }
                }
            }

            return fullManipulatedPoints;
        }

        /// <summary>
        /// Flags each node with a negative cluster id, which is noise, with 1 and every other node
        /// with 0. Buffer position a stands for node a, so the flags line up with the cloud's
        /// points only if graph.Nodes keeps their order.
        /// </summary>
        public void CommitChange(EDbGraph graph, NaviModel.EC3D.OpenClDto dto)
        {
            uint[] indexBufferUi = new uint[graph.Nodes.Count];

            for (int a = 0; a < graph.Nodes.Count; a++)
            {
                if (graph.Nodes[a].Cluster < 0)
                {
                    indexBufferUi[a] = 1;
                }
                else
                {
                    indexBufferUi[a] = 0;
                }
            }
            _pointCloud.ApplyChangeAndDeleteIDs(true, indexBufferUi, 1, dto);
        }
    }
}
