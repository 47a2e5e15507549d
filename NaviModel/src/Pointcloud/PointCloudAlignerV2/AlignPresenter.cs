/*
 * Aligns one point cloud (source) onto another (target) from point pairs the user picks on both.
 * The constructor asks for the two clouds and, optionally, existing waypoint files. It then opens
 * the view and map forms and wires their events, after which grid clicks add, edit or remove
 * waypoints in a source and a target WaypointFile that are paired by index, with both grids kept
 * the same length. Preview hands the paired positions, in centimetres, to the model and shows
 * per-pair errors. It also applies the model's scale, rotation and translation to the source
 * cloud's draw settings and source waypoints, keeping the old values so Revert can restore them.
 * Apply, or closing either form, runs CloseForm once, which unhooks events, deletes the map nodes
 * and any working waypoint files the user did not pick, and closes both forms.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Pointcloud.PointCloudAlignerV2
{
    /// <summary>
    /// All event handlers share the fields below: which side a pending pick is for, which row is
    /// being edited, and the draw values captured at preview time.
    /// </summary>
    public class AlignPresenter
    {
        // Attributes
        readonly IAlignModel _model;
        /// <summary>
        /// Left unassigned if the constructor returns early, so none of the grid or button handlers
        /// are wired in that case.
        /// </summary>
        readonly IAlignView _view;
        /// <summary>
        /// Map form with one node per cloud; many steps select a node with SetSelected before
        /// changing visibility or names, so those changes apply while that node is selected.
        /// </summary>
        readonly IAlignViewMapsForm _maps;
        /// <summary>
        /// Guards CloseForm against re-entry, since closing either form raises closing events that
        /// route back into CloseForm.
        /// </summary>
        bool _isClosing;

        //Additional
        NaviModel.Pointcloud.Database.DatabasePointcloud _srcDbPointcloud, _targetDbPointcloud;
        /// <summary>
        /// Incremented each time OnAddWaypoint adds a new pair of rows.
        /// </summary>
        int _pCount;
        /// <summary>
        /// True while an existing row is being re-picked; OnAddWaypoint reads it to relabel that
        /// row instead of adding new rows.
        /// </summary>
        bool _pEdit;
        /// <summary>
        /// Grid row, and matching child index in both waypoint files, that the current edit
        /// targets.
        /// </summary>
        int _editIdx;

        // Revert Values, preview values
        double _prevX, _prevY, _prevZ;
        /// <summary>
        /// Draw rotation and translation that UpdateMapView saves before previewing and
        /// Cancel_click writes back on Revert.
        /// </summary>
        float _prevRotX, _prevRotY, _prevRotZ;
        /// <summary>
        /// Draw scale saved at preview time; the preview multiplies these values by the model
        /// scale, and Revert restores them.
        /// </summary>
        float _prevScaleX, _prevScaleY, _prevScaleZ;

        /// <summary>
        /// Mirrors the view's scaling checkbox and is handed to the model on each preview.
        /// </summary>
        bool _applyScaling;
        /// <summary>
        /// Side of the pending pick (true for target); OnAddWaypoint uses it to decide which grid
        /// gets the filled row and which gets the empty partner row.
        /// </summary>
        bool _target_waypoint;
        WaypointFile _SourcePoints, _TargetPoints;
        // The project's own files that the user picked for the points; these are never deleted.
        readonly List<WaypointFile> _pickedWaypoints = new List<WaypointFile>();
        /// <summary>
        /// Owner of the waypoint files; new working files are created through it, and loaded files
        /// are added to it.
        /// </summary>
        ProjectTree.WaypointManager _PointManager;

        /// <summary>
        /// Shared pick tool; container, correspond and rowIndex are set before each pick, and its
        /// OnNewWaypointCreated event drives OnAddWaypoint.
        /// </summary>
        PointSelectorTool _PointSelectTool;
        /// <summary>
        /// Area tools, each bound to one cloud; OnAreaEnter uses whichever tool is enabled to tell
        /// the side.
        /// </summary>
        AreaSelectorTool _SrcAreaTool;
        AreaSelectorTool _TgtAreaTool;
        /// <summary>
        /// Disabled and cleared by CloseForm when set; the drag edits below create their own local
        /// manipulators.
        /// </summary>
        Manipulator manipulator;

        /// <summary>
        /// Positions in centimetres, rebuilt on each preview, index-aligned with the source
        /// waypoints; Revert uses its count to know how many waypoints to transform back.
        /// </summary>
        eList<EVector3D> _srcPC = new eList<EVector3D>();
        eList<EVector3D> _targetPC = new eList<EVector3D>();

        /// <summary>
        /// Translation last added to the source cloud's draw translation, in centimetres.
        /// </summary>
        EVector3D PcTranslation;

        /// <summary>
        /// helpString is the view's original help text, restored after every pick ends; the other
        /// two are shown while an area or waypoint pick is active.
        /// </summary>
        string helpString, areaSelectString, EditString;
        /// <summary>
        /// True when the user chose to reuse existing waypoint files, so the constructor fills the
        /// grids from them.
        /// </summary>
        bool _loadWaypoints;

        /// <summary>
        /// Uses the global data model for every choice. It returns early, before any field or event
        /// is set, when fewer than two clouds exist, and it returns after the forms are created but
        /// not shown if either cloud choice comes back null.
        /// </summary>
        public AlignPresenter(IAlignView view, IAlignModel model)
        {
            // Alignment needs a distinct source and target, so at least two point clouds must be
            // selectable.
            if (GlobalSingleton.DataModel.GetSelectables("DatabasePointcloud").Count < 2)
            {
                EMessageBox.ShowError(
                    "At least 2 point clouds needs to be available for alignment",
                    "Not enough point clouds");
                return;
            }

            // Either pick may be null; the null check further down stops setup before any form is
            // shown.
            _srcDbPointcloud = GlobalSingleton.DataModel.getSelectableFromUser<Database.DatabasePointcloud>(
                "Select the point cloud you want to move", GlobalSingleton.MF);
            _targetDbPointcloud = GlobalSingleton.DataModel.getSelectableFromUser<Database.DatabasePointcloud>(
                "Select the point cloud you want align with", GlobalSingleton.MF);

            _PointManager = GlobalSingleton.DataModel.GetWaypointManager(true);

            // The reuse question is only asked when the project already holds at least one
            // waypoint file.
            if (GlobalSingleton.DataModel.getSelectables<WaypointFile>().Count > 0)
            {
                _loadWaypoints = LoadExistingWaypoints();
            }
            else
            {
                _loadWaypoints = false;
            }

            // Guarantees both working files exist before the visibility flags below read them.
            // Here _view is still null, so the branch that replaces two empty files can only run
            // during construction.
            EnsureWaypointFilesCreated();

            var mapView = new PointCloudAlignerMapViewForm();

            _model = model;
            _view = view;
            _maps = mapView;

            // The waypoint files above are already created even when this returns.
            if (_srcDbPointcloud == null || _targetDbPointcloud == null)
                return;

            _applyScaling = false;

            _view.OnCloseForm += OnAnyFormClosing;
            // Both forms' closing paths lead to OnAnyFormClosing, so closing either one tears down
            // both.
            if ((_maps as SelroNor.EDockForm) is SelroNor.EDockForm mapForm)
            {
                mapForm.ShowInTaskbar = false;
                mapForm.FormClosing += OnAnyFormClosing;
            }

            _view.Show(GlobalSingleton.MF.DockPanel);
            _maps.Show(GlobalSingleton.MF.DockPanel);

            //point clouds
            _view.srcName = _srcDbPointcloud.Label;
            _view.tgtName = _targetDbPointcloud.Label;

            //add waypoint tool
            _PointSelectTool = new PointSelectorTool();
            _PointSelectTool.OnNewWaypointCreated += OnAddWaypoint;

            _TgtAreaTool = new AreaSelectorTool(_targetDbPointcloud);
            _SrcAreaTool = new AreaSelectorTool(_srcDbPointcloud);

            List<ENMSelectable> selectables = GlobalSingleton.DataModel.GetSelectables("DatabasePointcloud");


            // Visibility is set while each map node is selected: the target node gets only the
            // target cloud with the source points hidden, and then the source node gets only the
            // source cloud with the target points hidden.
            _maps._targetNode.SetSelected(true);
            foreach (var s in selectables) s.m_bVisible = false;
            _targetDbPointcloud.m_bVisible = true;
            _SourcePoints.m_bVisible = false;
            _srcDbPointcloud.onMoveTo();

            _maps._srcNode.SetSelected(true);
            foreach (var s in selectables) s.m_bVisible = false;
            _srcDbPointcloud.m_bVisible = true;
            _TargetPoints.m_bVisible = false;
            _targetDbPointcloud.onMoveTo();


            // Grid clicks reach Add_target_point and Add_source_point, which dispatch on the text
            // of the clicked button cell.
            _view.Cancel_click += Cancel_click;
            _view.Preview_click += Preview_click;
            _view.Scaling_checkBox += Scaling_checkBox;
            _view.target_grid.CellContentClick += Add_target_point;
            _view.source_grid.CellContentClick += Add_source_point;
            _view.OnLoadClick += OnLoad;
            _view.OnExportClick += OnExport;

            var panelNames = GlobalSingleton.DataModel.GetViews();
            var node = panelNames.m_Children.OfType<ENMSelectable>().FirstOrDefault(c => c.GetLabel() == "Source View");

            // Captured before any pick changes the help box, so every pick-ending handler can
            // restore it.
            helpString = _view.HelpBox;
            areaSelectString = "Left click drag to select area. Hold shift to add a new select, hold alt to remove a selection\r\n" +
                "Press Enter to confirm. Escape to cancel current selection. X to cancel new point";
            EditString = "Left click to place point \r\n" +
                "Escape to cancel point selection";

            // Fills both grids from the reused files and pads the shorter one so the rows pair up.
            if (_loadWaypoints)
            {
                LoadWaypoints(_SourcePoints, _TargetPoints);
            }

        }

        /// <summary>
        /// Returns true when the user reuses at least one file. For example, if the user picks only
        /// a source file, a new "Target Points" file is created, true is returned, and
        /// LoadWaypoints later pads the target to the source's length. Both picks go into
        /// _pickedWaypoints, including a null one, so CloseForm and OnLoad never delete a file the
        /// user chose.
        /// </summary>
        bool LoadExistingWaypoints()
        {
            if (EMessageBox.Show("Do you want to use already present waypoints for alignment?",
                "Load Waypoints", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _SourcePoints = GlobalSingleton.DataModel.getSelectableFromUser<WaypointFile>("Select source Waypoints",
                    GlobalSingleton.MF);

                _TargetPoints = GlobalSingleton.DataModel.getSelectableFromUser<WaypointFile>("Select target Waypoints",
                                    GlobalSingleton.MF);
                _pickedWaypoints.AddRange(new[] { _SourcePoints, _TargetPoints });

                // Both picks cancelled means nothing is reused; EnsureWaypointFilesCreated then
                // creates fresh files.
                if (_SourcePoints == null && _TargetPoints == null)
                {
                    return false;
                }
                else if (_TargetPoints == null)
                {
                    _TargetPoints = _PointManager.CreateNewWaypointFile("Target Points");
                }
                else if (_SourcePoints == null)
                {
                    _SourcePoints = _PointManager.CreateNewWaypointFile("Source Points");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs at startup and before every grid click. If either file is null, a new pair is
        /// created, so source and target always come from the same call.
        /// </summary>
        void EnsureWaypointFilesCreated()
        {
            // Refresh from manager in case items were deleted elsewhere
            _PointManager = GlobalSingleton.DataModel.GetWaypointManager(true);

            // When either file is missing, or both are empty at startup, both files are recreated
            // together so the pair stays consistent.
            if (_SourcePoints == null || _TargetPoints == null)
            {
                _SourcePoints = _PointManager.CreateNewWaypointFile("Source Points");
                _TargetPoints = _PointManager.CreateNewWaypointFile("Target Points");
            }
            else if (_view == null && _SourcePoints.m_Children.Count == 0 && _TargetPoints.m_Children.Count == 0)
            {
                _SourcePoints = _PointManager.CreateNewWaypointFile("Source Points");
                _TargetPoints = _PointManager.CreateNewWaypointFile("Target Points");
            }
        }

        /// <summary>
        /// The button text decides the mode: "Cancel" closes everything, while any other text (the
        /// "Revert" set by Preview_click) undoes the last preview.
        /// </summary>
        void Cancel_click(object sender, EventArgs e)
        {
            // cancel clicked
            if (_view.CancelText == "Cancel")
            {
                CloseForm();
            }
            // preview mode click
            else
            {
                // revert all changes to prcloud
                _srcDbPointcloud.GetDrawInfoNodes.RotationX_deg = _prevRotX;
                _srcDbPointcloud.GetDrawInfoNodes.RotationY_deg = _prevRotY;
                _srcDbPointcloud.GetDrawInfoNodes.RotationZ_deg = _prevRotZ;
                _srcDbPointcloud.GetDrawInfoNodes.TranslationX_cm = _prevX;
                _srcDbPointcloud.GetDrawInfoNodes.TranslationY_cm = _prevY;
                _srcDbPointcloud.GetDrawInfoNodes.TranslationZ_cm = _prevZ;
                _srcDbPointcloud.GetDrawInfoNodes.ScaleX = _prevScaleX;
                _srcDbPointcloud.GetDrawInfoNodes.ScaleY = _prevScaleY;
                _srcDbPointcloud.GetDrawInfoNodes.ScaleZ = _prevScaleZ;

                // transformation of source waypoints
                EMatrix3D inv = new EMatrix3D((1 / _model.Scale) * _model.RotationMatrix.t());
                EMatrix m = inv.To4DTransformationMatrix(inv * _model.TranslationVector * -1);

                // application of transformation
                for (int i = 0; i < _srcPC.Count; i++)
                {
                    // Waypoint positions are in metres and the model works in centimetres, so
                    // positions are scaled by 100 going in and by 1/100 coming out.
                    EMatrix sPoint = new EMatrix(((Waypoint)_SourcePoints.m_Children[i]).Position_m.val * 100, true);
                    EMatrix temp = new EMatrix(m * sPoint.t().homogeneous());
                    EVector3D t = new EVector3D(temp[0, 0], temp[1, 0], temp[2, 0]);
                    ((Waypoint)_SourcePoints.m_Children[i]).SetPosition(t/100);
                }

                // update visuals
                _maps._targetNode.SetSelected(true);
                _srcDbPointcloud.m_bVisible = false;
                _SourcePoints.m_bVisible = false;
                UpdatePointName(_view.target_grid);
                _maps._srcNode.SetSelected(true);
                UpdatePointName(_view.source_grid);
                _maps._targetNode.SetSelected(true);

                // revert button
                _view.CancelText = "Cancel";
                _view.PreviewText = "Preview";

                // force map update so preview state is visible immediately
                _maps._srcNode.glp.updateView();
                _maps._targetNode.glp.updateView();
            }
        }
        void Scaling_checkBox(object sender, EventArgs e)
        {
            _applyScaling = _view.Scaling_bool;
        }

        /// <summary>
        /// Dispatches on the button text: "Preview" computes and shows the alignment, and "Apply"
        /// keeps it and closes. No other text triggers any action.
        /// </summary>
        void Preview_click(object sender, EventArgs e)
        {
            // preview mode  - toggle button to revert
            if (_view.PreviewText == "Preview")
            {
                // The model is given at least four correspondences; fewer are rejected before any
                // state changes.
                if (_SourcePoints.m_Children.Count < 4)
                {
                    EMessageBox.ShowError(
                        "Select at least 4 point correspondences in the point clouds",
                        "Not enough points");
                    return;
                }

                // Each grid ends with a row that carries the add button, so only rows before it
                // are checked. A pair with one side still marked "Click to add point" has no real
                // position yet and blocks the preview.
                if (_view.source_grid.Rows.Cast<DataGridViewRow>().Concat(_view.target_grid.Rows.Cast<DataGridViewRow>())
                    .Any(r => r.Index < r.DataGridView.Rows.Count - 1 && r.Cells[1].FormattedValue as string == "Click to add point"))
                {
                    EMessageBox.ShowError(
                        "Add the missing points of every pair before previewing",
                        "Incomplete point pairs");
                    return;
                }

                // Switched before computing, so the next click on either button takes the Revert
                // or Apply path.
                _view.CancelText = "Revert";
                _view.PreviewText = "Apply";

                _srcPC = new eList<EVector3D>();
                _targetPC = new eList<EVector3D>();

                // Pairs are taken by index: source child i matches target child i. Adding a pair,
                // padding in LoadWaypoints, and removing from both files keep the two files the
                // same length.
                for (int i = 0; i < _SourcePoints.m_Children.Count; i++)
                {
                    Waypoint temp_source = (Waypoint)_SourcePoints.m_Children[i];
                    _srcPC.Add(temp_source.Position_m.val * 100);

                    Waypoint temp_target = (Waypoint)_TargetPoints.m_Children[i];
                    _targetPC.Add(temp_target.Position_m.val * 100);
                }

                _model.AddClouds(_srcPC, _targetPC);
                _model.ApplyScaling = _applyScaling;

                // The matrix returned here is applied to homogeneous waypoint positions in
                // UpdateMapView; the model's Scale, RotationMatrix and TranslationVector are read
                // separately for the cloud's draw settings.
                EMatrix m = _model.PointCloudAligner();

                // Errors are shown first, from the same matrix that then moves the waypoints.
                UpdateViewAlignmentErrors(m);
                UpdateMapView(m);
            }
            // apply mode - close
            else if (_view.PreviewText == "Apply")
            {
                CloseForm();
            }
        }

        /// <summary>
        /// Changes the source cloud's draw settings and moves its waypoints to show the alignment,
        /// after first saving every value that Revert restores.
        /// </summary>
        void UpdateMapView(EMatrix tranformationMatrix)
        {
            // Store current state for revert
            _prevRotX = _srcDbPointcloud.GetDrawInfoNodes.RotationX_deg;
            _prevRotY = _srcDbPointcloud.GetDrawInfoNodes.RotationY_deg;
            _prevRotZ = _srcDbPointcloud.GetDrawInfoNodes.RotationZ_deg;
            _prevX = _srcDbPointcloud.GetDrawInfoNodes.TranslationX_cm;
            _prevY = _srcDbPointcloud.GetDrawInfoNodes.TranslationY_cm;
            _prevZ = _srcDbPointcloud.GetDrawInfoNodes.TranslationZ_cm;

            // update scaling
            _prevScaleX = _srcDbPointcloud.GetDrawInfoNodes.ScaleX;
            _prevScaleY = _srcDbPointcloud.GetDrawInfoNodes.ScaleY;
            _prevScaleZ = _srcDbPointcloud.GetDrawInfoNodes.ScaleZ;

            // Multiplies the current scale rather than replacing it, so a cloud that was already
            // scaled keeps its existing factor times the model's.
            _srcDbPointcloud.GetDrawInfoNodes.ScaleX = _prevScaleX * (float)_model.Scale;
            _srcDbPointcloud.GetDrawInfoNodes.ScaleY = _prevScaleY * (float)_model.Scale;
            _srcDbPointcloud.GetDrawInfoNodes.ScaleZ = _prevScaleZ * (float)_model.Scale;
            EVector3D a = _srcDbPointcloud.GetCenterPositionENZ_cm();


            EMatrix R = new EMatrix(3,3, new double[] { 1, 0, 0, 0, 1, 0, 0, 0, -1 });
            EMatrix3D R1 = new EMatrix3D(_model.RotationMatrix);
            R1.calcRotationDEG(out double x, out double y, out double z);

            R1.getTaitBryanRotation(out x, out y, out z, EMatrix3D.TaitBryanRotationOrder.RollPitchGyro);
            EMatrix3D TaitBryan = R1;
            eList<double> Rmat = TaitBryan.GetEulerAnglesXYZ();



            // The model rotation's XYZ Euler angles, from GetEulerAnglesXYZ, are added to the
            // angles the cloud already had.
            _srcDbPointcloud.GetDrawInfoNodes.RotationX_deg = _prevRotX + (float)Rmat[0];
            _srcDbPointcloud.GetDrawInfoNodes.RotationY_deg = _prevRotY +  (float)Rmat[1];
            _srcDbPointcloud.GetDrawInfoNodes.RotationZ_deg = _prevRotZ + (float)Rmat[2];
 

            EMatrix3D Rmat2 = new EMatrix3D(z, x, y, 0);



            // If the draw node scales and rotates about Pivot_cm (p), then x ↦ sR(x − p) + p + T′
            // equals the model's sRx + T exactly when T′ = T + sRp − p, which is the value
            // computed here. For example, with s = 1, R a 90° turn about z, p = (100,0,0) and T =
            // 0, sRp − p = (−100,100,0).
            EMatrix t = (_model.Scale * _model.RotationMatrix) * new EMatrix(_srcDbPointcloud.GetDrawInfoNodes.Pivot_cm, true).t()
                - new EMatrix(_srcDbPointcloud.GetDrawInfoNodes.Pivot_cm, true).t();

            PcTranslation = (EVector3D)t + _model.TranslationVector;
            // Added to the saved translation, so a cloud that was already offset keeps its offset.
            _srcDbPointcloud.GetDrawInfoNodes.TranslationX_cm = _prevX + (float)PcTranslation[0]; ;
            _srcDbPointcloud.GetDrawInfoNodes.TranslationY_cm = _prevY + (float)PcTranslation[1];
            _srcDbPointcloud.GetDrawInfoNodes.TranslationZ_cm = _prevZ + (float)PcTranslation[2];

            // transformation of source waypoints
            for (int i = 0; i < _srcPC.Count; i++)
            {
                EMatrix sPoint = new EMatrix(_srcPC[i], true);
                EMatrix temp = new EMatrix(tranformationMatrix * sPoint.t().homogeneous() / 100);
                EVector3D t1 = new EVector3D(temp[0, 0], temp[1, 0], temp[2, 0]);
                ((Waypoint)_SourcePoints.m_Children[i]).SetPosition(t1);
            }

            // update visuals
            _maps._targetNode.SetSelected(true);
            _srcDbPointcloud.m_bVisible = true;
            _SourcePoints.m_bVisible = true;
            UpdatePointName(_view.target_grid);
            _maps._srcNode.SetSelected(true);
            UpdatePointName(_view.source_grid);
            _maps._targetNode.SetSelected(true);

            // force map update so preview state is visible immediately
            _maps._srcNode.glp.updateView();
            _maps._targetNode.glp.updateView();
        }

        /// <summary>
        /// Writes one rounded error per pair into column 3 of the target grid. Each cell is
        /// coloured on the jet scale from 0 to the largest error, so the worst pair gets the colour
        /// for t = 1.
        /// </summary>
        void UpdateViewAlignmentErrors(EMatrix tranformationMatrix)
        {
            // update view with transformation errors
            eList<double> errors = _model.CalcError(tranformationMatrix);
            _view.target_grid.Columns[3].Visible = true;

            for (int i=0; i<=errors.Count-1; i++)
            {
                _view.target_grid[3, i].Value = Math.Round(errors[i], 2);
                Color c = GetJetColor(errors[i], 0, errors.Max());
                _view.target_grid[3, i].Style.BackColor = c;
            }
        }

        /// <summary>
        /// Builds grid rows for both files and appends waypoints to the shorter file until the
        /// lengths match. For example, with 2 source and 5 target waypoints, the source grid gets 2
        /// filled rows, the target grid 5, and then 3 empty source rows plus waypoints P3 to P5 are
        /// added to the source file. Both files are then renamed "P 1" to "P 5".
        /// </summary>
        void LoadWaypoints(WaypointFile source, WaypointFile target)
        {
            int target_points = target.m_Children.Count;
            int source_points = source.m_Children.Count;

            // update tables based on waypoint count, find which is smaller
            // add waypoints to missing length to handle removing
            // rows based on last row index

            // source is smaller
            if (source_points < target_points)
            {
                foreach(Waypoint s in source.m_Children)
                {
                    CreateNewPointRow(_view.source_grid, false);
                }

                for (int i=0; i<target_points; i++)
                {
                    CreateNewPointRow(_view.target_grid, false);
                }

                // add n waypoints
                for (int i = source_points+1; i <= target_points; i++)
                {
                    CreateNewPointRow(_view.source_grid, true);
                    string name = "P" + i;
                    Waypoint W = new Waypoint(new EVector3D(999999, 999999, 999999));
                    W.EModel.Name = name;
                    source.AddChild(W, true);
                }
            }

            // target is smaller
            else if (source_points > target_points)
            {
                foreach (Waypoint s in target.m_Children)
                {
                    CreateNewPointRow(_view.target_grid, false);
                }

                for (int i = 0; i < source_points; i++)
                {
                    CreateNewPointRow(_view.source_grid, false);
                }

                // add n waypoints
                for (int i = target_points + 1; i <= source_points; i++)
                {
                    CreateNewPointRow(_view.target_grid, true);
                    string name = "P" + (i);
                    Waypoint W = new Waypoint(new EVector3D(999999, 999999, 999999));
                    W.EModel.Name = name;
                    target.AddChild(W, true);
                }
            }
            else // equal length
            {
                    // Equal lengths need no padding; each file just gets one filled row per
                    // waypoint.
                    foreach (Waypoint s in source.m_Children)
                    {
                        CreateNewPointRow(_view.source_grid, false);
                    }
                    foreach (Waypoint s in target.m_Children)
                    {
                        CreateNewPointRow(_view.target_grid, false);
                    }
            }

            // set waypoint names
            RenameWaypoints(source);
            RenameWaypoints(target);
        }

        /// <summary>
        /// Unhooks the closing handlers before closing the forms, and sets _isClosing first, so the
        /// closes below cannot call back into this method.
        /// </summary>
        void CloseForm()
        {
            if (_isClosing) return;
            _isClosing = true;

            _view.OnCloseForm -= OnAnyFormClosing;
            if ((_maps as Form) is Form mapForm)
            {
                mapForm.FormClosing -= OnAnyFormClosing;
            }

            // Removes any point-snap handler that may still be waiting for a click.
            _targetDbPointcloud.onMouseDownEvent -= OnMouseDownClickedTargetPoint;
            _srcDbPointcloud.onMouseDownEvent -= OnMouseDownClickedSrcPoint;

            // clean waypoints
            _maps._srcNode.SetSelected(true);
            _maps._srcNode.Delete();
            _maps._targetNode.SetSelected(true);
            _maps._targetNode.Delete();
            // The working waypoint files are deleted on close. Only OnExport keeps them as files;
            // the files the user picked at the start stay in the project.
            if (!_pickedWaypoints.Contains(_SourcePoints)) _SourcePoints.Delete();
            if (!_pickedWaypoints.Contains(_TargetPoints)) _TargetPoints.Delete();

            _view.Close();
            _maps.Close();

            if (manipulator!=null)
            {
                manipulator.Disable();
                manipulator = null;
            }
        }

        /// <summary>
        /// Dispatches on the text of the clicked cell. "Click to add point" is handled like an edit
        /// of that row because the row exists but its waypoint still has to be placed.
        /// </summary>
        void Add_target_point(object sender, DataGridViewCellEventArgs e)
        {

            EnsureWaypointFilesCreated();
            // check which point was clicked
            string buttonName = (string)((DataGridView)sender)[e.ColumnIndex, e.RowIndex].FormattedValue;

            // Only one pick can run at a time; a pending input listener means another add or edit
            // has not finished.
            if (GlobalSingleton.DataModel.getInputListener() != null)
            {
                EMessageBox.ShowError(
                    "Finish selecting new point or cancel selection before trying to add/edit another point",
                    "Input listener active");
                return;
            }

            if (buttonName == "Add Point")
            {
                AddTarget();
            }
            else if (buttonName == "Edit Point" || buttonName == "Click to add point")
            {
                EditTarget(e.RowIndex, buttonName);
            }
            else if (buttonName == "Remove Point")
            {
                RemoveTarget(e.RowIndex);
            }

        }

        /// <summary>
        /// Deletes the row and waypoint at the same index on both sides, so every later pair still
        /// lines up. Both grids and both files are then renumbered.
        /// </summary>
        void RemoveTarget(int rowIndex)
        {
            _view.target_grid.Rows.RemoveAt(rowIndex);
            (_TargetPoints.m_Children[rowIndex] as Waypoint).Delete();

            _view.source_grid.Rows.RemoveAt(rowIndex);
            (_SourcePoints.m_Children[rowIndex] as Waypoint).Delete();

            _maps._targetNode.SetSelected(true);
            UpdatePointName(_view.target_grid);
            RenameWaypoints(_TargetPoints);
            _maps._srcNode.SetSelected(true);
            UpdatePointName(_view.source_grid);
            RenameWaypoints(_SourcePoints);
            _maps._targetNode.SetSelected(true);
        }

        /// <summary>
        /// Re-picks the target waypoint for a row. A row still reading "Click to add point" always
        /// goes through point selection, whatever the edit style, because it has no placed position
        /// to drag or type over.
        /// </summary>
        void EditTarget(int rowIndex, string buttonName)
        {
            _maps.targetborder = Color.DarkOrange;
            _editIdx = rowIndex;
            Cursor cur = DataModel.getCursorFromResources("AddFix.cur");

            if (_view.EditStyle == EditStyle.PointSelect || buttonName == "Click to add point")
            {
                // Point snap: the next mouse-down on the target cloud is handled once by
                // OnMouseDownClickedTargetPoint, which passes the clicked position to the tool for
                // this row.
                if (_view.SelectMode == SelectMode.PointSnap)
                {
                    _target_waypoint = true;
                    _pEdit = true;
                    GlobalSingleton.DataModel.Select(_targetDbPointcloud);
                    _maps._targetNode.mapView.Cursor = cur;
                    _targetDbPointcloud.onMouseDownEvent += OnMouseDownClickedTargetPoint;
                    _PointSelectTool.container = _TargetPoints;
                    _PointSelectTool.rowIndex = _editIdx;
                }
                else if (_view.SelectMode == SelectMode.Waypoint)
                {
                    _target_waypoint = true;
                    _pEdit = true;
                    _PointSelectTool.container = _TargetPoints;
                    _PointSelectTool.rowIndex = rowIndex;
                    _maps._targetNode.mapView.Cursor = cur;
                    GlobalSingleton.DataModel.SetInputListener(_PointSelectTool, _PointSelectTool, "AddFix.cur");
                    _PointSelectTool.OnEscape += OnWaypointEscape;
                    _maps._targetNode.SetSelected(true);
                    _view.HelpBox = EditString;
                }
                else if (_view.SelectMode == SelectMode.Area)
                {
                    _pEdit = true;
                    _target_waypoint = true;
                    _PointSelectTool.container = _TargetPoints;
                    _PointSelectTool.rowIndex = rowIndex;
                    _maps._targetNode.mapView.Cursor = cur;
                    _TgtAreaTool.OnEnter += OnAreaEnter;
                    _TgtAreaTool.OnX += OnAreaX;
                    _TgtAreaTool.Enable();
                    _view.HelpBox = areaSelectString;
                }
            }
            else if (_view.EditStyle == EditStyle.Drag)
            {

                // this is the case when edit is set to drag mode. In this case, we need to get a manipulator and enable z axis
                Waypoint w = (Waypoint)_TargetPoints.m_Children[rowIndex];
                Manipulator m = new Manipulator(w, true);

                if (w.IsInEditingMode())
                {
                    m.Disable();
                    m = null;
                    return;
                }
                m.EnableTools(Manipulator.TransformType.Z);
                m.Enable();

            }
            else if (_view.EditStyle == EditStyle.DataInput)
            {
                (_TargetPoints.m_Children[rowIndex] as Waypoint).onEditPosition();
            }
        }

        /// <summary>
        /// Left-mouse rotation is switched off so a left click picks a point instead of turning the
        /// camera; OnAddWaypoint and the cancel handlers switch it back on.
        /// </summary>
        void AddTarget()
        {
            _maps.targetborder = Color.DarkOrange;
            _maps._targetNode.SetSelected(true);
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = false;
            Cursor cur = DataModel.getCursorFromResources("AddFix.cur");
            _maps._targetNode.mapView.Cursor =  cur;

            if (_view.SelectMode == SelectMode.PointSnap)
            {
                _target_waypoint = true;
                GlobalSingleton.DataModel.Select(_targetDbPointcloud);
                _targetDbPointcloud.onMouseDownEvent += OnMouseDownClickedTargetPoint;
                // For new points the opposite file is passed as correspond, which edits do not
                // set.
                _PointSelectTool.container = _TargetPoints;
                _PointSelectTool.correspond = _SourcePoints;
            }
            else if (_view.SelectMode == SelectMode.Area)
            {
                _target_waypoint = true;
                _PointSelectTool.container = _TargetPoints;
                _PointSelectTool.correspond = _SourcePoints;
                // New area picks are given row index −1, while edits pass the real row.
                _PointSelectTool.rowIndex = -1;
                _TgtAreaTool.OnEnter += OnAreaEnter;
                _TgtAreaTool.OnX += OnAreaX;
                _TgtAreaTool.Enable();
                _view.HelpBox = areaSelectString;
            }
            else if (_view.SelectMode == SelectMode.Waypoint)
            {
                _target_waypoint = true;
                _PointSelectTool.container = _TargetPoints;
                _PointSelectTool.correspond = _SourcePoints;
                _PointSelectTool.OnEscape += OnWaypointEscape;
                GlobalSingleton.DataModel.SetInputListener(_PointSelectTool, _PointSelectTool, "AddFix.cur");
                _maps._targetNode.SetSelected(true);
                _view.HelpBox = EditString;
            }
        }

        /// <summary>
        /// Resets _target_waypoint before dispatching, since several source branches below rely on
        /// it already being false.
        /// </summary>
        void Add_source_point(object sender, DataGridViewCellEventArgs e)
        {

            EnsureWaypointFilesCreated();
            // check which point was clicked
            string buttonName = (string)((DataGridView)sender)[e.ColumnIndex, e.RowIndex].FormattedValue;
            _target_waypoint = false;

            if (GlobalSingleton.DataModel.getInputListener() != null)
            {
                EMessageBox.ShowError(
                    "Finish selecting new point or cancel selection before trying to add/edit another point",
                    "Input listener active");
                return;
            }

            if (buttonName == "Add Point")
            {
                AddSource();
            }
            else if (buttonName == "Edit Point" || buttonName == "Click to add point")
            {
                EditSource(e.RowIndex, buttonName);
            }
            else if (buttonName == "Remove Point")
            {
                RemoveSource(e.RowIndex);
            }
        }

        /// <summary>
        /// Same pairing rule as RemoveTarget, starting from the source side.
        /// </summary>
        void RemoveSource(int rowIndex)
        {
            _view.source_grid.Rows.RemoveAt(rowIndex);
            (_SourcePoints.m_Children[rowIndex] as Waypoint).Delete();

            _view.target_grid.Rows.RemoveAt(rowIndex);
            (_TargetPoints.m_Children[rowIndex] as Waypoint).Delete();


            _maps._srcNode.SetSelected(true);
            UpdatePointName(_view.source_grid);
            RenameWaypoints(_SourcePoints);
            _maps._targetNode.SetSelected(true);
            UpdatePointName(_view.target_grid);
            RenameWaypoints(_TargetPoints);
            _maps._srcNode.SetSelected(true);
        }

        /// <summary>
        /// Mirrors EditTarget for the source cloud, except that drag and data-input edits are
        /// refused while the select mode is point snap.
        /// </summary>
        void EditSource(int rowIndex, string buttonName)
        {
            _maps.sourceborder = Color.DarkOrange;
            Cursor cur = DataModel.getCursorFromResources("AddFix.cur");

            _editIdx = rowIndex;
            _maps._srcNode.SetSelected(true);
            if (_view.EditStyle == EditStyle.PointSelect || buttonName == "Click to add point")
            {
                if (_view.SelectMode == SelectMode.PointSnap)
                {
                    _pEdit = true;
                    GlobalSingleton.DataModel.Select(_srcDbPointcloud);
                    _maps._srcNode.mapView.Cursor = cur;
                    _srcDbPointcloud.onMouseDownEvent += OnMouseDownClickedSrcPoint;
                    _PointSelectTool.container = _SourcePoints;
                    _PointSelectTool.rowIndex= _editIdx;
                }
                else if (_view.SelectMode == SelectMode.Waypoint)
                {
                    _target_waypoint = false;
                    _pEdit = true;
                    _PointSelectTool.container = _SourcePoints;
                    _PointSelectTool.rowIndex = rowIndex;
                    _maps._srcNode.mapView.Cursor = cur;
                    GlobalSingleton.DataModel.SetInputListener(_PointSelectTool, _PointSelectTool,"AddFix.cur");
                    _PointSelectTool.OnEscape += OnWaypointEscape;
                    _maps._srcNode.SetSelected(true);
                    _view.HelpBox = EditString;
                }
                else if (_view.SelectMode == SelectMode.Area)
                {
                    _pEdit = true;
                    _target_waypoint = false;
                    _PointSelectTool.container = _SourcePoints;
                    _PointSelectTool.rowIndex = rowIndex;
                    _maps._srcNode.mapView.Cursor = cur;
                    _SrcAreaTool.OnEnter += OnAreaEnter;
                    _SrcAreaTool.OnX += OnAreaX;
                    _SrcAreaTool.Enable();
                    _view.HelpBox = areaSelectString;
                }
            }
            else if (_view.EditStyle == EditStyle.Drag)
            {
                if (_view.SelectMode == SelectMode.PointSnap) {
                    EMessageBox.ShowError("Point select does not have a drag edit mode implemented. Please select Point Select for editing", "Incorrect edit method");
                    return;
                }

                // this is the case when edit is set to drag mode. In this case, we need to get a manipulator and enable z axis
                Waypoint w = (Waypoint)_SourcePoints.m_Children[rowIndex];
                Manipulator m = new Manipulator(w, true);

                if (w.IsInEditingMode())
                {
                    m.Disable();
                    m = null;
                    return;
                }
                m.EnableTools(Manipulator.TransformType.Z);
                m.Enable();
            }
            else if (_view.EditStyle == EditStyle.DataInput)
            {
                if (_view.SelectMode == SelectMode.PointSnap)
                {
                    EMessageBox.ShowError("Point select does not have a drag edit mode implemented. Please select Point Select for editing", "Incorrect edit method");
                    return;
                }
                (_SourcePoints.m_Children[rowIndex] as Waypoint).onEditPosition();
            }
        }

        /// <summary>
        /// The point-snap and waypoint branches leave _target_waypoint alone and depend on
        /// Add_source_point having cleared it.
        /// </summary>
        void AddSource()
        {
            _maps.sourceborder = Color.DarkOrange;

            _maps._srcNode.SetSelected(true);
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = false;
            Cursor cur = DataModel.getCursorFromResources("AddFix.cur");

            _maps._srcNode.mapView.Cursor = cur;

            if (_view.SelectMode == SelectMode.PointSnap)
            {
                GlobalSingleton.DataModel.Select(_srcDbPointcloud);
                _srcDbPointcloud.onMouseDownEvent += OnMouseDownClickedSrcPoint;
                _PointSelectTool.container = _SourcePoints;
                _PointSelectTool.correspond = _TargetPoints;
            }
            else if (_view.SelectMode == SelectMode.Area)
            {
                _target_waypoint = false;
                _PointSelectTool.container = _SourcePoints;
                _PointSelectTool.correspond = _TargetPoints;
                _PointSelectTool.rowIndex = -1;
                _SrcAreaTool.OnEnter += OnAreaEnter;
                _SrcAreaTool.OnX += OnAreaX;
                _SrcAreaTool.Enable();
                _view.HelpBox = areaSelectString;
            }
            else if (_view.SelectMode == SelectMode.Waypoint)
            {
                _SourcePoints.SetSelected(true);
                _PointSelectTool.container = _SourcePoints;
                _PointSelectTool.correspond = _TargetPoints;
                GlobalSingleton.DataModel.SetInputListener(_PointSelectTool, _PointSelectTool,"AddFix.cur");
                _PointSelectTool.OnEscape += OnWaypointEscape;
                _maps._srcNode.SetSelected(true);
                _view.HelpBox = EditString;
            }
        }

        /// <summary>
        /// Raised by the pick tool after it places a waypoint. An edit only relabels the edited
        /// row, while an add gives the active side a filled row and the other side an empty "Click
        /// to add point" row, so the two grids grow together.
        /// </summary>
        void OnAddWaypoint(object sender, WaypointEventArgs e)
        {
            // check if we are editing or adding a point
            if (_pEdit)
            {

                _maps._targetNode.mapView.Cursor = Cursors.Default;

                _maps._srcNode.mapView.Cursor = Cursors.Default;

                _pEdit = false;
                if (_target_waypoint)
                {
                    _view.target_grid[1, _editIdx].Value = "Edit Point";
                }
                else 
                {
                    _view.source_grid[1, _editIdx].Value = "Edit Point";

                }

            }

            else if (_target_waypoint)
            {

                CreateNewPointRow(_view.target_grid, false);
                CreateNewPointRow(_view.source_grid, true);
                _maps._targetNode.mapView.Cursor = Cursors.Default;
                _pCount++;
            }
            else
            {
                CreateNewPointRow(_view.source_grid, false);
                CreateNewPointRow(_view.target_grid, true);
                _maps._srcNode.mapView.Cursor = Cursors.Default;
                _pCount++;
            }

            // Reached by both paths; this ends the pick and returns borders, camera rotation and
            // help text to normal.
            _maps.targetborder = SystemColors.Control;

            _maps.sourceborder = SystemColors.Control;

            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
            _view.HelpBox = helpString;
        }

        /// <summary>
        /// Renumbers every row except the last, which holds the add button.
        /// </summary>
        void UpdatePointName(DataGridView gridView)
        {
            for (int i = 0; i < gridView.Rows.Count - 1; i++)
            {
                gridView[0, i].Value = string.Format("P{0}", i + 1);
            }
            GlobalSingleton.glp.updateView();
        }

        /// <summary>
        /// A one-shot handler that unsubscribes before doing anything else, so each Add or Edit
        /// click handles exactly one mouse-down.
        /// </summary>
        void OnMouseDownClickedTargetPoint(object c, EventArgs e)
        {
            //remove event
            _targetDbPointcloud.onMouseDownEvent -= OnMouseDownClickedTargetPoint;

            // reset the map
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
            Cursor.Current = Cursors.Default;
            _maps._targetNode.mapView.Cursor = Cursors.Default;
            GlobalSingleton.DataModel.SetManipulator(null);
            GlobalSingleton.DataModel.SetInputListenerToNothing();

            // get the clicked point
            EVector3D clkPosition = _targetDbPointcloud.GetClickedPointAndReset;

            // When no point was hit, the handler is already removed, so the user has to click Add
            // or Edit again to retry.
            if (clkPosition == null)
            {
                EMessageBox.ShowWarning("Please try again", "Error: No point found");
                _targetDbPointcloud.onMouseDownEvent -= OnMouseDownClickedTargetPoint;
                return;
            }

            _PointSelectTool.execute(clkPosition);
        }

        /// <summary>
        /// Appends a clone of the current last row and then writes the point values into the former
        /// last row at index c − 1. The row carrying the add button therefore stays at the bottom.
        /// For example, with only that row (count 1), columns 0 and 2 are shown, and row 0 becomes
        /// "P1" with "Edit Point" (or "Click to add point" when empty) and "Remove Point".
        /// </summary>
        void CreateNewPointRow(DataGridView gridView, bool empty)
        {
            DataGridViewSelectedCellCollection temp = gridView.SelectedCells;
            int c = gridView.Rows.Count;

            // The name and remove columns are shown once the first point row appears.
            if (gridView.Rows.Count == 1)
            {
                gridView.Columns[0].Visible = true;
                gridView.Columns[2].Visible = true;
            }

            DataGridViewRow newRow = (DataGridViewRow)gridView.Rows[c - 1].Clone();
            gridView.Rows.Add(newRow);
            gridView[0, c - 1].Value = string.Format($"P{c}");
            if (empty)
            {
                gridView[1, c - 1].Value = "Click to add point";
            }
            else
            {
                gridView[1, c - 1].Value = "Edit Point";
            }
            gridView[2, c - 1].Value = "Remove Point";
        }

        /// <summary>
        /// Source-side counterpart of OnMouseDownClickedTargetPoint, also one-shot.
        /// </summary>
        void OnMouseDownClickedSrcPoint(object c, EventArgs e)
        {
            _srcDbPointcloud.onMouseDownEvent -= OnMouseDownClickedSrcPoint;


            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
            _maps._srcNode.mapView.Cursor = Cursors.Default;
            EVector3D clkPosition = _srcDbPointcloud.GetClickedPointAndReset;
            if (clkPosition == null)
            {
                EMessageBox.ShowWarning("Please try again", "Error: No point found");
                _srcDbPointcloud.onMouseDownEvent -= OnMouseDownClickedSrcPoint;
                return;
            }
            _PointSelectTool.execute(clkPosition);
        }

        /// <summary>
        /// Names follow child order starting at 1, so after a removal the names close up again.
        /// </summary>
        void RenameWaypoints(WaypointFile file)
        {
            int i = 1;
            foreach (Waypoint w in file.m_Children)
            {
                w.Name = "P " + i.ToString();
                i++;
            }
        }

        /// <summary>
        /// The enabled tool decides the side, and the target is checked first. The new position is
        /// the mean of the selected points: for example, (0,0,0), (2,0,0) and (4,3,0) give (2,1,0).
        /// </summary>
        void OnAreaEnter(object sender, KeyEventArgs e)
        {
            _maps._targetNode.mapView.Cursor = Cursors.Default;
            _maps._srcNode.mapView.Cursor = Cursors.Default;

            if (_TgtAreaTool.IsEnabled)
            {
                // get average point position
                List<EVector3D> points = _targetDbPointcloud.GetPoints_IEnumerable(out Dictionary<string, List<int>> id, 100).ToList();
                // An empty selection returns with the tool still enabled and subscribed, so the
                // user can select again and press Enter.
                if (points.Count == 0) return;
                EVector3D position = new EVector3D(
                        points.Average(p => p.x),
                        points.Average(p => p.y),
                        points.Average(p => p.z));

                _PointSelectTool.execute(position);

                _TgtAreaTool.OnEnter -= OnAreaEnter;
                _TgtAreaTool.Disable();
            }
            else if (_SrcAreaTool.IsEnabled)
            {
                // get avg position of region..
                List<EVector3D> points = _srcDbPointcloud.GetPoints_IEnumerable(out Dictionary<string, List<int>> id, 100).ToList();
                if (points.Count == 0) return;
                EVector3D position = new EVector3D(
                        points.Average(p => p.x),
                        points.Average(p => p.y),
                        points.Average(p => p.z));

                _PointSelectTool.execute(position);

                _SrcAreaTool.OnEnter -= OnAreaEnter;
                _SrcAreaTool.Disable();
            }
        }

        /// <summary>
        /// Cancels both area tools whichever side was active, then restores cursors, camera
        /// rotation, borders and help text.
        /// </summary>
        void OnAreaX(object sender, EventArgs e)
        {
            _TgtAreaTool.OnX -= OnAreaX;
            _TgtAreaTool.OnEnter -= OnAreaEnter;
            _TgtAreaTool.Disable();

            _SrcAreaTool.OnX -= OnAreaX;
            _SrcAreaTool.OnEnter -= OnAreaEnter;
            _SrcAreaTool.Disable();

            _maps._targetNode.mapView.Cursor = Cursors.Default;
            _maps._srcNode.mapView.Cursor = Cursors.Default;
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;

            _maps.targetborder = SystemColors.Control;
            _maps.sourceborder = SystemColors.Control;
            _view.HelpBox = helpString;
        }

        /// <summary>
        /// Ends a waypoint-mode pick by restoring camera rotation, cursors, borders and help text.
        /// </summary>
        void OnWaypointEscape(object sender, KeyEventArgs e)
        {
            GlobalSingleton.glp.Camera.m_bLeftMouseRotation = true;
            _maps._targetNode.mapView.Cursor = Cursors.Default;
            _maps._srcNode.mapView.Cursor = Cursors.Default;
            _maps.targetborder = SystemColors.Control;
            _maps.sourceborder = SystemColors.Control;
            _view.HelpBox = helpString;
        }

        /// <summary>
        /// Opens two file dialogs, source first and then target. A cancelled dialog leaves that
        /// side's file in place, and a loaded file replaces the working file for its side.
        /// </summary>
        void OnLoad(object sender, EventArgs e)
        {
            string fileEnding = "Waypoints (*.wpt)|*.wpt";
            string[] names = { "Load Source Points", "Load Target Points" };

            for (int i = 0; i < 2; i++)
            {
                string filePath = EFile.openFileDialog(fileEnding, null, names[i]);

                // load the points
                if (filePath != null)
                {
                    var w1 = WaypointFile.LoadFile(filePath);

                    // update the appropriate waypoint file to use the ones selected
                    if (i == 0)
                    {
                        // The old working file is deleted before it is replaced, so the manager
                        // never holds two working files for one side; a picked file stays.
                        if (!_pickedWaypoints.Contains(_SourcePoints)) _SourcePoints.Delete();
                        _PointManager.AddChild(w1, true);
                        _SourcePoints = (WaypointFile)w1;
                    }
                    else
                    {
                        if (!_pickedWaypoints.Contains(_TargetPoints)) _TargetPoints.Delete();
                        _PointManager.AddChild(w1, true);
                        _TargetPoints = (WaypointFile)w1;
                    }
                }
            }

            while (_view.source_grid.Rows.Count > 1) _view.source_grid.Rows.RemoveAt(0);
            while (_view.target_grid.Rows.Count > 1) _view.target_grid.Rows.RemoveAt(0);
            LoadWaypoints(_SourcePoints, _TargetPoints);
            // The same per-node visibility pattern as the constructor: each side's points are
            // hidden in the other side's node.
            _maps._srcNode.SetSelected(true);
            _TargetPoints.m_bVisible = false;
            _maps._targetNode.SetSelected(true);
            _SourcePoints.m_bVisible = false;
        }

        /// <summary>
        /// Saves the source and target files, passing "Source" and "Target" to SaveAsWpt. OnExport
        /// never deletes any file.
        /// </summary>
        void OnExport(object sender, EventArgs e)
        {
            var files = new List<WaypointFile> { _SourcePoints, _TargetPoints };
            string[] suffix = { "Source", "Target" };

            for (int i = 0; i < files.Count; i++)
            {
                files[i].SaveAsWpt(suffix[i]);
            }
        }

        /// <summary>
        /// Shared by both forms, so closing either one runs the full teardown.
        /// </summary>
        void OnAnyFormClosing(object sender, EventArgs e)
        {
            CloseForm();
        }
        

        //jet colors
        public Color GetJetColor(double value, double minValue, double maxValue)
        {
            // Dont allow departure from min and max
            value = Math.Max(minValue, Math.Min(maxValue, value));

            // Normalize value to 0-1
            double t = (value - minValue) / (maxValue - minValue);

            // Jet colormap logic
            byte r = GetJetRed(t);
            // After clamping, t runs from 0 at minValue to 1 at maxValue; the three helpers below
            // each map t to one channel.
            byte g = GetJetGreen(t);
            byte b = GetJetBlue(t);

            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Rises as 4t and is capped at 255 from t = 0.25. Above 0.7 it is 1.8 − 4(t − 0.7), capped
        /// at 1, so it stays 255 up to t = 0.9 and reaches 153 at t = 1.
        /// </summary>
        private static byte GetJetRed(double t)
        {
            if (t < 0.7)
                return (byte)(Math.Min(1.0, 4.0 * t) * 255);
            return (byte)(Math.Min(1.0, 1.8 - 4.0 * (t - 0.7)) * 255);
        }

        /// <summary>
        /// Rises as 4t to 255 at t = 0.25, holds to t = 0.5, falls to 0 at t = 0.75, and stays 0
        /// after that.
        /// </summary>
        private static byte GetJetGreen(double t)
        {
            if (t < 0.5)
                return (byte)(Math.Min(1.0, 4.0 * t) * 255);
            if (t < 0.75)
                return (byte)((1.0 - 4.0 * (t - 0.5)) * 255);
            return 0;
        }

        /// <summary>
        /// Holds at 255 below t = 0.25 and falls to 0 at t = 0.5. Traced together with the other
        /// channels, t = 0 gives (0,0,255), t = 0.5 gives (255,255,0) and t = 1 gives (153,0,0).
        /// </summary>
        private static byte GetJetBlue(double t)
        {
            if (t < 0.25)
                return 255;
            if (t < 0.5)
                return (byte)((1.0 - 4.0 * (t - 0.25)) * 255);
            return 0;
        }
    }
}
