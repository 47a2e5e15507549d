/*
 * Places buoys by clicking on the map. Each click converts the picked point to longitude and
 * latitude and adds a buoy with the current settings to one group through the manager. It then
 * clones the settings and increments the MMSI and the trailing number of the name for the next
 * click. The settings start from the presets, with "_1" added to the name.
 */
using Alvetro.Common.MGeometry;
using NaviModel.Perio.Buoy_Information;
using System;

namespace NaviModel.Perio.Clicker_Information
{
    class PerioClickTool : PointPickingTool
    {
        private readonly PerioManager manager;
        private readonly Guid groupId;
        private BuoySettings settings;

        public PerioClickTool(Guid groupId, PresetBuoyClickInfo presets, BuoyType buoyType, PerioManager manager)
        {
            this.groupId = groupId;
            this.manager = manager;
            this.settings = BuoySettings.GetPresetClickerSettings(presets);
            // The suffix numbers the first buoy and gives IncrementBuoyName a digit run to count
            // up, for example "Buoy" becomes "Buoy_1" and then "Buoy_2".
            settings.BuoyName += "_1";
        }

        private void IncrementSettings()
        {
            IncrementMMSI();
            IncrementBuoyName();
        }

        private void IncrementMMSI()
        {
            // The MMSI must parse as an int, or Int32.Parse throws. Leading zeros are lost, so
            // "0123" becomes "124".
            int mmsi = Int32.Parse(settings.MMSI);
            mmsi++;
            settings.MMSI = mmsi.ToString();
        }

        private void IncrementBuoyName()
        {
            // name2 marks the last digit of the rightmost digit run and name1 marks its first
            // digit; both stay -1 when the name has no digits.
            bool foundFirstDigit = false;
            int name1 = -1; //index
            int name2 = -1; //index
            string buoyName = settings.BuoyName;
            //searches the start from right and counts numbers to the left and then increments.
            for (int i = buoyName.Length - 1; i >= 0; i--)
            {
                char currentChar = buoyName[i];

                if (!foundFirstDigit)
                {
                    if (char.IsDigit(currentChar))
                    {
                        name2 = i;
                        foundFirstDigit = true;
                    }
                }
                else if (!char.IsDigit(currentChar))
                {
                    name1 = i + 1;
                    break;
                }
            }

            // The digit run reaches the start of the name, so it starts at 0; for example, "42"
            // becomes "43".
            if (foundFirstDigit && name1 == -1)
            {
                name1 = 0;
            }

            if (name1 == -1 && name2 == -1)
            {
                return; //Only words, no digits at all
            }

            //found first digit
            string prefix = buoyName.Substring(0, name1);
            // Text after the last digit run is dropped and leading zeros are lost. For example,
            // "A1x" becomes "A2" and "B007" becomes "B8". A run too long for an int makes Parse
            // throw.
            int number = Int32.Parse(buoyName.Substring(name1, name2 - name1 + 1));
            number++;

            string newBuoyName = prefix + number.ToString();
            settings.BuoyName = newBuoyName;
        }

        public override void execute(EVector3D p)
        {
            EVector3D pointInMeters = p * 0.01; // convert from centimeters to meters

            // The result carries longitude in x and latitude in y.
            EVector3D lonLatHProjected = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pointInMeters);
            settings.Latitude = lonLatHProjected.y;
            settings.Longitude = lonLatHProjected.x;

            manager.AddBuoy(groupId, settings);
            // The clone comes after the add, so the manager keeps the object it was given while
            // the tool changes only its own copy.
            settings = settings.Clone();

            IncrementSettings();
        }
    }
}
