/*
 * Keeps only a contiguous slice of scans, chosen by start and end percentages of the scan count,
 * and drops the rest. The two percentages are edited through the GUI row, and the All button
 * resets them to the full range. They also feed the settings hash. writebs reads them to build a
 * fresh point cloud in pc, and the nested H type lets callers create instances by name.
 */
using System;
using System.Collections.Generic;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;

#nullable disable
namespace NaviModel.BackscatterWorkbench.Filters;

internal class CutFilter : Equalization.BsFilter
{
  public double p0_pct;
  public double p1_pct = 100.0;

  public CutFilter()
  {
  }

  public static string name() => "Cut";

  public override string getname() => CutFilter.name();

  /// <summary>
  /// Covers both percentages, which are the only values that shape what writebs produces.
  /// </summary>
  public override int getmysettingshash()
  {
    Hash hash = new Hash();
    hash.add(this.p0_pct);
    hash.add(this.p1_pct);
    return hash.val;
  }

  public override void ExposeGui(Handler v)
  {
    v.JekRow("Clip|" + this.guid.ToString()).Double(ref this.p0_pct, true, "%", 1.0, -1).Double(ref this.p1_pct, true, "%", 1.0, -1).button("All", (Action<string>) (i => this.all()));
  }

  /// <summary>
  /// The start index rounds down and the end index is exclusive. For example, 200 scans with 10%
  /// and 50% give first 20 and last 100, so scans 20 through 99 are kept.
  /// </summary>
  public override void writebs(Equalization.PC spc)
  {
    this.pc = new Equalization.PC();
    int first = (int) ((double) spc.scans.Count * this.p0_pct / 100.0);
    int last = (int) ((double) spc.scans.Count * this.p1_pct / 100.0);
    // When the start percentage exceeds the end one, Math.Max stops the capacity going negative,
    // and the loop then adds nothing.
    this.pc.scans = new List<Equalization.scan>(Math.Max(last - first, 0));
    for (int index = first; index < last; ++index)
      this.pc.scans.Add(spc.scans[index]);
  }

  private void all()
  {
    this.p0_pct = 0.0;
    this.p1_pct = 100.0;
  }

  /// <summary>
  /// Returns a head that names this filter and creates new CutFilter instances.
  /// </summary>
  public static Equalization.FilterHead getHead()
  {
    return (Equalization.FilterHead) new CutFilter.H();
  }

  private class H : Equalization.FilterHead
  {
    public override Equalization.BsFilter createInstance() => (Equalization.BsFilter) new CutFilter();

    public override string getname() => CutFilter.name();
  }
}
