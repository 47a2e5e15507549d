using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// Survey planning from the blocks' TPU files (TPU calculation): per beam number the mean total
    /// horizontal and vertical uncertainty (one sigma) over all scans, compared with the IHO S-44
    /// limits of an order at a planned depth (95% confidence: vertical 1.96 sigma, horizontal
    /// 2.45 sigma). It shows the beams that meet the order, i.e. the usable part of the swath.
    /// </summary>
    public class TpuPlanningTool : AutoForm.Host
    {
        /// <summary>IHO S-44 orders: TVU a, b (sqrt(a² + (b·d)²)) and THU c + k·d (m).</summary>
        private static readonly string[] orders = { "Exclusive", "Special", "1a", "1b", "2" };
        private static readonly double[,] limits = { { 0.15, 0.0075, 1, 0 }, { 0.25, 0.0075, 2, 0 }, { 0.5, 0.013, 5, 0.05 }, { 0.5, 0.013, 5, 0.05 }, { 1.0, 0.023, 20, 0.1 } };

        private readonly List<GG> beams = new List<GG>();
        private readonly int blocksWithTpu;
        private readonly int blockCount;
        private int order = 2;
        private double depth_m = 20;

        public TpuPlanningTool(List<NaviEditBlock> blocks)
        {
            blockCount = blocks.Count;
            var reader = new TPUReader(false);
            var sums = new List<double[]>();
            foreach (var b in reader.readFromFile(blocks.Select(k => new BlockNameAndID(k.name, k.ID)).ToList(), null))
            {
                blocksWithTpu++;
                foreach (var scan in reader.ReadNextScanLine(new BlockNameAndID(b.BlockName, b.BlockID), true))
                {
                    var u = scan[VesselSetup.TPEParameters.Total].scanUncertainty_m;
                    for (int i = 0; i < u.Count; i++)
                    {
                        if (double.IsNaN(u[i].h) || double.IsNaN(u[i].v))
                            continue;
                        while (sums.Count <= i) sums.Add(new double[3]);
                        sums[i][0] += u[i].h;
                        sums[i][1] += u[i].v;
                        sums[i][2]++;
                    }
                }
            }
            beams = sums.Select(s => s[2] == 0 ? null : new GG(s[0] / s[2], s[1] / s[2])).ToList();
        }

        public void Show()
        {
            if (beams.Count == 0)
            {
                EMessageBox.ShowError("No TPU values found for the " + blockCount + " blocks. Run TPU Calculation first.", "TPU Planning");
                return;
            }
            new AutoForm(this, "TPU Planning", 400, false).Show(GlobalSingleton.MF, false);
        }

        private bool meets(GG u)
        {
            double tvu = Math.Sqrt(limits[order, 0] * limits[order, 0] + Math.Pow(limits[order, 1] * depth_m, 2));
            double thu = limits[order, 2] + limits[order, 3] * depth_m;
            return u != null && 1.96 * u.v <= tvu && 2.45 * u.h <= thu;
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            v.Label("Blocks with TPU values", blocksWithTpu + " of " + blockCount);
            v.Combo("IHO order", ref order, orders);
            v.Double("Planned depth", ref depth_m, "m", 1, depth_m > 0 ? null : "Value must be > 0");
            var ok = Enumerable.Range(0, beams.Count).Where(i => meets(beams[i])).ToList();
            v.Label("Beams meeting the order", ok.Count + " of " + beams.Count);
            v.Label("Usable beams", ok.Count == 0 ? "none" : ok.First() + " to " + ok.Last());
            var nadir = beams[beams.Count / 2];
            if (nadir != null)
                v.Label("Centre beam (1 sigma)", "THU " + nadir.h.ToString("F3") + " m, TVU " + nadir.v.ToString("F3") + " m");
        }
    }
}
