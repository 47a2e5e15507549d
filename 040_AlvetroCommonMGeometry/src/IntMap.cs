namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A w x h raster of ints (for example depths in cm) kept in 64 x 64 tiles; a pixel never set
    /// reads int.MinValue, the empty cell.
    /// </summary>
    public class IntMap
    {
        const int TILE = 64;
        /// <summary>The side of a block (tile) in cells.</summary>
        public const int blockSize = TILE;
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

        /// <summary>The number of blocks the map is kept in.</summary>
        public int CountMaps()
        {
            int n = 0;
            foreach (var row in maps) n += row.Length;
            return n;
        }

        /// <summary>
        /// Hands each block to f with the cell of its first value (x0, y0) and its blockSize x blockSize
        /// values row by row (cells past the map's edge are empty); stops when f returns false.
        /// </summary>
        public void iterateBlocks(System.Func<int, int, int[], bool> f)
        {
            for (int ty = 0; ty < maps.Length; ty++)
                for (int tx = 0; tx < maps[ty].Length; tx++)
                    if (!f(tx * TILE, ty * TILE, maps[ty][tx]))
                        return;
        }
    }
}
