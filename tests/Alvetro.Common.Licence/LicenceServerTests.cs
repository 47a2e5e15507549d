/*
 * Checks the licence client against a local server that refuses every key. Each test repoints the
 * static LicenceServer at a loopback port, so all tests share that client state. The named xUnit
 * collection stops the tests from running in parallel. Together the tests cover a refused key, a
 * malformed key that never reaches the network, and a closed port.
 */
using System.Threading.Tasks;
using Alvetro.Common.Licence;
using Xunit;

namespace Tests.Licence
{
    [Collection("Licence server")]
    public class LicenceServerTests
    {
        [Fact]
        public async Task CheckLicence_RefusedByServer()
        {
            using (var server = new RefusingLicenceServer())
            {
                LicenceServer.UpdateServerURL("http://127.0.0.1:" + server.Port + "/");
                // The key is passed with a dash and a space. The returned licence and the posted
                // "key" field both hold only its nine digits. The numeric PC code is sent as a
                // quoted string.
                var status = await LicenceServer.CheckLicence("123-456 789", 1234567, LicenceServer.LicenceServerSite.Production);
                Assert.False(status.IsValid);
                Assert.Equal("Slow down. Don't guess", status.Error);
                Assert.Equal("123456789", status.Licence);
                Assert.Contains(server.Requests, r => r.StartsWith("/Check.php ") && r.Contains("\"key\":\"123456789\"") && r.Contains("\"PCcode\":\"1234567\""));
            }
        }

        [Fact]
        public async Task CheckLicence_NotNineDigits_AsksNoServer()
        {
            using (var server = new RefusingLicenceServer())
            {
                LicenceServer.UpdateServerURL("http://127.0.0.1:" + server.Port);
                // With the dash dropped, only eight digits remain, so the key is rejected locally
                // and the server's request list stays empty.
                var status = await LicenceServer.CheckLicence("1234-5678", null, LicenceServer.LicenceServerSite.Production);
                Assert.Equal("Not a key", status.Error);
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public async Task UnreachableServer_NoConnectionAndNoActivator()
        {
            // No server is started on this port, so every call fails to connect. The check reports
            // the connection error, and CheckConnection and GetActivatorProgram both return null.
            LicenceServer.UpdateServerURL("http://127.0.0.1:" + RefusingLicenceServer.ClosedPort());
            var status = await LicenceServer.CheckLicence("123456789", 1234567, LicenceServer.LicenceServerSite.Production);
            Assert.Equal("Could not connect to ALVETRO", status.Error);
            Assert.Null(await LicenceServer.CheckConnection());
            Assert.Null(LicenceServer.GetActivatorProgram());
        }
    }
}
