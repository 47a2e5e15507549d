/*
 * Reports whether the MOVE3 licence is present by returning the MOVE3 flag from the dongle
 * permissions read for the application's startup folder.
 */
using System.Windows.Forms;
using MOVE3COMLib;

namespace Alvetro.GeodeticNetworks.MOVE3.MOVE3LicenseHandler
{
    public class EMOVE3LicenseHandler : IEMOVE3LicenseHandler
    {
        public bool HasValidAlvetroLicence()
        {
            var prop = Alvetro.AlvetroLock.GetDonglePermissionsForAllKeys(Application.StartupPath);

            return prop.MOVE3;
        }
    }

    public interface IEMOVE3LicenseHandler
    {
        bool HasValidAlvetroLicence();
    }
}
