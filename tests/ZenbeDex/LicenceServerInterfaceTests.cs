/*
 * Points LicenceServerInterface at a local RefusingLicenceServer, or at a closed port, and checks
 * the texts and exceptions it returns. Host and port live in static AlvetroLock properties, so the
 * tests share the Licence server collection, which xUnit runs one test at a time, and each test
 * sets them before calling.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Alvetro;
using Newtonsoft.Json;
using Xunit;
using ZenbeDex;

namespace Tests.Licence
{
    [Collection("Licence server")]
    public class LicenceServerInterfaceTests
    {
        private static RefusingLicenceServer PointAt(RefusingLicenceServer server)
        {
            AlvetroLock.LicenceServerHost = "127.0.0.1";
            AlvetroLock.LicenceServerPort = server.Port;
            return server;
        }

        [Fact]
        public async Task RefusingServer_NoAuthorisationAndNoCheckout()
        {
            using (var server = PointAt(new RefusingLicenceServer()))
            {
                Assert.False(LicenceServerInterface.IsAuthorised());
                // The server's 403 body Refused comes back with an ERROR: prefix, and row id 7 is
                // sent as a string in the JSON body of the /checkout request.
                Assert.Equal("ERROR: Refused", LicenceServerInterface.CheckoutLicence("Test", 1700000000, 3600, 7));
                Assert.Contains(server.Requests, r => r.StartsWith("/checkout ") && r.Contains("\"rowId\":\"7\""));
                // The async check returns the server's text itself, without the prefix.
                Assert.Equal("Refused", await LicenceServerInterface.IsAuthorisedAsync(CancellationToken.None));
            }
        }

        [Fact]
        public void Settings_ParseFromServerAnswer()
        {
            using (var server = PointAt(new RefusingLicenceServer()))
            {
                // Only /getSettings can be answered, and this JSON leaves out
                // DefaultCheckoutLength_secs.
                server.Answers["/getSettings"] = "{\"MaxCheckoutLength_secs\":172800,\"enableHandIn\":0,\"FloatingLength_secs\":900}";
                var settings = JsonConvert.DeserializeObject<LicenceServerInterface.ServiceSettings>(LicenceServerInterface.GetSettings());
                Assert.Equal(172800, settings.MaxCheckoutLength_secs);
                Assert.Equal(0, settings.enableHandIn);
                Assert.Equal(900, settings.FloatingLength_secs);
                // The missing field keeps its default of three days, 3 × 24 × 60 × 60 = 259200
                // seconds.
                Assert.Equal(3 * 24 * 60 * 60, settings.DefaultCheckoutLength_secs);
            }
        }

        [Fact]
        public async Task UnreachableServer_GivesErrorText()
        {
            AlvetroLock.LicenceServerHost = "127.0.0.1";
            AlvetroLock.LicenceServerPort = RefusingLicenceServer.ClosedPort();
            // With nothing listening, the synchronous calls return error text while the async
            // check lets HttpRequestException out.
            Assert.StartsWith("ERROR: Unknown error", LicenceServerInterface.GetSettings());
            Assert.StartsWith("ERROR: Unknown error", LicenceServerInterface.HandInLicence("id"));
            await Assert.ThrowsAsync<HttpRequestException>(() => LicenceServerInterface.IsAuthorisedAsync(CancellationToken.None));
        }
    }
}
