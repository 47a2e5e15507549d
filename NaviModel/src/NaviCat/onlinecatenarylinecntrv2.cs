/*
 * Extends the online catenary line container so that version-2 packages also carry fairlead
 * calculation results. processPackage runs the base handling first, then copies angle and tension
 * from a CatenaryPackageV2 into a parameters object created on first use. That object feeds the
 * read-only "Calc Results" grid rows through two properties that return NaN until results exist,
 * and Serialize stores it under "CatenaryCalcParametres".
 */
using SelroNor;

using Alvetro.NaviCat.Online;
using Alvetro.Common.ESerializer;

namespace NaviModel.NaviCat
{
    public class OnlineCatenaryLineCntrV2 : OnlineCatenaryLineCntr
    {
        public OnlineCatenaryLineCntrV2()
            : base()
        {
        }

        public OnlineCatenaryLineCntrV2(string guid, string label)
            : base(guid, label)
        { }

        public static string s_GetTypeName()
        {
            return ("CATENARYLINECNTRV2");
        }

        public override string GetTypeName()
        {
            return (OnlineCatenaryLineCntrV2.s_GetTypeName());
        }

        internal override void processPackage(CatenaryPackage ncPck)
        {
            base.processPackage(ncPck);

            // Packages that are not V2 leave any earlier calc results untouched.
            if (ncPck is CatenaryPackageV2)
            {
                ProcessCatenaryPackageV2((CatenaryPackageV2)ncPck);
            }
        }

        protected CatenaryLineCalcParametres m_catenaryCalcParam;

        private void ProcessCatenaryPackageV2(CatenaryPackageV2 ncPck)
        {
            // A package without parameters keeps the previous values; otherwise the same object is
            // reused and overwritten, not replaced.
            if (ncPck.CalcParametres != null)
            {
                if (m_catenaryCalcParam == null)
                {
                    m_catenaryCalcParam = new CatenaryLineCalcParametres();
                }

                m_catenaryCalcParam.AngleAtFairleadDeg = ncPck.CalcParametres.AngleAtFairleadDeg;
                m_catenaryCalcParam.TensionAtFairleadTon = ncPck.CalcParametres.TensionAtFairleadTon;
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // The category appears only once results have arrived from a package or been loaded.
            if (m_catenaryCalcParam != null)
            {
                dgc.addCategory("Calc Results");
                // The second argument of each row must match the name of a property below, such as
                // TensionAtFairleadInTon.
                dgc.addDouble("Tension at fairlead", "TensionAtFairleadInTon", "ton", 1d, 2, "Tension at fairlead [ton].").setReadOnly(true);
                dgc.addDouble("Angle at fairlead", "AngleAtFairleadInDeg", "deg", 1d, 1, "Angle at fairlead [deg].").setReadOnly(true);
            }
        }

        protected double TensionAtFairleadInTon
        {
            get
            {
                if (m_catenaryCalcParam == null)
                {
                    return double.NaN;
                }
                return m_catenaryCalcParam.TensionAtFairleadTon;
            }
        }

        protected double AngleAtFairleadInDeg
        {
            get
            {
                if (m_catenaryCalcParam == null)
                {
                    return double.NaN;
                }
                return   m_catenaryCalcParam.AngleAtFairleadDeg;
            }
        }


        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            if (ser.IsLoading())
            {
                // Loading always assigns a new non-null object, so the Calc Results rows appear
                // after any load.
                var tmpOlCat = new CatenaryLineCalcParametres();
                ser.SerializeClass(tmpOlCat, "CatenaryCalcParametres");
                m_catenaryCalcParam = tmpOlCat;

                // After loading, the label is taken from the model name.
                this.label = this.EModel.Name;
            }

            if (ser.IsSaving())
            {
                ser.SerializeClass(m_catenaryCalcParam, "CatenaryCalcParametres");
            }
        }

    }
}
