namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines SVT Report Item Interface
	/// </summary>
	public interface ISvtReportItem
	{
		/// <summary>
		/// Get SVT Report Item
		/// </summary>
		/// <returns>Report Item as String</returns>
		string GetReportItem();
	}
}
