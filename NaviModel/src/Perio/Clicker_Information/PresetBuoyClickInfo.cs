/*
 * An unchanging set of starting values for placing buoys by clicking: name, MMSI text, type
 * choice, power index and buoy type, all set once in the constructor.
 */
using NaviModel.Perio.Buoy_Information;

namespace NaviModel.Perio.Clicker_Information
{
    class PresetBuoyClickInfo
    {
        public string BuoyName { get; }
        public string MMSI { get; }
        public int TypeChoice { get; }
        public int PowerIndex { get; }

        public BuoyType BuoyType { get; }

        public PresetBuoyClickInfo(string buoyName, string mmsi, int typeChoice, int powerIndex, BuoyType buoyType)
        {
            BuoyName = buoyName;
            MMSI = mmsi;
            TypeChoice = typeChoice;
            PowerIndex = powerIndex;
            BuoyType = buoyType;
        }

    }
}
