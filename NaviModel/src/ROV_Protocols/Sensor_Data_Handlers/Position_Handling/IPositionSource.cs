/*
 * Position reading as northing and easting, and also as an EMatrix, with its coordinate system and
 * instrument source.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    interface IPositionSource
    {
        EMatrix AsMatrix { get; }

        double Northing { get; }
        
        double Easting { get; }

        CoordinateSystem CoordinateSystem { get; }

        PositionInstrumentSource PositionInstrumentSource { get; }
    }
}
