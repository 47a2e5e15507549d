/*
 * Turns binary Alembic (.abc) files dropped onto the application into in-memory point clouds.
 * _GetDropActions collects the matching files and registers onDropFiles as their handler. Each
 * file is read through AlembicUtil. Its points are then georeferenced, rescaled and coloured by
 * ConvertToRgbiPoints, lazily, as MemoryPointCloud.Load enumerates them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.Licence.EUtil.UI;
using Alvetro.Common.MGeometry;
using PhotogrammetryUtils.Alembic;
using PhotogrammetryUtils.Alembic.Models;

namespace NaviModel.Photogrammetry
{
    class AlembicLoader
    {
        /// <summary>
        /// Keeps only files flagged as non-ASCII whose extension is ".abc" in any letter case
        /// (".ABC" also matches, through ToLower). They are offered under the "StructureFromMotion"
        /// action with onDropFiles as the handler.
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> alembicFiles = new List<EFileInfo>();
            foreach (var fileInfo in di.Files)
            {
                if (!fileInfo.IsAscii && fileInfo.FileExtension.ToLower() == ".abc")
                {
                    alembicFiles.Add(fileInfo);
                }
            }

            da.Add(alembicFiles, "StructureFromMotion", onDropFiles);
        }

        private static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            foreach (var file in v)
            {
                // The file path serves both as the cloud's name and as the file to read.
                LoadPointCloudFromAlembicFile(file.fn, file.fn);
            }
        }

        public static void LoadPointCloudFromAlembicFile(string name, string fileName)
        {
            // A missing file, or a null result from the reader, ends the load quietly: no cloud is
            // added and no message is shown.
            if (!File.Exists(fileName))
            {
                return;
            }

            AlembicPointCloud alembicPointCloud = null;
            alembicPointCloud = AlembicUtil.ReadPointCloudFromAlembicFileWrapper(fileName);

            if (alembicPointCloud != null)
            {
                NaviModel.Pointcloud.Memory.MemoryPointCloud.Load(name, ConvertToRgbiPoints(alembicPointCloud));
            }
        }

        private static IEnumerable<Pointcloud.rgbiPoint> ConvertToRgbiPoints(AlembicPointCloud alembicPointCloud)
        {
          // Each point (x, y, z, 1) is multiplied by this 4x4 georeferencing matrix. The result is
          // scaled by 100 and z is negated, so a transformed point (1.5, 2.0, 3.0) becomes (150,
          // 200, -300).
          EMatrix geoTransformation = alembicPointCloud.geoTransformation.ToEMatrix();
            for (int i = 0; i < alembicPointCloud.points.Count(); i++)
            {
                // Homogenous coordinates. https://sketchfab.com/blogs/community/scale-rotate-transform-points-3d-matrix4-part-ii/
                var pointHomogenous = new EMatrix(4, 1)
                {
                    alembicPointCloud.points[i].x, 
                    alembicPointCloud.points[i].y, 
                    alembicPointCloud.points[i].z, 
                    1
                };

                var geoReferencedPoint = geoTransformation * pointHomogenous;
                
                // Will be the coordinates system we want
                Pointcloud.rgbiPoint returnPoint = new Pointcloud.rgbiPoint();
                
                // Per-point colours are used only when there is exactly one colour per point;
                // otherwise every point gets the grey 175, 175, 175. Channels in 0..1 are scaled
                // by 255, rounded and clamped to 0..254, so 0.5 gives 128 and 1.0 gives 254.
                // Intensity is 1 in both branches.
                if (alembicPointCloud.points.Count().Equals(alembicPointCloud.colors.Count()))
                {
                    returnPoint.x =  geoReferencedPoint[0, 0] * 100;
                    returnPoint.y = geoReferencedPoint[1, 0]* 100;
                    returnPoint.z = -geoReferencedPoint[2, 0] * 100;
                    returnPoint.r = System.Convert.ToByte(System.Math.Max(0, System.Math.Min(System.Math.Round(alembicPointCloud.colors[i].r * 255), 254)));
                    returnPoint.g = System.Convert.ToByte(System.Math.Max(0, System.Math.Min(System.Math.Round(alembicPointCloud.colors[i].g * 255), 254)));
                    returnPoint.b = System.Convert.ToByte(System.Math.Max(0, System.Math.Min(System.Math.Round(alembicPointCloud.colors[i].b * 255), 254)));
                    returnPoint.i = 1;
                }
                else
                {
                    returnPoint.x =  geoReferencedPoint[0, 0] * 100;
                    returnPoint.y = geoReferencedPoint[1, 0]* 100;
                    returnPoint.z = -geoReferencedPoint[2, 0] * 100;
                    returnPoint.r = 175;
                    returnPoint.g = 175;
                    returnPoint.b = 175;
                    returnPoint.i = 1;
                }
                // Because of yield, nothing is transformed until the loader enumerates the
                // sequence, one point per step.
                yield return returnPoint;
            }
        }
    }
}
