/*
 * Drives a position-fix plot. It mirrors the container's fix samples as CoordinateViewModel items
 * and lets the user mark samples as used, either by clicking one or by sweeping a circle. It then
 * recomputes the fix through the manager's calculator and maps every position to canvas space for
 * drawing. The container and manager are held weakly, so the properties that read the container
 * fall back to defaults once it is gone. One ScalingFactors instance is shared with the
 * CoordinateTransformer. Any change to origin, canvas size, zoom or pan runs SetScalingFactors,
 * then AdjustCoordinates, which calls CalculateResult and NormalizeCoordinates and finally flips
 * ShouldRedraw.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Utils.WPF;
using static Alvetro.Utils.Extensions;

namespace NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel
{
    public class PositionFixViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Radius limits and step are in canvas units. SelectCoordinatesInCircle converts the
        /// radius to model units, and ConstrainEllipseWhenOutOfBounds clamps it to 40..250 after
        /// each ±10 step.
        /// </summary>
        private const int MinEllipseRadius = 40;
        private const int MaxEllipseRadius = 250;
        private const int EllipseRadiusStep = 10;
        /// <summary>
        /// Zoom is the span of the visible extent in model units, so this factor narrows the view by
        /// 10% and the zoom-out factor widens it.
        /// </summary>
        private const double ZoomInFactor = 0.9;
        private const double ZoomOutFactor = 1.1;

        #region Event handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors

        /// <summary>
        /// Each existing sample becomes a CoordinateViewModel whose IsSelected copies the sample's
        /// IsUsed. This matters because CalculateResult later writes IsUsed back from these
        /// selections.
        /// </summary>
        public PositionFixViewModel(PositionalFixDataContainer positionFixModel, PositionFixManager positionFixManager, Guid posFixId)
        {
            _container = new WeakReference<PositionalFixDataContainer>(positionFixModel);
            _positionFixManager = new WeakReference<PositionFixManager>(positionFixManager);
            _posFixId = posFixId;
            MouseDownCommand = new RelayCommand(OnMouseDown);
            MouseUpCommand = new RelayCommand(OnMouseUp);
            ExportCommand = new RelayCommand(_ =>
            {
                var filePath = GenerateExportFilePath();
                ExportCalibrationReport(filePath, true);
            });
            CreateWaypointCommand = new RelayCommand(_ => CreateWaypoint());
            StopCommand = new RelayCommand(_ => StopFix());
            // Result gets the default technique so that it is non-null before the first
            // calculation.
            Result = new PositionFixResult{_technique = PositionFixCentral.GetDefaultPositionFixTechnique()};
            Coordinates = new ObservableCollection<CoordinateViewModel>();

            if (positionFixModel?.positionalFixData is not null)
            {
                foreach (var position in positionFixModel?.positionalFixData)
                {
                    EVector3D vector = position.position_m;
                    var coordinateViewModel = new CoordinateViewModel()
                    {
                        Position = vector,
                        IsSelected = position.IsUsed
                    };
                    Coordinates.Add(coordinateViewModel);
                }
            }

            // The ScalingFactors constructor sets Zoom to 3 and both scales to 1 itself, so only
            // the two zero offsets come from these arguments.
            ScalingFactors = new ScalingFactors(1, 1, 0, 0);
            // The transformer receives getters rather than values, so it reads the current origin
            // and canvas size at transform time. It shares this ScalingFactors object, so in-place
            // changes made by zoom, pan and SetScalingFactors reach it without rebuilding.
            _coordinateTransformer = new CoordinateTransformer(
                () => OrigX,
                () => OrigY,
                () => Width,
                () => Height,
                ScalingFactors);
            // This first pass runs with the origin still at 0,0. Setting OrigX/OrigY to the sample
            // averages below re-runs SetScalingFactors whenever they differ, which normalizes
            // again around the real centre.
            AdjustCoordinates();
            positionFixModel.FixSampleAdded += PositionFixModelOnFixSampleAdded;
            // With no samples the origin stays at 0,0 until the first sample arrives.
            if (Coordinates is null || !Coordinates.Any())
            {
                return;
            }

            UpdateCoordinateAverages();
        }

        /// <summary>
        /// Calling this more than once is harmless, because later calls return at once. It only
        /// unsubscribes the sample handler, so the container's event no longer holds a reference to
        /// this view model.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_container.TryGetTarget(out var container))
            {
                container.FixSampleAdded -= PositionFixModelOnFixSampleAdded;
            }
        }

        /// <summary>
        /// The origin is the mean easting/northing of all samples, selected or not. Each assignment
        /// that changes a value runs SetScalingFactors, so one update can recompute the view twice,
        /// once for X and once for Y.
        /// </summary>
        private void UpdateCoordinateAverages()
        {
            if (Coordinates != null && Coordinates.Any())
            {
                OrigX = Coordinates.Average(c => c.Position.X);
                OrigY = Coordinates.Average(c => c.Position.Y);
            }
        }

        /// <summary>
        /// AddCoordinates already updates the averages. The second update is a no-op because
        /// SetField ignores unchanged values.
        /// </summary>
        private void PositionFixModelOnFixSampleAdded(object sender, PositionalFixData e)
        {
            AddCoordinates(e);
            UpdateCoordinateAverages();
        }

        #endregion

        #region Fields
        /// <summary>
        /// Held weakly so that this view model does not keep them alive. Container and
        /// PositionFixManager return null once the target has been collected.
        /// </summary>
        private readonly WeakReference<PositionalFixDataContainer> _container;
        private readonly WeakReference<PositionFixManager> _positionFixManager;
        private double _origX;
        private double _origY;
        private readonly CoordinateTransformer _coordinateTransformer;
        /// <summary>
        /// Defaults to Mouse, the first enum member.
        /// </summary>
        private SelectionTechniques _selectionTechnique;
        private bool _shouldRedraw;
        /// <summary>
        /// Radius of the selection circle in canvas units.
        /// </summary>
        public int MouseEllipseRadius { get; set; } = MinEllipseRadius;
        /// <summary>
        /// Canvas size defaults to 500×500 until the view sets it. Changes recompute ScaleX/ScaleY.
        /// </summary>
        private double _width = 500;
        private double _height = 500;
        private Guid _posFixId;
        private bool _disposed = false;
        #endregion
        
        #region Properties

        public PositionFixResult Result { get; set; }
        public ICommand MouseDownCommand { get; }
        public ICommand MouseUpCommand { get; }
        public ObservableCollection<CoordinateViewModel> Coordinates { get; set; }

        /// <summary>
        /// The getter falls back to the default technique when Result is null. The setter stores
        /// the technique on Result and recalculates, and CalculateResult may replace Result with a
        /// new object that carries the same technique.
        /// </summary>
        public PositionalFixTechnique PositionalFixTechnique
        {
            get => Result?.Technique ?? PositionFixCentral.GetDefaultPositionFixTechnique();
            set
            {
                if (value == Result?.Technique)
                {
                    return;
                }

                if (Result != null)
                {
                    Result.Technique = value;
                }

                OnPropertyChanged(nameof(PositionalFixTechnique));
                CalculateResult();
            }
        }

        /// <summary>
        /// Changing mode recalculates the result. The mode itself only decides how OnMouseDown
        /// treats a click.
        /// </summary>
        public SelectionTechniques SelectionTechnique
        {
            get => _selectionTechnique;
            set
            {
                if (value == _selectionTechnique) return;
                _selectionTechnique = value;
                OnPropertyChanged(nameof(SelectionTechnique));
                CalculateResult();
            }
        }

        public double Width
        {
            get => _width;
            set => SetField(ref _width, value, nameof(Width), SetScalingFactors);
        }

        public double Height
        {
            get => _height;
            set => SetField(ref _height, value, nameof(Height), SetScalingFactors);
        }

        /// <summary>
        /// The value has no meaning of its own. TriggerRedraw flips it so that every call raises a
        /// change notification the view can react to.
        /// </summary>
        public bool ShouldRedraw
        {
            get => _shouldRedraw;
            set => SetField(ref _shouldRedraw, value, nameof(ShouldRedraw));
        }

        /// <summary>
        /// object.Equals skips both the notification and the onChanged callback for unchanged
        /// values, which stops the SetScalingFactors → AdjustCoordinates chain from re-running.
        /// PropertyChanged fires before onChanged.
        /// </summary>
        private void SetField<T>(ref T field, T value, string propertyName, Action onChanged = null)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
            onChanged?.Invoke();
        }

        /// <summary>
        /// Setting creates ResultCoordinate on first use. A null value keeps the coordinate but
        /// clears its position, and then ResultLabel and StdDevLabel return empty strings.
        /// </summary>
        public EVector3D ResultPositionPoint
        {
            get => ResultCoordinate?.Position;
            set
            {
                ResultCoordinate ??= new CoordinateViewModel();
                ResultCoordinate.Position = value;
                OnPropertyChanged(nameof(ResultPositionPoint));
                OnPropertyChanged(nameof(ResultCoordinate));
            }
        }

        /// <summary>
        /// Each entry starts with a newline and uses a tab separator, so the text stacks below
        /// whatever label precedes it.
        /// </summary>
        public string StdDevLabel
        {
            get
            {
                return ResultPositionPoint != null
                    ? "\ndX\t" + EUtil.FormatWithXYUnit(StdDev.X, true) + "\ndY\t" + EUtil.FormatWithXYUnit(StdDev.Y, true) +
                      "\ndZ\t" + EUtil.FormatWithZUnit(StdDev.Z)
                    : "";
            }
        }

        /// <summary>
        /// A non-null ResultPositionPoint implies ResultCoordinate exists, so reading Label here
        /// cannot hit a null coordinate.
        /// </summary>
        public string ResultLabel
            => ResultPositionPoint is not null ? $"\n{ResultCoordinate.Label}" : "";

        public ICommand CreateWaypointCommand { get; }
        public ICommand ExportCommand { get; }
        public ICommand StopCommand { get; }

        /// <summary>
        /// Both flags are false once the container has been collected. CanStop needs
        /// SamplingIsComplete to be exactly false.
        /// </summary>
        public bool CanStop => Container?.SamplingIsComplete is false;
        public bool CanExport => Container?.SamplingIsComplete ?? false;
        
        /// <summary>
        /// These counts read the container's IsUsed flags, which CalculateResult writes from the
        /// current selection.
        /// </summary>
        public int Used => Container?.positionalFixData.Count(o => o.IsUsed) ?? 0;
        
        public int Rejected => Container?.positionalFixData.Count(o => !o.IsUsed) ?? 0;

        public string UsedRejected => $"\nUsed\t{Used}\nRejected\t{Rejected}";

        public CoordinateViewModel ResultCoordinate { get; set; }

        /// <summary>
        /// Half of each 95% error range: an easting range of 0.8 gives 0.4. The result is NaN when
        /// Result is null.
        /// </summary>
        public EVector3D StdDev =>
            Result != null
                ? new EVector3D(
                    Result.statistics.Easting95ErrRange_m * 0.5,
                    Result.statistics.Northing95ErrRange_m * 0.5,
                    Result.statistics.Depth95ErrRange_m *0.5)
                : EVector3D.NaN;
        /// <summary>
        /// Both are written by NormalizeCoordinates in canvas units, for drawing.
        /// </summary>
        public EVector3D StdDevAdjusted { get; set; }
        public EVector3D ResultAdjusted { get; set; }

        public PositionFixManager PositionFixManager => _positionFixManager.TryGetTarget(out var result) ? result : null;

        private PositionalFixDataContainer Container => _container.TryGetTarget(out var result) ? result : null;

        public ScalingFactors ScalingFactors { get; set; }

        /// <summary>
        /// The origin is the centre of the visible extent before the pan offset. Setting it
        /// recomputes the extent and scales.
        /// </summary>
        public double OrigX
        {
            get => _origX;
            set => SetField(ref _origX, value, nameof(OrigX), SetScalingFactors);
        }

        public double OrigY
        {
            get => _origY;
            set => SetField(ref _origY, value, nameof(OrigY), SetScalingFactors);
        }

        #endregion

        #region Methods

        public void TriggerRedraw()
        {
            ShouldRedraw = !ShouldRedraw;
        }

        /// <summary>
        /// X and Y are multiplied by Zoom and Z is left as is. For example, X=0.4 with Zoom 3 gives
        /// 1.2. Returns a zero vector if StdDev is null.
        /// </summary>
        public EVector3D GetAdjustedStDev()
        {
            var stDev = StdDev;
            return stDev is null
                ? new EVector3D(0, 0, 0)
                : new EVector3D(stDev.X * ScalingFactors.Zoom, stDev.Y * ScalingFactors.Zoom, stDev.Z);
        }

        /// <summary>
        /// Raised before the CanStop/CanExport notifications, so bindings re-read those flags after
        /// the handlers have run.
        /// </summary>
        public event EventHandler OnStopped;

        private void StopFix()
        {
            OnStopped?.Invoke(this, EventArgs.Empty);
            NotifyOnStopped();
        }

        /// <summary>
        /// Only raises notifications. The values themselves come from the container's
        /// SamplingIsComplete.
        /// </summary>
        public void NotifyOnStopped()
        {
            OnPropertyChanged(nameof(CanStop));
            OnPropertyChanged(nameof(CanExport));
        }

        /// <summary>
        /// Returns silently when there is no container, no result or no path.
        /// GenerateExportFilePath yields an empty path when no export directory is set. A failed
        /// write also returns without the ready message.
        /// </summary>
        public void ExportCalibrationReport(string filePath, bool showFileReady)
        {
            if (Container is null || Result is null || string.IsNullOrEmpty(filePath))
            {
                return;
            }
            var report = Result.GetCalibrationReport(Container, GetGeodesyString());
            try
            {
                File.WriteAllText(filePath, report);
            }
            catch (Exception)
            {
                return;
            }

            if (showFileReady)
            {
                EUtil.showFileReadyMessage(filePath, "Position fix export", true, true);
            }
        }

        /// <summary>
        /// Creates the export directory if it is missing. The sortable "s" timestamp contains
        /// colons, which Windows file names cannot hold, so they are stripped. Two exports within
        /// the same second produce the same name.
        /// </summary>
        private string GenerateExportFilePath()
        {
            var directory = GlobalSingleton.DataModel.ExportPath;
            if (string.IsNullOrEmpty(directory))
            {
                return string.Empty;
            }

            Directory.CreateDirectory(directory);
            var filename = $"Calibration Report {DateTime.Now:s}.npc".Replace(":", "");
            return Path.Combine(directory, filename);
        }

        public static string GetGeodesyString()
        {
            return GlobalSingleton.DataModel.GetGeodesy().ProjectionToParameterString();
        }

        /// <summary>
        /// The new coordinate copies the sample's IsUsed, so the full recalculation that follows
        /// keeps that flag when it writes selections back.
        /// </summary>
        public void AddCoordinates(PositionalFixData d)
        {
            var coordinateViewModel = new CoordinateViewModel()
            {
                Position = d.position_m, IsSelected = d.IsUsed
            };
            Coordinates.Add(coordinateViewModel);
            AdjustCoordinates();
            UpdateCoordinateAverages();
        }

        /// <summary>
        /// Ignored while left Ctrl is held. Zoom goes 3 → 2.7 → 2.43. Zooming in and then out gives
        /// 3 × 0.9 × 1.1 = 2.97, not exactly 3.
        /// </summary>
        public void ZoomIn()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                return;
            }

            ScalingFactors.Zoom *= ZoomInFactor;
            SetScalingFactors();
        }

        public void ZoomOut()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                return;
            }

            ScalingFactors.Zoom *= ZoomOutFactor;
            SetScalingFactors();
        }

        /// <summary>
        /// Recalculates first so the waypoint reflects the current selection, then names it from
        /// the container label. The report is exported without a popup and its path is registered
        /// as an external reference under the waypoint name. Finally the references panel is docked
        /// right at 20% width, falling back to the open form named "MapForm" when the map view's
        /// parent is not a dock form.
        /// </summary>
        public void CreateWaypoint()
        {
            CalculateResult();
            var technique = Result._technique;
            var newWayPoint = new Waypoint(Result.GetPosition(technique), null);
            string label = Container.GetLabel();
            newWayPoint.Name = label;
            var waypointforms = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
            waypointforms?.AddWayPoint(newWayPoint);
            var camera = GlobalSingleton.glp?.Camera;
            if (camera != null)
            {
                newWayPoint.doMoveTo(camera);
                newWayPoint.Select(newWayPoint);
            }
            var filePath = GenerateExportFilePath();
            ExportCalibrationReport(filePath, false);
            ExternalReferences.getInstance(newWayPoint)?.addReference(newWayPoint.Name ?? "", filePath);
            var eDockForm = GlobalSingleton.currentMapView.ParentForm as EDockForm;
            var panel = eDockForm?.DockPanel;
            if (eDockForm == null || panel == null)
            {
                panel = (System.Windows.Forms.Application.OpenForms["MapForm"] as EDockForm)?.DockPanel;
            }
            GlobalSingleton.MF._ExternalReferencesView.Show(panel, DockState.DockRight);
            GlobalSingleton.MF._ExternalReferencesView.DockPanel.DockRightPortion = 0.2;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The command parameter is the click position in canvas units, and other parameter types
        /// are ignored. Mouse mode toggles one sample, while Circle mode replaces the whole
        /// selection.
        /// </summary>
        private void OnMouseDown(object p)
        {
            if (p is not Point point)
            {
                return;
            }

            if (SelectionTechnique == SelectionTechniques.Mouse)
            {
                ToggleCoordinateSelection(point);
            }
            

            if (SelectionTechnique == SelectionTechniques.Circle)
            {
                SelectCoordinatesInCircle(point);
            }
        }

        private void OnMouseUp(object p)
        {
            if (p is not Point point)
            {
                return;
            }
        }
        #endregion

        #region Transformation
        /// <summary>
        /// Does nothing, including no recalculation, when there are no samples. The result is
        /// recalculated before normalizing so that ResultAdjusted is transformed from the current
        /// fix position. The copies made here are then overwritten by NormalizeCoordinates.
        /// </summary>
        public void AdjustCoordinates()
        {
            if (Coordinates.Count == 0)
            {
                return;
            }
            
            CalculateResult();
            foreach (var coordinate in Coordinates)
            {
                var x = coordinate.Position.X;
                var y = coordinate.Position.Y;
                var z = coordinate.Position.Z;
                coordinate.AdjustedCoordinate = new EVector3D(x, y, z);
            }
            NormalizeCoordinates();
        }
        #endregion

        #region Calculations
        /// <summary>
        /// Each sample's IsUsed comes from the first coordinate with equal X/Y, so duplicate
        /// positions share one selection and unmatched samples become unused. A new fix is computed
        /// only when at least one sample is used; otherwise the previous Result and its position
        /// remain.
        /// </summary>
        private void CalculateResult()
        {
            if (Container?.positionalFixData == null)
            {
                return;
            }
            foreach (var t in Container.positionalFixData)
            {
                var isSelected = Coordinates.FirstOrDefault(o => o.Position.equalxy(t.position_m))?.IsSelected == true;
                t.IsUsed = isSelected;
            }

            if (Container.positionalFixData.Any(o => o.IsUsed))
            {
                Result = PositionFixManager.PositionFixCalculator.CalculatePositionFix(Container, PositionalFixTechnique);
                Result.Technique = PositionalFixTechnique;
                OnPropertyChanged(nameof(PositionalFixTechnique));
            }
            ResultPositionPoint = Result?.GetPosition(PositionalFixTechnique);
            OnPropertyChanged(nameof(StdDevLabel));
            OnPropertyChanged(nameof(ResultCoordinate));
            OnPropertyChanged(nameof(ResultPositionPoint));
            OnPropertyChanged(nameof(StdDev));
            OnPropertyChanged(nameof(ResultLabel));
            OnPropertyChanged(nameof(UsedRejected));
            PositionFixManager.NotifyListeners(PositionFixUpdateType.PositionFixUpdated, _posFixId);
        }

        /// <summary>
        /// X/Y are mapped to canvas space while Z keeps the model value. Both Result and
        /// Coordinates are announced as changed, and a redraw is forced.
        /// </summary>
        private void NormalizeCoordinates()
        {
            if (Coordinates.Count == 0)
            {
                return;
            }
            foreach (var coordinate in Coordinates)
            {
                coordinate.AdjustedCoordinate =
                    _coordinateTransformer.Transform(coordinate.Position);

                var x = coordinate.AdjustedCoordinate.X;
                var y = coordinate.AdjustedCoordinate.Y;

                coordinate.AdjustedCoordinate = new EVector3D(x, y, coordinate.Position.Z);
            }

            StdDevAdjusted = GetAdjustedStDev();
            ResultAdjusted = _coordinateTransformer.Transform(ResultPositionPoint);
            OnPropertyChanged(nameof(Result));
            OnPropertyChanged(nameof(Coordinates));
            TriggerRedraw();
        }
        
        /// <summary>
        /// Only the first coordinate within 5 canvas units is toggled. For example, a click at
        /// (100,100) toggles a point at (103,104), since √(9+16)=5. The toggle then triggers a full
        /// recalculation.
        /// </summary>
        public void ToggleCoordinateSelection(Point cp)
        {
            if (Coordinates.Count == 0)
            {
                return;
            }
            const double selectionRadius = 5.0;
            foreach (var coordinate in Coordinates)
            {
                var adjCoordinate = coordinate.AdjustedCoordinate;
                var dx = adjCoordinate.X - cp.X;
                var dy = adjCoordinate.Y - cp.Y;
                var distance = Math.Sqrt(dx * dx + dy * dy);

                if (distance <= selectionRadius)
                {
                    coordinate.IsSelected = !coordinate.IsSelected;
                    AdjustCoordinates();
                    return;
                }
            }
        }

        public Point ModelToCanvas(EVector3D modelPoint)
        {
            var canvasPoint = _coordinateTransformer.ModelToCanvas(modelPoint);
            return new Point(canvasPoint.X, canvasPoint.Y);
        }
        
        public void SelectCoordinatesInCircle(Point cp)
        {
            // Canvas X grows east from EMin and canvas Y grows downward from NMax. With
            // EMin=998.5, ScaleX=0.006 and a click at x=250, the east centre is 1000.0.
            var eastCenter = ScalingFactors.EMin + cp.X * ScalingFactors.ScaleX;
            var northCenter = ScalingFactors.NMax - cp.Y * ScalingFactors.ScaleY;
            var mouseCenterPoint = new Point(eastCenter, northCenter);
            // Semi-axes are converted to model units, so a radius of 40 with ScaleX 0.006 gives
            // a=0.24. On a non-square canvas the circle becomes an ellipse.
            var a = MouseEllipseRadius * ScalingFactors.ScaleX;
            var b = MouseEllipseRadius * ScalingFactors.ScaleY;

            foreach (var coordinate in Coordinates)
            {
                var dx = (coordinate.Position.X - mouseCenterPoint.X) / a;
                var dy = (coordinate.Position.Y - mouseCenterPoint.Y) / b;
                var d = Math.Pow(dx, 2) + Math.Pow(dy, 2);
                // Every coordinate is reassigned, so samples outside the ellipse (d > 1) lose
                // their selection.
                coordinate.IsSelected = d <= 1;
            }

            AdjustCoordinates();
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void IncreaseMouseEllipseRadius()
        {
            MouseEllipseRadius += EllipseRadiusStep;
            ConstrainEllipseWhenOutOfBounds();
        }

        /// <summary>
        /// Keeps the radius within 40..250, so stepping up from 250 stays at 250.
        /// </summary>
        private void ConstrainEllipseWhenOutOfBounds()
        {
            if (MouseEllipseRadius < MinEllipseRadius)
            {
                MouseEllipseRadius = MinEllipseRadius;
            }

            if (MouseEllipseRadius > MaxEllipseRadius)
            {
                MouseEllipseRadius = MaxEllipseRadius;
            }
        }
        public void DecreaseMouseEllipseRadius()
        {
            MouseEllipseRadius -= EllipseRadiusStep;
            ConstrainEllipseWhenOutOfBounds();
        }

        /// <summary>
        /// The extent is a Zoom-wide square centred on the origin minus the pan offset, and the
        /// scales are model units per canvas unit. For example, OrigX=1000, OffsetX=0 and Zoom=3
        /// give EMin 998.5 and EMax 1001.5, and with Width 500 ScaleX is 0.006.
        /// </summary>
        public void SetScalingFactors()
        {
            ScalingFactors.EMin = OrigX - ScalingFactors.OffsetX - ScalingFactors.Zoom * 0.5;
            ScalingFactors.EMax = OrigX - ScalingFactors.OffsetX + ScalingFactors.Zoom * 0.5;
            ScalingFactors.NMin = OrigY - ScalingFactors.OffsetY - ScalingFactors.Zoom * 0.5;
            ScalingFactors.NMax = OrigY - ScalingFactors.OffsetY + ScalingFactors.Zoom * 0.5;
            ScalingFactors.ScaleX = (ScalingFactors.EMax - ScalingFactors.EMin) / Width;
            ScalingFactors.ScaleY = (ScalingFactors.NMax - ScalingFactors.NMin) / Height;
            AdjustCoordinates();
        }

        /// <summary>
        /// Pan deltas are in canvas units and are converted to model units. Because the offset is
        /// subtracted from the origin, dragging right lowers EMin and the points follow the drag; Y
        /// is subtracted since canvas Y points down.
        /// </summary>
        public void PanGrid(double deltaX, double deltaY)
        {
            ScalingFactors.OffsetX += deltaX * ScalingFactors.ScaleX;
            ScalingFactors.OffsetY -= deltaY * ScalingFactors.ScaleY;
            SetScalingFactors();
        }

        #endregion

        /// <summary>
        /// Chooses how a click changes the selection: toggle one point, or select everything inside
        /// the circle.
        /// </summary>
        public enum SelectionTechniques
        {
            [FriendlyName("Mouse")]
            Mouse,
            [FriendlyName("Circle")]
            Circle,
        }
    }

    /// <summary>
    /// Mutable extent, pan offset, zoom span and per-axis scale. It is shared by the view model and
    /// the CoordinateTransformer and updated in place.
    /// </summary>
    public class ScalingFactors
    {
        public double EMin { get; set; }
        public double EMax { get; set; }
        public double NMin { get; set; }
        public double NMax { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Zoom { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }

        /// <summary>
        /// scaleX and scaleY are not used. Zoom starts at 3 model units and both scales start at 1
        /// until SetScalingFactors runs.
        /// </summary>
        public ScalingFactors(double scaleX, double scaleY, double offsetX, double offsetY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            Zoom = 3;
            ScaleX = 1;
            ScaleY = 1;
        }
    }
}
