/*
 * Wraps an overlap area's statistics computation as a toolbox command. Execute computes the
 * statistics in place, and GetResult returns the same overlap area object, not a separate
 * statistics result.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.GST;

namespace NaviModel.SVToolbox
{
    public class SVTComputeGSTStatsCommand : SVTAbstractCommand
    {
        private GSTOverlapStatistics _gst;

        public SVTComputeGSTStatsCommand(string cmdName, IOverlapArea overlapArea) : base(cmdName)
        {
            _gst = new GSTOverlapStatistics(overlapArea);
        }

        public override void Execute(progressCallback cb)
        {
            _gst.ComputeStatistics(cb);
        }

        public override Object GetResult()
        {
            return _gst.OverlapArea;
        }
    }
}
