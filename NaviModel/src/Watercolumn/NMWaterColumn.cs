/*
 * Project node for water-column imagery. An ImageProvider from a fixed list supplies fan images
 * per head, and a track chosen through tb supplies positions over time. Each draw takes the track
 * record nearest the camera target on the first track line that overlaps the provider's time
 * range. It rebuilds the child head nodes when the provider's heads change, then lets each visible
 * head draw with the shared palette settings. The space key fits the palette to the drawn
 * intensities. The context menu extracts bright pixels into a point cloud or starts a volume tool.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.NaviScan.Instruments;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using NaviModel.Watercolumn.Lormemex;
using NaviModel.Watercolumn.R2Sonic;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace NaviModel.Watercolumn
{
  class NMWaterColumn : ENMSelectable
  {
    public ImageProvider imageProvider;
    private TrackBridge tb = new TrackBridge();
    private double palette_beg = -128;
    private double palette_end = 127;
    private PaletteBridge palette = new PaletteBridge();
    /// <summary>
    /// Held as a double for the slider and cast to int when drawing.
    /// </summary>
    private double numTriangles = 100;
    private bool drawTriangleLines = false;

    public static string s_GetTypeName()
    {
      return "WaterColumn";
    }

    public override string GetTypeName()
    {
      return NMWaterColumn.s_GetTypeName();
    }
    public static void s_onWaterColumn(logWindowParams parameters)
    {
      new NMWaterColumn().addToProject();
    }

    #region NmWaterColumn-Fundamentals

    /// <summary>
    /// One shared instance of each provider type; selection and file assignment reuse these
    /// instances.
    /// </summary>
    private ImageProvider[] imageProviders = new ImageProvider[]
    {
      new LormemexProvider(),
      new KmwcdProvider(),
      new SbdTruePixProvider(),
      new ImagingSeriesProvider(),
      new SimulatedProvider(),
    };

    public NMWaterColumn()
    {
      EModel.Name = "Water column";
      // Defaults to the first provider in the list.
      imageProvider = imageProviders[0];
    }

    public override void addToProject()
    {
      GlobalSingleton.DataModel.GetManager<NMWaterColumnFolder>(true).AddChild(this);
    }

    protected override string getFileOrFolderAssociated()
    {
      return imageProvider.getFileOrFolderAssociated();
    }

    /// <summary>
    /// An unknown extension logs an error and leaves the current provider and name unchanged.
    /// </summary>
    public void SetWaterColumnFile(string wcfn)
    {
      ImageProvider ip = getImageProvider(wcfn);

      if (ip == null)
      {
        GlobalSingleton.LogError("678341 Couldn't set lormemex image provider");
        return;
      }

      ip.SetFile(wcfn);

      imageProvider = ip;
      EModel.Name = Path.GetFileName(wcfn);
    }

    private ImageProvider getImageProvider(string fn)
    {
      // The extension match ignores case; any other extension returns null.
      string lfn = fn.ToLower();

      if (lfn.EndsWith(".wcd"))
      {
        return imageProviders.FirstOrDefault(k => k is LormemexProvider);
      }
      if (lfn.EndsWith(".kmwcd"))
      {
        return imageProviders.FirstOrDefault(k => k is KmwcdProvider);
      }
      if (lfn.EndsWith(".sbd"))
      {
        return imageProviders.FirstOrDefault(k => k is SbdTruePixProvider);
      }

      return null;
    }

    #endregion NmWaterColumn-Fundamentals

    #region NmWaterColumn-Selectable

    public override Color GetTextColor()
    {
      if (isvalid())
        return base.GetTextColor();
      return Color.Red;
    }

    /// <summary>
    /// Red label text shows that either no track is set or the provider reports itself invalid.
    /// </summary>
    private bool isvalid()
    {
      if (tb.Target == null)
        return false;
      if (!imageProvider.isValid())
        return false;

      return true;
    }

    public override bool OnKeyDown(KeyEventArgs e)
    {
      if (base.OnKeyDown(e))
        return true;

      if (e.KeyCode == Keys.Space)
      {
        onFitPalette();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Sets the palette to the 5th and 95th percentiles of all heads' last drawn intensities.
    /// Example: 100 values give i = 5, beg = d[5] and end = d[94]. Fewer than 5 values leave the
    /// palette unchanged.
    /// </summary>
    private void onFitPalette()
    {
      List<float> d = new List<float>();
      foreach (NMHeadNode hn in m_Children)
      {
        hn.collectIntensities(d);
      }
      if (d.Count < 5)
        return;
      d.Sort();
      int i = (int)(d.Count * 0.05);
      palette_beg = d[i];
      palette_end = d[d.Count - 1 - i];
    }

    public override bool OnTimer(int ticks)
    {
      // The non-short-circuit | makes sure the dirty check on the palette bounds runs even when
      // the base already returned true.
      return base.OnTimer(ticks)
          | DirtyCheck.begin(this, "ff")
            .add(palette_beg).add(palette_end)
        .isDirty();
    }

    #endregion NmWaterColumn-Selectable

    #region NmWaterColumn-DynamicGrid

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);

      dgc.addClass(tb);

      dgc.addCategory("Watercolumn database");
      dgc.addList("Type", "imageProvider", imageProviders, "");

      dgc.addClass(imageProvider);

      dgc.addCategory("Rendering");

      dgc.addClass(palette);

      dgc.addSlider("Beg", "palette_beg", "", 1, -128, 127, "", false);
      dgc.addSlider("End", "palette_end", "", 1, -128, 127, "", false);
      dgc.addSlider("Triangles", "numTriangles", "", 1, 2, 100, "", false);
      dgc.addBool("Triangle lines", "drawTriangleLines", "");
    }

    #endregion NmWaterColumn-DynamicGrid

    #region NmWaterColumn-Serialization

    public override void Serialize(ESerializer ser)
    {
      base.Serialize(ser);

      ser.SerializeSerializable(tb, "Track");

      ser.SerializeOptions("ImageProvider", ref imageProvider, imageProviders);

      ser.SerializeSerializable(palette, "Palette");

      ser.SerializeDouble(ref palette_beg, "palbeg", -128);
      ser.SerializeDouble(ref palette_end, "palend", 127);
      ser.SerializeBool(ref drawTriangleLines, "DrawTriangleLines", false);
    }

    #endregion NmWaterColumn-Serialization

    #region NmWaterColumn-Access

    /// <summary>
    /// The access methods swallow provider exceptions and return null or DateTime.MinValue, which
    /// callers treat as no image or no time.
    /// </summary>
    public FanImage getFanImageNearestTime(int head, DateTime time)
    {
      try
      {
        return imageProvider.getImageNearestTime(head, time);
      }
      catch (Exception)
      {
      }
      return null;
    }

    public FanImage getFanImageAtPingNumber(int head, int pingno)
    {
      try
      {
        return imageProvider.getImageAtPingNumber(head, pingno);
      }
      catch (Exception)
      {
      }
      return null;
    }

    public FanImage getFanImageAtIndex(int head, int index)
    {
      try
      {
        return imageProvider.getImageAtIndex(head, index);
      }
      catch (Exception)
      {
      }
      return null;
    }

    internal DateTime getTimeAtIndex(int head, int index)
    {
      try
      {
        return imageProvider.getTimeAtIndex(head, index);
      }
      catch (Exception)
      {
      }
      return DateTime.MinValue;
    }

    /// <summary>
    /// Returns null when there is no track, no provider time range, or no track line whose time
    /// range overlaps it. Otherwise it uses the first overlapping line in list order.
    /// </summary>
    private TrackRecord getTrackRecord(GLParameters Glp)
    {
      ETrack t = tb?.Target;
      if (t == null)
        return null;
      TimeRange myrange = getTimeRange();

      List<TrackLine> lines = t.getSelectables<TrackLine>();
      if (lines == null)
        return null;
      foreach (TrackLine tl in lines)
      {
        if (tl == null)
          continue;
        TimeRange tlr = myrange?.overlap(tl.getTimeRange());
        if (tlr == null)
          continue;
        if (!tlr.isValid)
          continue;
        return tl.getNearestRecord(Glp.Camera.TargetENZ_cm);
      }
      return null;
    }

    public override TimeRange getTimeRange()
    {
      return imageProvider.getTimeRange();
    }

    #endregion NmWaterColumn-Access

    public override void DrawGL(GLParameters Glp)
    {
      base.DrawGL(Glp);

      TrackRecord tr = getTrackRecord(Glp);
      if (tr == null)
        return;

      Glp.DrawSphereManip(tr, 1.0);

      var qq = imageProvider.getHeadInfo();
      // Head nodes are synced before drawing so that every provider head has a node to draw.
      syncHeads(qq);
      foreach (NMHeadNode hn in m_Children)
      {
        if (hn.getViewSettings(Glp).EModel.visible)
          hn.drawgl(Glp, tr, palette, palette_beg, palette_end, drawTriangleLines, (int)numTriangles);
      }
    }

    /// <summary>
    /// Any difference in count or in id order clears all children and creates fresh head nodes,
    /// which drops their saved mount settings.
    /// </summary>
    private void syncHeads(List<HeadInfo> qq)
    {
      List<NMHeadNode> ee = getSelectables<NMHeadNode>();
      if (isSame(ee, qq))
        return;

      m_Children.Clear();

      foreach (var q in qq)
      {
        NMHeadNode hn = new NMHeadNode();
        hn.EModel.Name = q.name;
        hn.headid = q.id;
        AddChild(hn);
      }
    }

    private bool isSame(List<NMHeadNode> ee, List<HeadInfo> qq)
    {
      if (ee.Count != qq.Count)
        return false;
      for (int i = 0; i < ee.Count; i++)
      {
        if (ee[i].headid != qq[i].id)
          return false;
      }
      return true;
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
      base.GetContextMenuItems(items);

      var cw = new ContextWrap(this, items);
      cw.add("Extract volume...", onExtractVolume);
      cw.add("Extract everything blue", onExtractEverythingBlue);
    }

    private class ExtractSettings : AutoForm.Host
    {
      public NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();

      public void ExposeGui(AutoControl.Handler v)
      {
        BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", boundary);
      }
    }

    /// <summary>
    /// Collects every pixel brighter than palette_end, from every fan of every head, that lies
    /// inside the chosen boundary. The result is one intensity point cloud.
    /// </summary>
    private void onExtractEverythingBlue()
    {
      ExtractSettings e = AutoForm.getFromUser<ExtractSettings>("Extract Point Cloud");
      if (e == null)
        return;

      EPolygon2D boundary = e.boundary?.Target?.getPolylineCollectionBoundary(0.01);
      // With no boundary, NoPolygon accepts every point.
      if (boundary == null)
        boundary = new NoPolygon();

      List<rgbiPoint> v = new List<rgbiPoint>();

      var points = boundary.getPoints();

      foreach (var k in this.getSelectables<NMHeadNode>(true))
      {
        // Walks fan indices from 0 until getFanInfoAtIndex returns null. Fans whose plane misses
        // the boundary are skipped before their image is loaded.
        for (int i = 0; ; i++)
        {
          if (fanOutsidePolygon(k, i, points))
            continue;

          var fi = k.getFanInfoAtIndex(i);
          if (fi == null)
            break;
          for (int y = 0; y < fi.fanImage.image.h; y++)
          {
            for (int x = 0; x < fi.fanImage.image.w; x++)
            {
              var q = fi.fanImage.getPixel(x, y);
              // Only values strictly above the palette end are kept.
              if (q <= palette_end)
                continue;

              double u, vv;
              fi.fanImage.image.getPixelCenterUV(x, y, out u, out vv);
              EVector3D p = fi.fancs.uv2enz(u, vv);

              if (!boundary.Contains(p))
                continue;

              rgbiPoint pp = new rgbiPoint();
              pp.x = p.x;
              pp.y = p.y;
              pp.z = p.z;
              pp.i = q;

              v.Add(pp);
            }
          }
        }
      }
      MemoryPointCloud.addNewPointCloud(v, MemoryPointCloud.PointCloudType.Intensity, "PC");
    }

    private class NoPolygon : EPolygon2D
    {
      public override bool Contains(EVector3D p)
      {
        return true;
      }
    }

    /// <summary>
    /// Counts the boundary vertices on the positive side of the fan plane. All or none means the
    /// polygon does not cross the fan. An empty polygon never counts as outside; a fan without a
    /// position always does, so it is skipped.
    /// </summary>
    private bool fanOutsidePolygon(NMHeadNode hn, int index, List<EVector2D> polygon)
    {
      var t = hn.getTimeAtIndex(index);
      if (t == DateTime.MinValue)
        return false;

      var tr = getPosition(t);
      if (tr == null)
        return true;
      if (polygon.Count == 0)
        return false;
      var k = hn.getFanCSAtTrackRecord(tr);

      int x = 0;

      // The plane passes through the fan origin and uses the fan frame's Y axis as its normal.
      // Boundary vertices are lifted to z = 0. Example: with 4 vertices and 2 on the positive
      // side, the polygon crosses the fan, so it is not outside.
      EPlane p = new EPlane(k.P, k.Y);

      foreach (EVector2D v in polygon)
      {
        EVector3D vv = new EVector3D(v, 0);
        if (p.DistanceToPoint(vv) > 0)
          x++;
      }

      return (x == 0) || (x == polygon.Count);
    }

    private void onExtractVolume()
    {
      ExtractVolumeTool kqs = new ExtractVolumeTool(this);
      // Hands mouse and key input to the volume tool until it is replaced.
      GlobalSingleton.DataModel.SetInputListener(kqs, kqs, null);
    }

    /// <summary>
    /// Returns null when no track is set.
    /// </summary>
    internal TrackRecord getPosition(DateTime time)
    {
      return tb.Target?.GetPositionForTime(time, true);
    }
  }
}
