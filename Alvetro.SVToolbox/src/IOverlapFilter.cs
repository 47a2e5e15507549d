using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines Overlap Filter Interface
	/// </summary>
	public interface IOverlapFilter : ESerializable, IComparable, System.ICloneable
	{
		/// <summary>
		/// Filter Name
		/// </summary>
		string FilterName { get; }

		/// <summary>
		/// Has Filter Criteria
		/// </summary>
		/// <param name="blockA">Block A</param>
		/// <param name="blockB">Block B</param>
		/// <returns>Bool</returns>
		bool ValidFilterCriteria(IOverlapItem blockA, IOverlapItem blockB);

		/// <summary>
		/// Has Valid Overlap
		/// </summary>
		/// <param name="blockA">Block A</param>
		/// <param name="blockB">Block B</param>
		/// <param name="intersectionList">Intersection List of EVector2D</param>
		/// <param name="centroid">Centroid</param>
		/// <returns>Bool</returns>
		bool HasValidOverlap(IOverlapItem blockA, IOverlapItem blockB, out List<List<EVector2D>> intersectionList, out EVector2D centroid);
	}
}
