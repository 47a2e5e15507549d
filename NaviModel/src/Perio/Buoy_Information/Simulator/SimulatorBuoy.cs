/*
 * Copies a buoy's id, name, position and MMSI into a simulator-side form, holding MMSI as an
 * integer. Edit replaces everything except the id from a SimulatorBuoySettings snapshot, and
 * ToString produces one comma-separated record.
 */
using System;
using System.Globalization;

namespace NaviModel.Perio.Buoy_Information.Simulator
{
    internal class SimulatorBuoy
    {
        public string Name { get; private set; }
        public double Longitude { get; private set; }
        public double Latitude { get; private set; }
        public int MMSI { get; private set; }
        public Guid Id { get; }

        public SimulatorBuoy(IBuoy buoy)
        {
            Id = buoy.Id;
            // Int32.Parse throws if the MMSI text is not a whole number or exceeds the int range.
            MMSI = Int32.Parse(buoy.Settings.MMSI);
            Name = buoy.Settings.BuoyName;
            Latitude = buoy.Settings.Latitude;
            Longitude = buoy.Settings.Longitude;
        }

        public void Edit(SimulatorBuoySettings newSettings)
        {
            // Id is kept, so the simulator entry stays tied to the same buoy.
            MMSI = newSettings.MMSI;
            Name = newSettings.Name;
            Latitude = newSettings.Latitude;
            Longitude = newSettings.Longitude;
        }

        public override string ToString()
        {
            // Field order is MMSI, name, latitude, longitude, for example
            // 990006000,VIRTUAL_BUOY,59.1,10.5.
            return MMSI.ToString(CultureInfo.InvariantCulture) + "," + 
                   Name.ToString(CultureInfo.InvariantCulture) + "," +
                   Latitude.ToString(CultureInfo.InvariantCulture) + "," +
                   Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }

    internal class SimulatorBuoySettings
    {
        public string Name { get; }
        public double Longitude { get; }
        public double Latitude { get; }
        public int MMSI { get; }

        public SimulatorBuoySettings(BuoySettings settings)
        {
            // Parses MMSI the same way as SimulatorBuoy and fails the same way on non-numeric
            // text.
            MMSI = Int32.Parse(settings.MMSI);
            Name = settings.BuoyName;
            Latitude = settings.Latitude;
            Longitude = settings.Longitude;
        }
    }
}
