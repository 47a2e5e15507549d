/*
 * Supplies the shared base for interactive point-cleaning modes. Each point's integer value from
 * the model's temporary data is mapped to a palette index by the subclass, drawn through a
 * PaletteTexture, and later judged by a subclass-supplied cleanSaver. Drawing runs startDrawing,
 * then setColor for each point, then endDrawing; the texture is built from getPalette only on the
 * first startDrawing. commit runs the saver over the database, rebuilds maps, resets the tree,
 * records the cleaned polygon with metadata and reports the counts. ProtectedRange lets savers
 * keep points that lie within configured distances of the depth surface, reading that surface
 * through a small tile cache.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CaltaTec {
	public abstract class CleanColor {
		public enum GUI {
			None,
			Slider,
			Chunks
		}
		;

		public Action onCleanOk;
		public Action onCleanClose;
		/// <summary>
		/// Tells the host which kind of window getGui returns.
		/// </summary>
		public GUI whichGui = GUI.None;
		public DBTree tree;
		public GLParameters glp;
		public ModelTmpData mdt;
		public string patchfn;
		/// <summary>
		/// Built from the area points. When it is null there is no area limit, so pointInsideArea
		/// accepts every point.
		/// </summary>
		public EPolygon2D area;
		public List<EVector3D> points;
		public string name;
		/// <summary>
		/// Created lazily by startDrawing; subclasses then edit its palette array in place.
		/// </summary>
		public PaletteTexture paletteTexture;
		public DataPolyline line;

		public abstract string getName();
		public abstract int getColorIndex(int nValue);
        public abstract int[] getPalette();

		//------------------------------------
		public CleanColor(DBTree tree, GLParameters glp, ModelTmpData tempData, string patchfn, List<EVector3D> area) {
			this.tree = tree;
			this.glp = glp;
			this.mdt = tempData;
			this.patchfn = patchfn;
			if (area != null) {
				this.area = new EPolygon2D(area);
				this.points = area;
			}
		}
		public bool pointInsideArea(double x, double y) {
			if (area == null)
				return true;
			return area.pointInside(x, y);
		}
		/// <summary>
		/// Without temporary data it returns a value whose low 32 bits equal int.MinValue, the
		/// no-data marker that callers test for.
		/// </summary>
		public ulong GetData(uint block, uint idx) {
			if (mdt == null)
				return 0x8000000080000000;
			return mdt.getData(block, idx);
		}
		//--------
		public virtual void onRawPointClicked(DatabaseRecord p) {
		}
		public virtual Form getGui() {
			return null;
		}
		/// <summary>
		/// Does nothing when an area was given with fewer than 3 points. Otherwise the steps run in
		/// order: commit the saver's decisions into the database, rebuild maps from the updated
		/// points, reset the tree, then store the cleaned region and its metadata.
		/// </summary>
		public void commit(object o, progressCallback progress) {
			//--------
			//Special case with polygon too small
			//--------
			if (points != null && points.Count < 3) {
				//just return on this special case
				return;
			}

			//--------
			cleanSaver saver = getSaver();
			NaviModelBaseDB mdb = tree.db;

            //-----
            // Always create Deleted map, and re-create any maps marked for regerate
            //-----
            commitMapData mapdata = new commitMapData(mdb);

            PatchCommitResult commitResult = Cleaning.commitCleaningPatch(tree.db, saver, progress, mapdata, area);

            //-----------
			mdb.createMapsFromPoints(progress, mapdata);

			//-----------
			tree.Reset(glp, true);
			if (points != null) {
				line = tree.db.addCleanedRegion(getName(), points);
			}

			//---------
			string meta = "";
			// Metadata entries take the form Key=value=description and are separated by
			// semicolons; the saver's own entries are appended in the same form.
			meta += "Time=" + DateTime.Now.ToStringBB() + "=Date and time of this cleaning operation;";
			meta += "Accepted=" + commitResult.numAccepted + "=Number of points accepted by this cleaning operation;";
			meta += "Deleted=" + commitResult.numDeleted + "=Number of points deleted by this cleaning operation";
			var meta2 = saver.getMetaInfo();
			if (meta2 != null) {
				meta += ";" + meta2;
			}
			// Region info is stored only when a region line was created above.
			if (points != null) {
				mdb.setCleanedRegionInfo(line.db_id, meta);
			}
			//---------
			mdb.report(getName() + ", NumAccepted=" + commitResult.numAccepted + ", NumDeleted=" + commitResult.numDeleted, null);
		}
		/// <summary>
		/// Clears tree.m_Clean after notifying the host.
		/// </summary>
		protected void OnClosed() {
			if (onCleanClose != null) {
				onCleanClose();
			}
			tree.m_Clean = null;
		}
		protected virtual cleanSaver getSaver() {
			return null;
		}
		/// <summary>
		/// The texture is created once from getPalette, so later palette changes must be written
		/// into paletteTexture.getPalette() by the subclass.
		/// </summary>
		internal void startDrawing() {
			if (paletteTexture == null) {
				int[] pal = getPalette();

				paletteTexture = new PaletteTexture(pal);
			}
			paletteTexture.startDrawing();
		}
		/// <summary>
		/// Requires startDrawing to have created the texture first.
		/// </summary>
		internal void setColor(int i) {
			paletteTexture.setColor(i);
		}
		internal void endDrawing() {
			paletteTexture.endDrawing();
		}

		/// <summary>
		/// Points outside the area get no color and return false so the caller can skip them. The
		/// cast to int keeps only the low 32 bits of the stored value, which become the label
		/// passed to getColorIndex.
		/// </summary>
		internal bool setColor(DatabaseRecord p) {
			if (!pointInsideArea(p.E_cm, p.N_cm))
				return false;
			int data = (int)GetData((uint)p.blobID, (uint)p.blobIndex);
			var index = getColorIndex(data);
			setColor(index);
			return true;
		}
		//=========
		public abstract class cleanSaver  {
			public string patchdb;

			public cleanSaver(string patchdb) {
				this.patchdb = patchdb;
			}
			//====================
			public abstract bool deletePoint(DatabaseRecord pt, int flag, NaviModelBaseDB mdb);
			/// <summary>
			/// Each saver gets its own protected range, which reads its distances when the saver is
			/// created.
			/// </summary>
			protected ProtectedRange protectedRange = new ProtectedRange();

			internal virtual string getMetaInfo() {
				return null;
			}

			//=============================
			protected class ProtectedRange {
				MapCache mapCache;
				double minDistanceBelowSurface_cm;
			    double minDistanceAboveSurface_cm;

				public ProtectedRange() {
					// Settings are in meters and converted to cm. The default of -9999 m becomes
					// -999900 cm, which protectPoint treats as unset.
					this.minDistanceAboveSurface_cm = Recent.getDouble("S-CAN_KeepPointsLessThanThisDistanceAboveSurface_m", -9999) * 100;
				    this.minDistanceBelowSurface_cm = Recent.getDouble("S-CAN_KeepPointsLessThanThisDistanceBelowSurface_m", -9999) * 100;
				}

				/// <summary>
				/// Returns true when the point should be kept because its depth lies in the band
				/// around the depth-map value. For example, a surface at 1000 cm with "above" at
				/// 0.5 m and "below" unset gives a band of 950..1000 cm: a point at 980 cm is
				/// protected and one at 1010 cm is not. Where the map has no value, the point's
				/// current deleted flag is returned.
				/// </summary>
				internal bool protectPoint(DatabaseRecord pt, NaviModelBaseDB mdb) {
				    // Protection applies if either distance is set. An unset side adds no distance
				    // to the band on its side of the surface.
				    if (minDistanceAboveSurface_cm != -999900 || minDistanceBelowSurface_cm != -999900) {
						// The cache is created on first need and reused for every later point
						// checked by this saver.
						if (mapCache == null)
							mapCache = new MapCache(mdb);
						double surfz_cm = mapCache.getMapValue(pt);
						if (surfz_cm == int.MinValue)
							return pt.deleted;

						double d_min_cm = surfz_cm - (minDistanceAboveSurface_cm != -999900 ? minDistanceAboveSurface_cm : 0);
						double d_max_cm = surfz_cm + (minDistanceBelowSurface_cm != -999900 ? minDistanceBelowSurface_cm : 0);

						if (d_min_cm <= pt.depth_cm && pt.depth_cm <= d_max_cm)
							return true;
					}
					return false;
				}
				//---------
				private class MapCache {
					/// <summary>
					/// Holds tile ids in order of use, most recent last; it and mapcache hold the
					/// same ids, at most 10 of them.
					/// </summary>
					List<long> recentlyUsedMaps = new List<long>();
					SortedDictionary<long, int[]> mapcache = new SortedDictionary<long, int[]>();
					int mapid = -2;
					int mapsize_cm;
					int mapsize_px;
					int cellsize_cm;
					NaviModelBaseDB mdb;

					public MapCache(NaviModelBaseDB mdb) {
						this.mdb = mdb;
					}

					public double getMapValue(DatabaseRecord pt) {
						// A mapid of -2 means the map id and tile geometry have not been read yet;
						// they are fetched once, on the first lookup, for level 32 tiles.
						if (mapid == -2) {
							mapid = mdb.getFileID("depth.map", false);
							mapsize_cm = (int)mdb.mapSize_cm(32);
							cellsize_cm = mdb.cellSize;
							mapsize_px = mdb.m_mapInfo.mapsize;
						}
						Geometry.calculateMapCell(pt.E_cm_asInteger, pt.N_cm_asInteger, mapsize_cm, out int tX, out int tY);

						// Packs tile X into the high 32 bits and tile Y into the low 32; the mask
						// stops a negative tY from sign-extending over tX.
						long id = (((long)tX) << 32) | (((long)tY) & 0xffffffff);
						int[] map = null;

						if (!mapcache.TryGetValue(id, out map)) {
							//load it
							//make a tile info
							var info = new DTMTileInfo {
								tX = tX,
								tY = tY,
								level = 32,
								mapID = mapid

							};
							// A null result is cached like any tile, so it is not reloaded while
							// it stays cached, and lookups in it return int.MinValue.
							map = mdb.loadMap(info);
							mapcache.Add(id, map);
							// Eviction happens after the new tile is added and removes the oldest
							// id, so the cache never exceeds 10 tiles.
							if (recentlyUsedMaps.Count == 10) {
								//get rid of the older one
								mapcache.Remove(recentlyUsedMaps[0]);
								recentlyUsedMaps.RemoveAt(0);
							}
							recentlyUsedMaps.Add(id);
						} else {
							//update the order of the recent maps
							int last = recentlyUsedMaps.Count - 1;
							// A hit is moved to the end by swapping it with the last entry, so the
							// displaced entry takes the hit's old position.
							for (int i = last; i >= 0; i--) {
								if (recentlyUsedMaps[i] == id) {
									if (i == last)
										break;
									//swap this one with the last one
									long tmp = recentlyUsedMaps[i];
									long tmp2 = recentlyUsedMaps[last];
									recentlyUsedMaps[i] = tmp2;
									recentlyUsedMaps[last] = tmp;
									break;
								}
							}
						}
						if (map == null) {
							return int.MinValue;
						}
						// Cell coordinates are offsets from the tile origin divided by the cell
						// size. For example, mapsize_cm 3200 and tX 2 give an origin of 6400, and
						// E 6650 with cellsize 50 gives x_cell 5.
						int nMapOrg_X_cm = tX * mapsize_cm;
						int nMapOrg_Y_cm = tY * mapsize_cm;
						//get the cell
						int x_cell = (pt.E_cm_asInteger - nMapOrg_X_cm) / cellsize_cm;
						int y_cell = (pt.N_cm_asInteger - nMapOrg_Y_cm) / cellsize_cm;
						// Tile data is row-major with mapsize_px cells per row, so x 5, y 3 in a
						// 256-pixel tile reads index 773.
						int xy = x_cell + y_cell * mapsize_px;
						return map[xy];

					}
				}

			}
		}
	}
}
