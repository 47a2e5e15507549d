using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox.GST;
using System.Globalization;
using Alvetro.Utils;

namespace NaviModel.SVToolbox
{
    /// <summary>
    /// Thin wrapper that formats one overlap result as a 3D label and forwards the reference-block
    /// choice.
    /// </summary>
    public class NMOverlapStatResult
    {
        private OverlapStatResult _statResult;

        public NMOverlapStatResult(OverlapStatResult statResult)
        {
            _statResult = statResult;
        }
        /// <summary>
        /// Returns statistic-values as a string.
        /// </summary>
        /// <returns>svError and vert displacement as strings.</returns>
        public override string ToString()
        {
            // The sound-velocity error always uses two decimals and a dot; the vertical value
            // follows the project's Z unit, and any warning is appended last.
            return _statResult.ResultDescription + ": " + _statResult.SVError_mps.ToString("F2", CultureInfo.InvariantCulture) + "[m/s] / " + EUtil.FormatWithZUnit(_statResult.VerticalDisplacement_m) + _statResult.ResultWarning;
        }
        
        /// <summary>
        /// Sets the index of which block stats are related to.
        /// </summary>
        /// <param name="index">the index of the block in the overlap area to use for statistic-calculations</param>
        public void SetStatIndex(int index)
        {
            // Index 0 or 1 selects which of the two overlapping blocks is the reference.
            _statResult.SelectIndex(index);
        }
        /// <summary>
        /// the midpoint of the overlap area.
        /// </summary>
        public EVector3D Pos
        {
            get
            {
                return _statResult.Position;
            }
        }
    }
}
