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

        /// <summary>Rows of blocks and blocks are made when a cell in them is first set (callers size maps to
        /// any tile index, 2^30 cells a side, and set few cells).</summary>
        public IntMap(int w, int h)
        {
            this.w = w;
            this.h = h;
            maps = new int[(h + TILE - 1) / TILE][][];
        }

        public int getPixel(int x, int y)
        {
            var block = maps[y / TILE]?[x / TILE];
            return block == null ? int.MinValue : block[(y % TILE) * TILE + x % TILE];
        }

        public void setPixel(int x, int y, int value)
        {
            var block = maps[y / TILE]?[x / TILE];
            if (block == null)
                lock (maps)
                {
                    var row = maps[y / TILE] ?? (maps[y / TILE] = new int[(w + TILE - 1) / TILE][]);
                    block = row[x / TILE];
                    if (block == null)
                    {
                        block = new int[TILE * TILE];
                        for (int i = 0; i < TILE * TILE; i++) block[i] = int.MinValue;
                        row[x / TILE] = block;
                    }
                }
            block[(y % TILE) * TILE + x % TILE] = value;
        }

        /// <summary>The number of blocks the map is kept in.</summary>
        public int CountMaps()
        {
            int n = 0;
            foreach (var row in maps)
                if (row != null)
                    foreach (var block in row) if (block != null) n++;
            return n;
        }

        /// <summary>
        /// Hands each block that holds a set cell to f with the cell of its first value (x0, y0) and its
        /// blockSize x blockSize values row by row (cells past the map's edge are empty); stops when f
        /// returns false.
        /// </summary>
        public void iterateBlocks(System.Func<int, int, int[], bool> f)
        {
            for (int ty = 0; ty < maps.Length; ty++)
                for (int tx = 0; maps[ty] != null && tx < maps[ty].Length; tx++)
                    if (maps[ty][tx] != null && !f(tx * TILE, ty * TILE, maps[ty][tx]))
                        return;
        }
    }
}
