/*
 * Holds credentials for a remote survey-data service and wraps its client calls: login, listing
 * surveys and files, upload, download and point-visualisation requests. Credentials live in
 * SecureString fields; UpdateConfiguration replaces them, saves them through AbsoluteOcean_Utils
 * and clears the cached login when either one changed. LoginInAsync builds a fresh
 * dependency-injection container, logs in with the stored credentials and, on success, loads the
 * user info. The survey, file and transfer methods resolve their services from that container and
 * read m_login or m_User, so a successful LoginInAsync has to come first.
 */
using ObvoRix;
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace NaviModel.AbsoluteOcean
{
    public class AbsoluteOcean
    {
        /// <summary>
        /// Null until LoginInAsync runs; every service-based method resolves its service from here.
        /// </summary>
        private ServiceProvider m_serviceProvider = null;
        /// <summary>
        /// Result of the last login attempt; reset to null when the user name or password changes,
        /// so IsLoggedIn then reports false until the next login.
        /// </summary>
        private LoginResultDomain m_login = null;
        /// <summary>
        /// Filled only after a successful login; IsProjectAvailableAsync and User_Organisation read
        /// it.
        /// </summary>
        private UserInfoDomain m_User = null;

        // default value is set to WGS84 / UTM zone 32N
        public int ProjectHorizontalCRS { get; set; } = 32632;

        // default value is set to WGS84 + EGM96 height
        public int ProjectVerticalCRS { get; set; } = 5714;

        //Key represents the actual EPSG#, value is the human readable name of the CRS
        public Dictionary<int, string> HorizontalCRSOptions = new Dictionary<int,string>();
        public Dictionary<int, string> VerticalCRSOptions = new Dictionary<int,string>();

        private List<int> verticalCRSEPSG = new List<int>();
        private List<string> verticalCRS = new List<string>();
        

        public AbsoluteOcean()
        {
            
        }

        /// <summary>
        /// Same as the empty constructor followed by UpdateConfiguration, so constructing with
        /// credentials saves them straight away.
        /// </summary>
        public AbsoluteOcean(bool persist, string name, string password)
        {
            UpdateConfiguration(persist, name, password);
        }

        public void UpdateConfiguration(bool persist, string name, string password)
        {
            // Both updates run before the check, so each field is replaced independently of the
            // other.
            bool userNameChanged = UpdateSecureString(name, ref m_AbsoluteOceanUserName);
            bool passwordChanged = UpdateSecureString(password, ref m_AbsoluteOceanPassword);

            m_persistSettings = persist;

            // Saving happens on every call, even when nothing changed, so a change of the persist
            // flag alone is still written.
            SaveAbsoluteOceanUser();

            // Only a real credential change drops the cached login; resending identical values
            // keeps the session state.
            if (userNameChanged | passwordChanged)
            { 
                m_login = null;
            }
        }

        /// <summary>
        /// Builds a new SecureString from the parameter and swaps it into the field only if its
        /// text differs. Returns true on a swap, false when the text matches and the old instance
        /// is kept.
        /// </summary>
        private bool UpdateSecureString(string parameter, ref SecureString currentString)
        {
            // Generate new secure string
            SecureString secureStringParameter = new SecureString();
            SetSecureString(parameter, ref secureStringParameter);

            // If strings are the same exit
            if (CompareSecureString(secureStringParameter, currentString))
                return false;

            currentString = secureStringParameter;
            return true;
        }

        private bool CompareSecureString(SecureString a, SecureString b)
        {
            // Two nulls count as equal and one null as different, before any Length access.
            if (a == null || b == null)
                return a == b;

            // Lengths differ, so the texts cannot match and no plain-text copies are made.
            if (a.Length != b.Length)
                return false;

            // Ordinal comparison of plain-text copies: "Abc" and "abc" count as different, so a
            // change of case alone still clears the login.
            return String.Equals(
                    ConvertSecureStringToString(a), 
                    ConvertSecureStringToString(b), 
                    StringComparison.Ordinal);

        }

        /// <summary>
        /// True only when both user name and password are non-empty; it says nothing about whether
        /// they are valid.
        /// </summary>
        public bool IsAbsoluteOceanConfigured()
        {
            if (m_AbsoluteOceanUserName.Length == 0)
            {
                return false;
            }

            if (m_AbsoluteOceanPassword.Length == 0)
            {
                return false;
            }
            return true;
        }

        private void SaveAbsoluteOceanUser()
        {
            // Both values are turned into plain text and then UTF-8 bytes; the persist flag goes
            // along so the utility can decide where the bytes end up.
            AbsoluteOcean_Utils.SaveAbsoluteOceanConfiguration(m_persistSettings,
                System.Text.Encoding.UTF8.GetBytes(ConvertSecureStringToString(m_AbsoluteOceanUserName)),
                System.Text.Encoding.UTF8.GetBytes(ConvertSecureStringToString(m_AbsoluteOceanPassword)));
        }

        public string GetUserName()
        {
            if (m_AbsoluteOceanUserName.Length == 0)
            {
                return string.Empty;
            }

            return ConvertSecureStringToString(m_AbsoluteOceanUserName);
        }

        public string GetUserPassword()
        {
            if (m_AbsoluteOceanPassword.Length == 0)
            {
                return string.Empty;
            }

            return ConvertSecureStringToString(m_AbsoluteOceanPassword);
        }

        public bool GetPersistSettings()
        {
            return m_persistSettings;
        }

        private void SetSecureString(string inString, ref SecureString secureString)
        {
            // Clearing first lets the same instance be refilled without keeping earlier
            // characters.
            secureString.Clear();
            foreach (char c in inString)
            {
                secureString.AppendChar(c);
            }
        }

        private string ConvertSecureStringToString(SecureString secureString)
        {
            // The SecureString is copied into an unmanaged BSTR; the finally block zeroes and
            // frees that copy even if the conversion throws.
            IntPtr valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secureString);
            try
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(valuePtr);
            }
        }

        public string User_Organisation()
        {
            // Returns the first organisation, or an empty string when no user is loaded or the
            // list is null or empty.
            if (m_User == null || m_User.Organizations == null || m_User.Organizations.Count == 0)
                return String.Empty;
            else
                return m_User.Organizations[0];
        }

        public bool IsLoggedIn()
        {
            // No login attempted yet, or the credentials changed since the last one.
            if (m_login == null)
            {
                return false;
            }
            else
            {
                return m_login.IsSuccess;
            }
        }

        /// <summary>
        /// Object kinds: everything, files only or folders only.
        /// </summary>
        public enum AO_object
        {
            all = 0,
            file = 1,
            folder = 2
        }

        private bool m_persistSettings;
        private SecureString m_AbsoluteOceanUserName = new SecureString();
        private SecureString m_AbsoluteOceanPassword = new SecureString();

        /// <summary>
        /// File kinds, each with a FriendlyName attribute holding readable text.
        /// </summary>
        public enum AOFileType
        {
            [FriendlyName("Point Cloud")]
            PointCloud = 0,
            [FriendlyName("Tagged Image File")]
            TaggedImage = 1,
            [FriendlyName("Vector")]
            Vector = 2
        }

        public async Task<bool> LoginInAsync() 
        {
            // Each call builds a new container and replaces m_serviceProvider, so services
            // resolved earlier belong to the old one.
            var serviceCollection = new ServiceCollection();
            Uri baseUri = new Uri("https://ao.terradepth.com");
            int timeOut = 30;
            string version = "v1";

            // Base address, timeout value and API version string are handed to the client
            // library's registration extension.
            serviceCollection.AddBrabeNexServices(baseUri, timeOut, version);

            m_serviceProvider = serviceCollection.BuildServiceProvider();

            var securityService = m_serviceProvider.GetRequiredService<ISecurityServiceStrategy>();
            var userService = m_serviceProvider.GetRequiredService<IUserServiceStrategy>();

            //Login to account
            LoginResultDomain login = await securityService.LoginAsync(GetUserName(), GetUserPassword()); 
            // The result is stored even when the login fails, so IsLoggedIn reflects the latest
            // attempt.
            m_login = login;

            // User info is fetched only after a successful login, because that request runs on the
            // session just created.
            if (m_login.IsSuccess)
            {
                m_User = await userService.GetUserInfoAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the list of all the private surveys associated to the user profile.
        /// </summary>
        public async Task<List<SurveyDomain>> GetListOfPrivateSurveysAsync()
        {
            // Keeps only surveys whose Private flag is set: five returned surveys with two private
            // give a list of two.
            List<SurveyDomain> surveyList = new List<SurveyDomain>();

            // Get a reference to the file system service
            var fileService = m_serviceProvider.GetRequiredService<IFileSystemServiceStrategy>();

            // Get list of surveys for the user 
            IList<SurveyDomain> listOfSurveys = await fileService.ListSurveysByUserAsync(m_login.UserId);

            foreach (SurveyDomain survey in listOfSurveys)
            {
                if (survey.Private)
                {
                    surveyList.Add(survey);
                }
            }
            return surveyList;
        }

        public async Task<SurveyDomain> IsProjectAvailableAsync(string projectName) 
        {

            // Get a reference to the file system service
            var fileService = m_serviceProvider.GetRequiredService<IFileSystemServiceStrategy>();

            // Looks up by m_User.UserID, so this needs a successful login, not just a login
            // attempt.
            SurveyDomain survey = await fileService.UserSurveyPreviewByNameAsync(m_User.UserID, projectName);

            return survey;
        }

        public async Task<List<FileDomain>> GetListOfFilesInProjectAsync(string projectID, AO_object type)
        {

            // Get a reference to the file system service
            var fileService = m_serviceProvider.GetRequiredService<IFileSystemServiceStrategy>();

            //get a list of all files associated with the given project
            List<FileDomain> listOfFiles = await fileService.ListFilesForSurveyAsync(projectID);

            // The service's list is returned as is; no filtering is done here.
            return listOfFiles;
        }

        public async Task<bool> UploadFile(string projectID, string sourceFilePath, string targetFolder) 
        {

            // Get a reference to the file system service
            var fileTransferService = m_serviceProvider.GetRequiredService<IFileTransferServiceStrategy>();

            //upload the file to the given project
            return await fileTransferService.UploadFileToSurveyAsync(projectID, sourceFilePath, targetFolder);

        }

        public async Task<bool> DownloadFile(FileDomain file, string destinationDirectory )
        {

            // Resolved from the container built in LoginInAsync, like the upload path.
            var fileTransferService = m_serviceProvider.GetRequiredService<IFileTransferServiceStrategy>();

            return await fileTransferService.DownloadFileAsync(file, destinationDirectory);
        }

        /// <summary>
        /// Requests AO to visualise the file as points on their server.
        /// AO will output copc files based on the parameters provided.
        /// </summary>
        /// <param name="file">The FileDomain of the file to render</param>
        /// <param name="parameters">Additional parameters, see VisualisationParameter for more details</param>
        /// <returns>Bool of true if rendering request was accepted and false if not</returns>
        public async Task<bool> RequestVisualisation(FileDomain file, AbsoluteOcean_DataModel.VisualisationParameters parameters)
        {
            var surveyService = m_serviceProvider.GetRequiredService<ISurveyManagementServiceStrategy>();

            // Metres unless the vertical EPSG code is one of the four handled below.
            string elevUnits = "metres";

            //if the vertical CRS epsg code suggests foot/us feet coords, update the elevation units accordingly
            if (parameters.FileVerticalCRS == 8050 || parameters.FileVerticalCRS == 8051)
            {
                elevUnits = "foot";
            }
            else if (parameters.FileVerticalCRS == 8052 || parameters.FileVerticalCRS == 8053)
            {
                elevUnits = "US survey foot";
            }

            //zPositive down for everything except the codes below, which are positive up
            bool targetPositiveDown = true;

            // 5714, 8050 and 8052 send positive-up heights. Example: 8052 gives "US survey foot"
            // and up; 8051 gives "foot" and down; any code not listed, such as 32632, gives metres
            // and down.
            if (parameters.FileVerticalCRS == 5714 || parameters.FileVerticalCRS == 8050 || parameters.FileVerticalCRS == 8052)
            {
                targetPositiveDown = false;
            }

            // The vertical offset is fixed at zero and both EPSG codes are sent as decimal
            // strings; the other fields are copied from the parameters as given.
            var request = new RenderPointsRequestDomain()
            {
                Epsg = parameters.FileHorizontalCRS.ToString(),
                CustomVerticalOffset = 0.0,
                Name = parameters.VisualisationName,
                OrgUuid = parameters.OrganisationID,
                VerticalEpsg = parameters.FileVerticalCRS.ToString(),
                ZPositiveDown = targetPositiveDown,
                DataProductType = parameters.DataProductType,
                DataProductSubtype = parameters.DataProductSubType,
                VectorColour = parameters.VectorColour,
                ElevUnits = elevUnits
            };

            // The request targets the project given in the parameters and the file by its Id; the
            // result tells whether it was accepted.
            return await surveyService.VisualizeFileAsPointsAsync(parameters.ProjectID, file.Id, request);
        }

        /// <summary>
        /// Shared, mutable option label lists; a change made by any caller is seen by all
        /// instances.
        /// </summary>
        public static IList<string> TaggedImageType = new List<string> { "Side Scan", "Synthetic Aperture Sonar", "Magnetometer", "Other" };
        public static IList<string> TaggedImageColour = new List<string> { "Jet", "Gray Scale", "Gold", "Other" };
        public static IList<string> PointCloudType = new List<string> { "Bathymetry", "Side Scan", "Synthetic Aperture Sonar", "Magnetometer", "Other" };
        public static IList<string> PointCloudColour = new List<string> { "Jet", "Other" };
    }
}
