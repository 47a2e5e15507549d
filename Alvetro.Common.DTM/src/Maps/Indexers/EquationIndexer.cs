/*
 * Derives a map from other maps through an equation stored in the target map's surface info.
 * tryGetEquationIndexer reads the equation, replaces each "<map file name>" placeholder with a
 * letter given by the displayer's position, and marks displayers the equation does not use with id
 * -1. For each tile, CreateMapFromPoints loads the referenced maps of that same tile, feeds each
 * cell's values to the Calculator and stores the result, while parent tiles average their
 * children.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.Utils.Calculator;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    class EquationIndexer : MapIndexer
    {
        private string mapfn;
        private List<int> mapids;
        private List<double> mapscales;
        private Calculator c;

        /// <summary>
        /// The equation's result is multiplied by 100 before it is rounded to an integer.
        /// </summary>
        double myscale = 100.0;
        public EquationIndexer(Calculator c, List<int> mapids, string mapfn, mapInfo mi) : base(mi)
        {
            this.c = c;
            this.mapids = mapids;
            this.mapfn = mapfn;
            mapscales = new List<double>();
            // Every input map value is multiplied by 0.01 before it reaches the equation.
            for (int i = 0; i < mapids.Count; i++) mapscales.Add(0.01);
        }
        public override string GetMapFilename()
        {
            return mapfn;
        }
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            List<int[]> data = new List<int[]>();
            for (int i = 0; i < mapids.Count; i++)
            {
                int[] d = null;
                // Input maps are loaded from the cache for this tile's coordinates and level;
                // unused slots stay null.
                if (mapids[i] != -1) d = creator.mci.loadMap(creator.tx, creator.ty, creator.tz, mapids[i]);
                data.Add(d);
            }

            double[] vars = new double[mapids.Count];
            // Walks cells 0 to 4095 (64×64) of the input and output maps.
            for (int i = 0; i < 64*64; i++)
            {
                // A cell stays no-data unless every used input has a value there and the equation
                // evaluates.
                map[i] = Int32.MinValue;

                bool ok = true;
                for (int j = 0; j < mapids.Count; j++)
                {
                    // Unused slots are skipped, so their entry in vars stays at its initial 0.
                    if (mapids[j] == -1) continue;
                    if (data[j] == null) ok = false; else
                    {
                        double v = (double)data[j][i];
                        if (v == Int32.MinValue)
                        {
                            ok = false; break;
                        }
                        // vars is indexed like mapids, so the letter 'a' + j receives map j: an
                        // input value of 1234 with the equation "a*2" gives 12.34 · 2 = 24.68,
                        // stored as 2468.
                        vars[j] = v * mapscales[j];
                    }
                }

                if (ok == false) continue;
                double res;
                // A false return from calc leaves the cell as no-data.
                bool r = c.calc(out res, vars);
                if (r == true)
                {
                    map[i] = (int)(Math.Round(res * myscale));
                }
            }
        }
        public override void CreateMapFromChildren(MapCreateNode[] children) { SimpleDownscale(new SimpleDownscaler(mapDownscaleAvg), children, GetMapFilename()); }
        
        /// <summary>
        /// The clone shares the same Calculator and id list with this instance.
        /// </summary>
        public override MapIndexer clone(mapInfo m_mapInfo) { return new EquationIndexer(c, mapids, mapfn, m_mapInfo); }

        public static EquationIndexer tryGetEquationIndexer(string mapfn, NaviModelBaseDB db)
        {
            string equation = getEquationForMap(db, mapfn);
            if (equation == null) return null;

            List<GeometryMapDisplayer> displayers = GeometryMapDisplayer.getDisplayers(db);

            List<int> mapids = new List<int>();
            List<string> filenames = new List<string>();
            for(int i = 0; i < displayers.Count; i++)
            {
                mapids.Add(displayers[i].getMapFileID(db));
                filenames.Add(displayers[i].GetMapFilename());
            }

            // erstat filnavne med variabelnavne
            string tmpstr = equation;
            for (int i = 0; i < mapids.Count; i++)
            {
                // The placeholder is the displayer's map file name in angle brackets, and every
                // occurrence of it is replaced.
                string placeholder = "<" + filenames[i] + ">";
                if (tmpstr.Contains(placeholder))
                {
                    // The letter depends on the displayer's index, not on how many maps are used:
                    // if only the third displayer appears, it becomes 'c'.
                    string litteral = ((char)('a' + i)).ToString();
                    tmpstr = tmpstr.Replace(placeholder, litteral);
                }
                else mapids[i] = -1;
            }

            return new EquationIndexer(new Calculator(tmpstr), mapids, mapfn, db.m_mapInfo);
        }

        private static string getEquationForMap(NaviModelBaseDB db, string mapName)
        {
            try
            {

                string surfaceinfo = db.getSurfaceInfo(mapName);
                if (surfaceinfo != null)
                {
                    // Surface info is read as key=value entries separated by '|'; only the text
                    // between the first and second '=' counts as the value, and the first key
                    // matching "Equation" in any letter case wins.
                    foreach (string entry in surfaceinfo.Split('|'))
                    {
                        string[] parts = entry.Split('=');
                        if (parts.Length < 2) continue;

                        string key = parts[0];
                        string value = parts[1];

                        if (key.Equals("Equation", StringComparison.OrdinalIgnoreCase)) return value;
                    }
                }
            }
            catch (Exception) { }
            // Also reached after any exception, which is swallowed, so a failed read means no
            // equation.
            return null;
        }
    }
}
