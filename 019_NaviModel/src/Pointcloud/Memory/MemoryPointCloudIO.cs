using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using DataIO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Utils;
using progressCallback = Alvetro.Common.MGeometry.progressCallback;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        #region Read / Write helper functions
        // The writing of a file straight from antother only with not adding points. The file.
        private void CreatNew(CreatPointcloudSettings bs, ProjectTree projectTree, progressCallback progres)
        {
            //Redirection to Vsion Compression PointCloud
            if (bs.compression == true)
            {
                // Only the compression path does anything; without compression the method returns
                // with no effect.
                OctreeBinaryPointCloudSave OCS = new OctreeBinaryPointCloudSave(projectTree.pictureTransform, 
                                                                                projectTree.intensitytable, 
                                                                                bs.fnFull, 
                                                                                bs.intensityfrac0, 
                                                                                bs.intensityfrac1);

                OCS.completeSave();

                //Write File
                WriteFileStreamNoLock(bs.fnFull, out Stream stream);
                using (BinaryWriter bw = new BinaryWriter(stream))
                {
                    OCS.WriteOut(bw);
                }

                // The file just written is loaded back as the points of this cloud.
                LoadPoints(bs.fnFull, progres);
                return;
            }


            return;
        }

        #endregion
        #region Export Functions For Python

        public class ExportNormalisedXYZ : Alvetro.Utils.Command
        {
            private eList<rgbiPoint> exportList;
            private string filename;

            public ExportNormalisedXYZ(eList<rgbiPoint> exportList, string filename) : base()
            {
                this.exportList = exportList;
                this.filename = filename;
            }

            protected override bool doWork(object o, Alvetro.Utils.progressCallback callback)
            {
                bool result = false;
                try
                {
                    // max_z starts at 0, so when all z values are negative the vertical shift is
                    // 0.
                    var max_z = 0.0;
                    foreach (rgbiPoint cpix in exportList)
                    {
                        if (cpix.z > max_z) max_z = cpix.z;
                    }

                    var Len = exportList.Count;
                    EMatrix3D _rotmat = EMatrix3D.rotationMatrixDEG(new EVector3D(0, 0, -180.0f));

                    // The pivot is the first point scaled by 0.25 and rotated about itself.
                    var pivot = _rotmat.RotateVector(exportList[0] * 0.25f, exportList[0] * 0.25f);

                    using (var file = EFile.writeFileStream(filename))
                    using (var writer = new StreamWriter(file))
                    {
                        for (int a = 0; a < Len; a++)
                        {
                            // Every point is scaled by 0.25, rotated 180 degrees about the scaled
                            // first point, and shifted by the pivot in x and z.
                            rgbiPoint pos = _rotmat.RotateTranslateVector(exportList[a] * 0.25f, exportList[0] * 0.25f) - new EVector3D(-pivot.x, 0, -pivot.z);
                            // Heights are shifted so that the highest scaled point sits at 0.
                            pos.y = pos.y - max_z * 0.25f;

                            // The values are truncated to whole numbers and written in x, z, y
                            // order.
                            writer.Write((long)pos.x);
                            writer.Write(" ");
                            writer.Write((long)pos.z);
                            writer.Write(" ");
                            writer.Write((long)pos.y);
                            writer.WriteLine();
                        }
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    // Rethrowing with throw ex resets the stack trace of the exception.
                    throw ex;
                }
                return result;
            }
        }
        #endregion

    }
}
