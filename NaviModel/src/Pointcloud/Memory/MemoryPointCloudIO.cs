/*
 * Builds a new compressed point cloud file from the project's picture transform and intensity
 * table, writes it to the configured path and then loads it into this cloud. When compression is
 * not set, the method returns without writing anything.
 */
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
    using NaviModel.Pictures;

    public partial class MemoryPointCloud
    {
        #region Read / Write helper functions
        // The writing of a file straight from antother only with not adding points. The file.
        private void CreatNew(CreatPointcloudSettings bs, ProjectTree projectTree, progressCallback progres)
        {
            //Redirection to Vsion Compression PointCloud
            if (bs.compression == true)
            {
                OctreeBinaryPointCloudSave OCS = new OctreeBinaryPointCloudSave(projectTree.pictureTransform, 
                                                                                projectTree.intensitytable, 
                                                                                bs.fnFull, 
                                                                                bs.intensityfrac0, 
                                                                                bs.intensityfrac1);

                // completeSave runs before the result is written out through the binary writer.
                OCS.completeSave();

                //Write File
                WriteFileStreamNoLock(bs.fnFull, out Stream stream);
                using (BinaryWriter bw = new BinaryWriter(stream))
                {
                    OCS.WriteOut(bw);
                }

                // The file just written is loaded back, reporting progress through the callback of
                // the command that runs this method.
                LoadPoints(bs.fnFull, progres);
                return;
            }


            return;
        }

        #endregion

    }
}
