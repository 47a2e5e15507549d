using System;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using ArmadaProtocol;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsP2
{
    // H52 Armada USV: "armada" asks for the backend's address (a gRPC backend on 127.0.0.1 here) and adds the
    // connection; its heartbeat finds the backend and takes the USV's instruments; the node's "Execute SQL Statement"
    // runs a statement on the backend and logs the rows. The backend answers from a small table of its own.
    public class ArmadaTests
    {
        static readonly string[][] Subsystem = { new[] { "Name", "State" }, new[] { "Echosounder", "RUNNING" }, new[] { "GNSS", "FIXED" } };

        static Method<TQ, TA> M<TQ, TA>(string name, MessageParser<TQ> q, MessageParser<TA> a) where TQ : IMessage<TQ> where TA : IMessage<TA> =>
            new Method<TQ, TA>(MethodType.Unary, "ArmadaProtocol.ArmadaBackend", name,
                Marshallers.Create<TQ>(m => m.ToByteArray(), q.ParseFrom), Marshallers.Create<TA>(m => m.ToByteArray(), a.ParseFrom));

        static Server Backend()
        {
            var instruments = new ListOfInstruments { Name = "USV Drix", InstrumentAndLocation = {
                new InstrumentAndLocation { Instrument = "Echosounder", Location = "Hull" }, new InstrumentAndLocation { Instrument = "GNSS", Location = "Mast" } } };
            var service = ServerServiceDefinition.CreateBuilder()
                .AddMethod(M("GetHeartbeat", ArmadaProtocol.String.Parser, Response.Parser), (ArmadaProtocol.String q, ServerCallContext c) =>
                    Task.FromResult(new Response { Status = eResponseStatus.ResponseOk, When = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }))
                .AddMethod(M("GetListOfInstruments", empty.Parser, ListOfInstruments.Parser), (empty q, ServerCallContext c) => Task.FromResult(instruments))
                .AddMethod(M("GetListOfOnlineInstruments", empty.Parser, ListOfInstruments.Parser), (empty q, ServerCallContext c) => Task.FromResult(instruments))
                .AddMethod(M("ExecuteSQLString", sqlStatement.Parser, sqlReturnRows.Parser), (q, c) =>
                {
                    // SELECT <columns|*> FROM Subsystem
                    var m = System.Text.RegularExpressions.Regex.Match(q.Sql, @"^SELECT (.+) FROM (\w+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (!m.Success || m.Groups[2].Value != "Subsystem")
                        throw new RpcException(new Status(StatusCode.InvalidArgument, "no such table"));
                    var columns = m.Groups[1].Value == "*" ? Subsystem[0] : m.Groups[1].Value.Split(',').Select(x => x.Trim()).ToArray();
                    var rows = new sqlReturnRows();
                    foreach (var row in Subsystem.Skip(1))
                        rows.Rows.Add(new sqlReturnRow { Field = { columns.Select(x => row[Array.IndexOf(Subsystem[0], x)]) } });
                    return Task.FromResult(rows);
                }).Build();
            var server = new Server { Services = { service }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
            server.Start();
            return server;
        }

        static void Type(MainWindow w, string caption, string text)
        {
            var form = w.Until(() => System.Windows.Forms.Application.OpenForms.OfType<AutoForm>().FirstOrDefault(f => f.Visible && f.Text == caption));
            w.Do(() =>
            {
                var host = Steps.Host(form);
                host.GetType().GetField("s").SetValue(host, text);
                MainWindow.All(form).OfType<System.Windows.Forms.Button>().First(b => b.Text == "OK").PerformClick();
            });
        }

        [Fact]
        public void ArmadaConnectsToItsBackendTakesTheInstrumentsAndRunsSql()
        {
            var w = Steps.W;
            var backend = Backend();
            ArmadaOnlineConnection usv = null;
            try
            {
                w.Form.BeginInvoke(new Action(() => MainWindow.DM.OnLogWindowUserCommand("armada")));
                Type(w, "Armada Connection", "127.0.0.1:" + backend.Ports.Single().BoundPort);
                usv = w.Until(() => MainWindow.DM.getSelectable<ArmadaOnlineConnection>());
                Assert.True(w.Wait(() => usv.EModel.Name == "USV Drix", 30), usv.EModel.Name);
                var live = GlobalSingleton.LiveDataHandler;
                Assert.True(w.Wait(() => live.GetHistory<double>(usv, "Backend ping").Count >= 2));

                w.Context(usv, "Execute SQL Statement");
                Type(w, "Execute SQL Statement", "SELECT Name, State FROM Subsystem");
                Assert.True(w.Wait(() => w.Log().Contains("GNSS        FIXED")), w.Log());
                Assert.Contains("Echosounder RUNNING", w.Log());
                // A statement the backend refuses: no rows.
                int lines = w.Log().Split('\n').Length;
                w.Context(usv, "Execute SQL Statement");
                Type(w, "Execute SQL Statement", "SELECT Name FROM Nowhere");
                System.Threading.Thread.Sleep(1000);
                Assert.DoesNotContain("Echosounder", string.Join("\n", w.Log().Split('\n').Skip(lines)));
            }
            finally
            {
                if (usv != null)
                    w.Do(() => MainWindow.DM.GetOnlineManager(false).RemoveChild(usv)); // shuts its channel, ends its heartbeat
                backend.KillAsync().Wait(5000);
            }
        }
    }
}
