/*
 * Accumulates a point count and two bounding boxes, one over source coordinates and one over their
 * transformed coordinates; the internal add merges another BlobStats into this one.
 */
namespace NaviModel
{
	using Alvetro.Common.MGeometry;

	public class BlobStats
	{
		public EBoundingBox sourcebox = new EBoundingBox();
		public EBoundingBox destinbox = new EBoundingBox();
		public long numpoints = 0;

		/// <summary>
		/// Add to box
		/// </summary>
		public void add( iteratept p, double x, double y, double z )
		{
			sourcebox.Add( p.x, p.y, p.z );
			destinbox.Add( x, y, z );
			this.numpoints++;
		}

		internal void add( BlobStats stats )
		{
			sourcebox.Add( stats.sourcebox );
			destinbox.Add( stats.destinbox );
			this.numpoints += stats.numpoints;
		}
	}
}
