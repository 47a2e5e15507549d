/*
 * Holds the drag coefficient, seabed friction coefficient and weights of an online catenary line
 * item. CopyFrom fills all four from a CatenaryLineItemV2, turning the ton weights into kilograms.
 * The properties then read or overwrite these values.
 */
using System;

namespace NaviModel.NaviCat
{
    [Serializable]
    public class OnlineItemProperties
    {
        public OnlineItemProperties()
        {
        }

        /// <summary>
        /// Example: WeightInAirTon 2.5 gives WeightInAir_kg 2500, while the coefficients are copied
        /// unchanged. A null lineItem throws NullReferenceException.
        /// </summary>
        public void CopyFrom(
            Alvetro.NaviCat.Online.CatenaryLineItemV2 lineItem
        )
        {
            m_dDragCoefficient           = lineItem.DragCoefficient;
            m_dSeabedFrictionCoefficient = lineItem.SeabedFrictionCoefficient;
            m_dWeightInAir_kgpm          = lineItem.WeightInAirTon * 1000;
            m_dWeightInWater_kgpm        = lineItem.WeightInWaterTon * 1000;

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

        /// <summary>
        /// NaN marks a value that is not yet set. Each field stays NaN until CopyFrom or a setter
        /// writes it, and any arithmetic on it yields NaN.
        /// </summary>
        private double m_dDragCoefficient            = double.NaN;
        private double m_dSeabedFrictionCoefficient  = double.NaN;
        private double m_dWeightInAir_kgpm           = double.NaN;
        private double m_dWeightInWater_kgpm         = double.NaN;
    }
}
