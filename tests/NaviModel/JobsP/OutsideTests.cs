using System;
using System.IO;
using System.Linq;
using NaviModel;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsP
{
    // H46, H47: links to outside programs that can't run here (NaviEdit's SQL Server, a CARIS HIPS installation):
    // each job runs to its hand-over, and the tests check what it hands over and what its code reports.
    public class OutsideTests
    {
        // H46: "Connect to NaviEdit" stops at its feature check; behind it, the NaviEdit database folder opens its
        // SQL Server connection to the server given (a peer here takes what the client sends and hangs up, as no
        // SQL Server runs here), and the program reports the failure as its entry does.
        [Fact]
        public void NaviEditRunsToItsSqlServerConnection()
        {
            W.Answer();
            W.Form.BeginInvoke(new Action(DM.onConnectToNaviEdit));
            Assert.Contains("ConnectToNaviEdit", W.Message("Missing Program Feature"));

            using (var sql = new Steps.Peer(0, (s, p) =>
            {
                var head = Steps.Read(s, 8); // a TDS packet header: type, status, length (big-endian)
                int length = head[2] << 8 | head[3];
                p.Received.Enqueue(head[0] + ":" + (Steps.Read(s, length - 8) != null));
            }))
            {
                var login = W.Do(() => new NaviEditDatabaseSelect());
                login.server = "127.0.0.1," + sql.Port;
                login.database = "NaviEdit_Survey";
                login.auth = DatabaseAuthentication.SQLServerUserPassword;
                var error = Assert.ThrowsAny<Exception>(() => new NEFolder(new NEDBAccess.DbLogin
                    { auth = login.auth, SQLServerName = login.server, SQLDataBase = login.database, userName = "surveyor", passWord = "pw" }));
                Assert.True(W.Wait(() => sql.Received.Count == 1));
                Assert.Contains(sql.Received.Single(), new[] { "18:True", "16:True" }); // pre-login or login packet, whole
                Assert.IsAssignableFrom<System.Data.Common.DbException>(error is System.Reflection.TargetInvocationException ? error.InnerException : error);
            }
        }

        // H47: "Connect to CARIS HIPS" scans the folder chosen for HIPS projects (project\vessel\day\line folders
        // holding ProcessedDepths); first it asks the HIPS I/O library, which needs a CARIS installation.
        [Fact]
        public void CarisStopsWithoutItsInstallationAndItsScanFindsTheProjectsAndLines()
        {
            string root = Dir();
            foreach (var f in new[] { "Harbour/Boat1/2026-120/Line1/ProcessedDepths", "Harbour/Boat1/2026-121/Line2/ProcessedDepths",
                "Canal/Boat2/2026-130/L7/ProcessedDepths", "Canal/Boat2/2026-130/L7/Navigation", "Notes/readme.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
                File.WriteAllText(Path.Combine(root, f), "");
            }
            W.Answer();
            Assert.False(W.Do(() => DM.connectToCaris(root)));
            Assert.Equal("CARIS: Unable to find installation", W.Message("CARIS"));
            Assert.Null(W.Do(() => DM.getSelectable<CarisRoot>()));

            // What connectToCaris does next with an installation: the scan, one project per HIPS project folder.
            var caris = new CarisRoot();
            Assert.Equal(2, W.Do(() => caris.addProjects(root)));
            var tree = W.Do(() => caris.getSelectables<CarisProject>().Select(p => p.EModel.Name + ":" +
                string.Join(",", p.getSelectables<CarisLine>().Select(l => l.EModel.Name.Replace('\\', '/')).OrderBy(x => x))).OrderBy(x => x).ToArray());
            Assert.Equal(new[] { "Canal:Boat2/2026-130/L7", "Harbour:Boat1/2026-120/Line1,Boat1/2026-121/Line2" }, tree);
        }
    }
}
