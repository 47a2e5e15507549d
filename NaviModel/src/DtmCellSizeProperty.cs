/*
 * Form model that chooses between one global cell size and the cell sizes of the individual DTMs.
 * ExposeGui shows a mode radio. Global mode has an editable size in metres. DTM mode has a
 * read-only summary of the DTM sizes, which are stored in centimetres. getcellsize_cm then
 * resolves the size for a given DTM index under the chosen mode.
 */
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using System.Linq;

namespace NaviModel
{
    public class DtmCellSizeProperty : Host
    {
        public List<DtmInfo> dtms;
        public double globalcellsize_m = 1;
        /// <summary>
        /// i is the radio index: 0 means global and 1 means per-DTM.
        /// </summary>
        private int i;

        public bool isGlobalcellsize => i == 0;

        public DtmCellSizeProperty(List<DtmInfo> dtms)
        {
            this.dtms = dtms;
        }
        public void ExposeGui(Handler v)
        {
            v.Radio("Mode         ", ref i, new string[] { "Global", "DTM" });
            if (i == 0)
            {
                v.JekDoubleXY("Cell size    ", ref globalcellsize_m);
            }
            else
            {
                v.String("Cell size    ", getDtmCellSizeText());

            }
        }
        /// <summary>
        /// The summary tries a shared value first, then a min..max range. "Differs" is only reached
        /// for an empty list, because the range is built for any non-empty one. For example, sizes
        /// of 50 and 100 cm give "0.5..1" in XY units.
        /// </summary>
        private string getDtmCellSizeText()
        {
            string s = tryGetSameCellSizeMessage();
            if (s != null)
            {
                return s;
            }
            s = getRangeCellSizeMessage();
            if (s != null)
            {
                return s;
            }
            return "Differs";
        }
        private string getRangeCellSizeMessage()
        {
            if (dtms.Count == 0)
            {
                return null;
            }
            int m = dtms.Min(k => k.cellsize_cm);
            int a = dtms.Max(k => k.cellsize_cm);
            // Centimetres become metres by multiplying by 0.01 before formatting.
            var mm = Alvetro.Utils.EUtil.FormatWithXYUnit(m * 0.01, true);
            var aa = Alvetro.Utils.EUtil.FormatWithXYUnit(a * 0.01, true);
            return mm + ".." + aa;
        }
        private string tryGetSameCellSizeMessage()
        {
            if (allsamecellsize(dtms))
            {
                return Alvetro.Utils.EUtil.FormatWithXYUnit(dtms[0].cellsize_cm * 0.01, true);
            }
            return null;
        }
        private bool allsamecellsize(List<DtmInfo> dtms)
        {
            // An empty list counts as not uniform, which keeps tryGetSameCellSizeMessage from
            // reading dtms[0].
            if (dtms.Count == 0)
            {
                return false;
            }
            // Comparing each neighbouring pair is enough, because equality carries along the
            // chain.
            for (int i = 1; i < dtms.Count; i++)
            {
                if (dtms[i].cellsize_cm != dtms[i - 1].cellsize_cm)
                {
                    return false;
                }
            }
            return true;
        }
        public int getcellsize_cm(int index)
        {
            if (isGlobalcellsize)
            {
                // Metres are rounded to whole centimetres; 1.234 m gives 123.4 and then 123.
                return (int)System.Math.Round(globalcellsize_m * 100);
            }
            // In DTM mode the index must be valid for dtms; in global mode the index is ignored.
            return dtms[index].cellsize_cm;
        }
    }
}
