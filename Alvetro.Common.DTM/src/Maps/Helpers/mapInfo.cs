/*
 * Derives power-of-two tile sizes from a requested dimension. mapsizeShift is the smallest i with
 * 2^i >= mapdim, so for example 200 gives 256, with halves 128, 64 and 32, 65536 cells and
 * priScale 5. downscale_idx gives the offsets of a 2x2 block in a row of width mapsize.
 */
namespace Alvetro.Common.DTM.Maps.Helpers
{
    public class mapInfo
    {
        public int priScale;
        public int mapsize;
        public int mapsize2;
        public int mapsize4;
        public int mapsize8;
        public int mapsizeShift;
        public int mapsizeSQ;

        public int[] downscale_idx;
        public int createLevels;

        public mapInfo(int mapdim)
        {
            var i = 0;
            for (; i < 100; i++)
            {
                if ((1 << i) >= mapdim)
                {
					break;
                }
            }
            this.mapsizeShift = i;
			priScale = mapsizeShift - 3;
			mapsize = (1 << (mapsizeShift));
			mapsize2 = (1 << (mapsizeShift - 1));
			mapsize4 = (1 << (mapsizeShift - 2));
			mapsize8 = (1 << (mapsizeShift - 3));
			mapsizeSQ = mapsize * mapsize;

			downscale_idx = new int[] { 0, 1, mapsize, mapsize + 1 };

			createLevels = 32;
        }

    }
}
