/*
 * Pairs the buoy count a licence permits with its licence type.
 */
namespace NaviModel.Perio
{
	public class PerioLicense
	{
		public int BuoysAllowed;
		public LicenseType Type;

		public PerioLicense(int buoysAllowed, LicenseType type)
		{
			BuoysAllowed = buoysAllowed;
			Type = type;
		}
	}
}
