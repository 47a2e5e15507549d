/// <summary>
/// All Versioning information is in this class.
/// This file has been auto-generated; do not edit.
/// </summary>
public static class _AlvetroVersionInfo
{
    /// <summary>
    /// The base version as text, format "Major.Minor.Patch".
    /// This is the version to be used for displaying in public (short) contexts.
    /// </summary>
    public const string BaseVersion = "4.13.0";

    /// <summary>
    /// The full version with build number as text, format "Major.Minor.Patch.Build".
    /// This should usually be shown only for detailed/technical info, e.g. hovering or About screen. 
    /// </summary>
    public const string FullVersion = "4.13.0.9905";

    /// <summary>The field Major of the version.</summary>
    private const string Major = "4";
    /// <summary>The field Minor of the version</summary>
    private const string Minor = "13";
    /// <summary>The field Patch of the version.</summary>
    private const string Patch = "0";
    /// <summary>The field Build of the version.</summary>
    private const string Build = "9905";


    /// <summary>
    /// Auto detailed description, which is a semicolon seperated list of ID's
    /// that identifies the exact source version.
    /// </summary>
    public const string Description = "commitHash=66ded1adac5c2a949d056acc143f41d4c42e8398;commitHashDateTime=2026-02-06 08:35:48 +0100;branchName=release/renrinix/renrinix-4.13;buildNumber=9905";
}
