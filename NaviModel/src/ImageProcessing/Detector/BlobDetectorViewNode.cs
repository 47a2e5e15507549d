/*
 * Runs a blob detector on the current frame of an image sequence and paints the results as an
 * overlay, with a column of info panels to the right of the image. ProcessImage stores the latest
 * RectangleCandidate in _detection. DrawOtherStuff then reads the detector's peaks, ROIs and
 * candidates along with that stored detection, so each drawing shows whatever the last
 * ProcessImage call produced. Peaks and ROIs are drawn even with no detection. Candidate outlines,
 * the final polygon and the per-marker panels need a non-null _detection. The drawing flags and
 * the OpenCL switch are exposed through GetDynamicGrid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;
using SelroNor;
using Alvetro.Utils;
using ImageProcessing.Utils;
using Alvetro.Common.MGeometry;
using ImageProcessing.Detectors;

namespace NaviModel.ImageProcessing.Detector
{
    public class BlobDetectorViewNode : ImageViewNodeBase
    {


        /// <summary>
        /// The detector keeps its last results internally; GetPeaks, GetROIs and GetCandidates read
        /// them back without arguments after each Detect call.
        /// </summary>
        global::ImageProcessing.Detectors.BlobDetector bD;

        private FreeDrawGraphicsForm form;
        /// <summary>
        /// Mirrors bD.useOpenCL for the grid; the onChanged handler in GetDynamicGrid copies edits
        /// back into the detector.
        /// </summary>
        private bool _openCl;
        /// <summary>
        /// Result of the last ProcessImage call, null before the first one; while it is null, only
        /// the mode, peak and ROI parts are drawn.
        /// </summary>
        private RectangleCandidate _detection;
        private bool _drawRectangleCandiates = true;
        private bool _drawPeaks = true;
        private bool _drawROIs = true;

        public BlobDetectorViewNode() : base("Blob Detector")
        {
            bD = new global::ImageProcessing.Detectors.BlobDetector();
            _openCl = bD.useOpenCL;
            form = new FreeDrawGraphicsForm(this, DockState.DockRight);
            MainForm.setDocking(form, DockState.Float);
        }
        public override void DrawOtherStuff(GraphicsWrapper gw, ERectangle r, int offset)
        {
            var font = gw.CreateFont("Roboto", 10);
            var font_bold = gw.CreateFont("Roboto", 12);
            var _pen_border = gw.CreatePen(Color.AliceBlue);
            _pen_border.LineDashStyle = DashStyle.Solid;
            _pen_border.Width = 2;
            var _brush_normal = gw.CreateBrush(Color.AliceBlue);
            _brush_normal.Width = 2;
            ERectangle point_dim = new ERectangle(0, 0, 1, 1);

            // Panels form a column one pixel right of the image, each 50 high on a 51 pitch. Mode
            // sits at r.Top, the peak count at +102, the candidate count at +153, and the marker
            // rows start at +204.
            var xOffest = r.Right + 1;
            var mode = new ERectangle(xOffest, r.Top, 120, 50);
            var modeValue = new ERectangle(xOffest + 121, r.Top, 120, 50);
            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(44, 87, 99)), modeValue);
            // Only modeValue is filled; the Mode label is placed inside it and takes just its top
            // edge from mode.
            gw.DrawString("Mode", font, gw.CreateBrush(Color.White.WithAlpha(100)), modeValue.Left + 3, mode.Top + 3);
            gw.DrawStringCentered(bD.UseRGB ? "RGB" : "GRAY", font_bold, gw.CreateBrush(Color.White), modeValue);

            var peaks = bD.GetPeaks();
            if (_drawPeaks && peaks != null)
            {
                // Peaks in the detection's valid list are left out here; when there is no
                // detection, every peak is drawn.
                var firstPeaks = _detection?.GetValidList();

                foreach (var p in peaks)
                {
                    if (firstPeaks == null || !firstPeaks.Contains(p))
                    {
                        // X and Y are swapped when placing shapes, the same swap used for the ROI
                        // corners and flip() below. The outer ellipse is sized from twice the
                        // radius and the centre dot is fixed at 2.
                        gw.DrawEllipse(_pen_border, point_dim.offset(p.Y, p.X).scale(p.Radius * 2));
                        gw.FillEllipse(_brush_normal, point_dim.offset(p.Y, p.X).scale(2));
                    }
                }
            }

            #region Drawing MaxPeaks
            var yOffest = r.Top + 102;
            ERectangle PeakFound = new ERectangle(xOffest, yOffest, 120, 50);
            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(44, 87, 99)), PeakFound);
            gw.DrawString("Peaks Found", font, gw.CreateBrush(Color.White.WithAlpha(100)), PeakFound.Left + 3, yOffest + 3);
            // When GetPeaks returns null, the interpolated value prints as an empty string rather
            // than 0.
            gw.DrawStringCentered($"{peaks?.Count}", font_bold, gw.CreateBrush(Color.White), PeakFound);

            #endregion

            var ROIs = bD.GetROIs();
            if (_drawROIs && ROIs != null && ROIs.Any())
            {
                var _bb_pen = gw.CreatePen(Color.AliceBlue);
                _bb_pen.Width = 2;
                foreach (var bbox in ROIs)
                {
                    // Five points, with the last repeating the first, so DrawLines draws a closed
                    // box.
                    var rectPoints = new EVector2D[5];
                    rectPoints[0] = new EVector2D(bbox.ymin, bbox.xmin);
                    rectPoints[1] = new EVector2D(bbox.ymax, bbox.xmin);
                    rectPoints[2] = new EVector2D(bbox.ymax, bbox.xmax);
                    rectPoints[3] = new EVector2D(bbox.ymin, bbox.xmax);
                    rectPoints[4] = new EVector2D(bbox.ymin, bbox.xmin);
                    gw.DrawLines(_bb_pen, rectPoints);
                } 
            }



            // With no detection, the candidates, their count, the final polygon and the marker
            // panels are all skipped.
            if ((object)_detection == null)
                return;

            #region Drawing Candidates

            var candidates = bD.GetCandidates();
            if (_drawRectangleCandiates && candidates != null)
            {
                foreach (var rect in candidates)
                {
                    var candidatePoints = rect.points.Select(p => new EVector2D(p.Y, p.X)).ToList();
                    // Swaps the third and fourth corners before the first point is appended to
                    // close the loop; a candidate with fewer than four points would make Reverse
                    // throw.
                    candidatePoints.Reverse(2, 2);
                    candidatePoints.Add(candidatePoints.First());

                    gw.DrawLines(gw.CreatePen(Color.AliceBlue), candidatePoints);
                }
            }

            #endregion

            #region Drawing Candidates found
            yOffest = r.Top + 153;
            ERectangle CandidatesFound = new ERectangle(xOffest, yOffest, 120, 50);
            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(44, 87, 99)), CandidatesFound);
            gw.DrawString("Candidates Found", font, gw.CreateBrush(Color.White.WithAlpha(100)), CandidatesFound.Left + 3, yOffest + 3);
            gw.DrawStringCentered($"{candidates?.Count}", font_bold, gw.CreateBrush(Color.White), CandidatesFound);
            #endregion

            #region Detection final rectangle Scorecard

            // The outline runs Red, Blue1, Green, Blue2 and back to Red. Missing markers are
            // removed, so with Red absent the outline stays open, and with markers missing the
            // polygon has fewer sides.
            var points = new List<EVector2D>()
            {
                _detection.Red?.Point.flip(),
                _detection.Blue1?.Point.flip(),
                _detection.Green?.Point.flip(),
                _detection.Blue2?.Point.flip(),
                _detection.Red?.Point.flip()
               
            };
            points.RemoveAll(x => x is null);

            // An opaque cyan border over a fill with alpha 40, so the image stays visible under
            // the shape.
            var rectangle_border = gw.CreatePen(Color.FromArgb(255, 0, 255, 255));
            rectangle_border.Width = 1;
            var rectangle_fill = gw.CreateBrush(Color.FromArgb(40, 0, 255, 255));
            rectangle_fill.Width = 1;
            gw.FillPolygon(rectangle_fill, points);
            gw.DrawLines(rectangle_border, points);
            #endregion



            drawDetectionInfo(gw, _detection, r);

        }

        /// <summary>
        /// For each marker present, draws a row of panels showing name, amplitude and scale, then
        /// marks the marker on the image in its colour.
        /// </summary>
        private void drawDetectionInfo(GraphicsWrapper gw, RectangleCandidate det, ERectangle r)
        {
            var font = gw.CreateFont("Roboto", 10);
            var font_bold = gw.CreateFont("Roboto", 12);
            var yOffest = 153;
            var list = new[] { "Red", "Blue1", "Blue2", "Green" };
            var x = 0;
            for (int i = 0; i < list.Length; i++)
            {
                string m = list[i];
                // Properties are looked up by name, so the strings in list must match
                // RectangleCandidate property names. Values that are null or not exactly
                // PeakDetection are skipped.
                var prp = det.GetType().GetProperty(m);
                var v = prp.GetValue(det);
                if (v == null || v.GetType() != typeof(PeakDetection))
                    continue;

                PeakDetection p = (PeakDetection)v;
                if (p is null)
                    continue;

                (Color panel, Color font) c;
                // Green and Red get their own colours; Blue1 and Blue2 both fall to the blue
                // default.
                switch (prp.Name)
                {
                    case "Green":
                        c = (Color.FromArgb(44, 99, 48), Color.FromArgb(0, 255, 0));
                        break;
                    case "Red":
                        c = (Color.FromArgb(99, 44, 44), Color.FromArgb(255, 0, 0)); ;
                        break;
                    default:
                        c = (Color.FromArgb(44, 44, 99), Color.FromArgb(0, 0, 255));
                        break;
                }


                var ledBrush = gw.CreateBrush(c.panel);
                ledBrush.Width = 2;

                // x counts only drawn markers, so rows pack without gaps. For example, with Blue1
                // missing, Red sits at r.Top + 204 and Blue2 at r.Top + 255. The columns are 60,
                // 120 and 120 wide, with one-pixel gaps.
                var mLayer = new ERectangle(r.Right + 1, r.Top + yOffest + (51 * (x + 1)), 60, 50);
                var amplitudeLayer = new ERectangle(r.Right + 1 + 61, r.Top + yOffest + (51 * (x + 1)), 120, 50);
                var scaleLayer = new ERectangle(r.Right + 1 + 61 + 121, r.Top + yOffest + (51 * (x + 1)), 120, 50);

                gw.FillRectangle(ledBrush, mLayer);
                gw.DrawStringCentered(prp.Name, font_bold, gw.CreateBrush(Color.White), mLayer);
                gw.FillRectangle(ledBrush, amplitudeLayer);
                gw.DrawString("Amplitude", font, gw.CreateBrush(Color.White.WithAlpha(100)), amplitudeLayer.Left + 3, amplitudeLayer.Top + 3);
                gw.DrawStringCentered($"{p.Amplitude:0.##}", font_bold, gw.CreateBrush(Color.White), amplitudeLayer);
                gw.FillRectangle(ledBrush, scaleLayer);
                gw.DrawString("Scale", font, gw.CreateBrush(Color.White.WithAlpha(100)), scaleLayer.Left + 3, scaleLayer.Top + 3);
                gw.DrawStringCentered($"{p.Scale:0.##}", font_bold, gw.CreateBrush(Color.White), scaleLayer);

                #region Drawing Points kind of

                ERectangle point_dim = new ERectangle(0, 0, 1, 1);


                var brush = gw.CreateBrush(c.font);
                brush.Width = 2;

                var pen = gw.CreatePen(c.font);
                pen.LineDashStyle = DashStyle.Solid;
                pen.Width = 2;

                gw.DrawEllipse(pen, point_dim.offset(p.Y, p.X).scale(p.Radius * 2));
                gw.FillEllipse(brush, point_dim.offset(p.Y, p.X).scale(2));
                // The label is offset 2 from the marker centre, with the same X/Y swap.
                gw.DrawString(prp.Name, font, gw.CreateBrush(Color.White), p.Y + 2, p.X + 2);
                #endregion
                x++;
            }
        }
        /// <summary>
        /// Detects on the RGB bytes of the current sequence frame, using the bitmap's width and
        /// height as the image size. The OpenCL choice reaches the detector through bD.useOpenCL,
        /// and both branches pass the same data.
        /// </summary>
        public override void ProcessImage()
        {
            if (!_openCl)
            {
                var bytes = _imgByteRGBDict[_sequenceIndex];
                _detection = bD.Detect(bytes, _imageBitmap.Width, _imageBitmap.Height);
            }
            else
            {
                var bytes = _imgByteRGBDict[_sequenceIndex];
                _detection = bD.Detect(bytes, _imageBitmap.Width, _imageBitmap.Height);
            }
            
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Simulation");
            dgc.addBool("Draw All Rectangle Candidates", "_drawRectangleCandiates");
            dgc.addBool("Draw All Peak Detections", "_drawPeaks");
            dgc.addBool("Draw Regions of Interest", "_drawROIs");
            var gp_oCl = dgc.addBool("OpenCl", "_openCl");
            // Pushes the toggled value into the detector so the next Detect call uses it.
            gp_oCl.onChanged += () =>
            {
                bD.useOpenCL = _openCl;
            };
            dgc.addDouble("Sequence Step Time", "_sequenceStepTime_ms", "s", 0.001);
            dgc.addBool("Random Step", "_useRandom");
            // This is checked only when the grid is built, so Max Step Amount appears only if
            // random stepping was already on at that time.
            if (_useRandom)

                dgc.addInt("Max Step Amount", "_randomStep", "frames");


            // The detector appends its own parameters after the node's entries.
            bD.GetDynamicGrid(dgc);

        }


        /// <summary>
        /// Creates a new node, with its own detector and floating form, and adds it to the data
        /// model's views.
        /// </summary>
        public static void s_onBlobDetector(ENMSelectable.logWindowParams parameters)
        {
            BlobDetectorViewNode v = new BlobDetectorViewNode();
            GlobalSingleton.DataModel.GetViews().AddChild(v);
        }



    }
}
