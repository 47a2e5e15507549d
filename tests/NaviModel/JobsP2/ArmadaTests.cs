/*
 * Tests the Armada USV against a gRPC backend that runs in the test itself, on an ephemeral port
 * of 127.0.0.1. Backend builds that server: its methods share one instrument list, and a small
 * SELECT parser answers from the Subsystem table. The test starts the server first, then gives the
 * program the bound port. It waits for the instruments and the heartbeat history, then runs one
 * statement the backend answers and one it refuses. The finally block removes the connection
 * before it stops the server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using ArmadaProtocol;
using NaviModel;
using SelroNor;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;

namespace Tests.JobsP2
{
    // H52 Armada USV: "armada" asks for the backend's address (a gRPC backend on 127.0.0.1 here) and adds the
    // connection; its heartbeat finds the backend and takes the USV's instruments; the node's "Execute SQL Statement"
    // runs a statement on the backend and logs the rows. The backend answers from a small table of its own.
    public class ArmadaTests
    {
        /// <summary>
        /// Row 0 is the header. ExecuteSQLString finds each requested column's position in it and
        /// reads that position from every later row.
        /// </summary>
        static readonly string[][] Subsystem = { new[] { "Name", "State" }, new[] { "Echosounder", "RUNNING" }, new[] { "GNSS", "FIXED" } };

        /// <summary>
        /// Builds a unary method descriptor under the service name "ArmadaProtocol.ArmadaBackend".
        /// gRPC routes a call by service and method name, so these names must be the ones the
        /// program's client calls. Messages travel as their protobuf bytes: ToByteArray out, the
        /// given parser's ParseFrom in.
        /// </summary>
        static Method<TQ, TA> M<TQ, TA>(string name, MessageParser<TQ> q, MessageParser<TA> a) where TQ : IMessage<TQ> where TA : IMessage<TA> =>
            new Method<TQ, TA>(MethodType.Unary, "ArmadaProtocol.ArmadaBackend", name,
                Marshallers.Create<TQ>(m => m.ToByteArray(), q.ParseFrom), Marshallers.Create<TA>(m => m.ToByteArray(), a.ParseFrom));

        /// <summary>
        /// Returns a started server. Its handlers are closures over the instrument list and the
        /// Subsystem table, so every call sees the same data.
        /// </summary>
        static Server Backend()
        {
            // Both instrument methods return this one object. Its Name "USV Drix" is what the test
            // waits to see as the connection's name.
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
                    // The regex ignores case, but the table name is compared exactly. "SELECT Name
                    // FROM Nowhere" gives group 2 "Nowhere", and the client sees a failed call
                    // with InvalidArgument.
                    if (!m.Success || m.Groups[2].Value != "Subsystem")
                        throw new RpcException(new Status(StatusCode.InvalidArgument, "no such table"));
                    // "*" takes every header column in table order. Otherwise the list is split on
                    // commas and trimmed, so "Name, State" becomes ["Name", "State"].
                    var columns = m.Groups[1].Value == "*" ? Subsystem[0] : m.Groups[1].Value.Split(',').Select(x => x.Trim()).ToArray();
                    var rows = new sqlReturnRows();
                    // Skip(1) leaves out the header row. Each data row yields its fields in the
                    // requested order, so "SELECT State, Name" would give "RUNNING",
                    // "Echosounder".
                    foreach (var row in Subsystem.Skip(1))
                        rows.Rows.Add(new sqlReturnRow { Field = { columns.Select(x => row[Array.IndexOf(Subsystem[0], x)]) } });
                    return Task.FromResult(rows);
                }).Build();
            // Port 0 lets the OS choose a free port. The test reads the chosen port from
            // BoundPort.
            var server = new Server { Services = { service }, Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) } };
            // The server must be started before the port is bound and before BoundPort holds the
            // real number.
            server.Start();
            return server;
        }

        [Fact]
        public void ArmadaConnectsToItsBackendTakesTheInstrumentsAndRunsSql()
        {
            var backend = Backend();
            // usv starts as null, so the cleanup removes a connection only if one was actually
            // created.
            ArmadaOnlineConnection usv = null;
            try
            {
                // BeginInvoke returns without waiting for the "armada" command, which asks for an
                // address. The next step can then fill in that prompt.
                W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("armada")));
                W.Fill("Armada Connection", ("Enter IP", "127.0.0.1:" + backend.Ports.Single().BoundPort));
                usv = W.Until(() => DM.getSelectable<ArmadaOnlineConnection>());
                // The name can only become "USV Drix" once the program has reached the backend and
                // read its instrument list.
                Assert.True(W.Wait(() => usv.EModel.Name == "USV Drix", 30), usv.EModel.Name);
                var live = GlobalSingleton.LiveDataHandler;
                // At least two "Backend ping" values show the heartbeat ran more than once, not
                // just at connect time.
                Assert.True(W.Wait(() => live.GetHistory<double>(usv, "Backend ping").Count >= 2));

                W.Context(usv, "Execute SQL Statement");
                W.Fill("Execute SQL Statement", ("Enter SQL", "SELECT Name, State FROM Subsystem"));
                // The expected lines show the rows written as text columns, with the names aligned
                // to the widest one, "Echosounder".
                Assert.True(W.Wait(() => W.Log().Contains("GNSS        FIXED")), W.Log());
                Assert.Contains("Echosounder RUNNING", W.Log());
                // A statement the backend refuses: no rows.
                int lines = W.Log().Split('\n').Length;
                W.Context(usv, "Execute SQL Statement");
                W.Fill("Execute SQL Statement", ("Enter SQL", "SELECT Name FROM Nowhere"));
                // A refused statement produces no output to wait for, so a fixed pause stands in
                // for a positive signal.
                System.Threading.Thread.Sleep(1000);
                // The earlier output already contains "Echosounder". Only lines added after the
                // line count taken before the refused statement are searched.
                Assert.DoesNotContain("Echosounder", string.Join("\n", W.Log().Split('\n').Skip(lines)));
            }
            finally
            {
                if (usv != null)
                    W.Do(() => DM.GetOnlineManager(false).RemoveChild(usv)); // shuts its channel, ends its heartbeat
                // KillAsync shuts the server down and cancels any calls still in flight. Waiting
                // up to 5 s keeps a stuck shutdown from hanging the test.
                backend.KillAsync().Wait(5000);
            }
        }
    }
}
