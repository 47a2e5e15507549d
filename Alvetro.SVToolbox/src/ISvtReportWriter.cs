namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines SVT Report Writer Interface
	/// </summary>
	public interface ISvtReportWriter
	{
		/// <summary>
		/// Append SVT Report Item
		/// </summary>
		/// <param name="item">ISvtReportItem</param>
		void AppendReportItem(ISvtReportItem item);

		/// <summary>
		/// Close
		/// </summary>
		void Close();
	}
}
