namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A w x h raster of ints (for example depths in cm) kept in 64 x 64 tiles; a pixel never set
    /// reads int.MinValue, the empty cell.
    /// </summary>
    public class IntMap
    {
        const int TILE = 64;
        public readonly int w;
        public readonly int h;
        protected int[][][] maps;

        public IntMap(int w, int h)
        {
            this.w = w;
            this.h = h;
            int ty = (h + TILE - 1) / TILE, tx = (w + TILE - 1) / TILE;
            maps = new int[ty][][];
            for (int y = 0; y < ty; y++)
            {
                maps[y] = new int[tx][];
                for (int x = 0; x < tx; x++)
                {
                    maps[y][x] = new int[TILE * TILE];
                    for (int i = 0; i < TILE * TILE; i++) maps[y][x][i] = int.MinValue;
                }
            }
        }

        public int getPixel(int x, int y)
        {
            return maps[y / TILE][x / TILE][(y % TILE) * TILE + x % TILE];
        }

        public void setPixel(int x, int y, int value)
        {
            maps[y / TILE][x / TILE][(y % TILE) * TILE + x % TILE] = value;
        }
    }
}
