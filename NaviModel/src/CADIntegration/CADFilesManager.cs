/*
 * Reads a CAD file through CADLoader into a CADInfo and turns its layers into polyline collections
 * for a Drawing, with coordinates multiplied by initialScale. LoadCADFile reports the outcome
 * through ref parameters rather than a return value, and routes every error message to the main
 * form through MF_BeginInvoke. LoadLayersInfo works in three steps. It first scales the texts,
 * points and meshes held by each entity. It then builds one CADLayer per CAD layer from scaled
 * polylines. Last, it passes one z value, just below the lowest layer, to every layer's FixZOrder.
 * Scaling works on the CADInfo's own coordinate arrays, so the CADInfo is changed by loading it.
 */
using CADManager;
using Alvetro.Common.MGeometry;
using NaviModel.DrawingStructure;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System;
using Alvetro.Common.Utils;

namespace NaviModel.CADIntegration
{
  public static class CADFilesManager
  {
    /// <summary>
    /// Factor applied to every line-strip point, text height, text box, point and mesh coordinate
    /// of the loaded data; for example, a vertex at (1.5, 2, 0) becomes (150, 200, 0).
    /// </summary>
    public static readonly double initialScale = 100.0;
    private static readonly object lockObject = new object();

    /// <summary>
    /// loadingResult is true only when both reading and layer building succeed. On a read failure,
    /// drawing and polylineCollections are set to null. On an exception during layer building they
    /// are not reset, so drawing may already hold a new Drawing. A null transform gives an import
    /// scale of (1, 1).
    /// </summary>
    public static void LoadCADFile(EFileInfo file, ref bool loadingResult, ref Drawing drawing,
      ref List<DrawingPolylineCollection> polylineCollections, progressCallback cb,SourceTransform transform=null)
    {
      cb(-1, "Loading CAD file " + file.fn);
      CADInfo info = new CADInfo();
      int pointsInCircle = GlobalSingleton.NaviModelOptions.GetGeneralSettings().amountOfPointsInCircle;
      bool bLoadUnvisible = GlobalSingleton.NaviModelOptions.GetGeneralSettings().loadNotVisibleLayers;
            // The loader's projection scale takes the transform's x and z scales; the y scale is
            // not passed.
            CADLoader.ImportScale projectionScale = transform!=null ? new CADLoader.ImportScale(transform.xscale, transform.zscale):new CADLoader.ImportScale(1,1);
      if (!CADLoader.ReadFile(file.fn, info,pointsInCircle,bLoadUnvisible,projectionScale))
      {
        GlobalSingleton.MF_BeginInvoke(() =>
        {
          GlobalSingleton.LogError("Could not read " + Path.GetFileName(file.fn));
        });
        // The loader's own error list is logged after the generic "Could not read" message, each
        // entry queued separately.
        LogErrors(info.errors);
        drawing = null;
        polylineCollections = null;
        loadingResult = false;
        return;
      }

      try
      {
        drawing = new Drawing(info.filePath);
        polylineCollections = LoadLayersInfo(drawing, info);
      }
      catch (Exception e)
      {
        GlobalSingleton.MF_BeginInvoke(() =>
        {
          GlobalSingleton.LogError("Could not load layers info into Drawing with this error message: " + e.Message);
        });
        loadingResult = false;
        return;
      }

      loadingResult = true;
    }

    /// <summary>
    /// Each error gets its own queued call; the foreach variable is fresh per iteration in C#, so
    /// each lambda logs its own message and not the last one.
    /// </summary>
    public static void LogErrors(List<string> errors)
    {
        foreach (var error in errors)
        {
          GlobalSingleton.MF_BeginInvoke(() =>
          {
            GlobalSingleton.LogError(error);
          });
        }
    }
    
    /// <summary>
    /// Sets the drawing's unit from the project before any geometry is built. The returned list has
    /// one entry per CAD layer, in the CADInfo's order, including disabled layers, which are only
    /// flagged.
    /// </summary>
    public static List<DrawingPolylineCollection> LoadLayersInfo(Drawing drawing, CADInfo cadInfo)
    {
      double scale = initialScale;
      drawing.selectedUnit = DrawingUtilities.GetProjectUnit();
      // Line-strip points are not touched here; GetDrawingPolylines scales those, so every kind of
      // geometry is scaled exactly once per call.
      ScaleExtraPointsToProjectUnit(cadInfo ,scale);
      List<DrawingPolylineCollection> layersInfo = new List<DrawingPolylineCollection>(cadInfo.layers.Count);
      // Starts at double.MaxValue so the first layer's bbox.zmin always replaces it.
      double zMinimum = double.MaxValue;

      foreach (var layer in cadInfo.layers)
      {
        List<DrawingPolyline> allPolylines = GetDrawingPolylines(layer, scale);
        UpdatePolylinesBBox(allPolylines);
        DrawingPolylineCollection cadLayer = new CADLayer(allPolylines, layer);
        if (layer.isDisabled) cadLayer.Disabled = true;

        layersInfo.Add(cadLayer);

        EBoundingBox bbox = cadLayer.GetBoundingBox();
        if (bbox.zmin < zMinimum)
          zMinimum = bbox.zmin;
      }

      // One below the lowest zmin over all layers; for example, minima of 3 and 7 give
      // FixZOrder(2) for every layer.
      zMinimum--;
      foreach (var layer in layersInfo)
      {
        ((CADLayer) layer).FixZOrder(zMinimum);
      }

      return layersInfo;
    }

    /// <summary>
    /// Entities with no line strips produce no polyline. Hatch entities give one polyline per
    /// strip, named with the entity name plus the strip index (for example "H0", "H1"), each
    /// keeping its own dashed flag. Other entities merge all strips into one polyline, dashed if
    /// the first strip is, and marked wipeout if any strip is.
    /// </summary>
    private static List<DrawingPolyline> GetDrawingPolylines(
      CADInfo.Layer layer, double scale)
    {
      List<DrawingPolyline> allPolylines = new List<DrawingPolyline>();
      foreach (CADInfo.Entity entity in layer.entities)
      {
        List<CADInfo.LineStrip> lineStrips = entity.lineStrips;
        if (lineStrips.Count == 0)
          continue;
        // The entity color wins unless it is Color.Empty; otherwise the layer's RGBA color is
        // used.
        Color col = GetMeANonEmptyColor(
          GetLayerColor(layer.color),
          entity.color);

        if (entity.cameFromHatch)
        {
          for (int i = 0; i < lineStrips.Count; i++)
          {
            CADInfo.LineStrip strip = lineStrips[i];
            DrawingPolyline poly =
              new DrawingPolyline(entity.name + i.ToString());
            poly.Dashed = strip.dashed;
            poly.all3DPoints_cm = new List<double[]>();
            poly.color = col;
            foreach (double[] p in strip.points)
            {
              // The point array is scaled in place and then added itself, so the polyline and the
              // CADInfo share the same arrays.
              DrawingUtilities.Scale(p, scale);
              poly.all3DPoints_cm.Add(p);
            }

            allPolylines.Add(poly);
          }
        }
        else
        {
          DrawingPolyline poly = new DrawingPolyline(entity.name);
          poly.all3DPoints_cm = new List<double[]>();
          poly.color = col;
          if (lineStrips.Count > 0 && lineStrips[0] != null)
            poly.Dashed = lineStrips[0].dashed;
          foreach (CADInfo.LineStrip strip in lineStrips)
          {
            foreach (double[] p in strip.points)
              DrawingUtilities.Scale(p, scale);
            // AddRange adds the already scaled arrays from this strip, appending strips in order
            // into one point list.
            poly.all3DPoints_cm.AddRange(strip.points);
            if (strip.wipeOutLine) poly.WipeoutPolyline = true;
          }

          allPolylines.Add(poly);
        }
      }

      return allPolylines;
    }

    private static void UpdatePolylinesBBox(List<DrawingPolyline> allPolylines)
    {
      foreach (DrawingPolyline poly in allPolylines)
      {
        poly.UpdateBbox();
      }
    }

    /// <summary>
    /// Expects rgba in red, green, blue, alpha order on a 0 to 255 scale. The float-to-byte cast
    /// truncates, so 1.0 becomes 1, not 255, and 200.9 becomes 200.
    /// </summary>
    public static Color GetLayerColor(float[] rgba)
    {
      return Color.FromArgb(
        (byte) rgba[3],
        (byte) rgba[0],
        (byte) rgba[1],
        (byte) rgba[2]);
    }

    /// <summary>
    /// IsEmpty is true only for Color.Empty, not for a black or fully transparent color, so an
    /// entity color of ARGB (0,0,0,0) still overrides the layer color.
    /// </summary>
    public static Color GetMeANonEmptyColor(Color layerColor, Color entityColor)
    {
      if (!entityColor.IsEmpty) return entityColor;
      return layerColor;
    }

    /// <summary>
    /// Scales, in place, every point position, every text height, bounding box corner, alignment
    /// point and position, and every mesh's min/max extents and points.
    /// </summary>
    private static void ScaleExtraPointsToProjectUnit(CADInfo cadInfo, double scale)
    {
      foreach (var l in cadInfo.layers)
      {
        foreach (var ent in l.entities)
        {
          foreach (var c in ent.points)
          {
            DrawingUtilities.Scale(c.position, scale);
          }

          foreach (var c in ent.texts)
          {
            c.height *= scale;
            for (int i = 0; i < c.boundingBox.Length; i++)
            {
              DrawingUtilities.Scale(c.boundingBox[i], scale);
            }

            DrawingUtilities.Scale(c.alignmentPoint, scale);
            DrawingUtilities.Scale(c.position, scale);
          }

          foreach (var c in ent.meshes)
          {
            c.xmin *= scale;
            c.ymin *= scale;
            c.zmin *= scale;
            c.xmax *= scale;
            c.ymax *= scale;
            c.zmax *= scale;
            for (int i = 0; i < c.points.Count; i++)
            {
              DrawingUtilities.Scale(c.points[i], scale);
            }
          }
        }
      }
    }
  }
}
