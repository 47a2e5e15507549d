/*
 * Spools points to a temporary binary file as they arrive, while stats tracks their count and
 * bounds. Each record holds the source position, colour, intensity and transformed position. After
 * done closes the file, streamToWriter replays the records into a target writer, and deletefile
 * removes the spool.
 */
namespace NaviModel
{
	using System.IO;

	using Alvetro.Common.MGeometry;

	using Alvetro.Utils;

	public class BufferedWriter : IPointEater
	{
		public string fn;
		string binfn;
		BinaryWriter bw;
		IPosTransform transform;
		SourceDescriptor sd;

		public BlobStats stats = new BlobStats();

		public BufferedWriter( string fn, IPosTransform transform, SourceDescriptor sd )
		{
			this.fn = fn;
			// The random number keeps spools of same-named exports apart; CreateNew throws rather
			// than overwrite an existing file.
			this.binfn = EUtil.getTempFolder( "LASExportG72F" ) + @"\" + Path.GetFileNameWithoutExtension( fn ) + "." + DataModel.random.Next().ToString() + ".bin";
			this.bw = new BinaryWriter( new FileStream( this.binfn, FileMode.CreateNew ) );
			this.transform = transform;
			this.sd = sd;
		}

		// x,y,z,rgb,i,X,Y,Z
		// 8+8+8+3+4+8+8+8 = 55 bytes per point
		public void writep( iteratept p )
		{
			bw.Write( p.x );
			bw.Write( p.y );
			bw.Write( p.z );
			bw.Write( p.c.R );
			bw.Write( p.c.G );
			bw.Write( p.c.B );
			bw.Write( p.i );
			double x, y, z;
			this.transform.transform( p.x, p.y, p.z, out x, out y, out z );
			bw.Write( x );
			bw.Write( y );
			bw.Write( z );
			this.stats.add( p, x, y, z );
		}

		public void done()
		{
			bw.Close();
		}

		public void streamToWriter( ISomeWriter w, geometryProgress cb )
		{
			BinaryReader br = new BinaryReader( new FileStream( this.binfn, FileMode.Open ) );
			var p = new EVector3D();
			var pn = new EVector3D();
			var rgb = new EVector3D();
			// The record count comes from stats.numpoints, so reads must follow writep's exact
			// layout. Only the transformed position pn is forwarded, and the same three vector
			// objects are refilled for every point.
			for( long i = 0;i < this.stats.numpoints;i++ )
			{
				p.x = br.ReadDouble();
				p.y = br.ReadDouble();
				p.z = br.ReadDouble();
				rgb.x = br.ReadByte();
				rgb.y = br.ReadByte();
				rgb.z = br.ReadByte();
				float ii = br.ReadSingle();
				pn.x = br.ReadDouble();
				pn.y = br.ReadDouble();
				pn.z = br.ReadDouble();
				w.writepoint( pn, rgb, ii );
				cb( 1.0 * i / this.stats.numpoints );
			}
			br.Close();
		}

		public void deletefile()
		{
			try
			{
				File.Delete( binfn );
			}
			catch( System.Exception ) { }
		}

		public double getWeight()
		{
			return this.stats.numpoints;
		}
	}
}
