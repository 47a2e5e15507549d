using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines Point Provider Interface
	/// </summary>
	public interface IPointProvider
    {
        /// <summary>
        /// DB Count
        /// </summary>
        int DbCount { get; }

		/// <summary>
		/// Get Points
		/// </summary>
		/// <param name="recordsFromDbIdx">Records From DB Index</param>
		/// <param name="overlappingDbIdx">Overlapping DB Index</param>
		/// <param name="callback">Progress Callback</param>
		/// <returns>Enumerable of Database Record</returns>
		IEnumerable<DatabaseRecord> GetPoints(int recordsFromDbIdx, int overlappingDbIdx, progressCallback callback);

		/// <summary>
		/// Get All Points
		/// </summary>
		/// <param name="recordsFromDbIdx">Records From DB Index</param>
		/// <param name="callback">Progress Callback</param>
		/// <returns>Enumerable of Database Record</returns>
		IEnumerable<DatabaseRecord> GetAllPoints(int recordsFromDbIdx, progressCallback callback);
	}
}
