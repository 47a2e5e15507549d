/*
 * Checks MapIndexer.copyTileToParentQuad on an 8x8 map for each of the four child indices. A tile
 * of all 3s is copied into a zeroed parent. Exactly one 4x4 quadrant must become 3 and the rest
 * must stay 0, which shows that bit 0 of the index selects the right half and bit 1 selects the
 * half with the larger y.
 */
using System;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Utils;

namespace NaviModel
{
    public class MapIndexerQuickTest
    {
        public static bool copyTileToParentQuad()
        {
            bool verify = true;
            // Child 0 is the top-left quadrant, 1 top-right, 2 bottom-left and 3 bottom-right,
            // with y growing downward in pixel order.
            verify &= copy_to_tile(0, (x, y) => x < 4 && y < 4);
            verify &= copy_to_tile(1, (x, y) => x >= 4 && y < 4);
            verify &= copy_to_tile(2, (x, y) => x < 4 && y >= 4);
            verify &= copy_to_tile(3, (x, y) => x >= 4 && y >= 4);
            return verify;
        }

        private static bool copy_to_tile(int childindex, Func<int, int, bool> shouldbe3)
        {
            // Each call uses a new zeroed parent, so only one copy shows in the checks.
            var parent = new int[8 * 8];
            var tile = new int[8 * 8];
            for (int i = 0; i < tile.Length; i++) tile[i] = 3;
            var minfo = new mapInfo(8);
            MapIndexer.copyTileToParentQuad(parent, tile, childindex, minfo);
            var verify = true;
            var pv = new PixelImage(parent, 8);
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    var a = pv.getPixel(x, y);
                    if (shouldbe3(x, y))
                    {
                        verify &= a == 3;
                    }
                    else
                    {
                        // Pixels outside the chosen quadrant must stay 0, so a copy that spills
                        // past the quadrant fails.
                        verify &= a == 0;
                    }
                }
            }
            return verify;
        }
    }
}
