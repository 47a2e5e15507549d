using System;
using System.Collections.Generic;
using CaltaTec;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>What plane cleaning changed, kept to be put back when it ends: the view's raw-point flag and the survey's opacity.</summary>
        private class PreCleanSettings
        {
            public EStaticParameters sp;
            public bool drawRawPoints;
            public double opacity;
        }

        /// <summary>
        /// The questions of the interpolate and smooth commands: the surface to start from, the
        /// reach in cells, the name of the new surface and an optional boundary.
        /// </summary>
        private class FillSettings : AutoForm.Host
        {
            private readonly int _cellSize;
            private readonly List<string> _names;
            private int _source;
            private int _cells = 5;
            private string _target;

            /// <summary>The area to work in; none = the area the source surface covers.</summary>
            public NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();

            /// <param name="cellSize">the survey's cell size (cm), shown with the reach</param>
            /// <param name="selected">the surface selected at first (-1: the first one)</param>
            /// <param name="smooth">smoothing instead of filling gaps (only the default name differs)</param>
            public FillSettings(int cellSize, int selected, List<string> names, bool smooth = false)
            {
                _cellSize = cellSize;
                _names = names;
                _source = Math.Max(0, selected);
                _target = (names.Count > 0 ? names[_source] : "Surface") + (smooth ? " Smoothed" : " Interpolated");
            }

            public int getCells() => _cells;

            public int getSource() => _source;

            /// <summary>The new surface's map file name (surfaces are the database's ".map" files).</summary>
            public string getTarget() => _target + ".map";

            public void ExposeGui(Handler v)
            {
                v.Combo("Source surface", ref _source, _names);
                v.Int("Reach (cells)", ref _cells, "", 1, _cells < 1 ? "At least one cell" : null);
                v.String("Reach", (_cells * _cellSize / 100.0).ToString("F2") + " m");
                v.String("New surface", ref _target, string.IsNullOrWhiteSpace(_target) ? "Give the new surface a name" : null);
                v.StringButtonsReadOnly("Boundary", new[] { "..." }, () => boundary.Target?.GetLabel() ?? "<NONE>", i =>
                {
                    ENMSelectable b = GlobalSingleton.DataModel.getBoundaryFromUser();
                    if (b != null)
                        boundary.Target = b;
                });
            }
        }

        /// <summary>The depth intervals the points are exported in, one file each: from min to max depth in steps.</summary>
        private class ExportIntervalSettings : AutoForm.Host
        {
            private double _min_m = 0;
            private double _max_m = 100;
            private double _step_m = 10;

            /// <summary>(min, max) depth of each interval, in metres; the last one ends at the max depth.</summary>
            public IEnumerable<Tuple<double, double>> GetFileMinMaxValues()
            {
                for (double d = _min_m; d < _max_m; d += _step_m)
                    yield return Tuple.Create(d, Math.Min(d + _step_m, _max_m));
            }

            public void ExposeGui(Handler v)
            {
                v.Double("Min depth", ref _min_m, "m");
                v.Double("Max depth", ref _max_m, "m", 1, _max_m <= _min_m ? "Must be larger than min depth" : null);
                v.Double("Interval", ref _step_m, "m", 1, _step_m <= 0 ? "Must be positive" : null);
            }
        }
    }
}
