/*
 * Implements IBlockInfo for a DTM surface. The constructor resolves the surface name to its
 * numeric file ID in the surface tree's database and fetches that ID's leaf maps, once for each
 * file name the database returns.
 */
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel.DTM.Exporters
{
    public class BlockInfo<T> : IBlockInfo
    {
        public BlockInfo(DtmInfo dtmInfo, string surface, double noData)
        {
            foreach (string NameSur in dtmInfo.sur.tree.db.getFileNames())
            {
                int num = (int)dtmInfo.sur.tree.db.getFileID(surface, false);
                var todo = dtmInfo.sur.getLeafMaps(num);
            }
        }

        public EVector2D GetPosition_m()
        {
            throw new NotImplementedException();
        }

        public int nDataXSize { get; }

        public int nDataYSize { get; }

        public double BlockSizeX_m { get; }

        public double BlockSizeY_m { get; }

        public T1[] GetBlockData<T1>()
        {
            throw new NotImplementedException();
        }

        public double NoData { get; }
        public EBoundingBox boundingBox { get; }
    }
}
