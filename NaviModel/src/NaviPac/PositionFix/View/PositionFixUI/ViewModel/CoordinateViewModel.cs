using System;
using System.ComponentModel;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel
{
    /// <summary>
    /// One plotted fix sample: its model position (m), where it lands on the canvas (pixels), whether
    /// it is used in the fix, and its label.
    /// </summary>
    public class CoordinateViewModel : INotifyPropertyChanged
    {
        private EVector3D _position;
        private EVector3D _adjustedCoordinate;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public EVector3D Position
        {
            get => _position;
            set { _position = value; OnPropertyChanged(nameof(Position)); }
        }

        /// <summary>Canvas position (pixels) of Position, with the model depth as Z.</summary>
        public EVector3D AdjustedCoordinate
        {
            get => _adjustedCoordinate;
            set { _adjustedCoordinate = value; OnPropertyChanged(nameof(AdjustedCoordinate)); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public string Label => _position == null ? "" : $"E {_position.X:F3}\nN {_position.Y:F3}\nZ {_position.Z:F3}";

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Model (easting, northing) to canvas pixels for the fix plot, by the plot's ScalingFactors:
    /// x grows with easting from EMin, y grows downward from NMax (the inverse of SelectCoordinatesInCircle).
    /// </summary>
    public class CoordinateTransformer
    {
        private readonly Func<double> _origX;
        private readonly Func<double> _origY;
        private readonly Func<double> _width;
        private readonly Func<double> _height;
        private readonly ScalingFactors _scalingFactors;

        public CoordinateTransformer(Func<double> origX, Func<double> origY, Func<double> width, Func<double> height, ScalingFactors scalingFactors)
        {
            _origX = origX;
            _origY = origY;
            _width = width;
            _height = height;
            _scalingFactors = scalingFactors;
        }

        /// <summary>Canvas position of a model point (null stays null); Z is kept.</summary>
        public EVector3D Transform(EVector3D model)
        {
            if (model == null)
                return null;
            var canvas = ModelToCanvas(model);
            canvas.Z = model.Z;
            return canvas;
        }

        public EVector3D ModelToCanvas(EVector3D model)
        {
            double x = (model.X - _scalingFactors.EMin) / _scalingFactors.ScaleX;
            double y = (_scalingFactors.NMax - model.Y) / _scalingFactors.ScaleY;
            return new EVector3D(x, y, 0);
        }
    }
}
