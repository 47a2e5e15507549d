using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Results Contract
    /// </summary>
    public interface ICrossCheckResults : ESerializable
    {
        /// <summary>
        /// Status
        /// </summary>
        int Status { get; set; }

        /// <summary>
        /// Cell Size M.
        /// </summary>
        double CellSize_m { get; set; }

        /// <summary>
        /// Cross Check Position
        /// </summary>
        EVector3D Position_m { get; set; }

        /// <summary>
        /// Observations
        /// </summary>
        int Observations { get; set; }

        /// <summary>
        /// Min. Adjusted Cells
        /// </summary>
        int MinAdjustedCells { get; set; }

        /// <summary>
        /// Depth Difference Meters
        /// </summary>
        double DepthDifference_m { get; set; }

        /// <summary>
        /// Standard Deviation
        /// </summary>
        double StdDev { get; set; }

        /// <summary>
        /// Variance Depth Difference
        /// </summary>
        double VarianceDepthDifference { get; set; }

        /// <summary>
        /// Standard Deviation Depth Difference
        /// </summary>
        double StdDevDepthDifference { get; set; }

        /// <summary>
        /// Line Point Count
        /// </summary>
        int LinePointCount { get; set; }

        /// <summary>
        /// Line Cell Count
        /// </summary>
        int LineCellCount { get; set; }

        /// <summary>
        /// Line Centre Error Meters
        /// </summary>
        double LineCentreError_m { get; set; }

        /// <summary>
        /// Line SV Error Meters per Second
        /// </summary>
        double LineSVError_mps { get; set; }

        /// <summary>
        /// Line Roughness Meters
        /// </summary>
        double LineRoughness_m { get; set; }

        /// <summary>
        /// Cross Point Count
        /// </summary>
        int CrossPointCount { get; set; }

        /// <summary>
        /// Cross Cell Count
        /// </summary>
        int CrossCellCount { get; set; }

        /// <summary>
        /// Cross Centre Error Meters
        /// </summary>
        double CrossCentreError_m { get; set; }

        /// <summary>
        /// Cross SV Error Meters per Second
        /// </summary>
        double CrossSVError_mps { get; set; }

        /// <summary>
        /// Cross Roughness Meters
        /// </summary>
        double CrossRoughness_m { get; set; }
    }
}
