/*
 * Runs the ObvoRix client services, resolved from a DI container, against LocalHttpsServer, with
 * Serve playing the site. Login checks the X-Email and X-Password headers and returns the tokens
 * as JSON in a user-context response header. refresh-token issues a new access token. Every other
 * path needs "Bearer " plus the latest token, or it gets 401. NewToken builds a JWT whose exp is
 * now plus tokenSeconds, so a test can shorten the lifetime to force a refresh. The tests then
 * check the order and bodies of the requests the site received.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvoRix;
using ObvoRix.Interfaces;
using Xunit;

namespace Tests.ObvoRixPart
{
    /// <summary>
    /// The survey-management site, played by a local HTTPS server: login hands out a JWT in the
    /// user-context header, refresh a new one; other calls need the latest access token.
    /// </summary>
    public class ObvoRixClientTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test has its own server and its own
        /// Received list.
        /// </summary>
        private readonly LocalHttpsServer site = new LocalHttpsServer();
        /// <summary>
        /// Only the most recently issued token is accepted. After a refresh, the old one gets 401.
        /// </summary>
        private string currentToken;
        /// <summary>
        /// Lifetime in seconds of the next token that NewToken issues.
        /// </summary>
        private int tokenSeconds = 3600;

        public ObvoRixClientTests()
        {
            site.Handler = Serve;
        }

        /// <summary>
        /// Produces Base64url as used in JWT segments: '+' becomes '-', '/' becomes '_', and the
        /// trailing '=' padding is dropped.
        /// </summary>
        private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private string NewToken()
        {
            long exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + tokenSeconds;
            // The payload carries sub, email and exp. The third segment is a random GUID where a
            // signature would be.
            currentToken = B64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + B64("{\"sub\":\"u-1\",\"email\":\"ann@example.org\",\"exp\":" + exp + "}") + "." + B64(Guid.NewGuid().ToString());
            return currentToken;
        }

        private LocalHttpsServer.Response Serve(LocalHttpsServer.Request r)
        {
            var ok = new LocalHttpsServer.Response();
            if (r.Path == "/api/v1/users/login")
            {
                if (r.Headers["X-Email"] != "ann@example.org" || r.Headers["X-Password"] != "secret") return new LocalHttpsServer.Response { Status = 401 };
                // The tokens arrive only in the user-context header. The body stays empty.
                ok.Headers["user-context"] = JsonConvert.SerializeObject(new { auth_token = NewToken(), refresh_token = "r-1", userid = "u-1", email = "ann@example.org" });
                return ok;
            }
            if (r.Path == "/api/v1/users/refresh-token" && r.Headers["X-Refresh-Token"] == "r-1")
            {
                // A refreshed token lasts an hour again, so it cannot expire a second time during
                // the test.
                tokenSeconds = 3600;
                ok.Body = JsonConvert.SerializeObject(new { items = new { auth_token = NewToken(), refresh_token = "r-1" } });
                return ok;
            }
            // Everything below login and refresh requires the current bearer token.
            if (!r.Headers.TryGetValue("Authorization", out var auth) || auth != "Bearer " + currentToken) return new LocalHttpsServer.Response { Status = 401 };
            // Requests are routed on method plus path, so a GET to a POST route falls through to
            // 404.
            switch (r.Method + " " + r.Path)
            {
                case "GET /api/v1/users/me":
                    ok.Body = "{\"items\":{\"userid\":\"u-1\",\"full_name\":\"Ann\",\"preferences\":{\"distance-system-preferences-units\":\"metric\"}}}";
                    break;
                case "POST /api/v1/surveys/s-1/files":
                    // The fid f-9 returned here is what the content upload route below expects.
                    ok.Body = "{\"items\":[{\"fileCreationStatus\":[{\"fid\":\"f-9\",\"status\":\"created\"}]}]}";
                    break;
                case "POST /api/v1/surveys/s-1/files/f-9/content":
                case "POST /api/v1/surveys/s-1/files/f-9/render":
                    break;
                case "GET /api/v1/users/u-1/surveys":
                    // Two surveys are listed. Looking up "Harbour" by name must pick the second
                    // one, s-1.
                    ok.Body = "{\"items\":[{\"surveys\":[{\"surveyUuid\":\"s-0\",\"name\":\"Other\"},{\"surveyUuid\":\"s-1\",\"name\":\"Harbour\",\"private\":true,\"mainEpsg\":\"32632\"}]}]}";
                    break;
                case "GET /api/v1/surveys/s-1/files":
                    // fileSize 6 is the byte length of "1 2 3\n", the body the content route
                    // returns.
                    ok.Body = "{\"items\":[{\"fileStatusList\":[{\"fileUuid\":\"f-9\",\"name\":\"a.xyz\",\"filePath\":\"/lines/\",\"fileSize\":6,\"status\":\"loaded\"}]}]}";
                    break;
                case "GET /api/v1/surveys/s-1/files/f-9/content":
                    ok.Body = "1 2 3\n";
                    break;
                default:
                    return new LocalHttpsServer.Response { Status = 404 };
            }
            return ok;
        }

        /// <summary>
        /// Services are resolved from a fresh scope, so each call gets its own set of scoped
        /// services.
        /// </summary>
        private IServiceProvider Services(Uri site) =>
            new ServiceCollection().AddBrabeNexServices(site, 30, "v1").BuildServiceProvider().CreateScope().ServiceProvider;

        [Fact]
        public async Task Login_ThenUserInfo_RefreshesTheExpiredToken()
        {
            // With a 2 s token and the 3 s sleep below, the token has expired when
            // GetUserInfoAsync runs. The site must therefore see a refresh between the login and
            // the call to /me.
            tokenSeconds = 2;
            var services = Services(site.SiteUrl);

            var login = await services.GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "secret");
            Assert.True(login.IsSuccess, login.StatusMessage);
            Assert.Equal("u-1", login.UserId);

            Thread.Sleep(3000);
            var user = await services.GetRequiredService<IUserServiceStrategy>().GetUserInfoAsync();

            Assert.Equal("Ann", user.FullName);
            Assert.Equal("metric", user.Preferences.DistanceSystemPreferencesUnits);
            Assert.Equal(new[] { "/api/v1/users/login", "/api/v1/users/refresh-token", "/api/v1/users/me" }, site.Received.Select(q => q.Path));
        }

        [Fact]
        public async Task UploadFile_SendsHashThenContent()
        {
            var services = Services(site.SiteUrl);
            await services.GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "secret");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xyz");
            File.WriteAllText(file, "1 2 3\n");

            bool uploaded = await services.GetRequiredService<IFileTransferServiceStrategy>().UploadFileToSurveyAsync("s-1", file, "/lines/");

            Assert.True(uploaded);
            // Received[0] is the login and [1] is the metadata request. It has to carry the file
            // name and the lowercase hex SHA-256 of the content before the content itself is sent
            // as [2].
            var meta = JObject.Parse(site.Received[1].BodyText)["files"]["files"][0];
            Assert.Equal(Path.GetFileName(file), (string)meta["name"]);
            string sha = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("1 2 3\n"))).Replace("-", "").ToLowerInvariant();
            Assert.Equal(sha, (string)meta["hash"]);
            Assert.Equal("1 2 3\n", site.Received[2].BodyText);
        }

        [Fact]
        public async Task SurveyByName_ListsFiles_AndDownloadsOne()
        {
            var services = Services(site.SiteUrl);
            await services.GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "secret");
            var fileSystem = services.GetRequiredService<IFileSystemServiceStrategy>();

            var survey = await fileSystem.UserSurveyPreviewByNameAsync("u-1", "Harbour");
            var file = Assert.Single(await fileSystem.ListFilesForSurveyAsync(survey.Id));
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            bool downloaded = await services.GetRequiredService<IFileTransferServiceStrategy>().DownloadFileAsync(file, dir);

            Assert.Equal("s-1", survey.Id);
            Assert.True(survey.Private);
            Assert.Equal("/lines/a.xyz", file.FilePath + file.Name);
            Assert.True(downloaded);
            Assert.Equal("1 2 3\n", File.ReadAllText(Path.Combine(dir, "a.xyz")));
        }

        [Fact]
        public async Task VisualizeVector_SendsNoVerticalSettings()
        {
            var services = Services(site.SiteUrl);
            await services.GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "secret");

            // A vertical EPSG and z-positive-down are passed for a vector product. The body is
            // expected to send vertical_epsg and custom_vertical_offset as null and to leave
            // z_positive_down out.
            bool accepted = await services.GetRequiredService<ISurveyManagementServiceStrategy>().VisualizeFileAsPointsAsync("s-1", "f-9",
                new ObvoRix.Models.Domain.RenderPointsRequestDomain { DataProductType = "vector", Epsg = "32632", VerticalEpsg = "5714", ZPositiveDown = true });

            Assert.True(accepted);
            var p = (JObject)JObject.Parse(site.Received.Last().BodyText)["params"];
            Assert.Null(p.Property("z_positive_down"));
            Assert.Equal(JTokenType.Null, p["vertical_epsg"].Type);
            Assert.Equal(JTokenType.Null, p["custom_vertical_offset"].Type);
            Assert.Equal("32632", (string)p["epsg"]);
        }

        [Fact]
        public async Task Login_WrongPassword_ReportsFailedRequest()
        {
            var login = await Services(site.SiteUrl).GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "wrong");

            Assert.False(login.IsSuccess);
            // On a 401, the status message names the full URL of the failed POST.
            Assert.Equal($"An error occurred: Error occurred while making POST request to {site.SiteUrl}api/v1/users/login.", login.StatusMessage);
        }

        [Fact]
        public async Task Login_OverPlainHttp_IsRefusedBeforeSending()
        {
            // An http address is refused before anything is sent, which the empty Received list
            // below confirms.
            var login = await Services(new Uri("http://127.0.0.1:9/")).GetRequiredService<ISecurityServiceStrategy>().LoginAsync("ann@example.org", "secret");

            Assert.False(login.IsSuccess);
            Assert.Equal("Login failed: The login endpoint must be a well formed HTTPS request.", login.StatusMessage);
            Assert.Empty(site.Received);
        }

        /// <summary>
        /// Stops the server and removes its trusted certificate and temp files.
        /// </summary>
        public void Dispose() => site.Dispose();
    }
}
