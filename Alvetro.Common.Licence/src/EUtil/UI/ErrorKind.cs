namespace Alvetro.Common.Licence.EUtil.UI
{
	/// <summary>
	/// The type of the error from the viewpoint of the UI. Not to be confused with <see cref="EError"/> which is remote-only and related to server logic instead of network errors.
	/// </summary>
	public enum ErrorKind
	{
        /// <summary>
        /// crash!
        /// </summary>
		Crash = 0,
        /// <summary>
        /// possibly survivable error
        /// </summary>
		Assert = 1,
		/// <summary>
		/// Values are assigned explicitly, so reordering these members leaves each number
		/// unchanged.
		/// </summary>
		Exit = 2
	}
}
