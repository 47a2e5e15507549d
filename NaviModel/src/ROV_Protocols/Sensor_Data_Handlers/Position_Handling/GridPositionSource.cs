/*
 * Holds a position as northing and easting in a projected coordinate system, together with the
 * instrument that produced it. From outside, the properties are read-only. Values change only
 * through the nested GridPositionSourceSetter, which can reach the private setters because it is a
 * nested type. A setter must first be bound with SetSource, and until then every Set call returns
 * without effect.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    /// <summary>
    /// A concrete implementation of IPositionSource, representing 
    /// a position in a grid coordinate system
    /// </summary>
    internal class GridPositionSource : IPositionSource
    {
        /// <summary>
        /// Builds a new 3x1 column on every read, with northing first, easting second and zero as
        /// the third component.
        /// </summary>
        public EMatrix AsMatrix => new EMatrix(3, 1) { Northing, Easting, 0 };
        public double Northing { get; private set; }
        public double Easting { get; private set; }
        public CoordinateSystem CoordinateSystem => CoordinateSystem.Projected;
        public PositionInstrumentSource PositionInstrumentSource { get; private set; }

        /// <summary>
        /// initialX becomes Northing and initialY becomes Easting, and the instrument defaults to
        /// Other.
        /// </summary>
        public GridPositionSource(double initialX = 0, double initialY = 0, PositionInstrumentSource instrumentSource = PositionInstrumentSource.Other)
        {
            Northing = initialX;
            Easting = initialY;
            PositionInstrumentSource = instrumentSource;
        }

        public override string ToString()
        {
            return $"{Northing},{Easting}";
        }

        internal class GridPositionSourceSetter : IPositionSourceSetter
        {
            private GridPositionSource? positionSource;

            public bool HasSource => positionSource != null;

            public void SetX(double x)
            {
                if (!HasSource)
                    return;

                positionSource!.Northing = x;
            }

            public void SetY(double y)
            {
                if (!HasSource)
                    return;

                positionSource!.Easting = y;
            }

            public void SetInstrumentSource(PositionInstrumentSource instrumentSource)
            {
                if (!HasSource)
                    return;

                positionSource!.PositionInstrumentSource = instrumentSource;
            }

            /// <summary>
            /// Any source that is not a GridPositionSource is ignored and leaves the current
            /// binding unchanged, while another GridPositionSource rebinds the setter.
            /// </summary>
            public void SetSource(IPositionSource positionSource)
            {
                if (positionSource is not GridPositionSource src)
                    return;

                this.positionSource = src;
            }
        }
    }
}
