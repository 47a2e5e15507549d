using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    /// <summary>
    /// Cross Check Results
    /// </summary>
    public class CrossCheckResults : ICrossCheckResults
    {
        /// <summary>
        /// Starts at 1, so a result that returns before the computation finishes still reports as
        /// not computed.
        /// </summary>
        private int _status = 1;
        private double _cellSize_m;
        private EVector3D _position_m;
        private int _observations;
        private int _minAdjustedCells;
        private double _depthDifference_m;
        private double _stdDev;
        private double _varianceDepthDifference;
        private double _stdDevDepthDifference;

        private int _linePointCount;
        private int _lineCellCount;
        private double _lineCentreError_m;
        private double _lineSvError_mps;
        private double _lineRoughness_m;

        private int _crossPointCount;
        private int _crossCellCount;
        private double _crossCentreError_m;
        private double _crossSvError_mps;
        private double _crossRoughness_m;
        

        /// <summary>
        /// TD Status
        /// </summary>
        public int Status { get => _status; set => _status = value; }

        /// <summary>
        /// Cell Size M.
        /// </summary>
        public double CellSize_m { get => _cellSize_m; set => _cellSize_m = value; }

        /// <summary>
        /// Position M.
        /// </summary>
        public EVector3D Position_m { get => _position_m; set => _position_m = value; }

        /// <summary>
        /// Observations
        /// </summary>
        public int Observations { get => _observations; set => _observations = value; }

        /// <summary>
        /// Minimum Adjusted Cells
        /// </summary>
        public int MinAdjustedCells { get => _minAdjustedCells; set => _minAdjustedCells = value; }

        /// <summary>
        /// Depth Difference M.
        /// </summary>
        public double DepthDifference_m { get => _depthDifference_m; set => _depthDifference_m = value; }

        /// <summary>
        /// Standard Deviation
        /// </summary>
        public double StdDev { get => _stdDev; set => _stdDev = value; }

        /// <summary>
        /// Variance Depth Difference
        /// </summary>
        public double VarianceDepthDifference { get => _varianceDepthDifference; set => _varianceDepthDifference = value; }

        /// <summary>
        /// Std. Deviation Depth Difference
        /// </summary>
        public double StdDevDepthDifference { get => _stdDevDepthDifference; set => _stdDevDepthDifference = value; }

        /// <summary>
        /// Line Point Count
        /// </summary>
        public int LinePointCount { get => _linePointCount; set => _linePointCount = value; }

        /// <summary>
        /// Line Cell Count
        /// </summary>
        public int LineCellCount { get => _lineCellCount; set => _lineCellCount = value; }

        /// <summary>
        /// Line Centre Error M.
        /// </summary>
        public double LineCentreError_m { get => _lineCentreError_m; set => _lineCentreError_m = value; }

        /// <summary>
        /// Line SV Error, ms-1
        /// </summary>
        public double LineSVError_mps { get => _lineSvError_mps; set => _lineSvError_mps = value; }

        /// <summary>
        /// Line Roughness m.
        /// </summary>
        public double LineRoughness_m { get => _lineRoughness_m; set => _lineRoughness_m = value; }

        /// <summary>
        /// Cross Point Count
        /// </summary>
        public int CrossPointCount { get => _crossPointCount; set => _crossPointCount = value; }

        /// <summary>
        /// Cross Cell Count
        /// </summary>
        public int CrossCellCount { get => _crossCellCount; set => _crossCellCount = value; }

        /// <summary>
        /// Cross Centre Error, m.
        /// </summary>
        public double CrossCentreError_m { get => _crossCentreError_m; set => _crossCentreError_m = value; }

        /// <summary>
        /// Cross SV Error, ms-1
        /// </summary>
        public double CrossSVError_mps { get => _crossSvError_mps; set => _crossSvError_mps = value; }

        /// <summary>
        /// Cross Roughness, m
        /// </summary>
        public double CrossRoughness_m { get => _crossRoughness_m; set => _crossRoughness_m = value; }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="ser">ESerializer</param>
        public void Serialize(ESerializer ser)
        {
            // Each field is paired with a key and a default value. Several defaults are -1 or NaN,
            // but CrossPointCount and CrossCellCount default to 0.
            ser.SerializeInt(ref _status, "Status", 1);
            ser.SerializeDouble(ref _cellSize_m, "CellSize_m", -1.0);
            ser.SerializeVector(ref _position_m, "Position_m", new EVector3D(double.NaN, double.NaN, double.NaN));
            ser.SerializeInt(ref _observations, "Observations", -1);
            ser.SerializeInt(ref _minAdjustedCells, "MinAdjustedCells", -1);
            ser.SerializeDouble(ref _depthDifference_m, "DepthDifference_m", 0.0);
            ser.SerializeDouble(ref _stdDev, "StdDev", 0.0);
            ser.SerializeDouble(ref _varianceDepthDifference, "VarianceDepthDifference", 0.0);
            ser.SerializeDouble(ref _stdDevDepthDifference, "StdDevDepthDifference", 0.0);
            ser.SerializeInt(ref _linePointCount, "LinePointCount", -1);
            ser.SerializeInt(ref _lineCellCount, "LineCellCount", -1);
            // The key omits the "_m" suffix used by the property name, and the stored data depends
            // on this exact string.
            ser.SerializeDouble(ref _lineCentreError_m, "LineCentreError", 0.0);
            ser.SerializeDouble(ref _lineSvError_mps, "LineSvError_mps", 0.0);
            ser.SerializeDouble(ref _lineRoughness_m, "LineRoughness_m", 0.0);
            ser.SerializeInt(ref _crossPointCount, "CrossPointCount", 0);
            ser.SerializeInt(ref _crossCellCount, "CrossCellCount", 0);
            // As with the line value, this key has no "_m" suffix, and renaming it would change
            // what is stored and read back.
            ser.SerializeDouble(ref _crossCentreError_m, "CrossCentreError", 0.0);
            ser.SerializeDouble(ref _crossSvError_mps, "CrossSvError_mps", 0.0);
            ser.SerializeDouble(ref _crossRoughness_m, "CrossRoughness_m", 0.0);
        }

        /// <summary>
        /// Serialize List
        /// </summary>
        /// <param name="sListName">List Name</param>
        /// <param name="v">ESerializable List</param>
        /// <param name="bSaving">Is Saving</param>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            // These results hold no lists, so list serialization is refused.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get Type Name
        /// </summary>
        /// <returns>Type Name</returns>
        public string GetTypeName()
        {
            // This differs from the class name by a missing "s" and is the type key written for
            // these results.
            return "CrossCheckResult";
        }
    }
}
