using System;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Pointcloud.Database;
using Tests.NaviModelProgram;
using Xunit;
using C = Tests.JobsC.Steps;

namespace Tests.JobsE3
{
    // The main map view, driven by nothing but the window's own timer: the data model's ticks hand it its draw root
    // (MapForm.Notify) and redraw it; what it shows is the last frame it drew. A terrain model made by "Create DTM" and
    // a point cloud dropped as "Point Cloud (Database)" show where they lie; beside them the view shows its background.
    public class MapViewTests
    {
        static MainWindow W => MainWindow.Checked;

        static MapForm Map => W.Until(() => W.Form.DockPanel.Contents.Select(c => c.DockHandler.Form).OfType<MapForm>().FirstOrDefault(), 10);

        /// <summary>
        /// Whether the view's last frame, once it is drawn from the data model, differs around the point inside from
        /// the point outside (both in metres): the camera looks at target from 60 m, 45 degrees down.
        /// </summary>
        static bool Shows(MapForm map, EVector3D target, EVector3D inside, EVector3D outside)
        {
            var view = map.Map3D;
            var cam = view.GlParam.Camera;
            W.Do(() => { cam.SetupCamera(target * 100, 6000, 30, 45); view.GlParam.updateView(); });
            return W.Wait(() =>
            {
                if (view.GlParam.DynamicPar.m_nFrameCount == 0 || !ReferenceEquals(typeof(CaltaTec.MapView3D).GetField("m_DrawRoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view), MainWindow.DM))
                    return false;
                EVector2D i = cam.ProjectToScreen(inside * 100), o = cam.ProjectToScreen(outside * 100);
                using (var shot = view.GrabScreenshot())
                {
                    // The projection follows the camera once the view has drawn with it.
                    if (!(o.x >= 0 && o.y >= 0 && o.x < shot.Width && o.y < shot.Height))
                        return false;
                    Color background = shot.GetPixel((int)o.x, (int)o.y);
                    return Enumerable.Range(-3, 7).Any(dx => Enumerable.Range(-3, 7).Any(dy => shot.GetPixel((int)i.x + dx, (int)i.y + dy) != background));
                }
            }, 60);
        }

        [Fact]
        public void ATerrainModelShowsWhereItLies()
        {
            var map = Map;
            // 20 x 20 m, 10 m deep in the west falling to 29 m in the east.
            W.Dtm("E3 terrain", C.Xyz("E3 terrain", 0, 20, 20, (i, j) => -10 - i));
            Assert.True(Shows(map, new EVector3D(C.E0 + 10, C.N0 + 10, -20), new EVector3D(C.E0 + 13.5, C.N0 + 13.5, -23), new EVector3D(C.E0 + 10, C.N0 + 35, -20)));
        }

        [Fact]
        public void APointCloudShowsWhereItLies()
        {
            var map = Map;
            string f = C.Xyz("E3 cloud", 100, 30, 30, (i, j) => -5 - 0.2 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            W.Until(() => MainWindow.DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == "E3 cloud"));
            Assert.True(Shows(map, new EVector3D(C.E0 + 115, C.N0 + 15, -8), new EVector3D(C.E0 + 110.5, C.N0 + 10.5, -7), new EVector3D(C.E0 + 115, C.N0 + 40, -8)));
        }
    }
}
