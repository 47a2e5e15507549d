using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.NEDBAccess;
using Alvetro.Utils;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Class used to write back data to external databases.
    /// </summary>
    public class PtWriteback
    {
        public static void wSaveSmoothedPipetrackerToNE(PipContainer pipContainerSmoothedValues)
        {
            List<NEDBTrack> updateList = new List<NEDBTrack>();
            // m_vSource drives the loop, so the point, quality and time lists must be at least as
            // long; each index describes one sample.
            for (int i = 0; i < pipContainerSmoothedValues.m_vSource.Count; i++)
            {
                if (pipContainerSmoothedValues.m_vSource[i].path.StartsWith("naviedit://"))
                {
                    NEDBTrack track = new NEDBTrack();
                    track.blockID = (uint)pipContainerSmoothedValues.m_vSource[i].blockid;
                    track.point = pipContainerSmoothedValues.m_vPoints[i];
                    track.quality = (uint)pipContainerSmoothedValues.m_vQuality[i];
                    track.time = pipContainerSmoothedValues.m_vTime[i];
                    updateList.Add(track);
                }
            }

            // No qualifying sample means no connection is opened.
            if (updateList.Count == 0) return;

            var connection = NEDBAccess.OpenNEDBAccess();
            if (connection == null) return;

            connection.modifySmoothedPipetracker(updateList);
            connection.Dispose();
        }

        public static void wSavePipetrackerRejectionToNE(PipContainer pipContainer)
        {
            List<NEDBPipetrackerRejection> updateList = new List<NEDBPipetrackerRejection>();
            // Each block id is collected once, so the report note below is written once per block
            // even when many samples share it.
            HashSet<int> updatedBlocks = new HashSet<int>();

            for (int i = 0; i < pipContainer.m_vSource.Count; i++)
            {
                if (pipContainer.m_vSource[i].path.StartsWith("naviedit://"))
                {
                    NEDBPipetrackerRejection rejection = new NEDBPipetrackerRejection();
                    rejection.blockID = (uint)pipContainer.m_vSource[i].blockid;
                    rejection.seq = 0;
                    rejection.rejection = pipContainer.m_vMeta[i].nRejectionFlag;
                    rejection.time = pipContainer.m_vTime[i];
                    updateList.Add(rejection);
                    updatedBlocks.Add((int) rejection.blockID);
                }
            }

            if (updatedBlocks.Count == 0) return;
            // A single entry whose block id is uint.MaxValue cancels the whole write; nothing is
            // sent.
            if (!checkRejectionList(updateList)) return;

            var connection = NEDBAccess.OpenNEDBAccess();
            if (connection == null) return;

            connection.modifyPipetrackerRejection(updateList);

            foreach (var blockId in updatedBlocks)
            {
                // Blocks that fail to open are skipped; the rejections are already written by this
                // point.
                var block = NEDBAccess.openBlock(connection.dbLogin, (int)blockId);
                if (block != null)
                {
                    string msg = "Block opened by NaviModel\r\n";
                    DateTime datetime = DateTime.Now;
                    string strDate = string.Format("{0:d. MMM yyyy HH:mm:ss}", datetime);

                    // The note is a header line, the local timestamp and the saved-filters line,
                    // each ended by CRLF.
                    block.AppendReportText(msg + "At " + strDate + "\r\n" + "Pipetracker filters saved to NaviEdit.\r\n", null, null);
                }
            }

            connection.Dispose();
        }

        /// <summary>
        /// Returns false as soon as any rejection carries uint.MaxValue as its block id; an empty
        /// list passes.
        /// </summary>
        private static bool checkRejectionList(List<NEDBPipetrackerRejection> rejectionList)
        {
            foreach (var item in rejectionList)
            {
                if (item.blockID == uint.MaxValue)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
