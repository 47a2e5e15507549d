/*
 * Averages point heights onto a sparse square grid and saves it through saveGrid. open fixes the
 * cell size in destination units, so it must run before writepoint. Each point is binned by its
 * x,y, and its z is added to that cell's running sum and count. close builds the grid settings
 * from the filled cells and passes this object along as sur.
 */
namespace NaviModel
{
	using Alvetro.Common.MGeometry;

	using Alvetro.MGeodesy;

	using System.Globalization;

	using static NaviModel.AscExport.EsriGridExporter;

	public class BelrolioAscWriter : ISomeWriter, NaviModel.AscExport.EsriGridExporter.zhost
	{
		QuadMap<cell> m = new QuadMap<cell>( null );

		class cell
		{
			public double sum;
			public int num;

			internal void add( double z )
			{
				sum += z;
				num++;
			}
		}

		double cellsize_m;
		double cellsize_asc;
		string fn;
		SimpleGeodesy geo;
		ascthings asc;

		public BelrolioAscWriter( double cellsize_m, ascthings asc, SimpleGeodesy geo )
		{
			this.geo = geo;
			this.cellsize_m = cellsize_m;
			this.asc = asc;
		}

		/// <summary>
		/// Keeps the metric cell count across the snapped source box and scales it to destination
		/// units. With snapped source dx 12, source dx 10, destination dx 1000 and cellsize_m 0.5:
		/// fact is 1.2, boxsize_asc is 1200, size is 24 and cellsize_asc is 50.
		/// </summary>
		public void open( string fn, BlobStats stats, SimpleGeodesy geo )
		{
			EBoundingBox snapboxsource = stats.sourcebox.snapToBound( cellsize_m );
			double fact = snapboxsource.dx / stats.sourcebox.dx;
			double destdx = snapboxsource.dx;
			double boxsize_asc = stats.destinbox.dx * fact;
			double size = destdx / cellsize_m;
			this.cellsize_asc = boxsize_asc / size;
			this.fn = fn;
		}

		public void writepoint( EVector3D xyz, EVector3D rgb, float intensity )
		{
			Geometry.calculateMapCell_( xyz.x, xyz.y, cellsize_asc, out int ix, out int iy );
			cell c = m.getPixel( ix, iy );
			if( c == null )
			{
				c = new cell();
				m.setPixel( ix, iy, c );
			}
			c.add( xyz.z );
		}

		public void close(progressCallback cb)
		{
			Settings s = new Settings()
			{
				fn = this.fn,
				nodatavalue = asc.nodatavalue.ToString(CultureInfo.InvariantCulture),
				alignment = asc.alignment,
				cellSize = cellsize_asc,
				box = getBox(cellsize_asc),
				geo = this.geo,
				sur = this
			};
			
			saveGrid(s, cb);
		}

		EBoundingBox getBox( double cellsize )
		{
			int ix1, iy1, ix2, iy2;
			m.getBounds( out ix1, out iy1, out ix2, out iy2 );
			return new EBoundingBox()
			{
				xmin = ix1 * cellsize,
				ymin = iy1 * cellsize,
				xmax = ix2 * cellsize,
				ymax = iy2 * cellsize
			};
		}

		/// <summary>
		/// Sets each position's z to its cell's mean height, or to int.MinValue where no point
		/// fell; a stored cell always has num of at least 1.
		/// </summary>
		public void GetDTMZ( System.Collections.Generic.List<EVector3D> pixelGridPositions )
		{
			foreach( var p in pixelGridPositions )
			{
				Geometry.calculateMapCell_( p.x, p.y, cellsize_asc, out int ix, out int iy );
				cell c = m.getPixel( ix, iy );
				if( c == null )
				{
					p.z = int.MinValue;
					continue;
				}
				p.z = c.sum / c.num;
			}
		}
	}
}
