/*
 * Evens out intensity per point index, treating each index as a column that lines up across all
 * scans. writebs sums the intensities and counts the non-null points in each column, with the
 * lists growing to fit the longest scan. It then computes the overall mean. Every point is
 * multiplied by the overall mean divided by its column's mean. The filter has no settings.
 */
using System.Collections.Generic;
using System.Linq;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;

#nullable disable
namespace NaviModel.BackscatterWorkbench.Filters;

internal class ScanTvgFilter : Equalization.BsFilter
{
  public ScanTvgFilter()
  {
  }

  public static string name() => "Scan Tvg";

  public override string getname() => ScanTvgFilter.name();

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
    List<double> sums = new List<double>();
    List<int> counts = new List<int>();
    for (int index = 0; index < scans.Count; ++index)
    {
      List<Equalization.point> points = scans[index].points;
      // Columns are added lazily, so later, longer scans extend the sums and counts.
      while (sums.Count < points.Count)
      {
        sums.Add(0.0);
        counts.Add(0);
      }
      for (int i = 0; i < points.Count; ++i)
      {
        if (points[i] != null)
        {
          sums[i] += (double) points[i].i;
          ++counts[i];
        }
      }
    }
    // This is the overall mean of all non-null points, not a mean of the column means.
    double total = sums.Sum();
    int totalCount = counts.Sum();
    double average = total / (double) totalCount;
    List<double> factors = new List<double>();
    for (int index = 0; index < sums.Count; ++index)
    {
      // A column mean of 50 against an overall mean of 100 gives a relative value of 0.5 and a
      // factor of 2.
      double relative = sums[index] / (double) counts[index] / average;
      factors.Add(1.0 / relative);
    }
    for (int scanIndex = 0; scanIndex < scans.Count; ++scanIndex)
    {
      for (int pointIndex = 0; pointIndex < scans[scanIndex].points.Count; ++pointIndex)
      {
        Equalization.point point = scans[scanIndex].points[pointIndex];
        if (point != null)
          this.pc.scans[scanIndex].points[pointIndex].i = (float) ((double) point.i * factors[pointIndex]);
      }
    }
  }

  private double getiat(List<Equalization.scan> scans, int x, int y)
  {
    if (0 <= y && y < scans.Count && 0 <= x && x < scans[y].points.Count)
    {
      Equalization.point point = scans[y].points[x];
      if (point != null)
        return (double) point.i;
    }
    return double.NaN;
  }

  public static Equalization.FilterHead getHead()
  {
    return (Equalization.FilterHead) new ScanTvgFilter.H();
  }

  private class H : Equalization.FilterHead
  {
    public override Equalization.BsFilter createInstance() => (Equalization.BsFilter) new ScanTvgFilter();

    public override string getname() => ScanTvgFilter.name();
  }
}
