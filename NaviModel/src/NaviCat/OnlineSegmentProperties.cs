/*
 * Holds per-segment catenary values for an online line. CopyFrom takes the drag and seabed
 * friction coefficients and the elongation unchanged from a CatenaryLineSegmentV2. It multiplies
 * the two weights and the break load by 1000. The properties afterwards expose or replace these
 * values. [Serializable] lets serializers that honour that attribute write the fields.
 */
using System;

namespace NaviModel.NaviCat
{
    [Serializable]
    public class OnlineSegmentProperties
    {
        /// <summary>
        /// Example: WeightInWaterTpm 0.04 gives WeightInWater_kg 40, BreakLoadTon 250 gives
        /// BreakLoad_kg 250000, and ElongationPct 5 stays 5. A null lineSegment throws
        /// NullReferenceException.
        /// </summary>
        public void CopyFrom(
            Alvetro.NaviCat.Online.CatenaryLineSegmentV2 lineSegment
        )
        {
            m_dDragCoefficient                = lineSegment.DragCoefficient;
            m_dSeabedFrictionCoefficient      = lineSegment.SeabedFrictionCoefficient;
            m_dWeightInAir_kgpm               = lineSegment.WeightInAirTpm * 1000;
            m_dWeightInWater_kgpm             = lineSegment.WeightInWaterTpm * 1000;
            m_dBreakLoad_kg                   = lineSegment.BreakLoadTon * 1000;
            m_dElongationPct                  = lineSegment.ElongationPct;

        }


        public double DragCoefficient
        {
            get { return m_dDragCoefficient; }
            set { m_dDragCoefficient = value; }
        }

        public double SeabedFrictionCoefficient
        {
            get { return m_dSeabedFrictionCoefficient; }
            set { m_dSeabedFrictionCoefficient = value; }
        }

        public double WeightInAir_kg
        {
            get { return m_dWeightInAir_kgpm; }
            set { m_dWeightInAir_kgpm = value; }
        }

        public double WeightInWater_kg
        {
            get { return m_dWeightInWater_kgpm; }
            set { m_dWeightInWater_kgpm = value; }
        }

        public double BreakLoad_kg
        {
            get { return m_dBreakLoad_kg; }
            set { m_dBreakLoad_kg = value; }
        }

        /// <summary>
        /// Stored as read from the segment, with no scaling from percent to a fraction.
        /// </summary>
        public double ElongationPct
        {
            get { return m_dElongationPct; }
            set { m_dElongationPct = value; }
        }

        /// <summary>
        /// All six fields start as NaN, so an unfilled segment can be told apart from one holding
        /// zero. Any comparison with NaN is false, so test these fields with double.IsNaN.
        /// </summary>
        private double m_dDragCoefficient        = double.NaN;
        private double m_dSeabedFrictionCoefficient          = double.NaN;
        private double m_dWeightInAir_kgpm               = double.NaN;
        private double m_dWeightInWater_kgpm             = double.NaN;
        private double m_dBreakLoad_kg                   = double.NaN;
        private double m_dElongationPct                   = double.NaN;

    }
}
