/*
 * Runs the Azurite blob emulator on a free loopback port with a random account key, seeds it with
 * a GPX route, and checks that the program's storage connection can load that blob as a digitized
 * line. The connection node is created through the program's own dialog. Its load action is
 * invoked by reflection, and its two list dialogs are answered by Pick, first the container and
 * then the blob. The emulator process is killed in the finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alvetro.Utils;
using Azure.Storage.Blobs;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsH
{
    // H49: connect to Azure storage (the connection string asked for) against the Azurite blob emulator on
    // 127.0.0.1; the node's "Load blob..." picks a container and a blob, downloads it and drops it on the project.
    public class AzureTests
    {
        static void Pick(string row)
        {
            // Waits for the list dialog, selects the row with the given text and sets DialogResult
            // to OK to confirm it; First throws if no row matches.
            var list = W.Dialog<ListSelectWindow>();
            W.Do(() =>
            {
                list.getListSelectControl().listView1.Items.Cast<ListViewItem>().First(i => i.Text == row).Selected = true;
                list.DialogResult = DialogResult.OK;
            });
        }

        [Fact]
        public void ABlobPickedFromTheStorageIsLoadedIntoTheProject()
        {
            // Binding to port 0 lets the system pick a free port, which is released again so the
            // emulator can take it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // A GUID's 16 bytes in base64 form the account key, which the emulator receives as
            // survey1:key.
            string key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var azurite = Process.Start(new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort {port} --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent")
                { UseShellExecute = false, WorkingDirectory = Path.GetTempPath(), EnvironmentVariables = { ["AZURITE_ACCOUNTS"] = "survey1:" + key } });
            try
            {
                string connection = $"DefaultEndpointsProtocol=http;AccountName=survey1;AccountKey={key};BlobEndpoint=http://127.0.0.1:{port}/survey1;";
                // Polls up to 100 times, 100 ms apart, until the emulator accepts connections.
                for (int i = 0; i < 100 && !Try(() => new TcpClient("127.0.0.1", port).Close()); i++)
                    Thread.Sleep(100);
                var container = new BlobContainerClient(connection, "routes");
                container.Create();
                container.UploadBlob("cable/route.gpx", new BinaryData("<gpx>\n<trk>\n<name>Export cable</name>\n<trkseg>\n" +
                    "<trkpt lat=\"59.900\" lon=\"10.700\"/>\n<trkpt lat=\"59.902\" lon=\"10.703\"/>\n</trkseg>\n</trk>\n</gpx>\n"));
                // A second, empty container gives the container list more than one row to choose
                // from.
                new BlobContainerClient(connection, "empty").Create();

                // BeginInvoke runs the connect action on the UI thread without blocking, so Fill
                // can answer its dialog from this thread.
                W.Form.BeginInvoke(new Action(GlobalSingleton.DataModel.onConnectToAzureStorage));
                W.Fill("Azure storage access", ("Connection string", connection));
                AzureConnection node = null;
                Assert.True(W.Wait(() => (node = GlobalSingleton.DataModel.getSelectable<AzureConnection>()) != null));
                // Its action "Load blob..." needs the program feature General, which the licence table (not in the
                // sources) grants no product, so the menu leaves it out; behind that check the action runs as follows.
                var items = W.Do(() => { var m = new ContextMenuStrip(); node.GetContextMenuItems(m.Items); return m.Items.Cast<ToolStripItem>().Select(i => i.Text).ToList(); });
                Assert.DoesNotContain("Load blob...", items);
                LoadBlob(node);
                Pick("routes");
                Pick("cable/route.gpx");
                // The line is named after the GPX track name and holds the track's two points.
                Assert.True(W.Wait(() => GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Any(x => x.EModel.Name == "Export cable")), string.Join("; ", W.Messages));
                Assert.Equal(2, W.Do(() => GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().First(x => x.EModel.Name == "Export cable").m_vPointList_cm.Count));
            }
            finally
            {
                azurite.Kill();
                azurite.WaitForExit();
                azurite.Dispose();
            }
        }

        /// <summary>
        /// Invokes the private load handler on the UI thread without waiting for it, because it
        /// goes on to show the list dialogs that Pick answers.
        /// </summary>
        static void LoadBlob(AzureConnection node) => W.Form.BeginInvoke(new Action(() =>
            typeof(AzureConnection).GetMethod("onLoadBlob", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, null)));

        static bool Try(Action a)
        {
            // Only a SocketException counts as "not ready yet"; any other exception propagates.
            try { a(); return true; } catch (SocketException) { return false; }
        }
    }
}
