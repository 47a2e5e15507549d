using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Merges the intensity layers of a survey database (the ".sidescanI" maps, one per block and
    /// head) into one "Intensity.map" surface: each cell of each tile level gets the mean of the
    /// layers that have a value there (int.MinValue where none has).
    /// </summary>
    public class IntensityMerger
    {
        private readonly NaviModelBaseDB db;

        public IntensityMerger(NaviModelBaseDB db)
        {
            this.db = db;
        }

        /// <summary>Runs the merge as a command and then calls <paramref name="done"/> on the main window's thread.</summary>
        public void onMergeIntensity(Action<IntensityMerger> done)
        {
            GlobalSingleton.CmdManager.Add("Merge intensity", new simpleCommand((object param, progressCallback progress) =>
            {
                execute(progress);
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => done(this)));
            }));
        }

        public void execute(progressCallback progress)
        {
            List<int> layers = db.getFileNames().Where(f => NaviModelBaseDB.isIntensityLayer(f, ".sidescanI")).Select(f => db.getFileID(f, false)).ToList();
            int target = db.getFileID("Intensity.map", true);
            var tiles = new Dictionary<Tuple<int, int, int>, List<int>>();
            foreach (int layer in layers)
                foreach (int[] xyz in db.getAllMaps(layer))
                {
                    var key = Tuple.Create(xyz[0], xyz[1], xyz[2]);
                    List<int> ids;
                    if (!tiles.TryGetValue(key, out ids))
                        tiles[key] = ids = new List<int>();
                    ids.Add(layer);
                }
            int n = 0;
            foreach (var tile in tiles)
            {
                progress?.Invoke((double)n++ / tiles.Count, "Merging intensity");
                int[] xyz = { tile.Key.Item1, tile.Key.Item2, tile.Key.Item3 };
                long[] sum = null;
                int[] count = null;
                foreach (int layer in tile.Value)
                {
                    int[] map = db.loadMap(layer, xyz);
                    if (map == null)
                        continue;
                    if (sum == null)
                    {
                        sum = new long[map.Length];
                        count = new int[map.Length];
                    }
                    for (int i = 0; i < map.Length && i < sum.Length; i++)
                        if (map[i] != int.MinValue)
                        {
                            sum[i] += map[i];
                            count[i]++;
                        }
                }
                if (sum == null)
                    continue;
                var merged = new int[sum.Length];
                for (int i = 0; i < merged.Length; i++)
                    merged[i] = count[i] > 0 ? (int)(sum[i] / count[i]) : int.MinValue;
                db.saveMap(target, xyz, merged);
            }
            progress?.Invoke(1, "Merging intensity");
        }
    }
}
