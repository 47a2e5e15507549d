/*
 * Supplies surface values for export: a named surface with global bounds, a top-left origin in
 * metres, a no-data value and a scale factor, and a typed window of values on a grid that can be
 * rotated.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
    public interface IValueProvider
    {
        string SurfaceName { get; }

        EBoundingBox GlobalBoundingBox { get; }

        EVector2D TopLeftPosition_m { get; }

        double NoDataValue { get; }
        double ScaleFactor { get; }

        T[] GetValues<T>(EVector2D posTopLeft, uint sizeX, uint sizeY, double cellSizeX_m, double cellSizeY_m, double rotationDeg, out double scale) where T : IComparable<T>;
    }   
}
