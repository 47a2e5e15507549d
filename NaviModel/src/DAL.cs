/*
 * Selects the plain along-line distance axis, keeping the base calculation and fixing only the
 * names that are shown and stored.
 */
using SelroNor;
using Alvetro.Common.MGeometry;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel
{
    class DAL : AxisMethod
    {

        /// <summary>
        /// A constant hash, so once selected this axis never triggers a rebuild by itself.
        /// </summary>
        public override int getHash()
        {
            return 345;
        }

        public override string getLabelX()
        {
            return "DAL";
        }

        public override numberFormatter getNumberFormater()
        {
            return new XYUnitFormatter();
        }

        public override string GetTypeName()
        {
            return "DAL";
        }

        public override string ToString()
        {
            return "DAL";
        }
    }
}
