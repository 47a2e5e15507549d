/*
 * Stores three rotation rates X, Y and Z and the instrument they came from. From outside the
 * values are read-only. The nested RateSourceSetter changes them through the private setters once
 * SetSource has bound it to a RateSource instance. Before binding, every Set call returns without
 * touching anything, so callers such as RateHandler bind first and write afterwards.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling
{
    internal class RateSource : IRateSource
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public RateInstrumentSource RateInstrumentSource { get; private set; }

        /// <summary>
        /// With no arguments all three rates start at zero and the instrument at Other.
        /// </summary>
        public RateSource(double initialX = 0, double initialY = 0, double initialZ = 0, RateInstrumentSource rateInstrumentSource = RateInstrumentSource.Other)
        {
            X = initialX;
            Y = initialY;
            Z = initialZ;
            RateInstrumentSource = rateInstrumentSource;
        }

        internal class RateSourceSetter : IRateSourceSetter
        {
            private RateSource? rateSource;
            public bool HasSource => rateSource != null;

            public void SetInstrumentSource(RateInstrumentSource rateInstrumentSource)
            {
                if (!HasSource)
                    return;
                
                rateSource!.RateInstrumentSource = rateInstrumentSource;
            }

            /// <summary>
            /// Any implementation other than RateSource is ignored and the existing binding is
            /// kept, while a new RateSource replaces it.
            /// </summary>
            public void SetSource(IRateSource rateSource)
            {
                if (rateSource is not RateSource src)
                    return;

                this.rateSource = src;
            }

            public void SetX(double x)
            {
                if (!HasSource)
                    return;
                
                rateSource!.X = x;
            }

            public void SetY(double y)
            {
                if (!HasSource)
                    return;
                
                rateSource!.Y = y;
            }

            public void SetZ(double z)
            {
                if (!HasSource)
                    return;
                
                rateSource!.Z = z;
            }
        }
    }


}
