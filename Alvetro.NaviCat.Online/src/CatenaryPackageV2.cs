/*
 * Extends the base package, item and segment with line physics (weights, drag and seabed friction,
 * elongation, break load) and with fairlead angle and tension, all starting as NaN until set. Each
 * V2 class can turn itself back into its base class through a downgrade interface, which drops the
 * extra values. ToCatenaryPackage walks the package's items and segment and converts each one that
 * implements those interfaces, yielding plain base objects.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Alvetro.NaviCat.Online
{
    [Serializable]
    public class CatenaryPackageV2 : CatenaryPackage, ICatenaryPackageDowngradable
    {
        /// <summary>
        /// ToCatenaryPackage does not copy this, so the calc parameters are absent from a
        /// downgraded package.
        /// </summary>
        protected CatenaryLineCalcParametres m_CalcParametres;
        public CatenaryLineCalcParametres CalcParametres
        {
            get
            {
                return this.m_CalcParametres;
            }

            set
            {
                this.m_CalcParametres = value;
            }
        }
        /// <summary>
        /// Builds a new base package from the copied scalar fields. Items that do not implement
        /// ICatenaryLineItemDowngradable, such as a plain CatenaryLineItem, are skipped, so two V2
        /// items plus one base item yield two items. The segment likewise stays null unless it
        /// implements ICatenaryLineSegmentDowngradable.
        /// </summary>
        public CatenaryPackage ToCatenaryPackage()
        {
            var catenaryPackage = new CatenaryPackage();
            catenaryPackage.Name = this.Name;
            catenaryPackage.packageType = this.packageType;
            catenaryPackage.GUID = this.GUID;
            catenaryPackage.NoSegments = this.NoSegments;
            catenaryPackage.UpdateTime = this.UpdateTime;
            if (this.itemList != null)
            {
                foreach (CatenaryLineItem item in this.itemList)
                {
                    if (item is ICatenaryLineItemDowngradable)
                    {
                        catenaryPackage.itemList.Add(((ICatenaryLineItemDowngradable)item).ToCatenaryLineItem());
                    }
                }
            }

            if (this.lineSegment != null && this.lineSegment is ICatenaryLineSegmentDowngradable)
            {
                catenaryPackage.lineSegment = ((ICatenaryLineSegmentDowngradable)this.lineSegment).ToCatenaryCatenaryLineSegment();
            }

            return catenaryPackage;
        }
    }

    [Serializable]
    public class CatenaryLineCalcParametres
    {
        /// <summary>
        /// Both this public field and the property wrapping it are public, so JSON.NET writes the
        /// value under both names.
        /// </summary>
        public double m_dAngleAtFairlead_deg = double.NaN;
        public double m_dTensionAtFairlead_ton = double.NaN;

        public double AngleAtFairleadDeg
        {
            get { return this.m_dAngleAtFairlead_deg; }
            set { this.m_dAngleAtFairlead_deg = value; }
        }
        public double TensionAtFairleadTon
        {
            get { return this.m_dTensionAtFairlead_ton; }
            set { this.m_dTensionAtFairlead_ton = value; }
        }
    }

    [Serializable]
    public class CatenaryLineItemV2 : CatenaryLineItem, ICatenaryLineItemDowngradable
    {
        /// <summary>
        /// These fields are protected, so the serializer reads and writes them only through the
        /// public properties below.
        /// </summary>
        protected double m_dWeightInAir_ton = double.NaN;
        protected double m_dWeightInWater_ton = double.NaN;
        protected double m_dDragCoefficient = double.NaN;
        protected double m_dSeabedFrictionCoefficient = double.NaN;

        public double WeightInAirTon
        {
            get { return m_dWeightInAir_ton; }
            set { m_dWeightInAir_ton = value; }
        }
        public double WeightInWaterTon
        {
            get { return m_dWeightInWater_ton; }
            set { m_dWeightInWater_ton = value; }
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

        /// <summary>
        /// Copies the shared fields into a new base item, and the weights and coefficients are
        /// dropped. The arrays are assigned by reference, so later edits to position_m, size_m or
        /// drawOffset_m on either object show in both.
        /// </summary>
        public CatenaryLineItem ToCatenaryLineItem()
        {
            return new CatenaryLineItem()
            {
                Color = this.Color,
                drawOffset_m = this.drawOffset_m,
                gyro_deg = this.gyro_deg,
                Name = this.Name,
                position_m = this.position_m,
                size_m = this.size_m,
                type = this.type
            };
        }
    }

    [Serializable]
    public class CatenaryLineSegmentV2 : CatenaryLineSegment, ICatenaryLineSegmentDowngradable
    {
        protected double m_dWeightInAir_tpm = double.NaN;
        protected double m_dWeightInWater_tpm = double.NaN;
        protected double m_dDragCoefficient = double.NaN;
        protected double m_dSeabedFrictionCoefficient = double.NaN;
        protected double m_dElongation_pct = double.NaN;
        protected double m_dBreakLoad_ton = double.NaN;

        public double WeightInAirTpm
        {
            get { return m_dWeightInAir_tpm; }
            set { m_dWeightInAir_tpm = value; }
        }
        public double WeightInWaterTpm
        {
            get { return m_dWeightInWater_tpm; }
            set { m_dWeightInWater_tpm = value; }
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
        public double ElongationPct
        {
            get { return m_dElongation_pct; }
            set { m_dElongation_pct = value; }
        }
        public double BreakLoadTon
        {
            get { return m_dBreakLoad_ton; }
            set { m_dBreakLoad_ton = value; }
        }

        /// <summary>
        /// As with items, positionArray_enzcm is shared by reference, not copied, and the six
        /// V2-only values are dropped.
        /// </summary>
        public CatenaryLineSegment ToCatenaryCatenaryLineSegment()
        {
            return new CatenaryLineSegment()
            {
                Color = this.Color,
                Diameter_m = this.Diameter_m,
                Name = this.Name,
                positionArray_enzcm = this.positionArray_enzcm,
                positionEndIdx = this.positionEndIdx,
                positionFunction = this.positionFunction,
                positionStartIdx = this.positionStartIdx,
                positionTotalIdx = this.positionTotalIdx,
                segmentIndex = this.segmentIndex
            };
        }
    }
}
