/*
 * Holds one segmented object both as image pixel indices from the base class and in world
 * coordinates in metres, converting pixels through the lines, beams and range values and a bearing
 * table. The constructor stores those inputs first, converts the contour, runs PCA on it for
 * eigenvectors and eigenvalues, fills the bounding box from the world contour, then derives box
 * corners and axis points. GetPolygonIntersection later turns the world contour into a polygon and
 * casts rays from the centroid along an eigenvector to find where they cross it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using ImageProcessing.Utils.Extensions;

namespace ImageProcessing.Utils
{
  public class FLS_SegmentationObject : SegmentationObject2D
  {
    /// <summary>
    /// Inputs to FromImageToWorld; the parameterless constructor leaves them at zero and null.
    /// </summary>
    private readonly uint _lines;
    private readonly uint _beams;
    private readonly double _range;
    private readonly float[] _beamBearingDeg;

    /// <summary>
    /// Max X in world coordinates (m)
    /// </summary>
    public double BBXmax_m { get; set; }

    /// <summary>
    /// Min X in world coordinates (m)
    /// </summary>
    public double BBXmin_m { get; set; }

    /// <summary>
    /// Max Y in world coordinates (m)
    /// </summary>
    public double BBYmax_m { get; set; }

    /// <summary>
    /// Min Y in world coordinates (m)
    /// </summary>
    public double BBYmin_m { get; set; }

    /// <summary>
    /// First corner of the Bounding box
    /// </summary>
    public EVector2D BBCorner1_m { get; set; }

    /// <summary>
    /// Second corner of the Bounding box
    /// </summary>
    public EVector2D BBCorner2_m { get; set; }

    /// <summary>
    /// Third corner of the Bounding box
    /// </summary>
    public EVector2D BBCorner3_m { get; set; }

    /// <summary>
    /// Forth corner of the Bounding box
    /// </summary>
    public EVector2D BBCorner4_m { get; set; }

    /// <summary>
    /// Major axis intersection with the contour of the object in world coordinates
    /// </summary>
    public EVector2D MajorAxisPoint_m { get; set; }

    /// <summary>
    /// Minor axis intersection with the contour of the object in world coordinates
    /// </summary>
    public EVector2D MinorAxisPoint_m { get; set; }

    public double dX_major_m => MajorAxisPoint_m.x;
    public double dY_major_m => MajorAxisPoint_m.y;
    public double dX_minor_m => MinorAxisPoint_m.x;
    public double dY_minor_m => MinorAxisPoint_m.y;

    /// <summary>
    /// Returns the PCA vector cached by the full constructor, or converts the base image
    /// eigenvector when that field is null.
    /// </summary>
    public EVector2D EigenVector1World_m => _eigenVector1World ?? EigenFromImageToWorld(EigenVector1);

    public EVector2D EigenVector2World_m => _eigenVector2World ?? EigenFromImageToWorld(EigenVector2);

    /// <summary>
    /// No constructor here sets _centroidWorld or _contourWorld_m, so these two convert from image
    /// data again on every read.
    /// </summary>
    public EVector2D CentroidWorld_m => _centroidWorld ?? FromImageToWorld(ImageCentroid);

    public List<EVector2D> ContourWorld_m => _contourWorld_m ?? FromImageToWorld(ContourIndices2D);

    /// <summary>
    /// Built on the first GetPolygonIntersection call and reused after that.
    /// </summary>
    private EPolygon2D _contourPolygonWorld_m;
    private readonly EVector2D _eigenVector1World;
    private readonly EVector2D _eigenVector2World;
    private readonly EVector2D _centroidWorld;
    private readonly List<EVector2D> _contourWorld_m;

    private List<EVector2D> FromImageToWorld(List<(int iCol, int iRow)> contourIndices2D)
    {
      var contourWorld_m = new List<EVector2D>(contourIndices2D.Count);

      foreach (var c in contourIndices2D)
      {
        var pt = new EVector2D(c.iCol, c.iRow);
        pt = FromImageToWorld(pt);
        contourWorld_m.Add(pt);
      }

      // The result starts at the first converted point and follows by distance from it, not by
      // contour path order.
      return contourWorld_m.OrderBy(x => x.Distance(contourWorld_m.First())).ToList();
    }

    /// <summary>
    /// Returns the contour crossings of rays from the centroid along eigenvector 1 (major) or 2
    /// (minor), cast both ways with length 10 times the chosen box side times the eigenvector
    /// length; the farthest crossing on each side is kept. If neither side finds one, Last throws
    /// InvalidOperationException.
    /// </summary>
    public (EVector2D first, EVector2D second) GetPolygonIntersection(bool majorAxis)
    {
      var bb_Height_m = BBYmax_m - BBYmin_m;
      var bb_Width_m = BBXmax_m - BBXmin_m;
      if (bb_Width_m > bb_Height_m)
      {
        var temp = bb_Width_m;
        bb_Width_m = bb_Height_m;
        bb_Height_m = temp;
      }

      List<EVector2D> interSections = new List<EVector2D>();
      List<EVector2D> interSections2 = new List<EVector2D>();
      //Get contour polygon
      if (_contourPolygonWorld_m is null)
      {
        _contourPolygonWorld_m = new EPolygon2D(ContourWorld_m);
      }

      foreach (var line in _contourPolygonWorld_m.lines)
      {
        var eV = EigenVector1World_m;
        var dim = bb_Height_m;
        if (!majorAxis)
        {
          eV = EigenVector2World_m;
          dim = bb_Width_m;
        }

        var inter = lineSegmentsInterSects(line.A, line.B, CentroidWorld_m, CentroidWorld_m + eV * (10) * dim);
        if (inter != null)
        {
          interSections.Add(inter);
        }

        var inter2 = lineSegmentsInterSects(line.A, line.B, CentroidWorld_m, CentroidWorld_m - eV * (10) * dim);
        if (inter2 != null)
        {
          interSections2.Add(inter2);
        }
      }

      var inters1 = interSections.OrderBy(x => x.Distance(CentroidWorld_m)).ToList();
      var inters2 = interSections2.OrderBy(x => x.Distance(CentroidWorld_m)).ToList();

      EVector2D first;
      // With no hit on one side, that side's value becomes the centroid minus the other side's
      // farthest hit.
      if (inters1.Count < 1 && inters2.Count > 0)
      {
        first = CentroidWorld_m - inters2.Last();
      }
      else
      {
        first = inters1.Last();
      }
      EVector2D second;
      if (inters2.Count < 1 && inters1.Count > 0)
      {
        second = CentroidWorld_m - inters1.Last();
      }
      else
      {
        second = inters2.Last();
      }
      //Flip first and second if
      if (first.Length > second.Length)
      {
        var temp = second;
        second = first;
        first = temp;
      }


      // After the swap first has the smaller Length, so the point with the larger Length is
      // returned first.
      return (second, first);
    }

    /// <summary>
    /// ua is the position along p1–p2 and ub along p3–p4, each within 0 to 1 inside its segment, so
    /// a crossing outside either gives null. Example: p1 (0,0), p2 (2,0), p3 (1,-1), p4 (1,1) gives
    /// divisor 4, ua = ub = 0.5 and point (1, 0).
    /// </summary>
    private static EVector2D lineSegmentsInterSects(EVector2D p1, EVector2D p2, EVector2D p3, EVector2D p4)
    {
      var dividend = ((p4.x - p3.x) * (p1.y - p3.y) - (p4.y - p3.y) * (p1.x - p3.x));
      var divider = ((p2.x - p1.x) * (p1.y - p3.y) - (p2.y - p1.y) * (p1.x - p3.x));
      var divisor = ((p4.y - p3.y) * (p2.x - p1.x) - (p4.x - p3.x) * (p2.y - p1.y));
      var ua = dividend / divisor;
      var ub = divider / divisor;

      if (!(ua >= 0.0 && ua <= 1.0 && ub >= 0.0 && ub <= 1.0))
        return null;


      var x = p1.x + ua * (p2.x - p1.x);
      var y = p1.y + ua * (p2.y - p1.y);

      return new EVector2D(x, y);
    }

    /// <summary>
    /// Extents come from MinBoundingBox, which the constructor fills with world contour points, and
    /// are swapped so height is the larger.
    /// </summary>
    private void BB2Img2World(EBoundingBox minBoundingBox)
    {
      //Get Major/Minor axis in world coordinates
      var maxPoint = new EVector2D(minBoundingBox.xmax, minBoundingBox.ymax);
      var minPoint = new EVector2D(minBoundingBox.xmin, minBoundingBox.ymin);
      var minBoundingBoxHeight_px = maxPoint.y - minPoint.y;
      var minBoundingBoxWidth_px = maxPoint.x - minPoint.x;
      if (minBoundingBoxWidth_px > minBoundingBoxHeight_px)
      {
        //Switch width and height if otherwise not ordered
        var temp = minBoundingBoxWidth_px;
        minBoundingBoxWidth_px = minBoundingBoxHeight_px;
        minBoundingBoxHeight_px = temp;
      }

      //Get Center
      var center = new EVector2D(CentroidWorld_m + EigenVector1World_m * minBoundingBoxHeight_px * 0.5);

      //Get the 4 corners of the bounding box
      BBCorner1_m = new EVector2D(center + EigenVector2World_m * minBoundingBoxWidth_px * 0.5);
      // Since center sits half a height along eigenvector 1 from the centroid, the corners land at
      // centroid ± half height along eigenvector 1 and ± half width along eigenvector 2, in order
      // around a rectangle centred on the centroid.
      BBCorner2_m = new EVector2D(BBCorner1_m - EigenVector1World_m * minBoundingBoxHeight_px);
      BBCorner3_m = new EVector2D(BBCorner2_m - EigenVector2World_m * minBoundingBoxWidth_px);
      BBCorner4_m = new EVector2D(BBCorner3_m + EigenVector1World_m * minBoundingBoxHeight_px);

      //Find the major axis (longest line axis through the center)
      var PossibleMajor = new EVector2D(CentroidWorld_m + EigenVector1World_m * minBoundingBoxHeight_px * 0.5);
      var PossibleMajor2 = new EVector2D(CentroidWorld_m - EigenVector1World_m * minBoundingBoxHeight_px * 0.5);
      // Of the two ends of each half-axis, the one with smaller Length, nearer the world origin,
      // is kept.
      if (PossibleMajor2.Length < PossibleMajor.Length)
      {
        PossibleMajor = PossibleMajor2;
      }
      //Find the minor axis (shortest line axis through the center)
      var PossibleMinor = new EVector2D(CentroidWorld_m + EigenVector2World_m * minBoundingBoxWidth_px * 0.5);

      var PossibleMinor2 = new EVector2D(CentroidWorld_m - EigenVector2World_m * minBoundingBoxWidth_px * 0.5);
      if (PossibleMinor2.Length < PossibleMinor.Length)
      {
        PossibleMinor = PossibleMinor2;
      }
      MajorAxisPoint_m = PossibleMajor;
      MinorAxisPoint_m = PossibleMinor;
    }

    private EVector2D FromImageToWorld(EVector2D pt)
    {
      var magnitude = pt.ComputeDistance(_lines, _beams, _range, ImageWidth);
      var angle = pt.GetAngle(_beamBearingDeg, ImageWidth);
      var imgWorld = magnitude.Polar2Cartesian(angle);
      return imgWorld;
    }

    private EVector2D EigenFromImageToWorld(EVector2D pt)
    {
      var newEigen = new EVector2D(pt);
      // Headings above 180 degrees are turned half a circle; the vector is then rotated by minus
      // the bearing at the image centroid.
      if (newEigen.heading_deg() > 180)
      {
        newEigen.rotateRAD(Math.PI);
      }

      //Rotate to heading of the sonar
      var v = ImageCentroid.GetAngle(_beamBearingDeg, ImageWidth);
      newEigen.rotateRAD(-v);
      return newEigen;
    }

    public FLS_SegmentationObject()
    {
    }

    public FLS_SegmentationObject(EVector2D imageCentroid, int labelId, int imageWidth, int imageHeight, uint lines, uint beams, double range, float[] beamBearing_deg, List<(int, int)> contourContourIndices) : base(imageCentroid,
      labelId, imageWidth, imageHeight, contourContourIndices)
    {
      _lines = lines;
      _beams = beams;
      _range = range;
      _beamBearingDeg = beamBearing_deg;

      // The conversion inputs must be set before this line, since ContourWorld_m converts through
      // them.
      var contourWorld = ContourWorld_m.ConvertTo3D().ToList();
      var pca = Geometry.PCA(contourWorld);
      MinBoundingBox = new EBoundingBox();
      MinBoundingBox.Add(contourWorld);
      // Caching the PCA vectors makes the eigenvector properties return them; BB2Img2World runs
      // last because it reads them and MinBoundingBox.
      _eigenVector1World = pca.Item1[0].to2D();
      _eigenVector2World = pca.Item1[1].to2D();
      EigenValue1 = pca.Item2[0];
      EigenValue2 = pca.Item2[1];
      BB2Img2World(MinBoundingBox);
    }
  }
}
