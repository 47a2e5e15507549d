/*
 * Checks ECamera's view and projection math on a 200 x 100 pixel window, always calling
 * SetWindowSize_px, then SetupCamera(target, position), then initMatrices before projecting.
 * Positions are in centimetres. One test places the eye 30 m south of and 40 m above the target,
 * then checks the distance, the eye position and where the target and a point east of it land on
 * screen. The other places the eye almost on the target and checks that a fixed distance and a
 * centred view result.
 */
using System;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Xunit;

namespace Tests.CaltaTecPart
{
    public class CameraTests
    {
        /// <summary>A 200 x 100 view from 30 m south and 40 m above a target (z up), looking north.</summary>
        static ECamera LookNorth(EVector3D target)
        {
            var cam = new ECamera { PositiveUp = true };
            cam.SetWindowSize_px(200, 100);
            cam.SetupCamera(target, target + new EVector3D(0, -3000, 4000));
            cam.initMatrices();
            return cam;
        }

        [Fact]
        public void ViewAndProjectionPlaceTheTargetAtTheCentreAndEastToTheRight()
        {
            var target = new EVector3D(1000, 2000, -500);
            var cam = LookNorth(target);

            // The distance is sqrt(3000^2 + 4000^2) = 5000 cm.
            Assert.Equal(5000, cam.CameraDistance_cm, 6);
            var eye = cam.PositionENZ_cm;
            Assert.Equal(1000, eye.x, 3);
            // Eye y is 2000 - 3000 = -1000, and eye z is -500 + 4000 = 3500.
            Assert.Equal(-1000, eye.y, 3);
            Assert.Equal(3500, eye.z, 3);

            var c = cam.ProjectToScreen(target);
            // The target lands at the window centre, (200 / 2, 100 / 2).
            Assert.Equal(100, c.x, 6);
            Assert.Equal(50, c.y, 6);

            // 5 m east at 50 m distance: x = 0.1 / tan(half horizontal FOV); vertical FOV 45 deg, aspect 2.
            var east = cam.ProjectToScreen(target + new EVector3D(500, 0, 0));
            // Half the width, 100 px, times 0.1 over the tangent of the horizontal half-angle.
            // With aspect 2 that tangent is 2 * tan(22.5 deg), about 0.828, so east.x is about
            // 112.07.
            Assert.Equal(100 + 100 * 0.1 / (2 * Math.Tan(22.5 * Math.PI / 180)), east.x, 6);
            Assert.Equal(50, east.y, 6);
        }

        [Fact]
        public void PositionOnTheTargetFallsBackToAViewFromTheSouth()
        {
            var target = new EVector3D(100, 100, 100);
            var cam = new ECamera();
            cam.SetWindowSize_px(200, 100);
            cam.SetupCamera(target, target + new EVector3D(0, 5, 0));
            cam.initMatrices();

            // A 5 cm offset straight north ends with the camera 1000 * sqrt(2) cm away, about 1414
            // cm, which equals horizontal and vertical offsets of 1000 cm each.
            Assert.Equal(1000 * Math.Sqrt(2), cam.CameraDistance_cm, 6);
            var c = cam.ProjectToScreen(target);
            Assert.Equal(100, c.x, 6);
            Assert.Equal(50, c.y, 6);
        }
    }
}
