/*
 * Drives the side-scan sonar classifier view. The constructor registers the presenter with the
 * view and resets the view to an empty target. DeleteMeasure clears the selected event's length,
 * width or height according to the toolbox mode. NorthArrowPoints builds an arrow outline inside a
 * box, turns it by the heading and moves it to a position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using NaviModel.SideScanSonar.SSSClassifierTool.Model;
using NaviModel.SideScanSonar.SSSClassifierTool.View;

namespace NaviModel.SideScanSonar.SSSClassifierTool.Presenter
{
    /// <summary>
    /// MVP Presenter for the SSSClassifierTool.
    /// </summary>
    public class SssClassifierToolPresenter
    {
        private readonly ISssClassiferToolRepository _classifierRepository;
        private readonly ISssClassifierToolView _classifierToolView;

        public SssClassifierToolPresenter(ISssClassifierToolView view, ISssClassiferToolRepository repository)
        {
            _classifierToolView = view;
            // This is set before InitView, so the view already holds its presenter when the
            // setters below run.
            _classifierToolView.Presenter = this;
            _classifierRepository = repository;

            InitView();
        }

        private void InitView()
        {
            _classifierToolView.TargetName = string.Empty;
            _classifierToolView.TargetGuid = Guid.Empty;
            _classifierToolView.TargetLength = 0d;
            _classifierToolView.TargetWidth = 0d;
            _classifierToolView.TargetHeight = 0d;
            _classifierToolView.ScclList = new List<int> { 1, 2, 3, 4, 5 };
            _classifierToolView.TargetSccl = 1;
            _classifierToolView.Comments = string.Empty;
            _classifierToolView.ToolFirstClick = true;
            _classifierToolView.CurrentToolBoxMode = SssToolBoxMode.None;
        }

        public void DeleteMeasure()
        {
            var mode = _classifierToolView.CurrentToolBoxMode;
            // Every mode, None included, resets the first-click state, but only Length, Width and
            // Height also reset a measure.
            _classifierToolView.ToolFirstClick = true;
            switch (_classifierToolView.CurrentToolBoxMode)
            {
                case SssToolBoxMode.Length:
                    _classifierToolView.SelectedEvent.ResetLength();
                    break;
                case SssToolBoxMode.Width:
                    _classifierToolView.SelectedEvent.ResetWidth();
                    break;
                case SssToolBoxMode.Height:
                    _classifierToolView.SelectedEvent.ResetHeight();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// top2 repeats top1 to close the outline, and cross makes the notch between the base
        /// corners. For a 20x40 box: tip (10,0), corners (0,40) and (20,40), notch (10,30).
        /// </summary>
        public PointF[] NorthArrowPoints(double heading, Size size, PointF pos)
        {
            var center = new PointF(size.Width / 2f, size.Height / 2f);
            var top1 = new PointF(size.Width / 2f, 0);
            var left = new PointF(0, size.Height);
            var cross = new PointF(size.Width / 2f, size.Height * 0.75f);
            var right = new PointF(size.Width, size.Height);
            var top2 = new PointF(size.Width / 2f, 0);
            var points = new PointF[] { top1, left, cross, right, top2 };
            for (var i = 0; i < points.Length; i++)
            {
                // Points turn about the box centre and are then moved by pos, so pos acts as the
                // box's top-left corner.
                points[i] = Add(RotatePointF(points[i], heading, center), pos);
            }
            return points;
        }

        /// <summary>
        /// Offsets are taken with Y flipped (rotateAbout.Y - input.Y) so the angle is measured as
        /// on a math plot, and the rotated Y is flipped back to screen coordinates.
        /// </summary>
        public PointF RotatePointF(PointF input, double theta, PointF rotateAbout)
        {
            var rotationAngle = Degree2Radian(theta);
            // A positive theta turns points counterclockwise on screen. For theta 90, centre
            // (10,20) and input (10,0), x = 0·cos − 20·sin + 10 = −10 and y = 20 − (20·cos + 0) =
            // 20, so the point goes to about (−10,20).
            var x = (float)((input.X - rotateAbout.X) * Math.Cos(rotationAngle) - (rotateAbout.Y - input.Y) * Math.Sin(rotationAngle)) + rotateAbout.X;
            var y = rotateAbout.Y - (float)((rotateAbout.Y - input.Y) * Math.Cos(rotationAngle) + (input.X - rotateAbout.X) * Math.Sin(rotationAngle));
            return new PointF(x, y);
        }

        private PointF Add(PointF x, PointF y)
        {
            return new PointF(x.X + y.X, x.Y + y.Y);
        }

        public double Degree2Radian(double degree)
        {
            return Math.PI * degree / 180;
        }

    }
}
