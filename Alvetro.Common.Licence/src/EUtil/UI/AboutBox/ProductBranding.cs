namespace Alvetro.Common.Licence.EUtil.UI.AboutBox
{
	/// <summary>
	/// The Name of the brand under which the software is to be presented in this context.
	/// </summary>
	public enum ProductBranding
	{
		/// <summary>
		/// Not set - something went wrong!
		/// </summary>
		Uninitialized,
		/// <summary>
		/// Value 1. An unset value defaults to Uninitialized (0), not None.
		/// </summary>
		None,
		ScanFish,
		QuickStitch,
		Uca,
		Hydas
	}
}
