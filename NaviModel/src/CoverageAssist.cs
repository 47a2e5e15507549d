/*
 * Automates survey coverage inside a selected boundary. On each OnTimer call, Edges derives edge
 * lines from the survey database, enlarging no-go zones by an offset when the Edges strategy is
 * set. SmoothLines then smooths those lines, and SuggestedLines turns them into candidate
 * runlines; each stage exposes a revision that drives redraws and polyline caches. When the vessel
 * leaves the boundary, or on a manual request, the cached suggested line nearest the vessel is
 * oriented and extended, joined to the vessel by a turn-radius path, rerouted around no-go zones
 * and added as a new runline. When no suggested lines remain, the vessel is sent to an end
 * waypoint or idled. A static instance reference tracks the active object, and supervised mode
 * exchanges settings through HK2 messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.ESelectable;
using static SelroNor.InfoWindow;
using Alvetro.GeneralObject;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.DTM;

using NaviModel.Vehicles;
using System.Drawing;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Microsoft.Extensions.Logging.Abstractions;
using NaviModel.NaviScan.Instruments;
using NaviSuiteCommunication;
using static NaviModel.EProfile;
using GL=CaltaTec.eGl;
using NaviModel.Runline;
using NaviModel.Geofences;

namespace NaviModel
{
  public partial class CoverageAssist : ENMSelectable
  {
    public static string s_GetTypeName()
    {
      return "CoverageAssist";
    }

    public override string GetTypeName()
    {
      return s_GetTypeName();
    }

    /// <summary>
    /// Records whether the vessel was inside the boundary on the previous check, so that leaving it
    /// can be detected as an inside-to-outside transition.
    /// </summary>
    private bool inside;
    private double extendRunline_m;
    /// <summary>
    /// This 10 m default also seeds the exclusion zone offset in the constructor.
    /// </summary>
    private double turnRadius_m = 10;
    /// <summary>
    /// Offset entered by the user. The value SuggestedLines actually uses is the vessel depth plus
    /// this offset, stored through K7 in centimetres.
    /// </summary>
    private double zOffset_m;
    private double _offsetFromExclusionZones_m; //the default offset is determined by the constructor

    private Edges edges = new Edges();
    private SmoothLines smoothLines = new SmoothLines();
    private SuggestedLines suggestedLines = new SuggestedLines();
    /// <summary>
    /// Recomputed on every timer tick by SailToEndPointOnCompleteSurveying. While it is true,
    /// OnTimer does not auto-create runlines.
    /// </summary>
    private bool coverageComplete;

    private Edges.Settings edgeLineSettings = new Edges.Settings();
    private SmoothLines.Settings smoothLineSettings = new SmoothLines.Settings();
    private SuggestedLines.Settings suggestedLineSettings = new SuggestedLines.Settings();
    /// <summary>
    /// Render caches of the three stage outputs, rebuilt only in updatePolylines (called from
    /// DrawGL). getRunlinePoints reads polylinesSuggested, so runline creation sees the suggested
    /// lines as of the last refresh.
    /// </summary>
    private List<EPolyline3D> polylinesEdges = new List<EPolyline3D>();
    private List<EPolyline3D> polylinesSmoothed = new List<EPolyline3D>();
    private List<EPolyline3D> polylinesSuggested = new List<EPolyline3D>();

    private NMReference<Vessel> _currentVessel = new NMReference<Vessel>();
    private NMReference<ENMSelectable> boundary_wr = new NMReference<ENMSelectable>();
    public ENMSelectable boundary { get => boundary_wr.Target; set => boundary_wr.Target = value; }

    private NMReference<Waypoint> endPointRef = new NMReference<Waypoint>();

    /// <summary>
    /// Holds the active CoverageAssist. toggle and StartCoverageAssist create a new one only while
    /// it is empty, and removal clears it.
    /// </summary>
    public static NMReference<CoverageAssist> instance = new NMReference<CoverageAssist>();

    private bool _connectingArcs = true;

    PlayASound sound = new PlayASound();

    private enum ExclusionZoneStrategy
    {
      None,
      Edges
    }
    private ExclusionZoneStrategy _exclusionZoneStrategy = ExclusionZoneStrategy.Edges;

    /// <summary>
    /// Every construction overwrites the static instance, and the exclusion offset starts equal to
    /// the turn radius, 10 m.
    /// </summary>
    public CoverageAssist()
    {
      instance.Target = this;
      _offsetFromExclusionZones_m = turnRadius_m;
    }

    /// <summary>
    /// Stages run in a fixed order because each consumes the previous one's output. Returns true
    /// when any revision changed or coverage is complete. Only on a quiet tick is a boundary exit
    /// checked, so a runline is never auto-created on a tick that produced new lines.
    /// </summary>
    public override bool OnTimer(int ticks)
    {
      Vessel v = null;

      List<EPolygon2D> exclusionZonePolys = new List<EPolygon2D>();
      
      // Each no-go zone polygon is enlarged by the offset in cm before Edges sees it, e.g. 5 m
      // becomes 500. With strategy None the list stays empty.
      if(_exclusionZoneStrategy == ExclusionZoneStrategy.Edges)
      {
        var noGoZones = ExclusionZone.GetAllNoGoZonesInProject();
        exclusionZonePolys = noGoZones?.Select(o => {
          var coordsEnlargedWithSafetyBuffer = o.GetHostBoundaryPolygon_cm()?.GetEnlargedPolygon(_offsetFromExclusionZones_m * 100);
          if (coordsEnlargedWithSafetyBuffer != null)
          {
            return new EPolygon2D(coordsEnlargedWithSafetyBuffer);
          }
          return null; //returns null if the boundary enlargement failed
        })
        ?.ToList();
      }
      // The null-conditionals give null when no zones exist, so this normalises to an empty list.
      // Entries can still be null where an enlargement failed.
      exclusionZonePolys = exclusionZonePolys ?? new List<EPolygon2D>();

      v = GetCurrentVessel();
      
      edges.update(GetDataModel().getDbSurvey(null), boundary, edgeLineSettings, exclusionZonePolys);
      smoothLines.update(edges.edges, smoothLineSettings);

      // Boundary points are scaled by 100 into centimetres, the same unit as the turn radius and
      // offset passed alongside. A missing boundary gives an empty list.
      List<EVector3D> possibleRunPoints = boundary?.getPolylines()?.getAllPoints() ?? new List<EVector3D>();
      var possibleRunPoints_cm = Geometry.scale(possibleRunPoints, 100);
      // Turn radius and offset are truncated to whole centimetres, e.g. 10.555 m becomes 1055.
      suggestedLines.update(smoothLines.lines, suggestedLineSettings, v, (int)(turnRadius_m * 100), (int)(_offsetFromExclusionZones_m * 100), possibleRunPoints_cm);
      SailToEndPointOnCompleteSurveying();

      // The "newrevs" key tracks the three revisions together, so a change in any stage since the
      // last tick counts.
      if (DirtyCheck.begin(this, "newrevs").add(edges.revision).add(smoothLines.revision).add(suggestedLines.revision).isDirty())
      {
        return true;
      }
     
      //when coverage is complete, no new runlines are generated
      if (coverageComplete) { return true; }

      automaticallyGenerateRunlineWhenExitingBoundary();

      return false;
    }

    /// <summary>
    /// Coverage is complete only when SuggestedLines produced an empty list; a null list leaves it
    /// false. The flag is cleared again while the vessel is inside the boundary. Redirecting
    /// therefore needs a current vessel that has a runline and is outside the boundary.
    /// </summary>
    private void SailToEndPointOnCompleteSurveying()
    {
      if(suggestedLines?.suggestedLines?.Count == 0)
      {
        coverageComplete = true;//if there are no possible/allowed suggested lines, there are no runs possible in the boundary
      }
      else
      {
        coverageComplete = false;
      }
      //when complete, send the vessel to the end point, or set it to idle if there is none
      Vessel v = _currentVessel?.Target;
      if (v == null) return;
      if (v?.Runline == null) { return; }

      if (isInside(v?.GetCenterPositionENZ_cm().to2D()))
      {
        coverageComplete = false; //if the vehicle is inside the boundary, do not stop
      }
      //optimization, low cpu-usage bypass
      if (coverageComplete && v.Waypoint != null) { return; }

      if (!coverageComplete)
      {
        return;////no line generated, do not complete
      }

      // On a tick where the end point's name differs from the last one seen, a missing end point
      // idles the vessel and a present one does nothing yet. On later ticks the vessel, still
      // without a waypoint, is sent to the end point.
      if(DirtyCheck.getList(this).begin("GGGG").add(endPointRef?.Target?.Name).isDirty())
      {
        if(endPointRef?.Target == null)
        {
          //set to idle
          GlobalSingleton.LogMessage("Auto Coverage Complete");
          v.SendIdleToAutoPilot();
          return;//do not continue to END waypoint
        }
      }
      else
      {
        if(v?.Waypoint == null)
        {
          v?.OnNewWaypoint(endPointRef?.Target);
        }
      }
    }
    
    /// <summary>
    /// Binds the dialog by ref to the live fields, so edits act on the running instance without a
    /// copy step.
    /// </summary>
    public void getLocalSettings(Handler v)
    {
      BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", boundary_wr);
      v.Int("Update Interval", ref edges.updateInterval_sec, "sec");


      v.LabelHeader("Create");
      v.DoubleWithXYUnit("Extend runline outside boundary", ref extendRunline_m);
      v.DoubleWithXYUnit("Vessel turn radius", ref turnRadius_m);
      v.RadioEnum<Edges.SamplingDetail>("Sampling detail", ref edgeLineSettings.samplingDetail, false);
      v.RadioEnum<ExclusionZoneStrategy>("Exclusion Zone Avoidance Strategy", ref _exclusionZoneStrategy, true);
      if(_exclusionZoneStrategy == ExclusionZoneStrategy.Edges)
      {
        v.DoubleWithXYUnit("Exclusion Zone Offset", ref _offsetFromExclusionZones_m);
      }
      v.Slider("Edge smooth strength", ref smoothLineSettings.strength);
      v.Slider("Suggest line smooth", ref suggestedLineSettings.smooth);
      v.Slider("Overlap", ref suggestedLineSettings.overlap_m, 0, 10, false, true, "", 5);
      v.Slider("Opening angle", ref suggestedLineSettings.openingAngle, 1, 170);
    }

    /// <summary>
    /// Creates a runline only on the tick the vessel goes from inside to outside. No view-target
    /// fallback is used, so no message box can appear from the timer.
    /// </summary>
    private void automaticallyGenerateRunlineWhenExitingBoundary()
    {
      EVector2D pos_cm;
      double gyro_deg;
      if (!getVessel(out pos_cm, out gyro_deg, false)) { return; }

      bool b = isInside(pos_cm);
      if (inside && !b)
      {
        doCreateRunline(pos_cm, gyro_deg);
      }
      inside = b;
    }

    /// <summary>
    /// Inside means the position's KP on the current KP-provider runline is below that runline's
    /// end KP, with the position converted from cm to metres by 0.01. Without a KP provider it
    /// returns false.
    /// </summary>
    private bool isInside(EVector2D pos_cm)
    {
      NMRunline kp = GlobalSingleton.DataModel.GetKpProvider();
      if (kp == null) return false;
      return GlobalSingleton.DataModel.GetKp(pos_cm * 0.01) < kp.EndKP;
    }

    public override void OnRemoved(RemoveEvents mode)
    {
      base.OnRemoved(mode);
      edges.stop();
    }

    public override void Serialize(ESerializer ser)
    {
      base.Serialize(ser);
      ser.SerializeReference(_currentVessel, "CurrentVessel");
      ser.SerializeReference(boundary_wr, "Boundary");
      ser.SerializeEnum(ref edgeLineSettings.samplingDetail, "SamplingDetail");
      ser.SerializeInt(ref smoothLineSettings.strength, "EdgeSmooth");
      ser.SerializeInt(ref suggestedLineSettings.openingAngle, "OpeningAngle");
      ser.SerializeInt(ref suggestedLineSettings.smooth, "SuggestedLineSmooth");
      ser.SerializeDouble(ref suggestedLineSettings.overlap_m, "Overlap");
      ser.SerializeDouble(ref extendRunline_m, "ExtendRunline", 30);
      ser.SerializeDouble(ref turnRadius_m, "RunlineTurnRadius", 10);
      ser.SerializeInt(ref edges.updateInterval_sec, "UpdateInterval");
      ser.SerializeDouble(ref zOffset_m, "ZOffset");
      ser.SerializeDouble(ref _offsetFromExclusionZones_m, "ExclusionZoneOffset", 5);
      ser.SerializeEnum(ref _exclusionZoneStrategy, "ExclusionZoneStrategy", ExclusionZoneStrategy.Edges);
      ser.SerializeBool(ref _connectingArcs, "ConnectingArcs", true);
      ser.SerializeReference(endPointRef, "EndPoint");
      sound.Serialize(ser);
    }

    /// <summary>
    /// The string arguments match member names of this class, such as "K6", "ZOffsetM" and
    /// "_connectingArcs", which is why the K properties below exist.
    /// </summary>
    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);

      dgc.addCategory("Coverage Assist");

      dgc.addReference("Vessel", _currentVessel, "");
      dgc.addBoundary("Boundary",boundary_wr, "");
      dgc.addReference("End Point", endPointRef, "Where to travel to when finished surveying");

      dgc.addInt("Update interval", "K6", "sec");

      dgc.addCategory("Creating runline");
      dgc.addBool("Connect Runlines with Arcs", "_connectingArcs");
      dgc.addDoubleWithXYUnit("Extend runline outside boundary", "extendRunline_m",1 , "How much to extend a new runline outside borders of the boundary");
      dgc.addDoubleWithXYUnit("Vessel turn radius", "turnRadius_m", 1, "When calculating shortest route to runline, use this turn radius to produce the path.");

      dgc.addCategory("Edge line");
      dgc.addEnum("Sampling detail", "K5");

      dgc.addCategory("Smooth line");
      dgc.addInt("Smooth", "K1");

      dgc.addCategory("Suggested line");
      dgc.addDoubleWithZUnit("Sonar Z offset", "ZOffsetM");
      dgc.addInt("Opening angle", "K3", "deg");
      dgc.addDoubleWithXYUnit("Overlap", "K4");
      dgc.addInt("Smooth", "K2");

      dgc.addEnum("Exclusion Zone Strategy", "_exclusionZoneStrategy");
      // The offset row is offered only while the Edges strategy is active.
      if (_exclusionZoneStrategy == ExclusionZoneStrategy.Edges)
      {
        dgc.addDoubleWithXYUnit("Offset From Exclusion Zones", "_offsetFromExclusionZones_m", 1, "an offset of 0, will pass through exclusion zone corners, and will not be allowed");
      }

      dgc.addCategory("Sound");
      sound.GetDynamicGrid(dgc);
    }

    //normal-components
    private int K1 { get { return smoothLineSettings.strength; } set { smoothLineSettings.strength = value; } }
    private int K2 { get { return suggestedLineSettings.smooth; } set { suggestedLineSettings.smooth = value; } }
    /// <summary>
    /// Setting the opening angle through K3 clamps it to 1..170 degrees, the slider range, e.g. 200
    /// becomes 170.
    /// </summary>
    private int K3 { get { return suggestedLineSettings.openingAngle; } set { suggestedLineSettings.openingAngle = Geometry.limit(value, 1, 170); } }
    private double K4 { get { return suggestedLineSettings.overlap_m; } set { suggestedLineSettings.overlap_m = value; } }
    private Edges.SamplingDetail K5 { get { return edgeLineSettings.samplingDetail; } set { edgeLineSettings.samplingDetail = value; } }
    private int K6 { get { return edges.updateInterval_sec; } set { edges.updateInterval_sec = value; } }
    /// <summary>
    /// Setting this also recomputes K7 as the current vessel depth plus the offset, with depth 0
    /// when there is no vessel. For example, depth 2 m and offset 0.5 m give sonarz_cm 250. Depth
    /// is read once at set time.
    /// </summary>
    private double ZOffsetM
    {
      get { return zOffset_m; }
      set
      {
        zOffset_m = value;
        K7 = (GetCurrentVessel()?.Depth ?? 0) + zOffset_m;
      }
    }
    /// <summary>
    /// Views sonarz_cm in metres: multiplies by 0.01 on read and by 100 on write.
    /// </summary>
    private double K7 { get { return suggestedLineSettings.sonarz_cm * 0.01; } set { suggestedLineSettings.sonarz_cm = value * 100; } }

    /// <summary>
    /// With no instance, asks for a boundary in a modal dialog and adds a new CoverageAssist to the
    /// project only on OK. Otherwise removes the existing one from its parent and clears instance.
    /// </summary>
    public static void toggle()
    {
      CoverageAssist ca = instance.Target;
      if (ca == null)
      {
        CoverageAssistSettings settings = new CoverageAssistSettings();
        AutoForm f = new AutoForm(settings, "Coverage Assist");
        bool b = f.ShowDialog(GlobalSingleton.MF);
        if (!b) { return; }
        ca = new CoverageAssist();
        ca.boundary = settings.boundary.Target;
        GlobalSingleton.DataModel.getChild<EProject>().AddChild(ca);
      }
      else
      {
        (ca.m_Parent as ENMSelectable).RemoveChild(ca);
        instance.Target = null;
      }
    }

    /// <summary>
    /// With no instance, creates one for the boundary, even a null one. With an existing instance,
    /// a null boundary stops it and any other boundary replaces the current one in place.
    /// </summary>
    public static void StartCoverageAssist(ENMSelectable boundary)
    {
      CoverageAssist ca = instance.Target;
      if (ca == null)
      {
        ca = new CoverageAssist();
        ca.boundary = boundary;
        GlobalSingleton.DataModel.getChild<EProject>().AddChild(ca);
      }
      else
      {
        if(boundary == null)
        {
          StopCoverageAssist();
          return;
        }
        ca.boundary = boundary;
      }
    }

    public static void StopCoverageAssist()
    {
      CoverageAssist ca = instance.Target;
      if (ca != null)
      {
        (ca.m_Parent as ENMSelectable).RemoveChild(ca);
        instance.Target = null;
      }
    }

    /// <summary>
    /// For this object's profile element, draws two aqua lines fanning at plus and minus half the
    /// opening angle, down to a 1000 cm depth. For example, 120° gives tan(60°)·1000 ≈ 1732 cm
    /// horizontally, then divided by the x/z pixel-scale ratio.
    /// </summary>
    public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
    {
      base.drawProfile(g, profile);

      foreach (EPolyline3D pl in polylinesSuggested)
      {
        profile.drawPolyline(this, g, pl, "Suggested line", EProfile.profileDefinition.PointSymbol.None);
      }

      foreach (EProfile.ElementInfo o in profile.m_ElementCollection)
      {
        if (o.sel == this)
        {
          
          double scale = profile.x_cm_pr_pixel / profile.z_cm_pr_pixel;
          double longlineDepth_cm = 1000.0;
          double longline_cm = Math.Tan(0.5 * suggestedLineSettings.openingAngle * Math.PI / 180.0) * longlineDepth_cm;
          longline_cm /= scale;

          GraphicsWrapper.GraphicsPen pen = g.CreatePen(Color.Aqua);
          double x1 = o.x_px;
          double z1 = o.y_px;

          double x2 = z1+longlineDepth_cm;
          g.DrawLine(pen, x1, z1, x1 + longline_cm, x2);
          g.DrawLine(pen, x1, z1, x1 - longline_cm, x2);
        }
      }

      foreach (EPolyline3D pl in polylinesSmoothed)
      {
        profile.drawPolyline(this, g, pl, "Suggested line", EProfile.profileDefinition.PointSymbol.None);
      }
      
    }

    public override void getInfo(InfoWindowItems q)
    {
      base.getInfo(q);
      q.addInt("Time to next update", edges.timeToNextUpdate_sec);
      q.addString("Edge Progress", edges.progress);
      q.addInt("Edge line revision", edges.revision);
      q.addInt("Smooth line revision", smoothLines.revision);
      q.addInt("Suggested line revision", suggestedLines.revision);
    }

    /// <summary>
    /// A supervisor draws nothing. A remote-service client still refreshes the polyline caches but
    /// returns before rendering.
    /// </summary>
    public override void DrawGL(GLParameters glp)
    {
      if (SyncRoot.IsSupervisor()) { return; }
      base.DrawGL(glp);
      updatePolylines();
      if (SyncRoot.UsesRemoteService()) { return; } //supervised mode does not render the lines, because the client that runs the algorithms should have full control over the rendering, and its not recievable within realtime anyway
      drawPolylines(glp);
    }

    /// <summary>
    /// Each cache has its own DirtyCheck key, so only the stage whose revision moved is converted
    /// again.
    /// </summary>
    private void updatePolylines()
    {
      if (DirtyCheck.begin(this, "aa").add(edges.revision).isDirty())
      {
        polylinesEdges = makePolylines(edges.edges);
      }
      if (DirtyCheck.begin(this, "bb").add(smoothLines.revision).isDirty())
      {
        polylinesSmoothed = makePolylines(smoothLines.lines);
      }
      if (DirtyCheck.begin(this, "cc").add(suggestedLines.revision).isDirty())
      {
        polylinesSuggested = makePolylines(suggestedLines.suggestedLines);
      }
    }

    /// <summary>
    /// Null and empty point lists are skipped, so the result can have fewer entries than the input.
    /// </summary>
    private static List<EPolyline3D> makePolylines(List<List<EVector3D>> aa)
    {
      List<EPolyline3D> polylines = new List<EPolyline3D>();
      if (aa != null)
      {
        for (int i = 0; i < aa.Count; i++)
        {
          List<EVector3D> v = aa[i];
          if (v == null) { continue; }
          if (v.Count == 0) { continue; }
          polylines.Add(new EPolyline3D(v, 0.01));
        }
      }

      return polylines;
    }

    /// <summary>
    /// Colours separate the stages: edges red, smoothed yellow, and suggested green with direction
    /// markers.
    /// </summary>
    private void drawPolylines(GLParameters glp)
    {
      foreach (EPolyline3D p in polylinesEdges)
      {
        p.lineColor = Color.Red;
        p.DrawGL(glp);
      }
      foreach (EPolyline3D p in polylinesSmoothed)
      {
        p.lineColor = Color.Yellow;
        p.DrawGL(glp);
      }
      foreach (EPolyline3D p in polylinesSuggested)
      {
        p.lineColor = Color.Green;
        p.m_bDrawAttributeDirection = true;
        p.DrawGL(glp);
      }
    }

    /// <summary>
    /// Percentage of boundary cells that hold depth data in the survey database. Returns 0 when
    /// either the database or the boundary is missing.
    /// </summary>
    public double calculateCoverage()
    {
      NaviModelBaseDB db = GetDataModel().getDbSurvey(null)?.tree?.db;
      EPolygon2D polygon = boundary?.getPolylineCollectionBoundary(0.01);

      return CalculateCoverageStatic(db, polygon);

    }

    /// <summary>
    /// Walks the 64×64 level-32 depth-map tiles. Tiles outside the polygon are skipped; fully
    /// inside tiles add all 4096 cells to n and every filled cell to n0. Edge tiles test each cell
    /// centre against the polygon. For example, 3000 filled of 4096 counted cells gives 73.2.
    /// </summary>
    public static double CalculateCoverageStatic(NaviModelBaseDB db, EPolygon2D polygon)
    {
      if (db == null || polygon == null) { return 0; }
      TileCache cache = new TileCache(db, 32, "depth.map");
      int n0 = 0;
      int n = 0;

      int mapID = db.getFileID("depth.map");

      foreach (int[] tile in cache.getMaps())
      {
        EBoundingBox boundingBox = db.getMapBoundingBox(tile);

        EPolygon2D.ClipCodes cc = polygon.calculateClipCode(boundingBox);
        if (cc == EPolygon2D.ClipCodes.BoxOusidePolygon) { continue; }
        int[] m = db.loadMap(new DTMTileInfo() { tX = tile[0], tY = tile[1], level = 32, mapID = mapID});
        if (cc == EPolygon2D.ClipCodes.BoxInsidePolygon)
        {
          for (int i = 0; i < m.Length; i++)
          {
            // A value of int.MinValue is treated as an empty cell.
            if (m[i] != int.MinValue) n0++;
          }
          n += 64 * 64;
          continue;
        }
        //ok-we need to clip
        long bx; long by;
        db.tile2en(tile[0], tile[1], 32, out bx, out by);
        for (int y = 0; y < 64; y++)
        {
          for (int x = 0; x < 64; x++)
          {
            // Each cell centre lies half a cell from the tile origin along each axis.
            int eX = (int)(bx + (x + 0.5) * db.cellSize);
            int nY = (int)(by + (y + 0.5) * db.cellSize);

            if (polygon.Contains(eX, nY))
            {
              //inside
              if (cache.getCell(eX, nY) != int.MinValue) { n0++; }
              n++;
            }
          }
        }
      }
      double d = 100.0 * n0 / n;
      return d;
    }

    /// <summary>
    /// Computes coverage for the selected EDigitizedLine and logs the percentage.
    /// </summary>
    public static void s_onddd()
    {
      NaviModelBaseDB db = GlobalSingleton.DataModel.getDbSurvey(null)?.tree?.db;
      EPolygon2D polygon = GlobalSingleton.DataModel.getSelectable<EDigitizedLine>()?.getPolylineCollectionBoundary(0.01);

      double d = CalculateCoverageStatic(db, polygon);
      GlobalSingleton.LogMessage(d.ToString());
    }

    /// <summary>
    /// Draws a beam fan at each of 101 indices centred on the point nearest the camera target,
    /// wrapping indices that pass either end of the polyline. Each fan is two rays scaled by 1000,
    /// rotated by plus and minus half the opening angle about the forward vector, with vertices
    /// drawn relative to the camera target.
    /// </summary>
    private void drawSwaths(GLParameters glp, EPolyline3D p)
    {

      
      int index = p.m_TouchTree.FindNearestPoint(glp.Camera.TargetENZ_cm);
      int range = 50;
      int startIndex = index - range;
      int stopIndex = index + range;
      
      for (int i = startIndex; i <= stopIndex; i++)
      {
        int ii = i;
        if (ii < 0) ii += p.m_vPoints.Count;
        if (ii >= p.m_vPoints.Count) ii -= p.m_vPoints.Count;
        
        EVector3D point = p.m_vPoints[ii];
        var normal = new EVector3D(Geometry.getNormal(p.m_vPoints, ii), 0);
        EVector3D forward = normal.hat();
        EVector3D right = normal.cross(forward);

        double a = suggestedLineSettings.openingAngle * 0.5;
        EVector3D leftFanMax = right.rotate(-a, forward);
        EVector3D rightFanMax = right.rotate(+a, forward);
        leftFanMax.Scale(1000);
        rightFanMax.Scale(1000);
        leftFanMax.Add(point); 
        rightFanMax.Add(point);

        GL.BeginLineStrip();
        GL.glVertex(leftFanMax - glp.Camera.TargetENZ_cm);
        GL.glVertex(point - glp.Camera.TargetENZ_cm);
        GL.glVertex(rightFanMax - glp.Camera.TargetENZ_cm);

        GL.End();

      }
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
      base.GetContextMenuItems(items);
      items.Add("Sliders");
    }

    /// <summary>
    /// The base handles its own entries first and returns the remaining index. Index 0 after that
    /// is "Sliders", and the decremented value goes back to the caller.
    /// </summary>
    public override int OnContextMenuCommand(int nIndex)
    {
      nIndex = base.OnContextMenuCommand(nIndex);
      if (nIndex-- == 0){onSliders();}
      return nIndex;
    }

    private void OnSetDefaults()
    {
      turnRadius_m = 5;
      K6 = 1;
      K5 = Edges.SamplingDetail.Medium;
    }

    /// <summary>
    /// Manual entry point. It requires master capabilities and, unlike the timer path, may fall
    /// back to the camera view target after asking the user.
    /// </summary>
    public void onCreateRunline()
    {
      if (!SyncRoot.HasMasterCapabilities()) { return; }
      EVector2D pos_cm;
      double gyro_deg;
      if (!getVessel(out pos_cm, out gyro_deg, true)) { return; }
      doCreateRunline(pos_cm, gyro_deg);
    }

    /// <summary>
    /// The suggested line is oriented and extended first, then the approach path is prepended, so
    /// the no-go check and reroute below cover the whole path the vessel will sail.
    /// </summary>
    private void doCreateRunline(EVector2D pos, double gyro)
    {
      if (SyncRoot.UsesRemoteService()) { return; } //supervised mode should not create runlines in local mode, but send the suggested lines to the supervisor implementation

      List<EVector3D> v = getRunlinePoints(new EVector3D(pos, 0));
      if (v.Count == 0) { GlobalSingleton.LogError("No points for runline."); return; }
      Vessel ves = GetCurrentVessel();
      
      if (v == null)
      {
        EMessageBox.ShowError("Coverage Assist Cannot Continue From Here, possibly due to exclusion zone", "Coverage Assist Failure");
        return;
      }
      extendInBothEnds(v);
      if (_connectingArcs) { if (!insertShortestPathToBeginning(v, pos, gyro)) { return; } }

      if (ExclusionZone.LinePassesThroughNoGoZone(v, ves, out ExclusionZone exclusionzone)) //check if the runline passes through a BOUNDED no-go zone - and re-route if so
      {
        //reroute
        var boundaryPoints = (((EDigitizedLine)boundary)?.m_vPointList_cm.ConvertTo2D().ToList());

        var newRoute = ExclusionZone.GetReRoutedLine(v, ves, (int)(turnRadius_m * 100), (int)(_offsetFromExclusionZones_m * 100), boundaryPoints, GetDataModel().getDbSurvey(null));
        if (newRoute == null)
        {
          return;
          //we do not continue with adding a new runline
        }
        v = newRoute; //user accepted a route
      }

      //simplify the points, but not too much
      v = Geometry.SimplifyPolyline(v, 2);

      // The runline goes into the latest "Assisted_" container, and lines already there are
      // hidden; see addRunline.
      NMRunline rl = addRunline(v);
      rl.drawAttributeDirection = true;
      if(ves != null)
      {
        // With a vessel, the runline stays added even when navigation to it is blocked, but the
        // vessel is not switched to it.
        if(ExclusionZone.NavigationOfRunlineThroughNoGoZone(rl, ves))
        {
          Log.error("Coverage Assist cannot navigate to this new Runline due to Exclusion Zone");
          return;
        }

        //the new runline does not start logging by itself; logging is restarted only if the vessel was surveying
        var c = ves.CurrentSurveyingState;
        ves.OnNewRunline(rl, SurveyingState.Navigating, false);
        if(c == SurveyingState.Surveying)
        {
          ves.OnStartLogging();
        }
      }
    }

    /// <summary>
    /// Prepends, in place, the path from the position and heading into the first point of v,
    /// computed with the turn radius in cm. Always returns true.
    /// </summary>
    private bool insertShortestPathToBeginning(List<EVector3D> v, EVector2D pos, double gyro)
    {
      double turnRadius_cm = turnRadius_m * 100;
      var entry = Vessel.GetShortestPathIntoLine(v, pos, gyro, turnRadius_cm);
      v.InsertRange(0, entry);
      return true;
    }

    /// <summary>
    /// Adds one point past each end along that end's segment direction. For example, with a 30 m
    /// extension and a last segment pointing east, the new point lies 3000 cm east of the last
    /// point. Nothing is added when the extension is zero or less, or when there are fewer than two
    /// points.
    /// </summary>
    private void extendInBothEnds(List<EVector3D> v)
    {
      if (extendRunline_m <= 0) { return; }
      if (v.Count < 2) { return; }
      EVector3D a = (v[0] - v[1]).normalize();
      EVector3D b = (v[v.Count - 1] - v[v.Count - 2]).normalize();

      a = (a * (extendRunline_m * 100)) + v[0];
      b = (b * (extendRunline_m * 100)) + v[v.Count - 1];
      //add some points in both ends
      v.Insert(0, a);
      v.Add(b);
    }

    /// <summary>
    /// Chooses the cached suggested polyline whose nearest point to c is horizontally closest, then
    /// returns all its points starting from the end nearer that point. For example, with 10 points
    /// and nearest index 7 (past 10/2), the order is 9 down to 0. With no suggested lines, or on
    /// any exception, the result is an empty list.
    /// </summary>
    private List<EVector3D> getRunlinePoints(EVector3D c)
    {
      try
      {
        int index = 0;
        List<EVector3D> points = null;
        double bestDistance = 1e300;
        foreach (EPolyline3D p in polylinesSuggested)
        {
          //find segment / line
          int nearestIndex = p.m_TouchTree.FindNearestPoint(c);
          EVector3D nearestPoint = p.m_vPoints[nearestIndex];
          double dd = c.squaredHorizontalDistance(nearestPoint);
          if (dd < bestDistance)
          {
            bestDistance = dd;
            index = nearestIndex;
            points = p.m_vPoints;
          }
        }
        int indexInc = 0;
        int direction = 1;

        if (points == null)
        {
          return new List<EVector3D>();
        }

        if (index > points.Count / 2)
        {
          indexInc = points.Count - 1;
          direction = -1;
        }

        var pts = new List<EVector3D>();
        for (int i = 0; i < points.Count; i++)
        {
          EVector3D p3 = points[indexInc];
          pts.Add(p3);
          indexInc += direction;
        }
        return pts;
      }
      catch (Exception) { }
      return new List<EVector3D>();
    }

    /// <summary>
    /// Returns the Vessel with ObjectNo 0 only when exactly one such vessel exists.
    /// </summary>
    private static Vessel getNaviPacVesselObject()
    {
      var l = GlobalSingleton.DataModel.getSelectables<Vessel>().Where(x => x.ObjectNo == 0).ToList();
      if (l.Count != 1) { return null; }
      return l[0];
    }

    /// <summary>
    /// Resolves and caches the vessel: first the stored one, then the unique ObjectNo 0 vessel,
    /// then the first NaviScanVehicle, whose result (possibly null) is stored too.
    /// </summary>
    private Vessel GetCurrentVessel()
    {
      if (_currentVessel.Target != null)
      {
        return _currentVessel.Target;
      }
      Vessel v = getNaviPacVesselObject();
      if (v != null)
      {
        _currentVessel.Target = v;
        return _currentVessel.Target;
      }

      NaviScanVehicle na = GlobalSingleton.DataModel.GetManager<VehicleManager>(false)?.getSelectables<NaviScanVehicle>().FirstOrDefault();
      _currentVessel.Target = na;
      return na;
    }

    /// <summary>
    /// Uses the same order as GetCurrentVessel, then a CRP, which is not cached. If
    /// fallbackToViewTarget is set, it asks the user and uses the camera target and Z angle;
    /// choosing "Cancel" (button 1) returns false.
    /// </summary>
    private bool getVessel(out EVector2D pos_cm, out double gyro_deg, bool fallbackToViewTarget)
    {
      pos_cm = null;
      gyro_deg = 0;
      if (_currentVessel.Target != null)
      {
        pos_cm = new EVector2D(_currentVessel.Target.GetCenterPositionENZ_cm());
        gyro_deg = _currentVessel.Target.Gyro;
        return true;
      }
      Vessel v = getNaviPacVesselObject();
      if (v != null)
      {
        _currentVessel.Target = v;
        pos_cm = new EVector2D(v.GetPositionEND_cm());
        gyro_deg = v.Gyro;
        return true;
      }

      NaviScanVehicle na = GlobalSingleton.DataModel.GetManager<VehicleManager>(false)?.getSelectables<NaviScanVehicle>().FirstOrDefault();
      if (na != null)
      {
        _currentVessel.Target = na;
        pos_cm = new EVector2D(na.GetCenterPositionENZ_cm());
        gyro_deg = na.Gyro;
        return true;
      }
      CRP crp = GlobalSingleton.DataModel.getSelectable<CRP>();
      if (crp != null)
      {
        pos_cm = new EVector2D(crp.GetCenterPositionENZ_cm());
        gyro_deg = crp.Gyro;
        return true;
      }

      if (!fallbackToViewTarget) { return false; }
      if (EMessageBox.Show("No vessel found in project", "Runline", "Use View Target|Cancel") == 1) { return false; }
      //use view target
      ECamera cam = GlobalSingleton.glp?.Camera;
      if (cam == null) { return false; }
      pos_cm = new EVector2D(cam.TargetENZ_cm);
      gyro_deg = cam.ZAngle_deg;
      return true;
    }

    /// <summary>
    /// Reuses the last container whose name starts with "Assisted_" and creates a timestamped one
    /// otherwise. Existing runlines are hidden, and the new one is named "Line N", where N is the
    /// child count plus one.
    /// </summary>
    private static NMRunline addRunline(List<EVector3D> v_cm)
    {
      NMRunlineContainer container = GlobalSingleton.DataModel.getSelectables<NMRunlineContainer>().LastOrDefault(x => x.EModel.Name.StartsWith("Assisted_"));
      if (container == null)
      {
        container = new NMRunlineContainer();
        container.EModel.Name = "Assisted_" + DateTime.Now.ToStringFilename() + ".rlxp";
        GlobalSingleton.DataModel.GetRunlineManager(true).AddChild(container);
      }
      container.getSelectables<NMRunline>().ForEach(x => x.m_bVisible = false);
      var rl = container.AddNewRunlineFromPoints(v_cm, 1e300, 1e300, GRunline.RunlineTypes.NONE, 0, "Line " + (container.m_Children.Count + 1), false);
      
      return rl;
    }

    /// <summary>
    /// Opens a non-modal slider form that is given this instance's own settings objects rather than
    /// copies made here.
    /// </summary>
    private void onSliders()
    {
      AutoForm form = new AutoForm(new CoverageSettings { smoothSettings = smoothLineSettings, suggestedLinesSettings = suggestedLineSettings }, "Coverage Assist");
      form.Show(GlobalSingleton.MF, true);
    }

    /// <summary>
    /// Reverse of GetSettings. A null instance is ignored. Fields are written directly, so the
    /// opening angle is not clamped here as it would be through K3.
    /// </summary>
    public static void ApplySettings(CoverageAssist ca, HK2_SupervisorCoverageAssistSettings msg)
    {
      if (ca == null) { return; }

      ca.K6 = msg.UpdateInterval;
      ca.extendRunline_m = msg.ExtendRunline_m;
      ca.turnRadius_m = msg.TurnRadius_m;
      ca.K5 = (Edges.SamplingDetail)msg.SamplingDetail;
      ca.suggestedLineSettings.openingAngle = msg.K3_OpeningAngle;
      ca.suggestedLineSettings.overlap_m = msg.K4_Overlap;
      ca.suggestedLineSettings.smooth = msg.K2_Smooth;
      ca.suggestedLineSettings.sonarz_cm = msg.ZOffset_m;
      ca.smoothLineSettings.strength = msg.K1_smooth;

      ca._exclusionZoneStrategy = (ExclusionZoneStrategy)msg.ExclusionZoneStrategy;
      ca._offsetFromExclusionZones_m = msg.ExclusionZoneOffset;
    }
  }
}
