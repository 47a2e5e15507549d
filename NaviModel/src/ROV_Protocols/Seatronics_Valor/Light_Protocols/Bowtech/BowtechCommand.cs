/*
 * Bowtech light command codes; ChangeDefaultLightLevel at 0x2A is listed last but lies between
 * 0x29 and 0x30.
 */
namespace NaviModel.ROV_Protocols.Seatronics_Valor.Light_Protocols.Bowtech
{
    public enum BowtechCommand
    {
        ChangeAddress = 0x27,
        ChangeLightLevel = 0x28,
        LightDescription = 0x29,
        ReadTemperature = 0x30,
        ReadMaxTemperature = 0x31,
        LightUpTime = 0x32,
        ReadVersion = 0x33,
        ReadDefaultLightLevel = 0x34,
        ReadLightLevel = 0x35,
        ReadLightSeries = 0x36,
        SmoothChangeLightLevel = 0x37,
        ReadSerialNumber = 0x38,
        ChangeDefaultLightLevel = 0x2A,

        /// <summary>
        /// Both of these values are wider than one byte, so neither can equal any command code
        /// above.
        /// </summary>
        Default = 0xBEEF,
        Incomplete = 0xDEAD
    }
}
