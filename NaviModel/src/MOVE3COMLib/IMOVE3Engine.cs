// MOVE3COMLib engine types (the adjustment engine's COM type library, a COM server that is not here).
// Merged from 015's MOVE3COMLib.cs (left out of the build: its two enums repeat MOVE3COMLib.Enums.cs), with
// what 015's EMOVE3 and the program's MOVE3 classes call. No engine stand-in: EMOVE3 reaches the engine
// only through COMFactory (CLSID activation), which finds no registered server here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MOVE3COMLib
{
    [Guid("4CA323CE-89A6-4488-AB8D-C56EF01D1E97")]
    [TypeIdentifier("611a5f70-611b-44a4-806a-0678e00939f0", "MOVE3COMLib.move3LicensingMethod")]
    public enum move3LicensingMethod
    {
        /// <summary>
        /// These values are fixed by the COM type library. The engine reports the active scheme
        /// through GetLicensing using these numbers.
        /// </summary>
        cLicensingMethodUndefined = 0,
        cLicensingMethodGrontmij = 1,
        cLicensingMethodESRI = 2,
        cLicensingMethodTopografie = 3,
        cLicensingMethodMOVE3 = 4,
        cLicensingMethodTechnosoft = 5,
        cLicensingMethodPenmap = 6,
        cLicensingMethodAlvetro = 7,
    }

    /// <summary>
    /// The engine. The licensing members carry the DispIds of 015's embedded copy; the rest are the
    /// members the program's MOVE3 classes call (Move3Project, Move3Config, NmMove3Project).
    /// </summary>
    public interface IMOVE3Engine
    {
        // Licensing
        [DispId(10)]
        move3LicensingMethod SetLicensing { set; }

        [DispId(12)]
        move3LicensingMethod GetLicensing { get; }

        // Alvetro licensing
        [DispId(14)]
        System.Guid SetKey { set; }

        IAdjustmentDataContainer AdjustmentDataContainer { get; }
        IMOVE3Config MOVE3Config { get; }
        void CreateProject(string projectFolderPath, object progressBar);
        void Adjust(IMOVE3ProgressBar progressBar);
        void Design(IMOVE3ProgressBar progressBar);
        void VerifyInput(IMOVE3ProgressBar progressBar);
        void PreAnalyses(IMOVE3ProgressBar progressBar);
        void LoopDetection(IMOVE3ProgressBar progressBar);
        void GeoidInterpolation(IMOVE3ProgressBar progressBar);
        void ProvisionalCoordinates(IMOVE3ProgressBar progressBar);
        void Report(string fileName);
        void ErrorReport(string fileName);
    }

    /// <summary>The engine's class interface, which EMOVE3 creates through COMFactory.</summary>
    public interface MOVE3Engine : IMOVE3Engine
    {
    }

    /// <summary>Creates the engine's points and observations (EMOVE3.CreateSurveyPoint/-Observation).</summary>
    public interface SurveyDataObjectFactory
    {
        ISurveyPoint CreateSurveyPoint(move3PointType pointType);
        ISurveyObservation CreateSurveyObservation(move3ObservationType observationType);
    }
}
