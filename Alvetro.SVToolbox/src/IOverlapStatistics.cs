using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines Overlap Statistics Interface
	/// </summary>
	public interface IOverlapStatistics : ESerializable, ISvtReportItem
	{
		/// <summary>
		/// Get Statistics
		/// </summary>
		/// <param name="fullDisplay">Full Display</param>
		/// <returns>Statistics as String</returns>
		string GetStatistics(bool fullDisplay);

		/// <summary>
		/// Select Statistics
		/// </summary>
		/// <param name="index">Index</param>
		void SelectStatistics(int index);

		/// <summary>
		/// Position
		/// </summary>
		EVector3D Position { get; }
	}
}
