namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    /// <summary>
    /// A compass the calibration manager calibrates and whose calibration the parameter handlers
    /// store and reset, found by its Guid.
    /// </summary>
    interface ICalibratableMagnetometer : ICalibratable, ISensorIdentification
    {
    }
}
