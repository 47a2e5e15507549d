/*
 * Builds a target depth surface at tile level 32 from a source surface. It widens the source tile
 * list with padding tiles along both grid axes and hands that list, a reader and a writer to
 * CreateMapHelper's processing threads. It then saves the result, builds the interpolation tree
 * and stores cell statistics as surface info. The helper's maps, reader and writer are all
 * assigned before startProcessMapThreads is called. The statistics pass reloads target tiles from
 * the database only after writer.saveAll has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class BuildSurface
    {
        public static void execute(CreateMapHelper ch, NaviModelBaseDB db, progressCallback progress)
        {
            // Zero cells means no padding, so the method returns before either map is touched.
            if (ch.cells == 0)
            {
                return;
            }
            string source_map_ID = null;
            string target_map_ID = null;
            ch.getSourceAndTargetMapID(ref source_map_ID, ref target_map_ID);
            int sourceID = db.getFileID(source_map_ID, false);
            int targetID = db.getFileID(target_map_ID, true);

            // When source and target are the same file its maps are kept, since removing them
            // would also remove the source tiles read below.
            if (source_map_ID != target_map_ID)
            {
                db.removeAllMaps(targetID);
            }

            ch.maps = getMapsToCreate(ch.cells, db, sourceID);

            ch.reader = new Alvetro.Common.DTM.Maps.DAL.pixelHandler(32, db, sourceID, true);
            ch.writer = new Alvetro.Common.DTM.Maps.DAL.pixelHandler(32, db, targetID, false);

            ch.startProcessMapThreads(progress);

            ch.writer.saveAll(i => progress?.Invoke(-1, "Save All (" + i + ")"));

            CreateInterpolateTree tr = new CreateInterpolateTree(ch.maps);

            tr.create(db, targetID, i => progress?.Invoke(i, "Create Tree"));

            //count the statistics
            int nPri = 0;
            int nSec = 0;

            countStatistics(ch.maps, sourceID, targetID, out nPri, out nSec, progress, db);

            string info = ch.getSurfaceInfo();

            // The helper's own info is kept and the two counts are appended as pipe-separated
            // name=value=description entries, e.g. "Primary Cells=1200=Number of cells in the
            // source map".
            if (info == null)
            {
                info = "";
            }
            else
            {
                info += "|";
            }

            info += "Primary Cells=" + nPri + "=Number of cells in the source map";
            info += "|Secondary Cells=" + nSec + "=Number of cells created";

            db.setSurfaceInfo(ch.getTargetMapMode(), info);
        }

        private static List<int[]> getMapsToCreate(int cells, NaviModelBaseDB db, int depthmapID)
        {
            List<int[]> maps = db.getAllMaps(depthmapID, 32);

            // extraCells is cells divided by the map size, rounded up: with mapsize 256, 10 cells
            // give (10+255)/256 = 1 padding tile and 300 give 2.
            int extraCells = (cells + db.m_mapInfo.mapsize - 1) / db.m_mapInfo.mapsize;

            // The first pass pads along Y within each column of equal X and the second along X
            // within each row of equal Y, so the second also pads around tiles added by the first
            // and fills the corners.
            return interpolateIntMaps(interpolateIntMaps(maps, 0, extraCells), 1, extraCells);
        }

        /// <summary>
        /// Sums valid cells of every listed tile in the source (nPri) and the target (nSec), then
        /// subtracts, so nSec becomes the number of cells the build added. Progress runs from 0 to
        /// (n-1)/n, and an empty list reports nothing.
        /// </summary>
        private static void countStatistics(List<int[]> maps, int depthmapID, int interpolateID, out int nPri, out int nSec, progressCallback cb, NaviModelBaseDB db)
        {
            nPri = 0;
            nSec = 0;

            int counter = 0;

            // One tile descriptor is reused for every load; only its coordinates and mapID change.
            DTMTileInfo tile = new DTMTileInfo
            {
                level = 32,
            };

            foreach (int[] aMap in maps)
            {
                cb?.Invoke(counter / (double)maps.Count, "Collecting statistics");

                counter++;

                tile.tX = aMap[0];
                tile.tY = aMap[1];
                tile.mapID = depthmapID;
                countValidCells(db.loadMap(tile), ref nPri);

                tile.mapID = interpolateID;
                countValidCells(db.loadMap(tile), ref nSec);
            }

            nSec = nSec - nPri;
        }

        /// <summary>
        /// Pads one axis: with row 0, tiles are grouped by X and walked along Y, and row 1 swaps
        /// the two. Gaps are filled forward from the previous tile and backward from the next, at
        /// most extraCells each, and extraCells tiles are added after the last tile. New tiles copy
        /// all three entries of their neighbour and change only the walked coordinate.
        /// </summary>
        private static List<int[]> interpolateIntMaps(List<int[]> maps, int row, int extraCells)
        {
            List<List<int[]>> sortMaps = XYMapList(maps, row == 0);

            // maps is the list XYMapList has just sorted and split, so it can only be cleared
            // after grouping; the returned list is that same instance, in group order.
            maps.Clear();

            int modifiedRow = 1;

            if (row == 1)
            {
                modifiedRow = 0;
            }

            foreach (List<int[]> rowMap in sortMaps)
            {
                int lastIndex = int.MinValue;
                int[] originally_last = null;
                foreach (int[] aMap in rowMap)
                {
                    // With extraCells 2: previous 5, this 10 adds 6, 7, 9, 8 and closes the gap;
                    // previous 5, this 20 adds 6, 7, 19, 18 and leaves 8 to 17 empty. The first
                    // tile of a group gets only backward tiles.
                    if (aMap[modifiedRow] > lastIndex + 1)
                    {
                        if (lastIndex != int.MinValue)
                        {
                            for (int i = 0; i < extraCells; i++)
                            {
                                if (aMap[modifiedRow] == lastIndex + 1)
                                {
                                    break;
                                }
                                //add interpolate forwards from last index
                                int[] aNewMap = new int[3];
                                aNewMap[0] = aMap[0];
                                aNewMap[1] = aMap[1];
                                aNewMap[2] = aMap[2];

                                aNewMap[modifiedRow] = lastIndex + 1;

                                maps.Add(aNewMap);
                                lastIndex = lastIndex + 1;
                            }
                        }


                        for (int i = 1; i <= extraCells; i++)
                        {
                            // Backward filling stops at the last forward-filled index, so gaps of
                            // up to 2*extraCells fill without duplicates.
                            if (aMap[modifiedRow] - i == lastIndex)
                            {
                                break;
                            }
                            //add interpolate backwards
                            int[] aNewMap = new int[3];
                            aNewMap[0] = aMap[0];
                            aNewMap[1] = aMap[1];
                            aNewMap[2] = aMap[2];

                            aNewMap[modifiedRow] = aMap[modifiedRow] - i;
                            maps.Add(aNewMap);
                        }
                    }

                    maps.Add(aMap);
                    lastIndex = aMap[modifiedRow];
                    originally_last = aMap;
                }

                if (originally_last != null)
                {
                    for (int i = 1; i <= extraCells; i++)
                    {
                        //add extra to end of row
                        int[] aNewMap = new int[3];
                        aNewMap[0] = originally_last[0];
                        aNewMap[1] = originally_last[1];
                        aNewMap[2] = originally_last[2];

                        aNewMap[modifiedRow] = originally_last[modifiedRow] + i;

                        maps.Add(aNewMap);
                    }
                }

            }
            return maps;
        }

        /// <summary>
        /// int.MinValue marks a cell with no value; a null map adds nothing.
        /// </summary>
        private static void countValidCells(int[] map, ref int count)
        {
            if (map == null)
            {
                return;
            }
            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] != int.MinValue)
                {
                    count++;
                }
            }
        }


        class MapIDSort : IComparer<int[]>
        {
            int idx;
            public MapIDSort(bool XSort)
            {
                if (XSort)
                {
                    idx = 0;
                }
                else
                {
                    idx = 1;
                }
            }

            public int Compare(int[] X, int[] Y)
            {
                return X[idx].CompareTo(Y[idx]);
            }
        }

        /// <summary>
        /// Sorts inpList in place by the chosen coordinate, splits it into runs of equal value,
        /// then sorts each run by the other coordinate: X-first on (2,5),(1,3),(1,1) gives
        /// [(1,1),(1,3)] and [(2,5)].
        /// </summary>
        static List<List<int[]>> XYMapList(List<int[]> inpList, bool XFirst)
        {
            List<List<int[]>> ret = new List<List<int[]>>();

            int last = Int32.MinValue;
            int Use = 0;

            if (XFirst)
            {
                Use = 0;
            }
            else
            {
                Use = 1;
            }

            inpList.Sort(new MapIDSort(XFirst));

            List<int[]> specifik = null;

            foreach (int[] map in inpList)
            {
                if (map[Use] != last)
                {
                    if (specifik != null)
                    {
                        ret.Add(specifik);
                    }
                    specifik = new List<int[]>();
                    last = map[Use];
                }
                specifik.Add(map);
            }
            if (specifik != null)
            {
                ret.Add(specifik);
            }

            MapIDSort sortBack = new MapIDSort(!XFirst);

            foreach (List<int[]> list in ret)
            {
                list.Sort(sortBack);
            }


            return ret;
        }
    }
}
