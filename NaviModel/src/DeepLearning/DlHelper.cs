/*
 * Static helpers for the deep-learning workflow. They sample times at a fixed distance interval
 * along tracks, truncated to hundredths of a second, then fetch video or image-series frames for
 * those times. Other helpers walk an event collection's tree inside GlobalSingleton.MF_Invoke to
 * find whether any event type has DL classes, to get the first model name, or to map event-type
 * GUIDs to their DL classes. The rest owner-draw DL tree nodes, build a TreeView from a JSON class
 * hierarchy, and flatten such a tree back into an id-to-name dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Alvetro.Utils;
using NaviModel.VideoImaging;
using NaviModel.ProjectTree;
using System.CodeDom;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Formatting = System.Xml.Formatting;

namespace NaviModel.DeepLearning
{
  public static class DlHelper
  {
    public static IEnumerable<DateTime> TimesAlongTrack(List<ETrack> tracks, double interval_m)
    {
      List<DateTime> timesAlongTrack = new List<DateTime>();
      // Child lines are read inside MF_Invoke, but their nav records are interpolated outside it;
      // the returned list is filled eagerly while the rounding on the result runs lazily.
      foreach (var v in tracks)
      {
        List<ENMSelectable> trackLines = new List<ENMSelectable>();
        GlobalSingleton.MF_Invoke(delegate { trackLines = v.getChildsOfType(typeof(TrackLine)); } );
        var rs = from l in trackLines
                 where l != null
                 select (TrackLine)l into tl
                 from r in ETrack.InterpolateTrackRecords(tl.m_vNavRecords, interval_m) select r;

        timesAlongTrack.AddRange(rs.Select(tr => tr.time));
      }
      return timesAlongTrack.Select(dt => RoundTime(dt));
    }

    public static DateTime RoundTime(DateTime dt, int secondDecimals = 2)
    {
      // With the default 2 decimals, one second is 10,000,000 ticks, divided by 100 gives 100,000
      // ticks (10 ms).
      long maxTickResolution = TimeSpan.FromSeconds(1).Ticks / (int)Math.Pow(10, secondDecimals);
      // Integer division truncates rather than rounds, so 12:00:00.1299999 becomes 12:00:00.12.
      return new DateTime(dt.Ticks / maxTickResolution * maxTickResolution);
    }

    public static IEnumerable<Frame> FetchVideoFramesForTimes(List<DateTime> timesAlongTrack, string camera,
      Tuple<int, int> resolutionWidthHeight = null)
    {
      var videoframes = VideoManager.GetVideoFramesForTimes(camera, timesAlongTrack, resolutionWidthHeight);
      return videoframes.Select(frame => new Frame(frame.Item1, frame.Item2));
    }

    /// <summary>
    /// This is an iterator, so no images are read until the caller enumerates the result.
    /// </summary>
    public static IEnumerable<Frame> FetchImageSeriesFramesForTimes(IEnumerable<DateTime> timesAlongTrack,
      ImagingSeries imageSeries, (int W, int H) targetResolution, double resizeIfLargerThanFactor = -1.0)
    {
      // A negative factor (the default) reads images unchanged and ignores targetResolution.
      if (resizeIfLargerThanFactor < 0)
      {
        foreach (var frame in imageSeries.ReadImagesForTimes(timesAlongTrack))
          yield return new Frame(frame.Item1, frame.Item2);
      }
      else
      {
        (int W, int H) maxRes = ((int)(targetResolution.W * resizeIfLargerThanFactor),
          (int)(targetResolution.H * resizeIfLargerThanFactor));
        // The cap is the target scaled by the factor and truncated: target (640, 480) with factor
        // 1.5 gives (960, 720).
        foreach (var frame in
          imageSeries.ReadAsPNGAndLimitResolutionForTimes(timesAlongTrack, targetResolution, maxRes))
          yield return new Frame(frame.Item1, frame.Item2);
      }
    }

    public static bool HasDlClasses(NaviModel.Event.EventCollection ec)
    {
      var hasDlClass = false;
      // The walk runs through MF_Invoke, and the flag passed by ref is read only after it returns.
      GlobalSingleton.MF_Invoke(delegate { TraverseCollectionHasClass(ec.GetChildElements(), ref hasDlClass); });
      return hasDlClass;
    }
    private static void TraverseCollectionHasClass(System.Collections.ArrayList es, ref bool hasDlClass)
    {
      // ToArray iterates over a snapshot of the children.
      foreach (ENMSelectable c in es.ToArray())
      {
        // Once any event type yields a DL class, every remaining loop, including those in deeper
        // recursion, exits at its first check.
        if (hasDlClass) break;
        if (c is NaviModel.Event.EventType et)
        {
          foreach (var dlClass in et.GetDlClasses())
          {
            hasDlClass = true;
            break;
          }
        }
        TraverseCollectionHasClass(c.m_Children, ref hasDlClass);
      }
    }

    public static string GetDlModel(NaviModel.Event.EventCollection ec)
    {
      var model = string.Empty;
      // The search is depth-first, and the first event type with a DL class supplies the model
      // name. An empty result means none was found, or each DlModel seen was empty.
      GlobalSingleton.MF_Invoke(delegate { TraverseCollectionGetDlModel(ec.GetChildElements(), ref model); });
      return model;
    }
    private static void TraverseCollectionGetDlModel(System.Collections.ArrayList es, ref string model)
    {
      foreach (ENMSelectable c in es.ToArray())
      {
        // The search goes on while model still equals string.Empty, so an empty DlModel does not
        // end it.
        if (model != string.Empty) break;
        if (c is NaviModel.Event.EventType et)
        {
          foreach (var dlClass in et.GetDlClasses())
          {
            model = dlClass.DlModel;
            break;
          }
        }
        TraverseCollectionGetDlModel(c.m_Children, ref model);
      }
    }

    public static Dictionary<Guid, List<DlEventType>> ToDLEcGuidEventDict(NaviModel.Event.EventCollection ec)
    {
      var dict = new Dictionary<Guid, List<DlEventType>>();

      GlobalSingleton.MF_Invoke(delegate { TraverseCollectionToDict(ec.GetChildElements(), ref dict); });
      return dict;
    }
    private static void TraverseCollectionToDict(System.Collections.ArrayList es, ref Dictionary<Guid, List<DlEventType>> dict)
    {

      // Every event type at any depth is added, even one with no DL classes, which gets an empty
      // list.
      foreach (ENMSelectable e in es.ToArray())
      {

        if (e is NaviModel.Event.EventType et)
        {
          // Dictionary.Add throws if the same GUID appears twice in the tree.
          dict.Add(et.GUID, et.GetDlClasses().ToList());
        }

        TraverseCollectionToDict(e.m_Children, ref dict);
      }
    }

    /// <summary>
    /// Plain events are drawn gray and DL classes green.
    /// </summary>
    private static readonly Color EventColor = Color.DimGray;
    private static readonly Color MDlClassColor = Color.FromArgb(45, 130, 5);

    public static void CustomDrawNode(object sender, DrawTreeNodeEventArgs e, DlContext c)
    {
      TreeNode node = e?.Node;
      // Nodes with no event args, or with zero-width bounds, are skipped and nothing is painted.
      if (node == null)
        return;
      if (e.Bounds.Width == 0)
        return;
      if (node.Bounds.Width == 0)
        return;

      var nodeData = node.Tag as DlEventType;
      if (nodeData != null)
      {
        // In AddEvent context, green marks classes used in the setup; in Dialog context it marks
        // nodes whose TreeType is dlClassType.
        if (c == DlContext.AddEvent)
        {
          if (nodeData.IsUsedInSetup)
            node.ForeColor = MDlClassColor;
          else
            node.ForeColor = EventColor;
        }
        else if (c == DlContext.Dialog)
        {
          if (nodeData.TreeType == DlTreeType.dlClassType)
            node.ForeColor = MDlClassColor;
          else
            node.ForeColor = EventColor;
        }
      }

      Brush bg = SystemBrushes.Control;
      if ((e.State & TreeNodeStates.Selected) != 0)
      {
        bg = SystemBrushes.ControlDark;
      }
      e.Graphics.FillRectangle(bg, e.Bounds);
      // The expand/collapse glyph is placed one indent to the left of the node text.
      int i = node.Bounds.X - node.TreeView.Indent;
      if (e.Node.Nodes.Count > 0)
      {
        // The bitmap holds two glyphs side by side. The left half is drawn for collapsed nodes and
        // the right half for expanded ones.
        Bitmap nodeOpenCloseBitmap = EUtil.getNodeOpenCloseBitmap();
        int halfWidth = nodeOpenCloseBitmap.Width / 2;
        Rectangle sourceRect = new Rectangle(0, 0, halfWidth, nodeOpenCloseBitmap.Height);
        Rectangle destRect = new Rectangle(0, 0, halfWidth, nodeOpenCloseBitmap.Height);
        if (e.Node.IsExpanded)
        {
          sourceRect.Offset(halfWidth, 0);
        }
        // Centers the glyph vertically: a node 20 px high with a 16 px bitmap gives an offset of
        // 2.
        int yOffset = (e.Node.Bounds.Height - nodeOpenCloseBitmap.Height) / 2;
        destRect.Offset(i, e.Node.Bounds.Y + yOffset);
        e.Graphics.DrawImage(nodeOpenCloseBitmap, destRect, sourceRect, GraphicsUnit.Pixel);
      }
      e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
      e.Graphics.DrawString(node.Text, node.TreeView.Font, new SolidBrush(node.ForeColor), node.Bounds.Location);
    }

    /// <summary>
    /// Returns PNG-encoded bytes of a blank bitmap of the given size.
    /// </summary>
    public static byte[] CreateDummyImg(int width = 1, int height = 1)
    {
      MemoryStream stream = new MemoryStream();
      Bitmap bmp = new Bitmap(width, height);
      bmp.Save(stream, ImageFormat.Png);

      System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
      byte[] emptyImage = stream.ToArray();

      return emptyImage;
    }

    /// <summary>
    /// Expects a root object with a "children" array whose items have name, id and optional
    /// children. Any exception, such as malformed JSON or a missing field, yields null instead of a
    /// tree.
    /// </summary>
    public static TreeView JsonStrToTreeView(string json, double frameInter = 0.0, int smoothWin = 0)
    {
      TreeView tv = new TreeView();
      try
      {
        dynamic jarr = JsonConvert.DeserializeObject(json);
        foreach (dynamic v in jarr.children)
        {
          DlEventType dlEventType = new DlEventType
          {
            DlClassName = v.name,
            DlClassId = v.id
          };
          // Every node built from the JSON is tagged eventType, not dlClassType.
          dlEventType.TreeType = DlTreeType.eventType;
          DlEventType d = dlEventType;
          TreeNode treeNode = new TreeNode(d.DlClassName);
          treeNode.Tag = d;
          tv.Nodes.Add(treeNode);
          if ((v.children != null))
          {
            TraverseJsonTree(v.children, v.name, treeNode);
          }
        }

      }
      catch
      {
        tv = null;
      }
      return tv;
    }
    private static void TraverseJsonTree(dynamic jsonChildren, dynamic parentTxt, TreeNode tn)
    {
      foreach (dynamic ch in jsonChildren)
      {
        // A node's name is its parent's full dotted path plus its own name, so a grandchild reads
        // "a.b.c".
        var name = string.Format("{0}.{1}", parentTxt, ch.name);
        DlEventType dlEventType = new DlEventType
        {
          DlClassName = name,
          DlClassId = ch.id,
          IsUsedInSetup = false
        };
        dlEventType.TreeType = DlTreeType.eventType;
        DlEventType d = dlEventType;
        TreeNode treeNode = new TreeNode(d.DlClassName);
        treeNode.Tag = d;
        tn.Nodes.Add(treeNode);
        if ((ch.children != null))
        {
          TraverseJsonTree(ch.children, name, treeNode);
        }
      }
    }

    /// <summary>
    /// Maps DlClassId to DlClassName for every tagged node, depth-first, and returns an empty
    /// dictionary for a null tree.
    /// </summary>
    public static Dictionary<string, string> FlattenTreeView(TreeView tv)
    {
      Dictionary<string, string> dict = new Dictionary<string, string>();
      var treeNodes = tv?.Nodes;
      if (treeNodes == null)
        return dict;

      foreach (var n in treeNodes)
      {
        TraverseTreeFlatten((TreeNode)n, ref dict);
      }
      return dict;
    }
    private static void TraverseTreeFlatten(TreeNode parent, ref Dictionary<string, string> dict)
    {
      // Untagged nodes add no entry, but their children are still visited.
      if (parent.Tag is DlEventType)
      {
        DlEventType et = (DlEventType)parent.Tag;
        // A DlClassId repeated anywhere in the tree makes Add throw.
        dict.Add(et.DlClassId, et.DlClassName);
      }
      foreach (var child in parent.Nodes)
      {
        TraverseTreeFlatten((TreeNode)child, ref dict);
      }
    }

  }
}
