/*
 * Evens out intensity as a function of angle and range. The first pass of writebs gathers every
 * non-null point into a TvgMap grid whose cells are cellwidth_deg wide in angle and cellheight_m
 * high in range. It also records the map's global average. The second pass rescales each point in
 * the cloned cloud by the global average divided by its cell's average, so m and avgi must be
 * filled before getCorrectedValue is called. The interpolated flag switches the lookup to a
 * blended one.
 */
using System.Collections.Generic;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Maps.Indexers;

#nullable disable
namespace NaviModel.BackscatterWorkbench.Filters;

internal class FanTvgFilter : Equalization.BsFilter
{
  private TvgMap m;
  private double avgi;
  private bool interpolated;
  private double cellwidth_deg = 0.5;
  private double cellheight_m = 0.15;

  public FanTvgFilter()
  {
  }

  public static string name() => "Fan Tvg";

  public override string getname() => FanTvgFilter.name();

  /// <summary>
  /// Includes every setting that changes the map or the lookup, so a change to any of them changes
  /// the hash.
  /// </summary>
  public override int getmysettingshash()
  {
    Hash hash = new Hash();
    hash.add(this.cellwidth_deg);
    hash.add(this.cellheight_m);
    hash.add(this.interpolated);
    return hash.val;
  }

  public override void ExposeGui(Handler v)
  {
    v.Slider("Cell width", ref this.cellwidth_deg, 0.1, 5.0, true, true, "deg", 5, 1);
    v.SliderWithXYUnit("Cell height", ref this.cellheight_m, 0.05, 1.0, 1.0, true, 5);
    v.Check("Interpolated", ref this.interpolated);
  }

  /// <summary>
  /// The clone is written at the same scan and point indices as spc, which relies on it having the
  /// same shape.
  /// </summary>
  public override void writebs(Equalization.PC spc)
  {
    this.pc = this.clone(spc);
    List<Equalization.scan> scans = spc.scans;
    this.m = new TvgMap(this.cellwidth_deg, this.cellheight_m);
    foreach (Equalization.scan scan in scans)
    {
      foreach (Equalization.point point in scan.points)
      {
        if (point != null)
          this.m.add(point.a, (float) point.r, (float) point.i);
      }
    }
    // The global average is the target level that every cell is scaled toward.
    this.avgi = this.m.getGlobalAvg();
    for (int scanIndex = 0; scanIndex < scans.Count; ++scanIndex)
    {
      for (int pointIndex = 0; pointIndex < scans[scanIndex].points.Count; ++pointIndex)
      {
        Equalization.point point = scans[scanIndex].points[pointIndex];
        if (point != null)
          this.pc.scans[scanIndex].points[pointIndex].i = this.getCorrectedValue(point.a, point.r, point.i);
      }
    }
  }

  public float getCorrectedValue(float a, float r, float i)
  {
    // Interpolated reads the bilinear average of the neighbouring cells, which marks an empty
    // spot with int.MinValue. An empty or undefined cell yields zero output rather than a
    // division by zero or NaN.
    double averageAt = this.interpolated ? this.m.getAverageAtInterpolated(a, (double) r) : this.m.getAverageAt(a, (double) r);
    if (averageAt == 0.0 || double.IsNaN(averageAt) || averageAt == (double) int.MinValue)
      return 0.0f;
    // A point in a cell averaging 100, with a global average of 200 and intensity 50, becomes 200
    // * 50 / 100 = 100.
    return (float) (this.avgi * (double) i / averageAt);
  }

  public static Equalization.FilterHead getHead()
  {
    return (Equalization.FilterHead) new FanTvgFilter.H();
  }

  private class H : Equalization.FilterHead
  {
    public override Equalization.BsFilter createInstance() => (Equalization.BsFilter) new FanTvgFilter();

    public override string getname() => FanTvgFilter.name();
  }
}
