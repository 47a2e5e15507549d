/*
 * Negates the Z coordinate of every point in a scan and leaves X and Y unchanged. The filter has
 * no settings, so its grid and serialization are empty.
 */
using Alvetro.Common.BasicStructure;
using SelroNor;

namespace Alvetro.DBIO.Filtering
{
	public class FlipZFilter : ScanFilterBase
	{
        public static string s_GetTypeName() { return "FlipZFilter"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public FlipZFilter() { }

        public override ScanToFilter DoFilter(ScanToFilter s)
        {
            foreach (var databaseRecord in s.DbRawPoints)
            {
                // Applying the filter twice restores the original value, so 12.5 becomes -12.5 and
                // then 12.5 again.
                databaseRecord.ModifyPosition(databaseRecord.X, databaseRecord.Y, databaseRecord.Z * -1);
            }
            return s;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
        }

		public override void Serialize(Common.ESerializer.ESerializer ser)
		{
        }

		public override string ToString()
		{
			return "Flip Z";
		}
	}
}
