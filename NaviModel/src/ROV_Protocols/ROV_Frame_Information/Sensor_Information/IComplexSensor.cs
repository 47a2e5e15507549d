/*
 * Composite sensor built from BaseSensor parts, each paired with an InstrumentGeometry. Because
 * Sensors is a Dictionary keyed by BaseSensor, each part can appear only once; the getters return
 * all parts, parts of one type, calibratable parts or dirty parts.
 */
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface IComplexSensor: ISensorIdentification, ISetCalibrationParameters
    {
        Dictionary<BaseSensor, InstrumentGeometry> Sensors { get; }
        void AddSensor(BaseSensor sensor, InstrumentGeometry geometry);
        IList<BaseSensor> GetSensors();
        IList<T> GetSensorsOfType<T>() where T : BaseSensor;
        IList<ICalibratableSensor> GetCalibratableSensors();
        IList<ICalibratableSensor> GetDirtySensors();
    }

}
