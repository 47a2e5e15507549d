/*
 * Base type for dashboard tiles. Subclasses override painting, text and the font-fit test; the
 * base supplies empty defaults, a change hash, relayout of a parent dashboard after edits, and a
 * generic fit test for name and value.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Dashboard 
{
    public class Widget : ENMSelectable
    {
        public virtual int Columns => 2;
        public virtual int Rows => 1;

        public virtual void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
        {

        }

        public virtual string asString()
        {
            return "";
        }



        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override moveToOptions ableToMoveTo()
        {
            return moveToOptions.withinMyParentType;
        }

        public virtual int getAppearanceHash()
        {
            try
            {
                unchecked
                {
                    // Multiply-xor with 397 over the name, asString and selection state; unchecked
                    // lets the products wrap on overflow. A null asString counts as -1, and any
                    // exception makes the whole hash -1.
                    var hashCode = (EModel.Name.GetHashCode()*397) ^ (asString()?.GetHashCode() ?? -1);
                    hashCode = (hashCode * 397) ^ IsSelected().GetHashCode();
                    return hashCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public override void OnPropertyChanged(ref int index)
        {
            // After any property edit the parent is asked to lay out again, but only when it is an
            // NMDashboardView; the as-cast skips other parents.
            base.OnPropertyChanged(ref index);
            (m_Parent as NMDashboardView)?.ForceLayout();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        /// <summary>
        /// Fallback fit test: name and value must each measure under 85% of r's width and 75% of
        /// its height, with an empty value measured as "-". Example: r 100×40 allows text up to 85
        /// wide and 30 high.
        /// </summary>
        public virtual bool isGoodFontSize(DrawParameters dp, ERectangle r, GraphicsWrapper gw)
        {
            double wlim = r.Width * 0.85;
            double hlim = r.Height * 0.75;

            var name = EModel.Name;
            var val = asString();

            if (string.IsNullOrEmpty(val))
            {
                val = "-";
            }

            var mn = gw.MeasureString(name, dp.namefont);
            EVector2D mv = gw.MeasureString(val, dp.valuefont);

            bool good_horz_name = mn.x < wlim;
            bool good_horz_value = mv.x < wlim;
            bool good_vert_name = mn.y < hlim;
            bool good_vert_value = mv.y < hlim;

            return good_horz_name && good_horz_value && good_vert_name && good_vert_value;
        }
    }
}
