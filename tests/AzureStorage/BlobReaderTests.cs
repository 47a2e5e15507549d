/*
 * Tests BlobReader against a throwaway Azurite blob emulator that AzuriteFixture creates once for
 * the test class through IClassFixture. The fixture picks a free loopback port and starts
 * azurite-blob with an in-memory store and a single account whose key is random. It waits until
 * the port accepts connections, then seeds container "survey" with one .csv blob and one blob
 * without an extension. The tests check listing and downloading into a directory. They also check
 * that failures are added to the caller's error list rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Azure.Storage.Blobs;
using AzureStorage;
using Xunit;

namespace Tests.AzureStoragePart
{
    /// <summary>
    /// Runs the Azurite blob emulator (npm package azurite) on 127.0.0.1 for the tests.
    /// </summary>
    public sealed class AzuriteFixture : IDisposable
    {
        private readonly Process process;
        public readonly string ConnectionString;

        public AzuriteFixture()
        {
            // Binding a listener to port 0 and stopping it again yields a port number that was
            // free at that moment.
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            // A Base64-encoded random GUID serves as the account key. It reaches Azurite through
            // AZURITE_ACCOUNTS as "name:key" and is repeated in the connection string, so the
            // client signs requests with the same key.
            string key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            process = Process.Start(new ProcessStartInfo("azurite-blob",
                $"--blobHost 127.0.0.1 --blobPort {port} --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetTempPath(),
              EnvironmentVariables = { ["AZURITE_ACCOUNTS"] = "survey1:" + key } });
            // The blob endpoint carries the account name in its path, which is the path-style
            // addressing used with a bare IP address.
            ConnectionString = $"DefaultEndpointsProtocol=http;AccountName=survey1;AccountKey={key};BlobEndpoint=http://127.0.0.1:{port}/survey1;";
            // Polls up to 100 times at 100 ms, about 10 s, until a TCP connect succeeds. If no
            // connect ever succeeds, the loop just ends and the container creation below fails.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; } catch (SocketException) { Thread.Sleep(100); }
            }
            // A fixture whose constructor throws is never created, so nothing else can dispose it.
            // The catch therefore kills the emulator itself before rethrowing.
            try
            {
                var container = new BlobContainerClient(ConnectionString, "survey");
                container.Create();
                container.UploadBlob("lines/line1.csv", new BinaryData("E,N\n1,2\n"));
                container.UploadBlob("lines/readme", new BinaryData("no extension"));
            }
            catch { Dispose(); throw; }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { process.Kill(); } catch (InvalidOperationException) { }
        }
    }

    public class BlobReaderTests : IClassFixture<AzuriteFixture>
    {
        private readonly BlobReader reader;

        public BlobReaderTests(AzuriteFixture azurite)
        {
            reader = new BlobReader(azurite.ConnectionString);
        }

        [Fact]
        public void ListsContainersAndFileBlobs_AndDownloadsOne()
        {
            var errors = new List<string>();
            Assert.Contains("survey", reader.GetBlobContainerNames(errors));
            // Only line1.csv is expected, so the extension-less "readme" blob must be left out of
            // the item listing.
            Assert.Equal(new[] { "lines/line1.csv" }, reader.GetBlobItemNames("survey", errors));

            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string path = reader.DownloadBlobToFile("survey", "lines/line1.csv", dir, errors);

            // The file is saved under the last path segment of the blob name, without the "lines/"
            // prefix.
            Assert.Equal(Path.Combine(dir, "line1.csv"), path);
            Assert.Equal("E,N\n1,2\n", File.ReadAllText(path));
            Assert.Empty(errors);
        }

        [Fact]
        public void MissingBlobOrContainer_IsReportedInErrors()
        {
            var errors = new List<string>();

            // Both failures are appended to errors in call order, and the calls return null or an
            // empty list instead of throwing.
            Assert.Null(reader.DownloadBlobToFile("survey", "lines/none.csv", Path.GetTempPath(), errors));
            Assert.Empty(reader.GetBlobItemNames("nocontainer", errors));

            Assert.Equal(2, errors.Count);
            Assert.StartsWith("Failed to download blob data none.csv", errors[0]);
            Assert.StartsWith("Failed to iterate through blob of nocontainer container", errors[1]);
        }
    }
}
