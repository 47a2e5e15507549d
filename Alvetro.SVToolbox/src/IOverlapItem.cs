using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.SVToolbox
{
	/// <summary>
	/// Defines Overlap Item Interface
	/// </summary>
	public interface IOverlapItem : ESerializable
	{
		/// <summary>
		/// ID
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// Label
		/// </summary>
		string Label { get; }

		/// <summary>
		/// Outline
		/// </summary>
		List<List<EVector3D>> Outline { get; }

		/// <summary>
		/// Point Database
		/// </summary>
		IPointDB PointDatabase { get; }

		/// <summary>
		/// Outline As Alvetro Polygon 2D
		/// </summary>
		EPolygon2D OutlineAsPolygon { get; }

		/// <summary>
		/// Is Valid Source ID
		/// </summary>
		/// <param name="sourceId">Source ID</param>
		/// <returns>Bool</returns>
		bool IsValidSourceId(int sourceId);

		/// <summary>
		/// Assigns Base DB
		/// </summary>
		/// <param name="db">NaviModel Base DB</param>
		void AssignBaseDb(NaviModelBaseDB db);
	}
}
