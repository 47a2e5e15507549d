/*
 * Merges a list of block arrays into one, using a settable no-data value.
 */
using System.Collections.Generic;

namespace NaviModel.DTM.Exporters
{
    public interface IBlockMerger<T>
    {
        T NoDataValue { get; set; }

        T[] MergeBlocks(List<T[]> blockDataList, uint widthX, uint heightY);
    }
}
