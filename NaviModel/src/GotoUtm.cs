/*
 * Handles the log-window utm command, switching the data model's geodesy to a WGS 84 UTM zone.
 * fire parses the arguments and either steps from the current zone, jumps to a given zone and
 * hemisphere, or picks the zone containing the current target; s_onUtm prints usage when nothing
 * matches. Every switch goes through gotoUtmZone, which validates the input, remembers the
 * hemisphere in Recent and installs the new geodesy.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using CaltaTec;
using static NaviModel.GlobalSingleton;

namespace NaviModel
{
    class GotoUtm
    {
        public static void s_onUtm(ENMSelectable.logWindowParams param)
        {
            if (!fire(param))
            {
                LogError("Unknown utm command. Commands are 'utm -', 'utm +', 'utm <zone>', 'utm <zone> <n/s>'.");
            }
        }

        static bool fire(ENMSelectable.logWindowParams param)
        {
            if (param.Length == 1)
            {
                if (param[0] == "-")
                {
                    stepUtm(-1);
                    return true;
                }
                if (param[0] == "+")
                {
                    stepUtm(1);
                    return true;
                }
                // A lone number keeps the last used hemisphere, or "n" if none was stored; "-5"
                // parses here and is then rejected by the zone range check.
                if (int.TryParse(param[0], out int zone))
                {
                    string hem = Recent.getString("UtmHemisphere", "n");
                    gotoUtmZone(zone, hem);
                    return true;
                }
                // The target is converted to longitude and latitude before the switch and back
                // afterwards with the new geodesy, so the camera stays on the same place in the
                // new coordinates; latitude 0 counts as north.
                if ("here" == param[0].ToLower())
                {
                    EVector3D target = GlobalSingleton.getTargetENZ_m();
                    EVector3D glonlat = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(target);
                    int hereZone = LocalGeometry.suggestUTM_Zone(glonlat.x);
                    string hem = glonlat.y >= 0 ? "n" : "s";
                    gotoUtmZone(hereZone, hem);
                    GlobalSingleton.setCameraTarget(GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(glonlat) * 100);
                    return true;
                }
            }
            else if (param.Length == 2)
            {
                if (int.TryParse(param[0], out int zone))
                {
                    gotoUtmZone(zone, param[1]);
                    return true;
                }
            }
            return false;
        }

        private static void gotoUtmZone(int zone, string hemisphere)
        {
            // Lowercasing lets stepUtm pass "N" or "S"; zone 32 with "S" builds the name "WGS 84
            // UTM 32s".
            hemisphere = hemisphere.ToLower();
            if (!validate(zone, hemisphere))
            {
                return;
            }
            // The hemisphere is stored only after validation, so a rejected command leaves the
            // remembered one unchanged.
            Recent.setString("UtmHemisphere", hemisphere);
            GeodesyCalculator gc = Geodesy.create("WGS 84 UTM " + zone + hemisphere);
            GlobalSingleton.DataModel.setGeodesy(new SimpleGeodesy(gc.getReferenceSystem()));
        }

        private static bool validate(int zone, string hemisphere)
        {
            if (!zonegood(zone)) { return false; }
            if (!hemispheregood(hemisphere)) { return false; }
            return true;
        }

        private static bool zonegood(int zone)
        {
            if (zone < 1 || zone > 60)
            {
                LogError("Cannot go to utm, zone needs to be in the range [1..60]");
                return false;
            }

            return true;
        }

        private static bool hemispheregood(string h)
        {
            if (h != "n" && h != "s")
            {
                LogError("Cannot go to utm, hemisphere has to be n or s.");
                return false;
            }

            return true;
        }

        private static void stepUtm(int numZones)
        {
            AlvetroReferenceSystem ers = GlobalSingleton.DataModel.GetGeodesy().GetAlvetroReferenceSystem();
            if (ers.EpsgSystem == null)
            {
                LogError("Not currently in epsg utm.");
                return;
            }
            int id = ers.EpsgSystem.projection.ID;

            // Projection IDs 16001 to 16060 are treated as north zones 1 to 60, and 16101 to 16160
            // as south zones; any other ID is reported as not UTM.
            bool northutm = 16001 <= id && id <= 16060;
            bool southutm = 16101 <= id && id <= 16160;
            int firstutm = -1;
            string hemisphere_chars = "";
            if (northutm) { firstutm = 16000; hemisphere_chars = "N"; }
            if (southutm) { firstutm = 16100; hemisphere_chars = "S"; }
            if (firstutm == -1)
            {
                LogError("Not currently in epsg utm.");
                return;
            }
            // ID 16132 gives south zone 32, and stepping +1 gives 33; stepping past 60 or below 1
            // wraps to the other end, keeping the hemisphere.
            int zone = id - firstutm;

            zone += numZones;
            if (zone > 60)
            {
                zone = 1;
            }
            if (zone < 1)
            {
                zone = 60;
            }
            gotoUtmZone(zone, hemisphere_chars);
        }
    }
}
