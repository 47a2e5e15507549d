/*
 * Builds a grid of total vertical uncertainty from TPU files that earlier runs wrote, so surveys
 * can colour the terrain by it. Show reads which blocks have TPU data and takes the cell size from
 * the first survey. It then runs a command that places each block's beams at recomputed positions
 * and keeps, for each cell, the largest Total vertical value. On the main form thread it then
 * switches every survey to its TPU colour mode and hands this tool over. getMapColors and
 * getFromToValues read the grid under the same lock the command writes under.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// Shows the blocks' TPU on the terrain: each beam of the scans in the TPU files is
    /// georeferenced again from its block, and its total vertical uncertainty goes into a grid at
    /// the survey's cell size (the largest value of a cell counts). The surveys' TPU colour mode
    /// then reads the grid through getMapColors.
    /// </summary>
    public class TpuInspectionTool
    {
        private readonly List<NaviEditBlock> blocks;
        /// <summary>
        /// Key: cell column in the high 32 bits and cell row in the low 32 bits (see cell); value:
        /// largest vertical uncertainty in metres.
        /// </summary>
        private readonly Dictionary<long, double> grid = new Dictionary<long, double>();
        /// <summary>
        /// Used unchanged when no survey exists.
        /// </summary>
        private int cellsize_cm = 100;

        public TpuInspectionTool(List<NaviEditBlock> blocks)
        {
            this.blocks = blocks;
        }

        public void Show()
        {
            var reader = new TPUReader(false);
            // Only blocks for which the reader found TPU data come back, with their name and ID.
            var withTpu = reader.readFromFile(blocks.Select(k => new BlockNameAndID(k.name, k.ID)).ToList(), null);
            if (withTpu.Count == 0)
            {
                EMessageBox.ShowError("No TPU values found for the " + blocks.Count + " blocks. Run TPU Calculation first.", "TPU Inspection");
                return;
            }
            var surveys = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
            // The first survey's cell size counts for all, with a floor of 1 so cell never divides
            // by zero.
            if (surveys.Count > 0)
                cellsize_cm = Math.Max(1, surveys[0].GetCellsize());
            GlobalSingleton.CmdManager.Add("TPU inspection", (o, cb) =>
            {
                for (int i = 0; i < withTpu.Count; i++)
                {
                    // Progress is the share of blocks done, 0 to under 1.
                    cb?.Invoke(1.0 * i / withTpu.Count, "TPU inspection " + withTpu[i].BlockName);
                    // Matches on both ID and name, as the reader reports them.
                    NaviEditBlock block = blocks.First(b => b.ID == withTpu[i].BlockID && b.name == withTpu[i].BlockName);
                    addBlock(block, reader);
                }
                // The colour mode is applied only after all blocks are in the grid, and on the UI
                // thread.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    foreach (var sur in surveys)
                    {
                        sur.InitTPUColorMode(this);
                        sur.changeColorMode("TPU calculation");
                        sur.Refresh();
                    }
                    GlobalSingleton.updateAllViews();
                });
            });
        }

        private void addBlock(NaviEditBlock block, TPUReader reader)
        {
            var bc = new NaviEditBlock.BeamCollection(block);
            // Recalculates the beams so scanData holds the georeferenced beam positions that the
            // TPU values are paired with by index.
            bc.recalcBeams(false, null, null);
            foreach (var scan in reader.ReadNextScanLine(new BlockNameAndID(block.name, block.ID), true))
            {
                var t = scan[VesselSetup.TPEParameters.Total];
                // Scans whose number is outside the recomputed scans are skipped.
                if (t.scanNumber < 0 || t.scanNumber >= bc.scanData.Count)
                    continue;
                EVector3D[] result = bc.scanData[t.scanNumber].result;
                // Beam b of the TPU line pairs with result[b]; the shorter of the two lists bounds
                // the loop.
                for (int b = 0; b < t.scanUncertainty_m.Count && b < result.Length; b++)
                {
                    double tvu = t.scanUncertainty_m[b].v;
                    if (double.IsNaN(result[b].x) || double.IsNaN(tvu))
                        continue;
                    // Positions come in metres and are converted to centimetres for the cell
                    // lookup.
                    long key = cell(result[b].x * 100, result[b].y * 100);
                    // The lock is needed because getMapColors may read on the UI thread while this
                    // command writes.
                    lock (grid)
                        if (!grid.TryGetValue(key, out double old) || tvu > old)
                            grid[key] = tvu;
                }
            }
        }

        /// <summary>
        /// Floor keeps negative positions in their own cell. For example, with 100 cm cells, x =
        /// 250 cm gives column 2 and y = −50 cm gives row −1, whose bits go through uint so they
        /// fill only the low half and do not spill into the column.
        /// </summary>
        private long cell(double x_cm, double y_cm) => ((long)Math.Floor(x_cm / cellsize_cm) << 32) | (uint)(int)Math.Floor(y_cm / cellsize_cm);

        /// <summary>The smallest and largest vertical uncertainty in the grid (m).</summary>
        public void getFromToValues(out double from, out double to)
        {
            lock (grid)
            {
                // An empty grid reports 0 to 0.
                from = grid.Count == 0 ? 0 : grid.Values.Min();
                to = grid.Count == 0 ? 0 : grid.Values.Max();
            }
        }

        /// <summary>
        /// The uncertainty at position + x·bottomVector + y·topVector (cm) in [x, y], in 1/TPUScale m;
        /// int.MinValue where no beam fell.
        /// </summary>
        public int[,] getMapColors(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W)
        {
            // The first index runs over the numberOfPixel_H steps along bottomVector and the
            // second over the numberOfPixel_W steps along topVector.
            var colors = new int[numberOfPixel_H, numberOfPixel_W];
            lock (grid)
                for (int x = 0; x < numberOfPixel_H; x++)
                    for (int y = 0; y < numberOfPixel_W; y++)
                    {
                        double px = position.x + x * bottomVector.x + y * topVector.x;
                        double py = position.y + x * bottomVector.y + y * topVector.y;
                        // Cells are found with the same cell function as addBlock, so the position
                        // must be in centimetres; uncertainty is stored as a rounded integer in
                        // 1/TPUScale metres.
                        colors[x, y] = grid.TryGetValue(cell(px, py), out double tvu) ? (int)Math.Round(tvu * TPUReader.TPUScale) : int.MinValue;
                    }
            return colors;
        }
    }
}
