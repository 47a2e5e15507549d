/*
 * Rewrites point heights and builds map pyramids in a NaviModelBaseDB. transformz changes z for
 * the points in each level-32 tile, stores per-source height ranges and rebuilds the maps.
 * createTilePyramid saves base maps, then repeatedly merges tiles into their parents one level up,
 * finding each parent by binary search over a key-sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Indexers;

namespace CaltaTec
{
	public class NaviModelBaseDBTools
	{
		public static void transformz(NaviModelBaseDB mdb, double offset_cm, double scale, progressCallback progress)
		{
			mdb.report("Transformz, offset=" + offset_cm + ", scale="+scale, null);
			var map1m = mdb.getAllMaps(mdb.getFileID("count.map", false), 32);
			if(map1m==null){
				return;
			}
			var cb = new commitMapData (mdb);
			int n = 0;
			int count = 0;
			var dmin = new Dictionary<int, minmax> ();
			for (int m = 0; m < map1m.Count; m++) {
				int[] xyzk = map1m[m];
				if (xyzk [2] == 32) {
					// The points are copied into a list because they are changed and then written
					// back together through modifyPoints.
					var pts = mdb.iteratePointsInTile (xyzk [0], xyzk [1]).ToList();
					int localcount = 0;
					foreach (var p in pts) {
						if (p != null) {
							// New z is in metres, (depth_cm + offset_cm) * scale / 100, so depth
							// 250, offset 50 and scale 2 give 6.0.
							p.ModifyPosition (p.X, p.Y, (p.depth_cm + offset_cm) * scale * 0.01);
							minmax mm;
							if (!dmin.TryGetValue (p.sourceID, out mm)) {
								mm = new minmax ();
								dmin.Add (p.sourceID, mm);
							}
							// The range uses the modified depth, and the per-source bounds are
							// stored only after all tiles are processed.
							mm.add (p.Depth_cm_asInteger);
							localcount++;
						}
					}
					mdb.modifyPoints (pts, cb);
					n++;
					count+=localcount;
					if (progress != null) {
						string title = "Transform z";
						progress (1.0 * n / map1m.Count, (title + " (" + EUtil.Format (count) + " pts)"));
					}
				}
			}
			foreach (var p in dmin) {
				mdb.pointDB.setZMin (p.Key, p.Value.min);
				mdb.pointDB.setZMax (p.Key, p.Value.max);
			}
			mdb.createMapsFromPoints (progress, cb);
		}

		public static void createTilePyramid(List<int[]> tiles, string mapfn, List<int[]> maps, NaviModelBaseDB db, progressCallback cb)
		{
			if (cb==null){
				cb = (d,s)=>{};
			}
			var mapfnkey = db.getFileID(mapfn, true);
			for (int t = 0; t < maps.Count; ++t) {
				cb (1.0 * t / maps.Count, "Creating Surface");
				db.saveMap (mapfnkey, maps[t], tiles[t]);
			}
			var q = new List<Tile>();
			for (int t=0; t<maps.Count; ++t) {
				q.Add(new Tile(maps[t], tiles[t], db.m_mapInfo));
			}

			// The loop runs 32 times and lifts the tiles one level per pass, with each pass's
			// parents becoming the next pass's input.
			int level = 31;
			while (level>= 0) {
				var niveau = new List<Tile>();
				foreach (var tile in q) {
					var parent = findtile (niveau, tile.parentkey);
					if (parent == null) {
						// A new parent starts from Tile.empty() and receives each child's data in
						// that child's quadrant.
						parent = new Tile (tile.map.parent(), Tile.empty(), db.m_mapInfo);
						niveau.Add (parent);
						// niveau is kept sorted by key after each insert so that findtile can
						// binary-search it.
						niveau.Sort (delegate(Tile a, Tile b) {
							return a.key.CompareTo (b.key);
						});
					}
					parent.addquad (tile);
				}

				foreach (var t in niveau) {
					db.saveMap (mapfnkey, t.map, t.tile);
				}
				level--;
				q = niveau;
			}
		}

		/// <summary>
		/// Returns null for an empty list or a missing key. Bounds move to m rather than past it,
		/// so the search ends with two candidates: for keys {3,7,9}, a search for 9 moves a to 1,
		/// then checks p[1] and p[2].
		/// </summary>
		static Tile findtile(List<Tile> p, long key)
		{
			if (p.Count == 0) {
				return null;
			}
			int a = 0;
			int b = p.Count-1;
			for (;;){
				if(b-a<=1){
					if (p [a].key == key){
						return p[a];
					}
					else if (p [b].key == key){
						return p[b];
					}else{
						return null;
					}
				}
				int m = (a + b) / 2;
				if (key > p[m].key) {
					a = m;
					continue;
				} else if (key < p[m].key){
					b = m;
					continue;
				}
				return p [m];
			}
		}

		class Tile{
			public long key;
			public int[] map;
			public int[] tile;
			/// <summary>
			/// Only x and y go into the key, so it tells tiles apart only within one level.
			/// </summary>
			public long parentkey{ get {
					return map.parent ().pack ();
				}}

			mapInfo mi;
			public Tile(int[] map, int[] data, mapInfo mi){
				this.map = map;
				this.tile = data;
				this.key  = map.pack();
				this.mi = mi;
			}

			public static int[] empty(){
				var data = new int[4096];
				for (int i = 0; i < data.Length; ++i) {
					data[i] = int.MinValue;
				}
				return data;
			}

			public void addquad(Tile tile){
				// child gives the quadrant, 0 to 3, that this child fills in the parent.
				var quad = this.map.child (tile.map);
				MapIndexer.copyTileToParentQuad (this.tile, tile.tile, quad, mi);
			}
		}
	}
}
