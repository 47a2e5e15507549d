/*
 * Names the kinds of warning that source code checking can report; the members have no explicit
 * values, so they number from zero in declaration order.
 */
namespace NaviModel.SourceCodeChecking
{
    public enum WarningType {
        glIsEnabled,
        glIsList,
        GetExeDir,
        HardcodedUnit,
        ThemeIconsMismatch,
        ProjectDiffers,
        EqualResourceValue,
        PushPopLogic,
        OrderByLast,
        OrderByFirst,
        DebuggerBreak,
        NsiProgramMentioned,
        NsiKeySet,
        TimerLeak,
        ReflectionTypes,
        CopyToOutputDirectoryAlways,
        CultureInfo,
        DateTimeCultureInfo,
        SaveFileDialog,
        WrongPackageReference,
        AnyCPU,
        Unused3rdPartyLibrary,
        PossibleOutdatedSolutions,
        OpenTK,
        GetTempFile,
        PathGetTempFileName,
        CultureInfoMissing,
        UnidentifiableExceptionMessage,
        DrawingNotReferencedInResources,
        IconProblem,
        NsiMissingDll,
        ProjectStyle,
        UseOfSystemDiagnosticsProcessNotAllowed,
        LowerCaseOK,
        MasterCsv,
        Dllhell,
        NativeLibsRemove,
        ThemeEnum,
        ProgramTypeEnum,
        MissingPathQuotes,
        /// <summary>
        /// Adding new members after this one keeps the numeric values of existing members
        /// unchanged, while inserting earlier shifts every later value.
        /// </summary>
        Spelly
    }
}
