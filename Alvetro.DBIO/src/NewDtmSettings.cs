/*
 * Bundles a database file name, two cell sizes in centimetres and surface options into one value.
 */
namespace Alvetro.DBIO
{
	public class NewDtmSettings
	{
		public string dbfn;
		public int CellSize_cm;
		public int CellSizeIntensity_cm;
		public IndexDTMWindow.SurfaceOptions so;
		public NewDtmSettings(string fn, int cellsize, int intensitycellsize, IndexDTMWindow.SurfaceOptions so) {
			dbfn=fn;
			this.CellSize_cm=cellsize;
			this.CellSizeIntensity_cm=intensitycellsize;
			this.so=so;
		}
	}
}
