/*
 * Holds one cross-check result for an overlap area and shows it from either line's viewpoint. The
 * constructor copies the area's midpoint and its two line labels. Most properties pass straight
 * through to the ICrossCheckResults, while SVError_mps, VerticalDisplacement_m and
 * ResultDescription depend on the index set by SelectIndex. GetStatistics builds display text,
 * GetReportItem builds report text for both lines, and Serialize saves or restores the position,
 * labels, selection and the results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Alvetro.SVToolbox.CrossCheckCalculator;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace Alvetro.SVToolbox.GST
{
    public class OverlapStatResult : IOverlapStatistics, SVToolbox.IOverlapStatistics, ESerializable, ISvtReportItem
    {
        /// <summary>
        /// Holds NaN in all three components for a result built without data.
        /// </summary>
        private EVector3D pos_cm;
        private ICrossCheckResults crossCheckResults;
        /// <summary>
        /// SelectIndex keeps this at 0 or 1, but Serialize loads it directly.
        /// </summary>
        int _selectedIndex = 0;
        /// <summary>
        /// Indexed by GSTOverlapStatistics.ReferenceLine and CrossLine; the parameterless
        /// constructor leaves both entries null.
        /// </summary>
        string[] lineLabels = new string[2];

        /// <summary>
        /// crossCheckResults stays null until Serialize loads it, so check
        /// HasValidCrossCheckResults before reading the pass-through properties.
        /// </summary>
        public OverlapStatResult()
        {
            crossCheckResults = null;
            pos_cm = new EVector3D(double.NaN, double.NaN, double.NaN);
            _selectedIndex = 0;
           
        }

        public OverlapStatResult(ICrossCheckResults inCrossCheckResults, IOverlapArea overlapArea)
        {
           

            crossCheckResults = inCrossCheckResults;
            pos_cm = new EVector3D(overlapArea.MidPoint);
            lineLabels[GSTOverlapStatistics.CrossLine] = overlapArea.SubLabelAt(GSTOverlapStatistics.CrossLine); 
            lineLabels[GSTOverlapStatistics.ReferenceLine] = overlapArea.SubLabelAt(GSTOverlapStatistics.ReferenceLine);
        }

        #region Properties

        public EVector3D Position { get { return pos_cm; } }

        /// <summary>
        /// Any index other than 0 or 1 is ignored and the previous selection stays.
        /// </summary>
        public void SelectIndex(int index)
        {
            if (index != GSTOverlapStatistics.CrossLine &&
                index != GSTOverlapStatistics.ReferenceLine)
                return;

            _selectedIndex = index;
        }

        public bool HasValidCrossCheckResults { get { return crossCheckResults != null; } }

        /// <summary>
        /// This and the properties below read crossCheckResults directly, so they throw
        /// NullReferenceException while it is null.
        /// </summary>
        public int Status { get { return crossCheckResults.Status; } }
        public double CellSize_m { get { return crossCheckResults.CellSize_m; } }
        public EVector3D Position_m { get { return crossCheckResults.Position_m; } }
        public int Observations { get { return crossCheckResults.Observations; } }

        public double DepthDifference_m { get { return crossCheckResults.DepthDifference_m; } }
        public double StdDev { get { return crossCheckResults.StdDev; } }
        public double VarianceDepthDifference { get { return crossCheckResults.VarianceDepthDifference; } }
        public double StdDevDepthDifference { get { return crossCheckResults.StdDevDepthDifference; } }

        public int LinePointCount { get { return crossCheckResults.LinePointCount; } }
        public int LineCellCount { get { return crossCheckResults.LineCellCount; } }
        public double LineCentreError_m { get { return crossCheckResults.LineCentreError_m; } }
        public double LineSVError_mps { get { return crossCheckResults.LineSVError_mps; } }
        public double LineRoughness_m { get { return crossCheckResults.LineRoughness_m; } }

        public int CrossPointCount { get { return crossCheckResults.CrossPointCount; } }
        public int CrossCellCount { get { return crossCheckResults.CrossCellCount; } }
        public double CrossCentreError_m { get { return crossCheckResults.CrossCentreError_m; } }
        public double CrossSVError_mps { get { return crossCheckResults.CrossSVError_mps; } }
        public double CrossRoughness_m { get { return crossCheckResults.CrossRoughness_m; } }

        public string ReferenceLine { get { return lineLabels[GSTOverlapStatistics.ReferenceLine]; } }
        public string CrossLine { get {  return lineLabels[GSTOverlapStatistics.CrossLine]; ; } }

        /// <summary>
        /// The cross-line error is negated and the reference-line error is returned as is; for
        /// example, a CrossSVError_mps of 1.5 reads as -1.5 when the cross line is selected.
        /// </summary>
        public double SVError_mps
        { get { return (_selectedIndex != GSTOverlapStatistics.ReferenceLine) ? CrossSVError_mps * -1 : LineSVError_mps; } }

        /// <summary>
        /// One depth difference serves both lines and is negated for the cross line: a difference
        /// of 0.12 m reads as 0.12 for the reference line and -0.12 for the cross line.
        /// </summary>
        public double VerticalDisplacement_m { get { return DepthDifference_m * ((_selectedIndex == GSTOverlapStatistics.ReferenceLine) ? 1 : -1); } }

        public Object ResultDescription 
        {
            get
            {
                return (_selectedIndex != GSTOverlapStatistics.ReferenceLine) ? "Cross Line (" + CrossLine + ")" : "Reference Line (" + ReferenceLine + ")";
            }
        }
               
        public Object ResultWarning
        {
            get
            {
                // Flags the result when there are fewer observations than MinAdjustedCells, and is
                // an empty string otherwise.
                return (crossCheckResults.Observations < crossCheckResults.MinAdjustedCells) ? " (Poor Quality)" : "";
            }
        }
       
        #endregion

        public string GetStatistics(bool fullDisplay)
        {
            return fullDisplay ? GetStatisticsFull() : GetStatisticsSimple();
        }

        string GetStatisticsFull()
        {
            // Gives the description, the SV error with two decimals, "[m/s] / ", the displacement
            // formatted by EUtil, then the warning. The invariant culture keeps the decimal
            // separator a dot.
            return 
                ResultDescription.ToString() + ": " +
                SVError_mps.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "[m/s] / " +
                EUtil.FormatWithZUnit(VerticalDisplacement_m, true) + " " +
                ResultWarning.ToString(); ;
        }


        string GetStatisticsSimple()
        {
            return
                SVError_mps.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "[m/s] / " +
                EUtil.FormatWithZUnit(VerticalDisplacement_m, true) + " " +
                ResultWarning.ToString(); ;
        }

        /// <summary>
        /// Behaves the same as SelectIndex, so invalid indices are ignored here too.
        /// </summary>
        public void SelectStatistics(int index)
        {
            SelectIndex(index);
        }
        #region ESerializable Members
       

        /// <summary>
        /// The same method both saves and loads, so the order and names of the fields must match in
        /// both directions. The labels are copied into locals and written back to the array only
        /// when loading.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeVector(ref pos_cm, "Position_cm");
            string labelA = lineLabels[0];
            string labelB = lineLabels[1];
            ser.SerializeString(ref labelA, "LabelA");
            ser.SerializeString(ref labelB, "LabelB");
            if (ser.IsLoading())
            {
                lineLabels[0] = labelA;
                lineLabels[1] = labelB;
            }
            ser.SerializeInt(ref _selectedIndex, "SelectedIndex");
            // The position is stored in centimetres, matching pos_cm from the overlap area's
            // midpoint. A result made by the parameterless constructor gets its cross-check
            // results created here, so loading fills them.
            if (ser.IsLoading() && crossCheckResults == null) crossCheckResults = new CrossCheckResults();
            ser.SerializeSerializable(crossCheckResults, "CrossCheckResults");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }
        #endregion

        #region ISVtReportItem Members
        public string GetTypeName()
        {
            return "OverlapStatResult";
        }

        /// <summary>
        /// Switches the selection to each line in turn to reuse GetStatistics, then restores the
        /// caller's selection. The report therefore always lists the reference line first and the
        /// cross line second, whatever was selected before.
        /// </summary>
        public string GetReportItem()
        {
            StringBuilder builder = new StringBuilder();
            // With the index constants at 0 and 1, this prints the reference label before the
            // cross label.
            builder.AppendLine("Overlap: " + lineLabels[0] + "/" + lineLabels[1]);
            // The position comes from crossCheckResults in metres, not from pos_cm.
            builder.AppendLine("Position: " + 
                "(" + this.Position_m.x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +
                ", " + this.Position_m.y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ")");

            int selectedIndex = _selectedIndex;
            this.SelectIndex(GSTOverlapStatistics.ReferenceLine);
            builder.AppendLine(GetStatistics(true));
            this.SelectIndex(GSTOverlapStatistics.CrossLine);
            builder.AppendLine(GetStatistics(true));
            _selectedIndex = selectedIndex;
            return builder.ToString();
        }
        #endregion
    }
}
