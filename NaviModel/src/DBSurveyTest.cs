/*
 * Generates a 128 by 128 grid of cell-centre points, orders them by a Z-order key from
 * ZOrderUtils, and splits that order into runs of consecutive keys. Each run is saved as a
 * separate digitized line, so the output files show how the Z-order curve walks through the grid
 * and where it jumps.
 */
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
   class DBSurveyTest
   {
      private class FF
      {
         public long z;
         public double e, n;
      }

      public static void s_onMakezline()
      {
         int c = 128;
         List<FF> vff = new List<FF>();
         for (int y = 0; y < c; y++)
            for (int x = 0; x < c; x++)
            {
               // Coordinates are cell centres on a 100-unit grid, for example x = 0 gives 50 and x
               // = 127 gives 12750.
               int e = x * 100 + 50;
               int n = y * 100 + 50;
               long z = ZOrderUtils.zfromEN(e, n, 100);
               var f = new FF() { e = e, n = n, z = z };
               vff.Add(f);
            }
         vff = vff.OrderBy(k => k.z).ToList();
         List<FF> last = null;
         List<List<FF>> vvf = new List<List<FF>>();
         for (int i = 0; i < vff.Count; i++)
         {
            var ff = vff[i];
            // A new run starts whenever a key is not exactly one more than the previous key.
            if (last == null || last.Last().z + 1 != ff.z)
            {
               last = new List<FF>();
               vvf.Add(last);
            }
            last.Add(ff);
         }
         for (int j = 0; j < vvf.Count; j++)
         {
            // Run index is zero-padded to three digits, so run 7 of the 128 grid becomes
            // "zorder.128.007.dig".
            EDigitizedLine.saveAs(vvf[j].Select(k => new EVector3D(k.e, k.n, 0)).ToList(), 0.01, @"c:\temp\zorder." + c + "." + j.ToString("000") + ".dig");
         }

      }
   }
}
