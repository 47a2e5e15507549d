using Alvetro;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.Pointcloud.Exporters;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Pointcloud
{
  /// <summary>
  /// Rolling point cache for live display. Positions are stored as integer centimetres relative to
  /// _pointCacheCenter_cm, which keeps them within int range.
  /// </summary>
  public class OnlinePointCloud
  {
    public double[] LatestScan
    {
      get
      {
        var ts = DateTime.UtcNow - _scantime;

        //Only show latest scan if it is less than 3 seconds from latest update.
        bool recentOnly = true;
        double maxAge_s = 3.0;
        // After 3 seconds without a new scan the getter returns null, but getPaletteRange reads
        // _qqq directly and so is not affected by this.
        if (recentOnly && ts.TotalSeconds > maxAge_s)
        {
          return null;
        }
        return _qqq;
      }
      set
      {
        _qqq = value;
        _scantime = DateTime.UtcNow;
      }
    }

    private double[] _qqq;
    private DateTime _scantime = DateTime.MinValue;

    /// <summary>
    /// Cache for latest points resulting from double buffered version of point cloud data.
    /// </summary>
    private int[] _pointCache_cm = new int[300000];
    private readonly object _pointCacheLock = new object();
    private EVector3 _pointCacheCenter_cm;
    private bool _pointCacheCenterSet;
    private readonly EBoundingBox _boundingBox = new EBoundingBox();



    public EBoundingBox BoundingBox => _boundingBox;

    /// <summary>
    /// Cache size in number of points for the point cache. (100 000 points gives a cache of 1200k with positions)
    /// </summary>
    private int _pointCacheSize = 100000;
    public int PointCacheSize
    {
      get { return _pointCacheSize; }
      set
      {
        if (value == _pointCacheSize)
          return;

        // The lock is on a dedicated object, so replacing the array on Resize keeps the same
        // monitor.
        lock (_pointCacheLock)
        {
          Array.Resize(ref _pointCache_cm, value * 3);
          _pointCacheSize = value;
        }
      }
    }

    private CaltaTec.DepthColorTexture _rainbowTexture;

    // Tmp variable used se we avoid constructing in the lock.
    private EVector3 tmp;
    public void DrawPointCache(
      CaltaTec.GLParameters glp,
      float pointCachePointSize_px,
      PaletteBridge palette)
    {

      EVector3 cameraOffset = glp.Camera.TargetENZ_cm_Struct;

      if (_rainbowTexture == null)
        _rainbowTexture = new CaltaTec.DepthColorTexture();

      if (DirtyCheck.begin(this, "Q5321").add(palette.getHash()).isDirty())
      {
        _rainbowTexture.setColors(palette.getColors());
      }

      _rainbowTexture.startDrawing();
      getPaletteRange();
      // When there is no scan yet, center and range are NaN and are passed as they are.
      _rainbowTexture.setupTexGen(currentcenter, _pointCacheCenter_cm.z, currentrange);

      lock (_pointCacheLock)
      {
        CaltaTec.eGl.PushMatrix();
        var offset = _pointCacheCenter_cm - cameraOffset;
        CaltaTec.eGl.glTranslate(offset.x, offset.y, offset.z);

        CaltaTec.eGl.PointSize(pointCachePointSize_px);
        GL.EnableClientState(ArrayCap.VertexArray);

        GL.VertexPointer(3, VertexPointerType.Int, 0, _pointCache_cm);
        // All slots are drawn, including those not yet filled, which sit at the cache centre as
        // zeros.
        GL.DrawArrays(PrimitiveType.Points, 0, _pointCache_cm.Length / 3);

        GL.DisableClientState(ArrayCap.VertexArray);
        CaltaTec.eGl.PopMatrix();
      }
      _rainbowTexture.endDrawing();
    }

    private double currentcenter = double.NaN;
    private double currentrange = double.NaN;
    private int _pointCacheIndex;

    public void AddToPointCloud(List<DatabaseRecord> pts)
    {
      var firstPoint = pts.FirstOrDefault();
      if (firstPoint == null)
        return;
      tmp.x = firstPoint.X * 100;
      tmp.y = firstPoint.Y * 100;
      tmp.z = firstPoint.Z * 100;
      // EVector3 is a struct, so a separate flag records whether a centre has been set yet.
      if (!_pointCacheCenterSet)
      {
        _pointCacheCenter_cm = tmp;
        _pointCacheCenterSet = true;
      }
      else
      {
        // The threshold is a squared distance in cm²: 10e12 equals 1e13, which is about 31.6 km.
        if (_pointCacheCenter_cm.squaredHorizontalDistance(tmp) > 10e12)
        {
          lock (_pointCacheLock)
          {
            // if far from last point cloud center, translate the old points
            // back and reset cache.
            for (int i = 0; i < _pointCache_cm.Length; i = i + 3)
            {
              // Existing points are shifted onto the new centre so their relative offsets stay
              // consistent. Writing then restarts from index 0.
              _pointCache_cm[i] += (int)(_pointCacheCenter_cm.x - tmp.x);
              _pointCache_cm[i + 1] += (int)(_pointCacheCenter_cm.y - tmp.y);
              _pointCache_cm[i + 2] += (int)(_pointCacheCenter_cm.z - tmp.z);
            }
          }
          _pointCacheIndex = 0;
          _boundingBox.Reset();
          _pointCacheCenter_cm = tmp;
        }
      }

      lock (_pointCacheLock)
      {
        if (_pointCache_cm.Length == 0)
          return;

        int l = pts.Count;
        var pts1 = new double[l * 3];
        for (int i = 0; i < l; i++)
        {
          pts1[i * 3] = pts[i].X;
          pts1[i * 3 + 1] = pts[i].Y;
          pts1[i * 3 + 2] = pts[i].Z;

          _boundingBox.Add(pts[i].E_cm, pts[i].N_cm, pts[i].depth_cm);

          // The cache wraps around, overwriting the oldest points. The length is always a multiple
          // of 3, so a full triple always fits.
          if (_pointCacheIndex >= _pointCache_cm.Length)
            _pointCacheIndex = 0;
          _pointCache_cm[_pointCacheIndex++] = (int)(pts[i].E_cm - _pointCacheCenter_cm.x);
          _pointCache_cm[_pointCacheIndex++] = (int)(pts[i].N_cm - _pointCacheCenter_cm.y);
          _pointCache_cm[_pointCacheIndex++] = (int)(pts[i].depth_cm - _pointCacheCenter_cm.z);
        }
        // The latest scan holds raw X/Y/Z values, which are scaled by 100 for palette depths. This
        // differs from the E_cm/N_cm/depth_cm values used for the cache.
        LatestScan = pts1;
      }
    }

    /// <summary>
    /// Figure out a reasonable depth color range to use with the latest scan.
    /// </summary>
    private void getPaletteRange()
    {
      var qqq = _qqq;
      if (qqq == null)
      {
        currentcenter = double.NaN;
        currentrange = double.NaN;
        return;
      }

      int count = qqq.Length / 3;
      var ztemp = new List<int>(count);

      for (int i = 0; i < count; ++i)
      {
        ztemp.Add((int)(qqq[i * 3 + 2] * 100.0));
      }
      ztemp.Sort();
      // The lowest and highest 2% of depths are trimmed. For example, with 500 points the 10
      // smallest and 10 largest are ignored. An empty scan would make ztemp[0] throw.
      int outlierCount = ztemp.Count / 50;
      double aa = ztemp[outlierCount];
      double bb = ztemp[ztemp.Count - 1 - outlierCount];
      double center = (aa + bb) * 0.5;
      double range = (bb - aa);
      if (double.IsNaN(currentcenter))
      {
        currentcenter = center;
        currentrange = range;
      }
      else
      {
        // Exponential smoothing moves the value 10% toward the new scan each frame, so the colours
        // don't flicker.
        currentcenter = (center - currentcenter) * 0.1 + currentcenter;
        currentrange = (range - currentrange) * 0.1 + currentrange;
      }
    }

  }
}
