/*
 * Owns one MOVE3 engine COM object for the lifetime of the wrapper and prepares it for use. The
 * constructor creates a COMFactory and uses it to create the engine. It then selects a licensing
 * method on the engine and reads it back, throwing EMOVE3Exception if the check fails, so a
 * constructed instance holds an engine that has accepted the requested method. Survey points and
 * observations are made through a short-lived SurveyDataObjectFactory COM object, which is
 * released straight after each call. Dispose releases the engine and drops the factory; nothing in
 * the class recreates them afterwards.
 */
using Alvetro.GeodeticNetworks.MOVE3.MOVE3LicenseHandler;
using MOVE3COMLib;
using System;
using System.Runtime.InteropServices;

namespace Alvetro.GeodeticNetworks.MOVE3
{
    /// <summary>
    /// Initializes the MOVE3 network and provides a wrapper to initializing operations necessary when using MOVE3 as a geodetic network modeller.
    /// </summary>
    public class EMOVE3 : IDisposable
    {
        #region Fields

        private string _move3ApiPath = string.Empty;

        private COMFactory _comFactory;

        private MOVE3COMLib.MOVE3Engine _move3Engine;

        /// <summary>
        /// Consulted only on the useAlvetroLicence path, before anything is set on the engine; a
        /// substitute implementation can be passed in through the constructor.
        /// </summary>
        private readonly IEMOVE3LicenseHandler licenseHandler;

        #endregion Fields

        #region Constructors

        public EMOVE3(IEMOVE3LicenseHandler licenseHandler, bool useAlvetroLicence = false)
        {
            this.licenseHandler = licenseHandler;
            try
            {
                // Must run first, because creating the engine on the next line dereferences
                // _comFactory, which is null until this call.
                InitializeComFactory();

                InitializeMove3EngineAndSetLicenseScheme(useAlvetroLicence);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void InitializeMove3EngineAndSetLicenseScheme(bool useAlvetroLicense = false)
        {
            _move3Engine = _comFactory.CreateComObject<MOVE3COMLib.MOVE3Engine>(COMFactory.FactoryTypes.MOVE3Engine);

            if (useAlvetroLicense)
            {
                SetAlvetroLicensing(_move3Engine);
            }
            else
            {
                SetDefaultLicensing(_move3Engine);
            }
        }

        /// <summary>
        /// The licence check comes before any property is set, so a missing licence raises
        /// EMOVE3Exception without the engine's licensing being touched. The key is written before
        /// the licensing method is selected.
        /// </summary>
        private void SetAlvetroLicensing(MOVE3COMLib.MOVE3Engine eng)
        {
            if (!licenseHandler.HasValidAlvetroLicence())
            {
                throw new EMOVE3Exception($"Invalid MOVE3 license - Please verify licence file expiration date, licence system such as Hardware Dongle or Licence file for MOVE3 flag etc. Alternatively, contact ALVETRO Support, support@vendor.example for assistance and licence options.");
            }

            eng.SetKey = new Guid("00000000-0000-0000-0000-000000000000");
            eng.SetLicensing = move3LicensingMethod.cLicensingMethodAlvetro; // 7

            // Reading GetLicensing back confirms that the engine accepted the method. If it
            // reports anything other than 7, that reported value goes into the exception message.
            if (eng.GetLicensing != move3LicensingMethod.cLicensingMethodAlvetro)
            {
                throw new EMOVE3Exception($"Invalid licence scheme specified ({eng.GetLicensing}). Unable to use MOVE3, please contact ALVETRO Support, support@vendor.example for assistance and licence options.");
            }
        }

        private void SetDefaultLicensing(MOVE3COMLib.MOVE3Engine eng)
        {
            // Selects method 1 and then verifies it by reading it back, the same way as the other
            // licensing path.
            _move3Engine.SetLicensing = move3LicensingMethod.cLicensingMethodGrontmij;

            if (_move3Engine.GetLicensing != move3LicensingMethod.cLicensingMethodGrontmij)
            {
                throw new EMOVE3Exception($"Invalid licence scheme specified ({_move3Engine.GetLicensing}). Unable to use MOVE3, please contact ALVETRO Support, support@vendor.example for assistance and licence options.");
            }
        }

        #endregion Constructors

        #region Initializers

        /// <summary>
        /// Initializes the COM factory necessary to obtain/kick start the network COM API operations.
        /// </summary>
        private void InitializeComFactory(string apiPath = "")
        {
            // Only an empty path is accepted, and the constructor always uses the default, so this
            // branch is the one taken. A null path compares below the empty string and, like any
            // non-empty path, ends in the exception.
            if (string.Compare(apiPath, string.Empty, StringComparison.Ordinal) == 0)
            {
                _comFactory = new COMFactory();
                return;
            }

            throw new EMOVE3Exception($"Use of MOVE3 API: {apiPath} not supported. MOVE3 does not support registration free COM usage via manifest file.");
        }

        #endregion Initializers

        #region Geodetic Network Wrappers

        public COMFactory GetComFactory()
        {
            return _comFactory;
        }

        public IMOVE3Engine GetMove3Engine()
        {
            return _move3Engine;
        }

        /// <summary>
        /// A new SurveyDataObjectFactory is created for each call and is released in the finally
        /// block even if CreateSurveyPoint throws. The returned point is not released here and is
        /// left to the caller.
        /// </summary>
        public ISurveyPoint CreateSurveyPoint(MOVE3COMLib.move3PointType surveyPointType)
        {
            MOVE3COMLib.SurveyDataObjectFactory surveyDataObjectFactory = null;
            MOVE3COMLib.ISurveyPoint surveyPoint = null;
            try
            {
                surveyDataObjectFactory = _comFactory.CreateComObject<MOVE3COMLib.SurveyDataObjectFactory>(COMFactory.FactoryTypes.SurveyDataObjectFactory);
                surveyPoint = surveyDataObjectFactory.CreateSurveyPoint(surveyPointType);
            }
            finally
            {
                // added the garbage collection for increasing 
                // the number of active processes in advanced adjustment
                if (surveyDataObjectFactory != null)
                {
                    // FinalReleaseComObject drops the runtime wrapper's reference count to zero,
                    // so the COM factory is freed now rather than whenever its finalizer runs.
                    Marshal.FinalReleaseComObject(surveyDataObjectFactory);
                }

                surveyDataObjectFactory = null;
                GC.Collect();
            }

            return surveyPoint;
        }

        public ISurveyObservation CreateSurveyObservation(MOVE3COMLib.move3ObservationType surveyObservationType)
        {
            MOVE3COMLib.SurveyDataObjectFactory surveyDataObjectFactory = null;
            MOVE3COMLib.ISurveyObservation surveyObservation = null;
            try
            {
                surveyDataObjectFactory = _comFactory.CreateComObject<MOVE3COMLib.SurveyDataObjectFactory>(COMFactory.FactoryTypes.SurveyDataObjectFactory);
                surveyObservation = surveyDataObjectFactory.CreateSurveyObservation(surveyObservationType);
            }
            finally
            {
                // added the garbage collection for increasing 
                // the number of active processes in advanced adjustment
                if (surveyDataObjectFactory != null)
                {
                    Marshal.FinalReleaseComObject(surveyDataObjectFactory);
                }

                surveyDataObjectFactory = null;
                GC.Collect();
            }

            return surveyObservation;
        }

        #endregion Geodetic Network Wrappers

        #region IDispose

        /// <summary>
        /// The engine is released first and the fields are then nulled, so a second call finds
        /// nothing to release and only runs GC.Collect. Objects handed out by the Create methods
        /// are not released here.
        /// </summary>
        public void Dispose()
        {
            if (_move3Engine != null)
            {
                Marshal.FinalReleaseComObject(_move3Engine);
            }

            _move3Engine = null;

            _comFactory = null;

            GC.Collect();
        }

        #endregion IDispose
    }
}
