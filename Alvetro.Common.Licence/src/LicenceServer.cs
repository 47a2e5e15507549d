/*
 * Finds, downloads and launches a separate licence activator program, and talks to a licence web
 * service to check keys and activate products. CheckLicence sends a key and PC code and turns the
 * reply into a LicenceStatus listing LicenceObject products. ActivateLicence then sends one
 * request for each product the user has checked and saves each returned dongle text, either
 * locally or to a file the user picks. All requests share one lazily created HttpClient and a base
 * URL that UpdateServerURL may replace at run time.
 */
namespace Alvetro.Common.Licence {

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;

    public static class LicenceServer {
        /// <summary>
        /// Created on first read of HttpClient and kept for every later request in the process.
        /// </summary>
        private static HttpClient __httpClient;
        public static HttpClient HttpClient {
            get {
                if (__httpClient != null) {
                    return __httpClient;
                }

                // The TLS 1.2 setting is applied before the handler is built, so the first
                // connection already uses it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                __httpClient = new HttpClient(new HttpClientHandler {
                    ClientCertificateOptions = ClientCertificateOption.Automatic
                });
                return __httpClient;
            }
        }

        /// <summary>
        /// Base URL that every endpoint path is appended to; UpdateServerURL can replace it with a
        /// value that has no trailing slash.
        /// </summary>
        private static string _licenceServer = "https://activation.example";

        /// <summary>
        /// Runs on a worker thread because GetActivatorProgram may block while it downloads; the
        /// caller does not wait and never sees failures.
        /// </summary>
        public static void UpdateLicences() {
            Task.Run(() => {
                var installFile = GetActivatorProgram();
                if (installFile != null) {
                    try {
                        // Any exception from starting the activator is swallowed, so a missing or
                        // broken executable has no effect on the caller.
                        Process.Start(installFile, "-check");
                    } catch {
                    }
                }
            });
        }

        /// <summary>
        /// A user-defined install directory takes priority; otherwise the executable is expected
        /// under CommonApplicationData in ALVETRO\LicenceActivator.
        /// </summary>
        private static string GetProgramLocation() {
            if (AlvetroLock.GetUserDefinedLicenceActivatorInstallDirectory(out var path)) {
                return Path.Combine(path, "AlvetroLicenceActivator.exe");
            }

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "ALVETRO",
                "LicenceActivator",
                "AlvetroLicenceActivator.exe"
            );
        }

        /// <summary>
        /// Returns the existing executable path, or tries to download it; the result is null when
        /// the download fails, which is why callers check for null before starting it.
        /// </summary>
        public static string GetActivatorProgram() {
            var programLocation = GetProgramLocation();
            if (File.Exists(programLocation)) {
                return programLocation;
            }

            // Blocks the calling thread until the asynchronous download has finished.
            programLocation = DownloadActivator().Result;

            return programLocation;
        }

        public static void StartLicenceActivator() {
            var programLocation = GetActivatorProgram();
            if (programLocation != null) {
                // Blocks until the activator process exits; Process.Start can return null, hence
                // the null-conditional call.
                Process.Start(programLocation)?.WaitForExit();
            }
        }

        /// <summary>
        /// Any failure (directory creation, network or file write) is written to standard error and
        /// turns into a null result rather than an exception.
        /// </summary>
        private static async Task<string> DownloadActivator() {
            try {
                var programLocation = GetProgramLocation();
                // The existence check is repeated here so that calling this method directly also
                // skips an existing file.
                if (File.Exists(programLocation)) {
                    return programLocation;
                }

                // The target directory may not exist on a fresh machine, and File.Open would fail
                // without it.
                Directory.CreateDirectory(Path.GetDirectoryName(programLocation));

                var requestUri = _licenceServer + "/AlvetroLicenceActivator.exe";
                using (var fileStream = await HttpClient.GetStreamAsync(requestUri).ConfigureAwait(false)) {
                    // FileMode.Create truncates any earlier partial file, so a retry starts clean.
                    using (var streamToWriteTo = File.Open(programLocation, FileMode.Create)) {
                        await fileStream.CopyToAsync(streamToWriteTo);
                    }
                }

                return programLocation;
            } catch (Exception e) {
                Console.Error.WriteLine("Could not download LicenceActivator: " + e);
                return null;
            }
        }

        /// <summary>
        ///     Contact the licence server, and activate a license
        /// </summary>
        /// <param name="whatToActivate">Licence object</param>
        /// <param name="pcNumber">PC code. If null, use this PC</param>
        public static async Task<string> ActivateLicence(
            LicenceStatus whatToActivate,
            long? pcNumber,
            LicenceServerSite debugSite,
            bool compatible310) {
            // A null pcNumber means the licences are for this machine and are saved into the
            // dongles folder; otherwise the user must choose a target file first, and cancelling
            // that dialog returns null before any request is sent. Each checked product gets its
            // own POST, and failures are collected and shown together at the end.
            var isLocal = false;

            string externalLicencePath = null;

            // is it a local licence?
            if (pcNumber == null) {
                pcNumber = AlvetroLock.GetPCNumber();
                isLocal = true;
            }

            // Base request fields shared by every product request; IsLocalPC is also "True" when a
            // caller passes this machine's own PC number explicitly.
            var data = new Dictionary<string, string> {
                { "Program", "" },
                { "api-key", "API_KEY_PLACEHOLDER" },
                { "key", whatToActivate.Licence },
                { "MachineName", Environment.MachineName },
                { "IsLocalPC", (pcNumber == AlvetroLock.GetPCNumber()).ToString() },
                { "PCcode", pcNumber.ToString() },
            };

            if (!isLocal) {
                // Compatibility mode accepts only one checked product; with two or more it shows
                // an error and returns before any request is made.
                if (compatible310) {
                    var activeProducts = whatToActivate.Products.Count(x => x.IsChecked);
                    if (activeProducts > 1) {
                        MessageBox.Show(
                            "Can only activate one product at a time with Compatibility enabled",
                            "Activation error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        return null;
                    }

                    // ask for the external folder path
                    externalLicencePath = Alvetro.Utils.EFile.saveFileDialog("Legacy softdongle|softdongle.txt", "c:\\alvetro\\softdongle.txt", "externalLicencePath", null);
                    data.Add("Compatible310", "true");
                } else {
                    // ask for the external folder path
                    externalLicencePath = Alvetro.Utils.EFile.saveFileDialog("ALVETRO licence|*.licence", null, "externalLicencePath", null);
                }

                // An empty or null path means the save dialog was cancelled, so nothing is
                // activated.
                if (string.IsNullOrEmpty(externalLicencePath)) {
                    return null;
                }
            }

            var allValid = true;
            var errorText = "";
            var errorProducts = new List<LicenceObject>();
            foreach (var product in whatToActivate.Products.Where(x => x.IsChecked)) {
                var id = product.Id;

                // Each product gets a copy of the base dictionary so that WhatToActivate and debug
                // are not added twice to the shared one.
                var dataCopy = new Dictionary<string, string>(data);
                dataCopy.Add("WhatToActivate", id);
                if (debugSite != LicenceServerSite.Production) {
                    dataCopy.Add("debug", debugSite.ToString());
                }

                var content = new StringContent(JsonConvert.SerializeObject(dataCopy), Encoding.UTF8, "application/json");
                var response = await HttpClient.PostAsync(_licenceServer + "/Activate.php", content);
                var returnString = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode) {
                    // Normalises line endings to CRLF: removing every CR first and then expanding
                    // LF means "a\r\nb\n" becomes "a\nb\n" and then "a\r\nb\r\n", with no doubled
                    // CRs.
                    returnString = returnString.Replace("\r", "").Replace("\n", "\r\n");

                    if (isLocal) {
                        SaveLocalSoftDongle(returnString);
                    }

                    if (!isLocal) {
                        // When several products are saved to the same chosen .licence file,
                        // SaveExternalSoftDongle adds (1), (2) and so on to later ones instead of
                        // overwriting.
                        SaveExternalSoftDongle(returnString, externalLicencePath);
                    }
                } else {
                    allValid = false;
                    // Server error bodies are joined with a separator line so they can be read one
                    // after another in the debugger view.
                    errorText += returnString;
                    errorText += "\n---\n";
                    errorProducts.Add(product);
                }
            }

            if (!allValid) {
                // With a debugger attached the raw server responses are written to a temporary
                // file and opened in Notepad; otherwise only the names of the failed products are
                // shown.
                if (Debugger.IsAttached) {
                    var path = Path.GetTempFileName();
                    File.WriteAllText(path, errorText);
                    Process.Start("notepad.exe", path);
                } else {
                    MessageBox.Show(
                        "Error activating products:\n" + string.Join("\n", errorProducts.Select(x => x.Name)),
                        "Activation error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }

            return null;
        }

        /// <summary>
        /// Digits are extracted first, so "123-456-789" becomes "123456789" and passes the
        /// nine-digit check, while any other digit count is rejected without a network call.
        /// Outcomes are then chosen in order: connection failure, HTTP 403, HTTP 404, other error
        /// status, already activated, and finally a valid status with the parsed products. IsKey is
        /// true only once the server has answered past the 403 check.
        /// </summary>
        public static async Task<LicenceStatus> CheckLicence(string lic, long? pcNumber, LicenceServerSite debugSite) {
            var numbersOnly = new string(lic.Where(char.IsDigit).ToArray());
            if (numbersOnly.Length != 9) {
                return new LicenceStatus {
                    Error = "Not a key",
                    IsValid = false,
                    Licence = numbersOnly
                };
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A null pcNumber checks the key against this machine's PC number.
            if (pcNumber == null) {
                pcNumber = AlvetroLock.GetPCNumber();
            }

            var data = new Dictionary<string, string> {
                { "Program", "" },
                { "api-key", "API_KEY_PLACEHOLDER" },
                { "key", numbersOnly },
                { "MachineName", Environment.MachineName },
                { "PCcode", pcNumber.ToString() },
            };

            if (debugSite != LicenceServerSite.Production) {
                data.Add("debug", debugSite.ToString());
            }

            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            try {
                response = await HttpClient.PostAsync(_licenceServer + "/Check.php", content).ConfigureAwait(false);
            } catch (AuthenticationException) {
                return new LicenceStatus {
                    Error = "Connection not secure",
                    IsValid = false,
                    Licence = numbersOnly
                };
            } catch (Exception e) {
                Alvetro.Utils.ECrashLog.sLogMessage(":::" + e);
                return new LicenceStatus {
                    Error = "Could not connect to ALVETRO",
                    IsValid = false,
                    Licence = numbersOnly
                };
            }

            if (response.StatusCode == HttpStatusCode.Forbidden) {
                return new LicenceStatus {
                    Error = "Slow down. Don't guess",
                    IsValid = false,
                    Licence = numbersOnly
                };
            }

            if (!response.IsSuccessStatusCode) {
                var returnString = await response.Content.ReadAsStringAsync();
                // The error body is read before the branch so that statuses other than 404 can be
                // told apart by its text.
                if (response.StatusCode == HttpStatusCode.NotFound) {
                    return new LicenceStatus {
                        Error = "Key not valid",
                        IsValid = false,
                        Licence = numbersOnly,
                        IsKey = true
                    };
                }

                if (returnString.StartsWith("Unknown error")) {
                    return new LicenceStatus {
                        Error = "Unknown error",
                        IsValid = false,
                        Licence = numbersOnly,
                        IsKey = true
                    };
                } else {
                    return new LicenceStatus {
                        Error = "Unknown key",
                        IsValid = false,
                        Licence = numbersOnly,
                        IsKey = true
                    };
                }
            }

            var responseString = await response.Content.ReadAsStringAsync();
            dynamic jsonObject = JsonConvert.DeserializeObject(responseString);
            // The cast to bool? yields null when AllActivated is absent, and that case falls
            // through to product parsing.
            if ((bool?)jsonObject["AllActivated"] == true) {
                return new LicenceStatus {
                    Error = "Already activated",
                    IsValid = false,
                    Licence = numbersOnly,
                    IsKey = true
                };
            }

            JArray products = (JArray)jsonObject["Products"];

            var list = new List<LicenceObject>();
            try {
                // Each product goes through GetProduct; a missing Products array or a malformed
                // product makes this loop throw.
                foreach (dynamic product in products) {
                    list.Add(GetProduct(product));
                }
            } catch {
                // The raw response is logged so the entry that failed to parse can be inspected,
                // and the exception is then rethrown to the caller.
                Alvetro.Utils.ECrashLog.sLogMessage(responseString);
                throw;
            }

            return new LicenceStatus {
                Error = "Valid",
                IsValid = true,
                Products = list,
                Licence = numbersOnly,
                IsKey = true
            };
        }

        /// <summary>
        /// Dongle text containing "serverversion=" is saved with the .serverlicence extension
        /// whatever extension is passed. The file name comes from the first line: "dongleid=ABC\r"
        /// loses "dongleid=" and is trimmed to "ABC". "dongleid=" has to be replaced before "id=",
        /// or it would be left as "dongle". Text with no LF makes Substring throw; that error is
        /// logged and rethrown, like any other failure here.
        /// </summary>
        public static string SaveLocalSoftDongle(string dongleText, string extension = ".licence") {
            try {
                // we use ".serverlicence" to signify this is a new type of licence
                var newExtension = extension;
                if (dongleText.Contains("serverversion=")) {
                    newExtension = ".serverlicence";
                }

                var fileName = dongleText.Substring(0, dongleText.IndexOf('\n')).Replace("dongleid=", "").Replace("id=", "").Trim();
                Alvetro.Utils.ECrashLog.sLogMessage("Saving dongle: " + fileName + newExtension);


                var legalFileName = Alvetro.Utils.EUtil.GetLegalFileName(fileName);
                // The legal name is logged only when GetLegalFileName changed it.
                if (legalFileName != fileName) {
                    Alvetro.Utils.ECrashLog.sLogMessage("legal: " + legalFileName);
                }

                var licencePath = Path.Combine(AlvetroLock.GetDonglesFolder(), legalFileName + newExtension);
                if (File.Exists(licencePath)) {
                    // An existing file is not overwritten: the current time is added, so "ABC"
                    // saved at 14:30:05 becomes "ABC143005.licence"; a second save in the same
                    // second would reuse that name.
                    licencePath = Path.Combine(AlvetroLock.GetDonglesFolder(), legalFileName + DateTime.Now.ToString("HHmmss") + newExtension);
                }

                File.WriteAllText(licencePath, dongleText);

                return licencePath;
            } catch (Exception e) {
                Alvetro.Utils.ECrashLog.sLogMessage("Could not save dongle: " + e);
                throw;
            }
        }

        /// <summary>
        /// Picks where an activated dongle goes from the user's chosen path. A chosen path ending
        /// in .licence, or a file named softdongle.txt, is used as is; otherwise the file is
        /// written as "&lt;dongle id&gt;.licence" in the chosen folder. Unlike the local save,
        /// exceptions are logged and turned into a null result.
        /// </summary>
        public static string SaveExternalSoftDongle(string dongleText, string externalLicencePath) {
            try {
                var externalFolder = Path.GetDirectoryName(externalLicencePath);
                // Only "dongleid=" is stripped here, and Trim removes the CR left by CRLF line
                // endings.
                var fileName = dongleText.Substring(0, dongleText.IndexOf('\n')).Replace("dongleid=", "").Trim();
                var licencePath = Path.Combine(externalFolder, fileName + ".licence");

                if (externalLicencePath.ToLowerInvariant().EndsWith(".licence")) {
                    licencePath = externalLicencePath;
                } else if (Path.GetFileName(externalLicencePath).ToLower() == "softdongle.txt") {
                    licencePath = externalLicencePath;
                }

                if (File.Exists(licencePath)) {
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(licencePath);
                    var extension = Path.GetExtension(licencePath);
                    // Tries name(1) up to name(99) next to an existing file, stopping at the first
                    // free one; if all of them exist, the loop ends on name(99) and that file is
                    // written.
                    for (var i = 1; i < 100; i++) {
                        licencePath = Path.Combine(externalFolder, $"{fileNameWithoutExtension}({i}){extension}");
                        if (!File.Exists(licencePath)) {
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(licencePath)) {
                    return null;
                }

                File.WriteAllText(licencePath, dongleText);
                return licencePath;
            } catch (Exception e) {
                Alvetro.Utils.ECrashLog.sLogMessage("Could not save external dongle: " + e);
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Each entry is compared as an exact string with the GetPublicKeyString output of the last
        /// certificate in the server's chain.
        /// </summary>
        private static readonly List<string> trustedCertificateAuthoritiesList = new List<string> {
            "3082010A0282010100B32D6A5B9F8AE6C030B6EABB6D72B98920F47F6F527C0636EA32F697B9EB512E228D3A60428200E2542BCAF7FAB8E9B2E3AE561BD0E1BCACFBAA6D42F131432127E5107E0E48C7FB6F88646C6AF159541BF55917501CE71776D32B7DE714D0958CE72E13582C18CEA3018E386D2A63AD881020AC52C28DB17A131C375A765F4CDA001D6D81A677F47DA6D1CF55A4F7C90DAE03F16D82D3998E139DF0B42AA1A110A78688868A078E3FE1FEB1D06979DAF6C16262350E2EF6ECB7FB5ECBD10B29AE0A758B375D069EADEAE718A65C3D0AD53425B03EC309AF51741DC9558BC579D73259F4C83617E5F212356B003FD0A13C40435B061E0262A1E35788D5C4099B0203010001",
        };

        /// <summary>
        /// Has the signature of a RemoteCertificateValidationCallback; any exception is logged and
        /// makes the result false.
        /// </summary>
        private static bool PinAllowedServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
            try {
                // The last element of the built chain is treated as the root; only its public key
                // is compared against the list.
                var rootElement = chain.ChainElements.Cast<X509ChainElement>().Last();
                var rootCert = rootElement.Certificate;
                var rootPublicKey = rootCert.GetPublicKeyString();

                if (rootPublicKey == null) {
                    return false;
                }

                if (!trustedCertificateAuthoritiesList.Any(trustedKey => rootPublicKey.Equals(trustedKey))) {
                    return false;
                }

                chain.ChainPolicy = new X509ChainPolicy {
                    VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid | X509VerificationFlags.AllowUnknownCertificateAuthority,
                    RevocationMode = X509RevocationMode.NoCheck
                };

                // The final result is whether the chain builds again under the replaced policy for
                // the certificate the server presented.
                var built = chain.Build(new X509Certificate2(certificate));
                return built;
            } catch (Exception exception) {
                Alvetro.Utils.ECrashLog.sLogMessage(exception.ToString());
                Console.WriteLine(exception.ToString());
                return false;
            }
        }

        /// <summary>
        /// Name, dates, Id and Activated are required, and a missing or malformed value throws to
        /// the caller. Dates must match "dd-MM-yyyy HH:mm:ss" in the invariant culture. The three
        /// server-licence fields are optional: if any one is missing or ServerLicense is false, a
        /// plain product is returned.
        /// </summary>
        private static LicenceObject GetProduct(dynamic product) {
            var name = (string)product["ProductName"];
            var from = DateTime.ParseExact((string)product["From"], "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            var to = DateTime.ParseExact((string)product["To"], "dd-MM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            var id = (string)product["Id"];
            var activated = (bool)product["Activated"];
            try {
                var serverLicence = (bool)product["ServerLicense"];
                var serverLicences = (int)product["NumberOfServerLicenses"];
                var freeViewerLicences = (bool)product["EnableFreeViewer"];
                if (serverLicence) {
                    return new LicenceObject(id, name, from, to, activated, serverLicences, freeViewerLicences);
                }
            } catch {
            }

            return new LicenceObject(id, name, from, to, activated);
        }

        /// <summary>
        ///     See is the server is reachable
        /// </summary>
        /// <returns>Returns null if server could not be reached, otherwise return the servers feedback message</returns>
        public static async Task<string> CheckConnection() {
            // Returns the response body for a success status, "AuthenticationError" for a TLS
            // authentication failure, and null both for other exceptions and for non-success
            // statuses.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try {
                var response = await HttpClient.GetAsync(_licenceServer + "/CheckConnection.php").ConfigureAwait(false);
                if (response.IsSuccessStatusCode) {
                    return await response.Content.ReadAsStringAsync();
                }
            } catch (AuthenticationException) {
                return "AuthenticationError";
            } catch {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Result of CheckLicence; Products is filled only when IsValid is true, and Licence always
        /// holds the digits-only form of the key.
        /// </summary>
        public class LicenceStatus {
            public string Licence { get; set; }
            public bool IsValid { get; set; }
            public string Error { get; set; }
            public bool IsKey { get; set; }
            public List<LicenceObject> Products { get; set; }
        }

        /// <summary>
        /// One product on a key; IsChecked starts false and marks the product for ActivateLicence,
        /// and the three server-licence properties are set only by the seven-argument constructor.
        /// </summary>
        public class LicenceObject {
            public string Id { get; set; }
            public bool IsChecked { get; set; }

            public string Name { get; }
            public DateTime From { get; }
            public DateTime To { get; }
            public bool IsActivated { get; set; }
            public bool IsServerLicence { get; }
            public int ServerLicenceCount { get; }
            public bool EnableFreeViewer { get; }

            /// <summary>
            ///     Server licence
            /// </summary>
            public LicenceObject(string id, string name, DateTime from, DateTime to, bool activated, int serverLicenceCount, bool enableFreeViewer) : this(id, name, from, to, activated) {
                // The five-argument constructor runs first, so only the server-licence fields are
                // set here.
                IsServerLicence = true;
                ServerLicenceCount = serverLicenceCount;
                EnableFreeViewer = enableFreeViewer;
            }

            public LicenceObject(string id, string name, DateTime from, DateTime to, bool activated) {
                Id = id;
                Name = name;
                From = from;
                To = to;
                IsActivated = activated;
            }

            /// <summary>
            /// Fractional length of the licence period in days, computed from From and To.
            /// </summary>
            public double Days => (To - From).TotalDays;

            /// <summary>
            /// Activation is checked before expiry, so an activated, expired product shows "Already
            /// activated".
            /// </summary>
            public string Info {
                get {
                    if (IsActivated) {
                        return "Already activated";
                    }

                    if (Expired) {
                        return "Expired";
                    }

                    // The "####" format rounds Days to a whole number with no leading zeros, so
                    // 364.8 days shows as "+365", while a zero-length period shows an empty
                    // number, as "(+)".
                    return $"{From.ToShortDateString()} (+{Days:####})";
                }
            }

            /// <summary>
            /// Both checks compare against local DateTime.Now, so they can change while the object
            /// is held.
            /// </summary>
            public bool Expired => To < DateTime.Now;

            public bool IsInFuture => From > DateTime.Now;

            /// <summary>
            /// Server licences are never available here, whatever their dates or activation state.
            /// </summary>
            public bool IsAvailable => !Expired && !IsActivated && !IsServerLicence;
        }

        /// <summary>
        /// Any value other than Production adds a "debug" field with the enum name to requests.
        /// </summary>
        public enum LicenceServerSite {
            Production,
            Demo,
            Dev,
            Stag,
        }

        public static void UpdateServerURL(string licenceServerTmp) {
            // Only absolute URIs are accepted; other input leaves the current server unchanged
            // without notice.
            if (Uri.TryCreate(licenceServerTmp, UriKind.Absolute, out var uriResult)) {
                // The trailing slash is trimmed because endpoint paths are appended with a leading
                // "/", which would otherwise give a double slash.
                var val = uriResult.ToString().TrimEnd('/');
                Alvetro.Utils.ECrashLog.sLogMessage($"Updating service URI to {val}");
                _licenceServer = val;
            }
        }
    }
}
