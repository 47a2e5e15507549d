/*
 * Two self-checks run NaviScanVehicle.GetChecksumForNMEA on fixed NMEA sentences and return true
 * when the hex result matches.
 */
namespace NaviModel.Vehicles
{
    public class NMEAChecksumQuickTest
    {
        public static bool TestNMEAChecksum1()
        {
            return NaviScanVehicle.GetChecksumForNMEA("$GPGLL,5057.970,N,00146.110,E,142451,A") == "27";
        }

        public static bool TestNMEAChecksum2()
        {
            return NaviScanVehicle.GetChecksumForNMEA("$GPVTG,089.0,T,,,15.2,N,,") == "7F";
        }
    }
}
