namespace Microsoft.Shell
{
	/// <summary>Windows message codes, as a window procedure receives them.</summary>
	public enum WM
	{
	}
}
