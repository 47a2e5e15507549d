/*
 * Provides a colour mode that shows uncertainty, keeping its display range in metres on a
 * ColorModeTpu model and handing per-pixel colour work to a TpuInspectionTool. The constructor
 * builds the ColMode_TPU displayer and registers this object as its TPUCalculation, so the
 * displayer can call back in. initTPURUnner must be called afterwards to attach the tool. Until
 * then, colour requests return an empty grid and range requests leave the stored values alone.
 */
using System.Collections.Generic;
using System.Linq;
using CaltaTec;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.DTM.Maps;
using NaviModel.TPUTPE;
namespace NaviModel
{
    class NMColorMode_TPU : NMColorMode, ColMode_TPU.TPUCalculation
    {
        private ColMode_TPU displayer;
        public ColorModeTpu EModel
        {
            get { return (ColorModeTpu)base.EModel; }
            set { base.EModel = value; }
        }
        new public static string s_GetTypeName() { return "COLORMODE_TPU"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        private TpuInspectionTool m_TheoryRunner;
        public List<bool> m_ImageInUseList = new List<bool>();
        protected DirtyCheck dc = new DirtyCheck();
        /// <summary>
        /// From_m and To_m start at 0 and 20, the same defaults Serialize falls back to.
        /// </summary>
        public NMColorMode_TPU()
        {
            EModel = new ColorModeTpu();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name = "TPU calculation";
            EModel.From_m = 0;
            EModel.To_m = 20;

            // The displayer shares this model object, and its TPU scale is the TPUReader scale
            // truncated to int.
            displayer = new ColMode_TPU(EModel);
            displayer.m_TPUCalculation = this;
            displayer.m_TPUScale = (int)TPUReader.TPUScale;
        }
        public void initTPURUnner(TpuInspectionTool TheoryRunner)
        {
            m_TheoryRunner = TheoryRunner;
        }
        override public ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        override public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => { return EModel.From_m; },
                                (n) => { EModel.From_m = n; },
                                "from_M", 0);
            ser.SerializeDouble(() => { return EModel.To_m; },
                                (n) => { EModel.To_m = n; },
                                "to_M", 20);
        }
        /// <summary>
        /// Reports the stored metre range under a title carrying the XY unit short name; fade is
        /// left as the caller passed it.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.From_m;
            to = EModel.To_m;
            title = "Uncertainty (" + GlobalUnitScheme.GetXYUnitShortName() + ")";
            return true;
        }
        override protected string getDefaultPaletteName()
        {
            return "TPU";
        }
        /// <summary>
        /// Overwrites the stored range with the tool's from/to pair; without an attached tool it
        /// does nothing.
        /// </summary>
        public void getFromToValues()
        {
            if (m_TheoryRunner != null)
            {
                double value, value2;
                m_TheoryRunner.getFromToValues(out value, out value2);
                EModel.From_m = value;
                EModel.To_m = value2;
            }
        }
        /// <summary>
        /// Returns an H×W grid of ints from the tool; with no tool it returns a zero-filled array
        /// of that shape, e.g. 2×3 gives six zeros.
        /// </summary>
        public int[,] GetGeoTPUColors(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W)
        {
            if (m_TheoryRunner != null)
            {
                return m_TheoryRunner.getMapColors(position, bottomVector, topVector, numberOfPixel_H, numberOfPixel_W);
            }
            return new int[numberOfPixel_H, numberOfPixel_W];
        }

        override public void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addDoubleWithZUnit("From", EModel, "From_m", 1, EUtil.numDecimals());
            dgc.addDoubleWithZUnit("To", EModel, "To_m", 1, EUtil.numDecimals());
            GetDynamicGrid_Colors(dgc);
        }


    }
}
