using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines Overlap Area Interface
	/// </summary>
	public interface IOverlapArea : ESerializable
	{
		/// <summary>
		/// Label
		/// </summary>
		string Label { get; }

		/// <summary>
		/// Is Selected
		/// </summary>
		bool IsSelected { get; set; }

		/// <summary>
		/// Label
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Sub Label as String</returns>
		string SubLabelAt(int index);

		/// <summary>
		/// Overlap Filter
		/// </summary>
		IOverlapFilter OverlapFilter { get; set; }

		/// <summary>
		/// Has Overlap
		/// </summary>
		bool HasOverlap { get; }

		/// <summary>
		/// Valid Overlap Filter
		/// </summary>
		bool ValidOverlapFilter { get; }

		/// <summary>
		/// Overlap Polygon 2D
		/// </summary>
		List<List<EVector2D>> OverlapPolygon2D { get; }

		/// <summary>
		/// Mid Point
		/// </summary>
		EVector3D MidPoint { get; }

		/// <summary>
		/// Create Point Provider
		/// </summary>
		/// <returns>Point Provider</returns>
		IPointProvider CreatePointProvider();

		/// <summary>
		/// Overlap Statistics
		/// </summary>
		IOverlapStatistics Statistics { get; set; }

		/// <summary>
		/// Assign Overlap Items
		/// </summary>
		/// <param name="itemDictionary">Item Dictionary</param>
		void AssignOverlapItems(Dictionary<System.Guid, IOverlapItem> itemDictionary);

		/// <summary>
		/// Is Item in Overlap
		/// </summary>
		/// <param name="itemId">ItemID</param>
		/// <returns>Bool</returns>
		bool IsItemInOverlap(System.Guid itemId);
	}
}
