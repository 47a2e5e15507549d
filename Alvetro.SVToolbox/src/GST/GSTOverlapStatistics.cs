/*
 * Computes cross-check statistics for one overlap area. The constructor takes a point provider
 * from the area. ComputeStatistics feeds each provider's records into CrossCheckCalculations
 * twice: first reference-line records lying in the cross line's area go into block 0, then
 * cross-line records lying in the reference line's area go into block 1. It then runs the cross
 * check, wraps the output in an OverlapStatResult, and stores that result both on the area and in
 * a result list. UseAcceptedPointsOnly chooses whether records without IsAccepted set are dropped
 * before loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.SVToolbox.CrossCheckCalculator;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.BasicStructure;

namespace Alvetro.SVToolbox.GST
{
    /// <summary>
    /// A result seen from one of two lines: SelectIndex picks the line, and the signed values and
    /// the description follow that choice.
    /// </summary>
    public interface IOverlapStatistics
    {
        EVector3D Position { get; }

        void SelectIndex(int index);
        int Status { get; }
        double SVError_mps { get; }
        double VerticalDisplacement_m { get; }
        object ResultDescription { get; }
        object ResultWarning { get; }
    }

    public class GSTOverlapStatistics
    {
        /// <summary>
        /// These are used as indices into OverlapStatResult's two-element label array, so they must
        /// stay 0 and 1 and stay distinct.
        /// </summary>
        public static int ReferenceLine = 0;
        public static int CrossLine = 1;

        IOverlapArea overlapArea;

        /// <summary>
        /// The constructor adds one provider, created from the overlap area.
        /// </summary>
        List<IPointProvider> pointProviderList = new List<IPointProvider>();
        /// <summary>
        /// Gains one entry per provider on every ComputeStatistics call and is never cleared, so
        /// repeated runs accumulate results.
        /// </summary>
        List<OverlapStatResult> statResultList = new List<OverlapStatResult>();

        bool useAcceptetPointsOnly = true;
        public GSTOverlapStatistics(IOverlapArea overlapArea)
        {
            this.overlapArea = overlapArea;
            pointProviderList.Add(overlapArea.CreatePointProvider());
        }

        #region Properties

        public bool UseAcceptedPointsOnly
        {
            get { return useAcceptetPointsOnly; }
            set { useAcceptetPointsOnly = value; }
        }

        #endregion

        #region Compute

        /// <summary>
        /// Returns false without computing anything when there are no providers. Otherwise it
        /// returns true once any result exists, including results left by earlier calls.
        /// </summary>
        public bool ComputeStatistics(progressCallback cb)
        {
            if (pointProviderList.Count <= 0) return false;

            foreach (IPointProvider pointProvider in pointProviderList)
                ComputeOverlapStatistics(pointProvider, cb);

            return statResultList.Count > 0;
        }

        void ComputeOverlapStatistics(IPointProvider pointProvider, progressCallback cb)
        {
            CrossCheckCalculations calculator = new CrossCheckCalculations();
            
            // The same value is passed to AddBlock for both blocks.
            const int requiredPointsPerCell = 179;

            int fromDbIndex = 0;  //referenceLine
            int overlappingDbIndex = 1; //crossLine

            // Each AddBlock comes before the LoadOverlapData calls for that block index; the
            // loaders use the first index argument as the block to fill.
            calculator.AddBlock(0, requiredPointsPerCell);

            if (useAcceptetPointsOnly)
                AddOverlapDataToComputationAcceptedOnly(pointProvider, cb, calculator, fromDbIndex, overlappingDbIndex);
            else
                AddOverlapDataToComputationAllPoints(pointProvider, cb, calculator, fromDbIndex, overlappingDbIndex);

            // The indices are swapped here, so block 1 holds cross-line records taken from inside
            // the reference line's area.
            calculator.AddBlock(1, requiredPointsPerCell);

            if (useAcceptetPointsOnly)
                AddOverlapDataToComputationAcceptedOnly(pointProvider, cb, calculator, overlappingDbIndex, fromDbIndex);
            else
                AddOverlapDataToComputationAllPoints(pointProvider, cb, calculator, overlappingDbIndex, fromDbIndex);

            // Runs only after both blocks are loaded, comparing block 0 against block 1.
            ICrossCheckResults ccResults = calculator.ComputeCrossCheck(fromDbIndex, overlappingDbIndex);

            OverlapStatResult newResults = new OverlapStatResult(ccResults, overlapArea);
            // The area keeps only the latest result, while statResultList keeps every one.
            overlapArea.Statistics = newResults;
            statResultList.Add(newResults);

            // Reports completion (1.0) once per provider rather than once per ComputeStatistics
            // call.
            cb(1.0,"Computation completed");
        }

        /// <summary>
        /// Records are filtered while they are enumerated, and the provider may call cb during that
        /// iteration.
        /// </summary>
        private static void AddOverlapDataToComputationAcceptedOnly(IPointProvider pointProvider, progressCallback cb, CrossCheckCalculations calculator, int fromDbIndex, int overlappingDbIndex)
        {
            foreach (DatabaseRecord record in pointProvider.GetPoints(fromDbIndex, overlappingDbIndex, cb))
                if (record.IsAccepted)
                    calculator.LoadOverlapData(fromDbIndex, record.E_cm, record.N_cm, record.depth_cm, record.angle_deg);
        }

        private static void AddOverlapDataToComputationAllPoints(IPointProvider pointProvider, progressCallback cb, CrossCheckCalculations calculator, int fromDbIndex, int overlappingDbIndex)
        {
            foreach (DatabaseRecord record in pointProvider.GetPoints(fromDbIndex, overlappingDbIndex, cb))
                calculator.LoadOverlapData(fromDbIndex, record.E_cm, record.N_cm, record.depth_cm, record.angle_deg);
        }
        #endregion

        #region Overlap Area
        /// <summary>
        /// Returns null rather than throwing when no overlap area is set.
        /// </summary>
        public List<List<EVector2D>> GetOverlapArea()
        {
            return overlapArea?.OverlapPolygon2D;
        }

        public IOverlapArea OverlapArea { get { return overlapArea; } }

        private void ExportResults(OverlapStatResult results)
        {
 
        }
        #endregion

        


    }
}
