using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using NaviModel.GUI.ContextMenu;
using NaviModel.GUI.GUIConverters;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        /// <summary>
        /// The select tool of a memory point cloud: box and lasso picking as PointSelectTool does it,
        /// applied to the cloud's octree, and the commands on the picked points (delete, cut out, copy,
        /// radius and intensity selection, level and snap to the selection).
        /// </summary>
        public partial class MPCSelectTool : PointSelectTool, ISelectTool
        {
            private readonly MemoryPointCloud cloud;
            private readonly ToolStripMenuItem menuItem;

            public MPCSelectTool(MemoryPointCloud cloud) : this(cloud, null)
            {
            }

            /// <summary>The menu item, when given, is checked while the tool is enabled.</summary>
            public MPCSelectTool(MemoryPointCloud cloud, ToolStripMenuItem menuItem) : this(new CloudSelection(cloud), menuItem)
            {
            }

            private MPCSelectTool(CloudSelection selection, ToolStripMenuItem menuItem) : base(selection)
            {
                cloud = selection.cloud;
                selection.tool = this;
                this.menuItem = menuItem;
                OnSelectionChanged += () => cloud.SelectionChanged();
            }

            /// <summary>The octree of the cloud this tool selects in.</summary>
            private OcNode m_rootNode => cloud.m_rootNode;

            /// <summary>Shown means enabled: input goes to the tool while it is visible.</summary>
            public bool Visible
            {
                get { return IsEnabled; }
                set
                {
                    if (value) Enable(); else Disable();
                    if (menuItem != null) menuItem.Checked = value;
                }
            }

            /// <summary>The selection shapes the user has switched on (rectangle, polygon, free hand).</summary>
            public bool SelectInRect { get; set; }
            public bool SelectInPoly { get; set; }
            public bool SelectInFree { get; set; }

            /// <summary>When set, a box or lasso selects the points outside it instead of those inside.</summary>
            private bool selectOutside;

            public void SelectInside() { selectOutside = false; }
            public void SelectOutside() { selectOutside = true; }

            public void MouseDown(MouseEventArgs e) { OnMouseDown(GlobalSingleton.glp, e); }
            public void MouseMove(MouseEventArgs e) { OnMouseMove(GlobalSingleton.glp, e); }
            public void MouseUp(MouseEventArgs e) { OnMouseUp(GlobalSingleton.glp, e); }
            public void KeyDown(KeyEventArgs e) { OnKeyDown(e); }
            public void KeyUp(KeyEventArgs e) { }

            public bool SomethingSelected()
            {
                return cloud.getSelectedPoints(null).Any();
            }

            public void SelectAll()
            {
                forAllLeafClouds(cloud, c => c.m_rootNode?.SelectAllPoints(true));
                cloud.Refresh();
            }

            public void UnselectAll()
            {
                cloud.DeselectAllPoints();
                cloud.Refresh();
            }

            public void InvertSelection()
            {
                cloud.InvertPointSelection();
                cloud.Refresh();
            }

            public void DeleteSelections() { DeleteSelection(); }

            public void DeleteSelection()
            {
                var removed = cloud.DeleteSelected();
                GlobalSingleton.LogMessage(cloud.GetLabel() + ": " + removed.Count + " points deleted");
            }

            /// <summary>Moves the selected points out of the cloud into a new cloud beside it.</summary>
            public void CutoutSelection()
            {
                var removed = cloud.DeleteSelected();
                if (removed.Count == 0)
                    return;
                addCloud(new MemoryPointCloud(removed, cloud._pointCloudType), "Cutout");
            }

            /// <summary>Copies the selected points into a new cloud beside the cloud.</summary>
            public void CopySelection()
            {
                var points = new System.Collections.Generic.List<rgbiPoint>();
                cloud.ForAllSelectedPoints(p => points.Add(p));
                if (points.Count == 0)
                    return;
                addCloud(new MemoryPointCloud(points, cloud._pointCloudType), "Copy");
            }

            private void addCloud(MemoryPointCloud pc, string what)
            {
                pc.EModel.Name = cloud.GetLabel() + " (" + what + ")";
                addPointCloud(pc);
            }

            /// <summary>Selects every point within a radius (metres) of the centre of the selected points.</summary>
            public void SelectRadius()
            {
                const string task = "Select radius";
                var selected = cloud.getSelectedPoints(task, 1);
                if (selected == null)
                    return;
                var p = new RadiusParameters();
                if (!new AutoForm(p, task).ShowDialog(GlobalSingleton.MF))
                    return;
                double r_cm = p.radius * 100;
                cloud.SelectRadius(r_cm * r_cm, Geometry.calcAverage(selected), selectionModes.New);
                cloud.Refresh();
            }

            /// <summary>Selects the points whose intensity lies in a range.</summary>
            public void SelectByIntensity()
            {
                var p = new IntensityParameters { min = cloud.IMin, max = cloud.IMax };
                if (!new AutoForm(p, "Select by intensity").ShowDialog(GlobalSingleton.MF))
                    return;
                cloud.SelectByIntensity(cloud.IntensityToGl(p.min), cloud.IntensityToGl(p.max));
                cloud.Refresh();
            }

            public void onLevelToSelection() { cloud.onLevelToSelection(); }

            public void onSnapWall() { cloud.onSnapWall(); }

            /// <summary>Registers the cloud onto a sibling cloud picked from a menu, by the least-squares plane fit.</summary>
            public void AutoRegister()
            {
                if (!cloud.GetSiblings().Any())
                {
                    EMessageBox.ShowError("No other point clouds to register to.", "Auto Register");
                    return;
                }
                EContextMenuStrip menu = new EContextMenuStrip();
                foreach (MemoryPointCloud sibling in cloud.GetSiblings())
                {
                    MemoryPointCloud target = sibling;
                    menu.Items.Add(new EContextMenuItem(sibling.GetLabel()) { Click = () => cloud.AlignWithLS(target) });
                }
                Converter.GetContextMenu(menu).Show(Cursor.Position);
            }

            private static void forAllLeafClouds(MemoryPointCloud pc, System.Action<MemoryPointCloud> action)
            {
                var children = pc.m_Children.OfType<MemoryPointCloud>().ToList();
                if (children.Count == 0)
                    action(pc);
                foreach (var child in children)
                    forAllLeafClouds(child, action);
            }

            /// <summary>The cloud as PointSelectTool's host: box and lasso selections go to its octree.</summary>
            private class CloudSelection : PointSelectable
            {
                public readonly MemoryPointCloud cloud;
                public MPCSelectTool tool;

                public CloudSelection(MemoryPointCloud cloud)
                {
                    this.cloud = cloud;
                }

                public void DeselectAllPoints()
                {
                    cloud.DeselectAllPoints();
                }

                public void SelectPoints(EPlane[] boundingPlanes, SelectionModes action, EPolygon2D polygon)
                {
                    var mode = action == SelectionModes.Add ? selectionModes.Add : action == SelectionModes.Subtract ? selectionModes.Subtract : selectionModes.New;
                    if (!tool.selectOutside)
                        cloud.SelectPoints(boundingPlanes, mode, polygon);
                    else
                    {
                        // The points outside the shape replace the selection.
                        cloud.SelectPoints(boundingPlanes, selectionModes.New, polygon);
                        cloud.InvertPointSelection();
                    }
                    cloud.Refresh();
                }

                public bool OnKeyDown(KeyEventArgs e)
                {
                    if (e.KeyCode != Keys.Delete)
                        return false;
                    tool.DeleteSelection();
                    return true;
                }
            }

            private class RadiusParameters : AutoForm.Host
            {
                public double radius = 1.0;

                public void ExposeGui(AutoControl.Handler v)
                {
                    v.DoubleWithXYUnit("Radius", ref radius, 1.0, null, true);
                }
            }

            private class IntensityParameters : AutoForm.Host
            {
                public double min, max;

                public void ExposeGui(AutoControl.Handler v)
                {
                    v.Double("Minimum intensity", ref min);
                    v.Double("Maximum intensity", ref max);
                }
            }
        }
    }
}
