/*
 * Builds the property-grid fields, mouse picking, point selection, wall snapping, levelling,
 * alignment and context menu for a point cloud that is either a single cloud with its own octree
 * (m_rootNode) or a group of child clouds. Most operations follow one rule: with no children the
 * cloud acts on its own octree, otherwise it forwards the call to each MemoryPointCloud child, so
 * requests reach every single cloud in the group. ValueDiffInChildren gives the grid one shared
 * value, or "<DIFFERS>" when children disagree. getSelectedPoints gathers points for onSnapWall
 * and onLevelToSelection, which rotate the cloud with undo and can then translate it to a datum.
 */
using Alvetro;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, EventSender.Listener, IPointcloudToolbar, IPaletteHost
    {
        /// <summary>
        /// Fills the property grid from the current values; which fields appear depends on the
        /// colour type, so the set of fields can change after that property changes.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Point Cloud Settings");
            dgc.addIntReadOnly("Points", NumberOfPoints, "", 1, "Number of points in this cloud").setReadOnly(true);
            // DoOverwrite shows the value shared by all children, or "<DIFFERS>" when a group's
            // children disagree.
            dgc.addDouble("Point Size", "PointSize", "px", 1, "Size of points").DoOverwrite(ValueDiffInChildren("PointSize"));


            // Lock and position fields appear only for a cloud whose parent is itself a point
            // cloud, i.e. a member of a group.
            if (m_Parent is MemoryPointCloud)
            {

                // While an alignment form is attached (set by SelectMergePoint), the lock state
                // cannot be changed from the grid.
                dgc.addBool("Locked", "Locked", "If locked, the pointcloud cannot be moved, rotated or grouped.").setReadOnly(_pointCloudAlignForm != null);
                dgc.addCategory("Position");
                dgc.addDoubleWithXYUnit("Easting", "Xpos", 0.01, "Position of point cloud center").setReadOnly(Locked);
                dgc.addDoubleWithXYUnit("Northing", "Ypos", 0.01, "Position of point cloud center").setReadOnly(Locked);
                dgc.addDoubleWithZUnit("Z", "Zpos", 0.01, "Position of point cloud center").setReadOnly(Locked);
            }
            dgc.addBool("Disable undo/redo", "_disableUndo", "This will speed up many operations, at the cost of not being able to undo");
            dgc.addCategory("Color Mode");
            // tmp is a CType when all children agree, the string "<DIFFERS>" when they do not, or
            // null when a group has no point-cloud children.
            object tmp = ValueDiffInChildren("ColorType");
            dgc.addEnum("Color Type", "ColorType", "How to color each point").DoOverwrite(tmp).onChanged = UpdateTexCoords;
            // When children disagree on colour type, no type-specific fields are added, because no
            // single type applies.
            if (!(tmp is string))
            {
                CType tmpValue;
                // m_ColorType is the fallback when tmp is not a CType, for example null from a
                // group without point-cloud children.
                tmpValue = m_ColorType; 
               if (tmp is CType)
                {
                    tmpValue = (CType)tmp;
                }
                if (tmpValue == CType.FadedPalette)
                {
                    dgc.addDoubleWithXYUnit("Fade distance", "_fadeDist", 0.01, "How far from center before fading").onChanged = () =>UpdateTextureCoordinates();
                }
                if (tmpValue == CType.Solid)
                {
                    object tmp2 = ValueDiffInChildren("SolidColor");
                    // A differing solid colour cannot be shown as a colour, so Color.Empty is
                    // shown instead of the "<DIFFERS>" string.
                    if(tmp2 is string)
                    {
                        tmp2 =Color.Empty;

                    }
                    dgc.addColor("Point Color", "SolidColor", "color of points in this cloud").DoOverwrite(tmp2);
                }
                else if (tmpValue == CType.Depth || tmpValue == CType.DynamicDepth || tmpValue == CType.FadedPalette)
                {
                    // These fields recompute texture coordinates on change, but UpdateTexCoords
                    // does so only in FadedPalette mode.
                    dgc.addIntWithZUnit("Depth Color Center", "DepthColorCenterOffset", 0.01, "Set the center value for depth-coloring").DoOverwrite(ValueDiffInChildren("DepthColorCenterOffset")).onChanged = UpdateTexCoords;
                    dgc.addDoubleWithZUnit("Depth Color Range", "DepthColorRange", 0.01, "Set the range value for depth-coloring").DoOverwrite(ValueDiffInChildren("DepthColorRange")).onChanged = UpdateTexCoords;
                    // pb is added only for the depth-based and intensity colour types.
                    dgc.addClass(pb);
                }
                if (tmpValue == CType.Intensity)
                {
                    dgc.addClass(pb);
                }


            }
        }


        /// <summary>
        /// After the base handling, this cloud is passed again to the property form's OnSelect, so
        /// a change such as a new colour type can be reflected in the fields shown.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);

            ((EDockForm)GlobalSingleton.MF._PropForm).OnSelect(this);

        }
        /// <summary>
        /// Callback for grid edits: texture coordinates are recomputed only in FadedPalette mode;
        /// for other colour types it does nothing.
        /// </summary>
        private void UpdateTexCoords()
        {
            if (this.m_ColorType == CType.FadedPalette)
            {
                UpdateTextureCoordinates();
            }
        }
        /// <summary>
        /// The enabled manipulator collects touches first; the cloud's own touches are added only
        /// when there is no manipulator or it is not active, so a drag on a handle does not also
        /// pick points.
        /// </summary>
        public override void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
        {
            if (manipulator is not null && manipulator.IsEnabled)
            {
                manipulator.collectMouseTouch(glp, v);
            }
            if (manipulator is null || !manipulator.IsActive())
            {
                base.collectMouseTouch(glp, v);
            }
        }
        /// <summary>
        /// Returns the named property read by reflection on a single cloud; propName must name a
        /// public property of the runtime type. For a group it recurses through every point-cloud
        /// child and takes the first child's value as reference. Any mismatch returns
        /// "&lt;DIFFERS&gt;". Example: children with PointSize 2, 2, 3 give "&lt;DIFFERS&gt;"; 2,
        /// 2, 2 give 2. A nested "&lt;DIFFERS&gt;" string equals another one, so it passes upward.
        /// A group whose children are not point clouds returns null.
        /// </summary>
        public object ValueDiffInChildren(string propName)
        {
            if (this.m_Children.Count == 0)
            {
                return this.GetType().GetProperty(propName).GetValue(this);
            }
            object value = null;
            List<MemoryPointCloud> children = m_Children.OfType<MemoryPointCloud>().ToList();
            for (int i = 0; i < children.Count; i++)
            {
                object cv = children[i].ValueDiffInChildren(propName);
                if (i == 0)
                {
                    value = cv;
                }
                else if (!same(value, cv))
                {
                    return "<DIFFERS>";
                }
            }

            return value;
        }
        /// <summary>
        /// Null-safe equality: two nulls match and a single null never does. Otherwise
        /// object.Equals is used, so boxed values such as two doubles of 1.5 compare by value.
        /// </summary>
        bool same(object value, object cv)
        {
            if (value == null && cv == null)
            {
                return true;
            }
            if (value == null && cv != null)
            {
                return false;
            }
            if (value != null && cv == null)
            {
                return false;
            }
            return cv.Equals(value);
        }
        /// <summary>
        /// Finds the point nearest the mouse ray and returns it with a label. The ray is moved into
        /// the cloud's unrotated frame. Its direction is multiplied by the transposed rotation, and
        /// its source is rotated about the manipulator position. The octree is searched there, and
        /// the hit is rotated back into world space.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            OcNode root = m_rootNode;
            if (root == null)
            {
                return null;
            }
            // A cloud that is not displayed cannot be picked, unless it is in point-select mode
            // for alignment.
            if (DisplayDisabled && !PointSelectMode)
            {
                return null;
            }

            var touchLeafs = new List<OcNode>();

            // Transform mouse ray
            var mouseRayDir = new EVector3D();
            // For a rotation matrix the transpose is the inverse, so this undoes the cloud's
            // rotation on the ray direction.
            rotation.t().multiply(glp.Camera.MouseRayDirection, mouseRayDir);
            mouseRayDir.normalize(1);

            // The source is rotated about the manipulator position rather than the origin, hence
            // the subtract, rotate and add steps.
            var rayFrom = glp.Camera.MouseRaySource - GetManipulatorPosition();
            var mouseRaySource = new EVector3D();
            rotation.t().multiply(rayFrom, mouseRaySource);
            mouseRaySource.Add(GetManipulatorPosition());

            //Collect leaf in oc containing the ray
            root.collectTouchedLeafs(mouseRaySource, mouseRayDir, touchLeafs);
            if (touchLeafs.Count == 0)
            {
                return null;
            }

            //Get the point closest together with the text chosen
            double closestSqrd = 1e300;
            EVector3D closestPoint = null;
            var td = new OcNode.TouchData();
            foreach (OcNode l in touchLeafs)
            {
                // Each touched leaf may replace closestPoint and fill td with that point's
                // intensity and tag set.
                l.getTouchPoint(mouseRaySource, mouseRayDir, ref closestPoint, td, ref closestSqrd, null, this);
            }

            if (closestPoint == null)
            {
                return null;
            }

            // mouseRaySource is reused here to hold the picked point, rotated back into world
            // coordinates.
            closestPoint.Sub(GetManipulatorPosition());
            rotation.multiply(closestPoint, mouseRaySource);
            mouseRaySource.Add(GetManipulatorPosition());

            // If this cloud is not selected, the result climbs the hierarchy until myTop's
            // grandparent is not a point cloud. Example: for Root→G→H→C, starting at C it stops at
            // H.
            MemoryPointCloud myTop = this;
            if (!IsSelected(this))
            {
                while (myTop.m_Parent.m_Parent is MemoryPointCloud)
                    myTop = myTop.m_Parent as MemoryPointCloud;
            }
           

            double i;
            StringBuilder sb = new StringBuilder();
            sb.Append(GetLabel());
            // NaN intensity means the point has none; otherwise the GL value is converted back to
            // real units and rounded to 3 decimals.
            if (!float.IsNaN(td.intensity))
            {
                i = this.GlIntensityToReal(td.intensity);
                i = Math.Round(i, 3);
                sb.Append(", ");

                sb.Append("I=");
                sb.Append(i);
            }
            // A zero tag set means no tags. The label reads like "label, I=12.5, T=(tags)".
            if (td.tagset != 0)
            {
                sb.Append(", ");
                sb.Append("T=");
                sb.Append("(");
                sb.Append(taglib.getTagsDescription(td.tagset));
                sb.Append(")");
            }

            return new TouchedObject(mouseRaySource, myTop, sb.ToString());
        }


        /// <summary>
        /// Maps a real intensity into 0..1 using the range cached lazily as 1/(max−min). Example:
        /// min 100, max 300 gives 0.005, so 200 maps to 0.5.
        /// </summary>
        public double IntensityToGl(double i)
        {
            if (intensityWorth is null)
            {
                intensityWorth = 1.0 / (maxIntensity - minIntensity);
            }
            return (i - minIntensity) * intensityWorth.Value;
        }
        /// <summary>
        /// Inverse of IntensityToGl, rounded to IntensityDecimals: 0.5/0.005 + 100 = 200. If
        /// IntensityToGl has never run, the value is returned unchanged.
        /// </summary>
        public double GlIntensityToReal(double i)
        {
            if (intensityWorth is null)
            {
                return i;
            }
            return Math.Round((i / intensityWorth.Value + minIntensity), IntensityDecimals);
        }

        /// <summary>
        /// A cloud that is not displayed ignores selection entirely, including the base call.
        /// Selection creates tools only outside point-select mode and when unlocked. The
        /// manipulator is created only for a grouped cloud with the Manipulator tool, and the
        /// select tool only with the Selector tool. Deselection disables whichever tools exist.
        /// </summary>
        public override void SetSelected(bool bSelected)
        {
            if (DisplayDisabled)
            {
                return;
            }
            if (bSelected && !PointSelectMode && !Locked)
            {
                if (m_Parent is MemoryPointCloud && CurrentTool == PointCloudTools.Manipulator)
                {
                    manipulator = new Manipulator(this);
                    manipulator.Enable();
                }
                if (CurrentTool == PointCloudTools.Selector)
                {
                    SelectTool = new MPCSelectTool(this);
                    SelectTool.Enable();
                }

            }
            else
            {
                if (manipulator != null) manipulator.Disable();
                if (SelectTool != null) SelectTool.Disable();

            }
            base.SetSelected(bSelected);
        }

        private void SelectPoints(EPlane[] boundingPlanes, selectionModes action, EPolygon2D polygon)
        {
            if (m_Children.Count == 0)
            {
                // Hidden single clouds are skipped, so area selections affect only visible points.
                if (this.m_bVisible)
                    m_rootNode?.SelectPoints(boundingPlanes, action, polygon);
            }
            else
            {
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.SelectPoints(boundingPlanes, action, polygon);
            }
        }
        public void DeselectAllPoints()
        {
            if (m_Children.Count == 0)
            {
                if (m_rootNode != null)
                    m_rootNode.SelectAllPoints(false);

            }
            else
            {
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.DeselectAllPoints();
            }
        }

        /// <summary>
        /// Deletes selected points and returns them. A single cloud then refreshes its bounding box
        /// and tree rotations and queues an "Optimizing PointCloud" command that rebuilds cache
        /// nodes. A group concatenates its children's removed points.
        /// </summary>
        internal List<rgbiPoint> DeleteSelected()
        {
            if (m_Children.Count == 0)
            {
                // A cloud without an octree returns an empty list, not null.
                if (m_rootNode == null)
                    return new List<rgbiPoint>(); ;
                List<rgbiPoint> out1 = m_rootNode.DeleteSelected();
                m_rootNode.UpdateBoundingBox();
                this.UpdateTreeRotations();
                GlobalSingleton.CmdManager.Add("Optimizing PointCloud", (o, cb2) => UpdateCacheNodes(cb2, false));
                Refresh();
                return out1;
            }
            else
            {

                List<rgbiPoint> ret = new List<rgbiPoint>();
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                {
                    List<rgbiPoint> res = child.DeleteSelected();
                    if (res is not null)
                    {
                        ret.AddRange(res);
                    }
                }
                Refresh();
                return ret;
            }

        }

        internal void drawSelected(bool draw)
        {
            // A null child list ends the call; an empty list means a single cloud that draws its
            // own selection.
            if (m_Children == null) return;
            if (m_Children?.Count == 0)
            {
                m_rootNode?.setDrawSelected(draw);
            }
            else
            {

                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.drawSelected(draw);
            }
        }

        private void InvertPointSelection()
        {
            if (m_Children.Count == 0)
            {
                m_rootNode.InvertSelection();
            }
            else
            {

                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.InvertPointSelection();
            }
        }


        /// <summary>
        /// Needs at least 3 selected points and the user's dialog choices. It fits a plane to them
        /// and rotates the cloud so the plane's normal lines up with the Y axis (targetAxis 0) or
        /// the X axis. With applyDatum it then moves the cloud along that axis.
        /// </summary>
        private void onSnapWall()
        {
            string task = "Snap Wall";

            var selected = getSelectedPoints(task, 3);
            if (selected is null)
                return;


            var x = new SnapWallParameters();
            var f = new SelroNor.AutoForm(x, task);

            if (!f.ShowDialog(GlobalSingleton.MF))
                return;

            EPlane plane = new EPlane();
            // FittingMethod selects the fit: 0 best-fit plane, 1 least-squares SVD, 2 Kabsch
            // fitting against a synthetic flat grid.
            if (x.FittingMethod == 0)
                plane = Geometry.calculateBestFitPlane(selected);
            else if (x.FittingMethod == 1)
                plane = new EPlane(selected, EPlane.FitMethod.LeastSquareSVD);
            else if (x.FittingMethod == 2)
            {
                List<EVector3D> noiseSelection = new List<EVector3D>(selected);

                EKabschPointCloudFitting kabsch = new EKabschPointCloudFitting();
                EMatrix3D rot = new EMatrix3D();
                EVector3D translation = new EVector3D();

                int cntFittingPts = 0;
                int constNoiseSelectionCnt = noiseSelection.Count;
                // sq is floor(√n)+1, so sq×sq always has room for n grid points. Example: n = 10
                // gives sq = 4 (16 slots), and filling stops after 10.
                int sq = (int)(Math.Sqrt(noiseSelection.Count)) + 1;

                List<EVector3D> fixedPlane = new List<EVector3D>();
                int distBetweenPts = 5;
                for (int i = 0; i < sq; i++)
                {
                    for (int j = 0; j < sq; j++)
                    {
                        if (cntFittingPts >= constNoiseSelectionCnt) break;
                        // The grid lies in the x = 0 plane with 5-unit spacing, so its normal is
                        // the X axis.
                        fixedPlane.Add(new EVector3D(0, distBetweenPts * i, distBetweenPts * j));
                        cntFittingPts++;
                    }

                }

                // The rotation maps the flat grid onto the selection, so rotating the grid normal
                // (1,0,0) gives the normal of the fitted plane.
                kabsch.getRotationMatrix(fixedPlane, selected, ref rot, ref translation);

                EVector3D v = new EVector3D(1, 0, 0);
                EVector3D v2 = rot * v;
                plane.m_N = v2.normalize();
            }

            if (plane is null)
            {
                EMessageBox.ShowError("Couldn't create plane from points", task);
                return;
            }

            EVector3D avg = Geometry.calcAverage(selected);
            EVector3D targetV = new EVector3D(plane.m_N);
            // Without raiseToVertical the normal's z is removed, so the wall is turned only about
            // the vertical axis and its tilt is kept.
            if (!x.raiseToVertical)
            {
                targetV.z = 0;
                targetV = targetV.normalize();
            }
            EVector3D n;
            if (x.targetAxis == 0)
            {
                n = new EVector3D(0, 1, 0);
                // Flipping the normal toward the positive target axis keeps the angle at 90° or
                // less, so the wall turns the short way.
                if (targetV.y < 0)
                {
                    targetV.Scale(-1);
                }
            }
            else
            {
                n = new EVector3D(1, 0, 0);
                if (targetV.x < 0)
                {
                    targetV.Scale(-1);
                }
            }
            var angle = Math.Acos(targetV.dot(n)); // Angle between target and north


            // The cross product is the turn axis, and avg is passed as the rotation centre.
            var r = EMatrix3D.CreateFromAxisAngle(targetV.cross(n).normalize(), angle);
            string msg = $"Snap to Wall {x.targetAxis} ({selected.Count} points)";
            RotateWithUndo(msg, r, avg);

            // avg was taken before the rotation; since avg is the rotation centre, it still holds
            // along the target axis. The datum is scaled by 100 before comparison. Example: datum
            // 2.5 and avg.y 240 give d.y = 10.
            if (x.applyDatum)
            {
                EVector3D d = new EVector3D();
                if (x.targetAxis == 0)
                {
                    d.y = x.datum * 100 - avg.y;
                }
                else
                {
                    d.x = x.datum * 100 - avg.x;
                }

                TranslateWithUndo($"Translate to datum {x.datum}", d);
            }
        }

        /// <summary>
        /// Fits a plane to at least 3 selected points and rotates the cloud so that plane becomes
        /// horizontal, then optionally moves it in Z to the datum.
        /// </summary>
        private void onLevelToSelection()
        {
            string task = "Level to Selections";
            var selected = getSelectedPoints(task, 3);
            if (selected is null)
                return;

            var x = new LevelToSelectionParameters();
            var f = new SelroNor.AutoForm(x, task);

            if (!f.ShowDialog(GlobalSingleton.MF))
                return;

            EPlane plane = Geometry.calculateBestFitPlane(selected);
            if (plane is null)
            {
                EMessageBox.ShowError("Couldn't create plane from points", task);
                return;
            }

            EVector3D avg = Geometry.calcAverage(selected);
            // The normal is flipped to point upward, so the rotation to +Z never exceeds 90°.
            int dir = plane.m_N.z >= 0 ? 1 : -1;
            EVector3D targetV = plane.m_N * dir;
            EVector3D n = new EVector3D(0, 0, 1); // Z-axis

            var angle = Math.Acos(targetV.dot(n));
            EVector3D axis = targetV.cross(n);
            // A zero cross product means the normal is already vertical, so no rotation is
            // applied.
            if (!axis.isZero())
            {
                axis = axis.normalize(); // If dir is -1, angle = PI and normalizing is required for CreateFromAxisAngle
                var r = EMatrix3D.CreateFromAxisAngle(axis, angle);

                string msg = $"Level to Selection ({selected.Count} points)";
                RotateWithUndo(msg, r, avg);
            }

            if (x.applyDatum)
            {
                EVector3D d = new EVector3D();
                // Same scaling as in onSnapWall: datum 1.2 and avg.z 100 give d.z = 20.
                d.z = x.datum * 100 - avg.z;
                TranslateWithUndo($"Translate to datum {x.datum}", d);
            }
        }


        /// <summary>
        /// Materialises the selection and returns null on failure: out of memory is only logged.
        /// Fewer than minimum points shows an error only when task is non-null. Callers must check
        /// for null.
        /// </summary>
        public List<EVector3D> getSelectedPoints(string task, int minimum)
        {
            List<EVector3D> points;
            try
            {
                // The other overload may be lazy, so an out-of-memory error can surface here
                // during ToList and is caught here.
                points = getSelectedPoints(task).ToList();
            }
            catch (OutOfMemoryException)
            {
                GlobalSingleton.LogError("Point cloud was too big to handle");
                return null;
            }
            int count = points.Count();
            if (count < minimum)
            {
                if (task != null)
                    Alvetro.Utils.EMessageBox.ShowError($"{count} points selected, you need to select at least {minimum}", task);
                return null;
            }
            return points;
        }
        /// <summary>
        /// A group returns a lazy SelectMany over its children, so points are read only when
        /// enumerated. A single cloud without an octree logs on the UI thread and returns an empty
        /// list.
        /// </summary>
        public IEnumerable<EVector3D> getSelectedPoints(string task)
        {
            if (m_Children == null ||m_Children.Count == 0)
            {
                if (m_rootNode == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError($"Tried to retrieve selected points from {EModel.Name} pointcloud while rootNode was null. 0 points returned."); });
                    return new List<EVector3D>();
                }
                return m_rootNode.getSelectedPoints();
            }
            return m_Children.OfType<MemoryPointCloud>().SelectMany((child) => child.getSelectedPoints(task));
        }

        private void ForAllSelectedPoints(Action<rgbiPoint> action)
        {
            if (m_Children == null)
                return;
            if (m_Children.Count == 0)
            {
                m_rootNode?.ForAllSelectedPoints(action);
            }
            else
            {
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.ForAllSelectedPoints(action);

            }
        }


        /// <summary>
        /// Leaves always use selectionModes.New, so this replaces any existing point selection
        /// rather than adding to it.
        /// </summary>
        private void SelectByIntensity(double min, double max)
        {
            if (m_Children.Count == 0)
            {
                m_rootNode.SelectByIntensity(min, max, selectionModes.New);
            }
            else
            {
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.SelectByIntensity(min, max);
            }

        }
        /// <summary>
        /// The radius arrives already squared, so the octree can compare squared distances without
        /// square roots.
        /// </summary>
        private void SelectRadius(double radiusSqrd_cm, EVector3D radiusCenter, selectionModes action)
        {
            if (m_Children.Count == 0)
            {
                m_rootNode.SelectRadius(radiusSqrd_cm, radiusCenter, action);
            }
            else
            {
                foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                    child.SelectRadius(radiusSqrd_cm, radiusCenter, action);
            }
        }

        private void onAlignWithClick(int i)
        {
            // i indexes the sibling list as GetSiblings returns it at click time; a null entry
            // ends the call.
            var other = GetSiblings().ToList()[i];
            if (other == null) return;
            AlignWith(other);
        }
        private void onAlignWithLSClick(int i)
        {
            var other = GetSiblings().ToList()[i];
            if (other == null) return;
            AlignWithLS(other);
        }
        /// <summary>
        /// Aligns this cloud to another by plane normals. Both point sets are shifted by this
        /// cloud's average, so their relative position is kept. RANSAC finds plane normal vectors
        /// in each set, and Kabsch fitting gives the rotation between them. That rotation is
        /// transposed and applied about this cloud's average, then the translation from the fitting
        /// is applied. Each step is a separate undo entry.
        /// </summary>
        public void AlignWithLS(MemoryPointCloud other)
        {
            // The call does nothing unless the PointCloudAlign feature is available.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudAlign))
            {
                return;
            }

            List<rgbiPoint> Ours = GetAllrgbiPoints().ToList();
            List<rgbiPoint> Theirs = other.GetAllrgbiPoints().ToList();
            if (Ours == null || Theirs == null)
            {
                EMessageBox.ShowError("Point cloud too big to handle. Nothing applied", "Too many points");
                return;
            }

            var our_pts = new List<EVector3D>();
            var our_pts_org = new List<EVector3D>();

            for (int i = 0; i < Ours.Count; i++)
            {
                EVector3D t = new EVector3D(Ours[i].x, Ours[i].y, Ours[i].z);
                our_pts.Add(t);
                our_pts_org.Add(t);

            }

            var avgOur = Geometry.calcAverage(our_pts);

            for (int i = 0; i < our_pts.Count; i++)
            {
                our_pts[i] = our_pts[i] - avgOur;
            }

            var their_pts = new List<EVector3D>();
            var their_pts_org = new List<EVector3D>();


            for (int i = 0; i < Theirs.Count; i++)
            {
                EVector3D t = new EVector3D(Theirs[i].x, Theirs[i].y, Theirs[i].z);
                their_pts.Add(t - avgOur);
                their_pts_org.Add(t);
            }

            var our_plane_pts = Geometry.calculateBestnNormalPlaneVectorsRansac(our_pts, 6, true, 4, 2000000);
            var their_plane_pts = Geometry.calculateBestnNormalPlaneVectorsRansac(their_pts, 6, true, 4, 2000000);


            EKabschPointCloudFitting kabsch = new EKabschPointCloudFitting();
            EMatrix3D rot = new EMatrix3D();
            EVector3D tr = new EVector3D();

            kabsch.getRotationMatrix(our_plane_pts, their_plane_pts, ref rot, ref tr);


            var our_plane_pts_result = new List<EVector3D>();
            for (int i = 0; i < our_plane_pts.Count; i++)
            {
                our_plane_pts_result.Add(rot * our_plane_pts[i]);
            }

            // The transpose is the inverse rotation; this inverse is the one applied to the cloud
            // below.
            rot = rot.t();

            var their_plane_pts_result = new List<EVector3D>();
            for (int i = 0; i < our_plane_pts.Count; i++)
            {
                their_plane_pts_result.Add(rot * our_plane_pts[i]);
            }

            RotateWithUndo("Align rotation with least square", rot, avgOur);
            TranslateWithUndo("Align translation with least square", tr);
        }

        public void AlignWith(MemoryPointCloud other)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudAlign))
            {
                return;
            }

            // Interactive alignment: opens a merger form in the main dock panel for this cloud and
            // the other one.
            new PointCloudMerger(this, other).Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>
        /// Puts this cloud and all child clouds into point-select mode for the merger form. Any
        /// manipulator is disabled, the cloud becomes the input listener and earlier picked points
        /// are cleared. In this mode SetSelected creates no tools, and GetMouseTouchPoint still
        /// works while display is disabled.
        /// </summary>
        public void SelectMergePoint(PointCloudMerger callBackTo)
        {
            if (manipulator != null)
            {
                manipulator.Disable();
            }
            foreach (MemoryPointCloud child in m_Children.OfType<MemoryPointCloud>())
                child.SelectMergePoint(callBackTo);

            PointSelectMode = true;
            GlobalSingleton.DataModel.SetInputListener(this, this, null);
            _pointCloudAlignForm = callBackTo;
            _selectedPoints.Clear();
            Select(this);
        }


        /// <summary>
        /// Builds the context menu from text items whose set depends on the current tool, colour
        /// type, program features and position in the group hierarchy.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            var hasChildren = m_Children.OfType<MemoryPointCloud>().Any();
            // This compares the exact type, so a top-level cloud (parent not a MemoryPointCloud)
            // sets this flag true.
            var parentIsNotCloud = (m_Parent.GetType() != typeof(MemoryPointCloud));
            var isolatedCloud = !hasChildren;
            var hasPointGenerateMeshFeature = DataModel.CheckProgramFeature(false, DataModel.programFeatures.PointCloudGenerateMesh);
            var isSelectionTool = CurrentTool == PointCloudTools.Selector && SelectTool != null;
            var isManipulatorTool = CurrentTool == PointCloudTools.Manipulator;

            // The Edit and Select entries are checked to show which tool is current.
            addItem("Edit", "Y", null, items).Checked = (CurrentTool == PointCloudTools.Manipulator);
            addItem("Select", "H", null, items).Checked = (CurrentTool == PointCloudTools.Selector);
            items.Add(new ToolStripSeparator());

            // Selection actions appear only with the Selector tool and an existing select tool.
            if (isSelectionTool)
            {
                items.Add("Delete selection");
                items.Add("Cutout selection");
                items.Add("Copy selection");
                items.Add("Select radius");
                items.Add("Invert selection");
                items.Add(new ToolStripSeparator());
            }
            if (isManipulatorTool)
            {
                items.Add("Move pivot to target");
                items.Add(new ToolStripSeparator());
            }

            if (this.m_ColorType == CType.DynamicDepth || this.m_ColorType == CType.Depth)
            {
                items.Add("Set Depth Color Range");
                items.Add("Set Color Center Offset");
                items.Add("Recalc range and offset");
                items.Add(new ToolStripSeparator());
            }
            items.Add("Save as XYZ...");
            items.Add("Create heatmap (GeoTIFF)...");
            items.Add("Create heatmap (DTM)...");
            items.Add("Create DTM...");
            items.Add("Create TIN");

            if (hasPointGenerateMeshFeature)
            {
                addSubMenu("Create Mesh", items, getGenerateOptions, handleGenerateOptionsClick);
            }

            items.Add(new ToolStripSeparator());
            items.Add("Flip Z");
            items.Add("Offset xyz...");
            items.Add("Reset rotations");
            items.Add("Move point cloud here");
            items.Add("Transform walls...");
            items.Add(new ToolStripSeparator());
            items.Add("Detail Slider");
            items.Add("Intensity Histogram");
            items.Add("Z value Histogram");
            items.Add("EC-3D Remove noise");

            if (isolatedCloud)
            {
                items.Add("Optimize point cloud");
                items.Add("Update Cache nodes");
            }

            // Merging is offered only for a grouped cloud that has point-cloud children itself.
            if (hasChildren && !parentIsNotCloud)
            {
                items.Add("Merge to one cloud");
            }

            items.Add("Direction of selected points");
            items.Add("Calculate match to DTM...");

            items.Add(new ToolStripSeparator());

            if (!Locked && !parentIsNotCloud && hasChildren)
            {
                items.Add("Ungroup point clouds");
            }
            
            // Grouping and alignment need an unlocked grouped cloud with at least one sibling.
            if (!Locked && !parentIsNotCloud && GetSiblings().Any())
            {
                addSubMenu("Group with", items, getGroupWithItems, onGroupWithClick);
                addSubMenu("Align with", items, getAlignWithItems, onAlignWithClick);
            }

            var subMenu = GetPointCloudGroupsMenu();
            if (!Locked && !parentIsNotCloud && subMenu != null && subMenu.DropDownItems.Count > 0)
            {
                items.Add(subMenu);
            }
        }
    }

}
