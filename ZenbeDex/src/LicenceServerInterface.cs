/*
 * Talks to a licence server over plain HTTP on behalf of this machine. Each licence operation
 * becomes a hand-built JSON POST, or a GET for settings, sent through one shared HttpClient. Host,
 * port, token and timeout are read from Alvetro.AlvetroLock whenever a URL or client is built.
 * Callers get the response body back as a string. PostJson and GetJson block on the async calls
 * and report failures as text starting with "ERROR" instead of throwing, so callers test that
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace ZenbeDex
{
    public class LicenceServerInterface
    {
        /// <summary>
        /// No method here creates or fills this type; GetSettings returns the raw server text
        /// instead.
        /// </summary>
        public class ServiceSettings
        {
            public int Version { get; set; } = 0;

            public int ServerPort { get; set; } = 16516;
            public long ServerPCCode { get; set; } = -1;
            /// <summary>
            /// These flags are ints that default to 1, not bools.
            /// </summary>
            public int enableHandIn { get; set; } = 1;
            public int enableExtend { get; set; } = 1;

            /// <summary>
            /// 864000 seconds is ten days and 3600 is one hour.
            /// </summary>
            public int ALVETROMaxCheckoutLength_secs { get; set; } = 864000;
            public int ALVETROMinCheckoutLength_secs { get; set; } = 1;
            public int ALVETROMaxFloatingLength_secs { get; set; } = 3600;

            /// <summary>
            /// These are written as products: 1*24*60*60*3 = 259200 s (three days), the maximum is
            /// 864000 s (ten days) and floating is 30*60 = 1800 s.
            /// </summary>
            public int DefaultCheckoutLength_secs { get; set; } = 1 * 24 * 60 * 60 * 3;
            public int MaxCheckoutLength_secs { get; set; } = 1 * 24 * 60 * 60 * 10;
            public int FloatingLength_secs { get; set; } = 30 * 60;
        }

        private static HttpClient __httpClient = null;

        /// <summary>
        /// These are read on every access, so a changed host or port takes effect on the next
        /// request without rebuilding the client.
        /// </summary>
        private static int Port => Alvetro.AlvetroLock.LicenceServerPort;
        private static string Host => Alvetro.AlvetroLock.LicenceServerHost;

        private static string Token => Alvetro.AlvetroLock.LicenceServerToken;

        public static HttpClient HttpClient
        {
            get
            {
                if (__httpClient != null)
                {
                    return __httpClient;
                }

                // The client is created once, on first access. The timeout, in milliseconds, is
                // read only at this moment, so a later change needs UpdateClientTimeout.
                __httpClient = new HttpClient();
                __httpClient.Timeout = TimeSpan.FromMilliseconds(Alvetro.AlvetroLock.LicenceServerTimeout);

                return __httpClient;
            }
        }

        /// <summary>
        /// This replaces the shared client rather than setting Timeout on it, because HttpClient
        /// rejects a Timeout change after it has sent a request. The old instance is dropped
        /// without Dispose.
        /// </summary>
        public static void UpdateClientTimeout()
        {
            __httpClient = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(Alvetro.AlvetroLock.LicenceServerTimeout) };
        }

        private static string Server
        {
            get
            {
                return $"http://{Host}:{Port}";
            }
        }

        /// <summary>
        /// Any network failure or non-success status counts as not authorised. A successful body is
        /// never inspected.
        /// </summary>
        public static bool IsAuthorised()
        {
            return !PostJson("/isAuthorised", new Dictionary<string, string>()
            {
                {"Source", Environment.MachineName }
            }).StartsWith("ERROR");
        }

        /// <summary>
        /// Only Source and a Unix-seconds Time are sent here, not the common user, machine and
        /// token fields. Exceptions from PostAsync are not caught.
        /// </summary>
        public static async Task<string> IsAuthorisedAsync(CancellationToken token)
        {
            var jsonValues = new Dictionary<string, string>()
            {
                {"Source", Environment.MachineName },
                {"Time", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()}
            }.Select(d => "\"" + d.Key + "\":\"" + d.Value + "\"");
            var jsonContent = new StringContent("{" + string.Join(",", jsonValues) + "}", Encoding.UTF8, "application/json");
            HttpResponseMessage response = await HttpClient.PostAsync(Server + "/isAuthorised", jsonContent, token);
            if (!response.IsSuccessStatusCode)
            {
                // A non-empty error body is returned as is, possibly without an ERROR prefix. An
                // empty body maps 401 to a fixed message and every other status to "Unknown
                // error".
                string errString = response.Content.ReadAsStringAsync().Result;
                if (!string.IsNullOrWhiteSpace(errString))
                {
                    return errString;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return "ERROR: Server is not authorised";
                    }
                    else
                    {
                        return "ERROR: Unknown error";
                    }
                }
            }
            // Cancellation is checked only after the status check, so an error status still
            // returns its text when cancellation was requested.
            token.ThrowIfCancellationRequested();

            string retValue = response.Content.ReadAsStringAsync().Result;

            token.ThrowIfCancellationRequested();
            return retValue;
        }

        /// <summary>
        /// The key here is lower-case "source", unlike "Source" in the authorisation calls.
        /// </summary>
        public static string GetServerLicences(string source)
        {
            var jsonValues = new Dictionary<string, string>() { { "source", source } };

            return PostJson("/getServerLicences", jsonValues);
        }

        /// <summary>
        /// timeout is in milliseconds; 0 or less leaves only the client's own Timeout in force.
        /// </summary>
        private static string GetJson(string path, int timeout = 0)
        {
            try
            {
                HttpResponseMessage response;
                if (timeout > 0)
                {
                    // The first GET is waited on for up to timeout ms. If it completes, a second
                    // GET is sent and its result is used; otherwise "ERROR: Timeout" is returned.
                    var doWait = HttpClient.GetAsync(Server + path).Wait(timeout);
                    if (doWait)
                        response = HttpClient.GetAsync(Server + path).Result;
                    else
                        return "ERROR: Timeout";
                }
                else
                {
                    response = HttpClient.GetAsync(Server + path).Result;
                }

                if (!response.IsSuccessStatusCode)
                {
                    // An empty error body yields just "ERROR: ".
                    return "ERROR: " + response.Content.ReadAsStringAsync().Result;
                }
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                // TLS authentication failures get a fixed message. Everything else, including the
                // AggregateException thrown by .Result, falls to the generic branch.
                return "ERROR: Connection not secure";
            }
            catch (Exception e)
            {
                return "ERROR: Unknown error. " + e.Message;
            }
        }

        /// <summary>
        /// The common fields come first, then the caller's pairs in order. Duplicate keys are not
        /// merged, so a repeated key appears twice. Every value is sent as a JSON string, e.g.
        /// {"user":"u",...,"token":"t","length":"3600"}.
        /// </summary>
        private static string PostJson(string path, Dictionary<string, string> values)
        {
            var jsonValues = new Dictionary<string, string>()
            {
                {"user", Environment.UserName },
                {"machine", Environment.MachineName },
                {"pcCode", Alvetro.AlvetroLock.GetPCNumber().ToString()},
                {"session", Alvetro.AlvetroLock.GetSessionId()},
                {"token", Token}
            }.Concat(values).Select(d => "\"" + d.Key + "\":\"" + d.Value + "\"");

            try
            {
                var jsonContent = new StringContent("{" + string.Join(",", jsonValues) + "}", Encoding.UTF8, "application/json");
                HttpResponseMessage response = HttpClient.PostAsync(Server + path, jsonContent).Result;
                if (!response.IsSuccessStatusCode)
                {
                    return "ERROR: " + response.Content.ReadAsStringAsync().Result;
                }
                return response.Content.ReadAsStringAsync().Result;
            }
            catch (System.Security.Authentication.AuthenticationException)
            {
                return "ERROR: Connection not secure";
            }
            catch (Exception e)
            {
                return "ERROR: Unknown error. " + e.Message;
            }
        }

        /// <summary>
        /// from is a Unix time in seconds and length is in seconds; both are sent as strings.
        /// </summary>
        public static string CheckoutLicence(string source, in long fromUnix, in int lengthSeconds, in int rowId)
        {
            var path = "/checkout";
            var jsonValues = new Dictionary<string, string>()
            {
                {"source", source },
                {"from", fromUnix.ToString() },
                {"length", lengthSeconds.ToString() },
                {"rowId", rowId.ToString() }
            };

            return PostJson(path, jsonValues);
        }

        /// <summary>
        /// userPCcode is sent alongside the pcCode that PostJson always adds for this machine.
        /// </summary>
        public static string CheckoutLicence(string source, in long fromUnix, in int lengthSeconds, in int rowId, long pcCode)
        {
            var path = "/checkout";
            var jsonValues = new Dictionary<string, string>()
            {
                {"source", source },
                {"from", fromUnix.ToString() },
                {"length", lengthSeconds.ToString() },
                {"rowId", rowId.ToString() },
                {"userPCcode", pcCode.ToString() }
            };

            return PostJson(path, jsonValues);
        }

        public static string CheckoutLicence(string source, in long fromUnix, in int lengthSeconds, in int rowId, long pcCode, string sessionId)
        {
            // A null or empty session falls back to the pcCode overload, so userSessionId is never
            // sent empty.
            if (string.IsNullOrEmpty(sessionId))
            {
                return CheckoutLicence(source, fromUnix, lengthSeconds, rowId, pcCode);
            }

            var path = "/checkout";
            var jsonValues = new Dictionary<string, string>()
            {
                {"source", source },
                {"from", fromUnix.ToString() },
                {"length", lengthSeconds.ToString() },
                {"rowId", rowId.ToString() },
                {"userPCcode", pcCode.ToString() },
                {"userSessionId", sessionId.ToString(CultureInfo.InvariantCulture) }
            };

            return PostJson(path, jsonValues);
        }

        /// <summary>
        /// The licence is identified by dongleId, not by source and rowId; from and length mean the
        /// same as in CheckoutLicence.
        /// </summary>
        public static string ExtendLicence(in string dongleId, in long fromUnix, in int lengthSeconds)
        {
            var path = "/extend";
            var jsonValues = new Dictionary<string, string>()
            {
                {"from", fromUnix.ToString() },
                {"length", lengthSeconds.ToString() },
                {"dongleId", dongleId }
            };

            return PostJson(path, jsonValues);
        }

        public static string HandInLicence(in string dongleId)
        {
            var path = "/handin";
            var jsonValues = new Dictionary<string, string>() { { "dongleId", dongleId } };

            return PostJson(path, jsonValues);
        }

        /// <summary>
        /// This uses GET, so only the client's Timeout applies and no token, user or machine fields
        /// are sent.
        /// </summary>
        public static string GetSettings()
        {
            return GetJson("/getSettings");
        }
    }
}
