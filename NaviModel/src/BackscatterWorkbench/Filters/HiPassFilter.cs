/*
 * Replaces each intensity with its ratio to the mean of a square neighbourhood around it, which
 * removes slow trends across the grid. Scans act as rows (y) and points as columns (x). getiat
 * returns NaN for cells outside the grid or null points, so those cells are left out of the mean.
 * Sums are read from spc and written into a clone, so results that are already filtered never feed
 * later windows.
 */
using System.Collections.Generic;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;

#nullable disable
namespace NaviModel.BackscatterWorkbench.Filters;

internal class HiPassFilter : Equalization.BsFilter
{
  /// <summary>
  /// This is a half-width, so the window spans (2 * filterr + 1) squared cells. The default of 5
  /// gives 11 × 11 = 121.
  /// </summary>
  private int filterr = 5;

  public HiPassFilter()
  {
  }

  public static string name() => "Hi-pass";

  public override string getname() => HiPassFilter.name();

  public override int getmysettingshash()
  {
    Hash hash = new Hash();
    hash.add(this.filterr);
    return hash.val;
  }

  public override void ExposeGui(Handler v) => v.Int("Filter radius", ref this.filterr);

  public override void writebs(Equalization.PC spc)
  {
    this.pc = this.clone(spc);
    List<Equalization.scan> scans = spc.scans;
    for (int y = 0; y < scans.Count; ++y)
    {
      for (int x = 0; x < scans[y].points.Count; ++x)
      {
        if (scans[y].points[x] != null)
        {
          double sum = 0.0;
          int count = 0;
          for (int dy = -this.filterr; dy <= this.filterr; ++dy)
          {
            for (int dx = -this.filterr; dx <= this.filterr; ++dx)
            {
              double iat = this.getiat(scans, x + dx, y + dy);
              if (!double.IsNaN(iat))
              {
                sum += iat;
                ++count;
              }
            }
          }
          // The centre point is non-null, so count is at least 1 here.
          double average = sum / (double) count;
          double center = this.getiat(scans, x, y);
          // A point equal to its local mean maps to 10000. A centre of 30 with a mean of 20 gives
          // 15000.
          this.pc.scans[y].points[x].i = (float) (10000.0 * center / average);
        }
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
    return (Equalization.FilterHead) new HiPassFilter.H();
  }

  private class H : Equalization.FilterHead
  {
    public override Equalization.BsFilter createInstance() => (Equalization.BsFilter) new HiPassFilter();

    public override string getname() => HiPassFilter.name();
  }
}
