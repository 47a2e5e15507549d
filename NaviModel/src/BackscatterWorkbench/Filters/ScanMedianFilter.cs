/*
 * Scales every scan so that its median intensity matches the median of all scan medians. writebs
 * first collects each scan's median and picks the middle value of the sorted list. It then
 * multiplies every non-null point of the cloned cloud by the global median divided by its own
 * scan's median. There are no settings, so the hash and GUI are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;

#nullable disable
namespace NaviModel.BackscatterWorkbench.Filters;

internal class ScanMedianFilter : Equalization.BsFilter
{
  public ScanMedianFilter()
  {
  }

  public static string name() => "Scan Median";

  public override string getname() => ScanMedianFilter.name();

  public override int getmysettingshash()
  {
    Hash hash = new Hash();
    return hash.val;
  }

  public override void ExposeGui(Handler v)
  {
  }

  public override void writebs(Equalization.PC spc)
  {
    this.pc = this.clone(spc);
    List<Equalization.scan> scans = spc.scans;
    List<float> medians = new List<float>();
    foreach (Equalization.scan scan in scans)
      medians.Add(scan.median);
    // For an even count this takes the upper middle element: with four medians it is index 2 of
    // the sorted list.
    float globalMedian = medians.Count <= 0 ? 0.0f : medians.OrderBy<float, float>((Func<float, float>) (k => k)).ElementAt<float>(medians.Count / 2);
    for (int scanIndex = 0; scanIndex < scans.Count; ++scanIndex)
    {
      // A global median of 40 against a scan median of 20 gives a factor of 2, doubling that scan.
      float factor = globalMedian / medians[scanIndex];
      for (int pointIndex = 0; pointIndex < scans[scanIndex].points.Count; ++pointIndex)
      {
        Equalization.point point = scans[scanIndex].points[pointIndex];
        if (point != null)
          this.pc.scans[scanIndex].points[pointIndex].i = point.i * factor;
      }
    }
  }

  public static Equalization.FilterHead getHead()
  {
    return (Equalization.FilterHead) new ScanMedianFilter.H();
  }

  private class H : Equalization.FilterHead
  {
    public override Equalization.BsFilter createInstance() => (Equalization.BsFilter) new ScanMedianFilter();

    public override string getname() => ScanMedianFilter.name();
  }
}
