using System;
using System.Collections.Generic;
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    /// <summary>
    /// The questions of "Create Interpolated Along Line...": the surface to start from, the line
    /// the smoothing follows, the kernel in cells across (width) and along (height) the line, and
    /// the name of the new surface.
    /// </summary>
    public class CreateMapAlongLineSettings : AutoForm.Host
    {
        private readonly List<string> _names;
        private int _source;
        private string _target;

        public ENMSelectable line;
        public int kernelw = 3;
        public int kernelh = 15;

        /// <param name="selected">the surface selected at first (-1: the first one)</param>
        public CreateMapAlongLineSettings(int selected, List<string> names)
        {
            _names = names;
            _source = Math.Max(0, selected);
            _target = (names.Count > 0 ? names[_source] : "Surface") + " Along Line";
        }

        public int getSource() => _source;

        /// <summary>The new surface's map file name (surfaces are the database's ".map" files).</summary>
        public string getTarget() => _target + ".map";

        public void ExposeGui(Handler v)
        {
            v.Combo("Source surface", ref _source, _names);
            v.StringButtonsReadOnly("Line", new[] { "..." }, () => ObjectSelector.getLabel(line), i => ObjectSelector.selectLine(ref line));
            v.Int("Kernel across line", ref kernelw, "cells", 1, kernelw > 0 ? null : "Value must be > 0");
            v.Int("Kernel along line", ref kernelh, "cells", 1, kernelh > 0 ? null : "Value must be > 0");
            v.String("New surface", ref _target, string.IsNullOrWhiteSpace(_target) ? "Give the new surface a name" : null);
        }
    }
}
