using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using NaviModel;
using RovBridge.Velvorio;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.Vellevan
{
    public class VelvorioTests
    {
        /// <summary>
        /// The debug commands VelvorioConnectionTestStart/Stop, typed in the log window of the open program while the test
        /// robot plays a script: RovBridge.Velvorio.Test, loaded from RovBridge.dll in the install folder, serves one gRPC
        /// stream per message type on 127.0.0.1 from port 43000. A VelvorioConnection polled as the project's RovControl
        /// has it finds those servers, announces each stream, receives the test messages of several types and reports
        /// Ready; once stopped it no longer reports a connection. The first server is advertised under a type the program
        /// does not know: alert 517-956 names it, and its stream is not read.
        /// </summary>
        [Fact]
        public void TheTestServersStreamToTheConnection_UntilTheTestStops()
        {
            MainWindow window = MainWindow.Instance;
            window.Do(() => GlobalSingleton.DataModel.GetProjectManager().AddChild(new RovControl()));
            var connection = new VelvorioConnection();
            var received = new List<object>();
            using (var alerts = new Alerts())
            {
                TestRobotForm.playing = true; // the command starts the test only while the robot plays a script
                window.Do(() => GlobalSingleton.DataModel.OnLogWindowUserCommand("VelvorioConnectionTestStart"));
                Assert.Empty(alerts.Raised.Where(a => a.IdStr == "517-975").Select(a => a.Message));
                Dictionary<string, string> served = TestRobotForm.iConnectionTestServer.GetUriType();
                string unknownUri = served.Keys.First();
                served[unknownUri] = "acme.msgs.Sonar";
                string doubleUri = served.Single(s => s.Value == "google.protobuf.DoubleValue").Key;
                string vectorUri = served.Single(s => s.Value.EndsWith(".VectorBool")).Key;
                string stateUri = served.Single(s => s.Value.EndsWith(".BoolStamped")).Key;
                // The program's ROV code polls the connection: up to 100 messages a call here, on the window's thread.
                Action poll = () => received.AddRange(window.Do(() => Enumerable.Range(0, 100).Select(i => connection.getMessage()).Where(m => m != null).ToList()));
                Func<string, object> item = name => received.OfType<KeyObjectList>().SelectMany(l => l.items).FirstOrDefault(i => i.name == name)?.val;
                try
                {
                    Assert.True(Bridge.WaitFor(() =>
                    {
                        poll();
                        return item(vectorUri + " (gRPC) VectorBool/values_1") != null && item(doubleUri + " (gRPC) DoubleValue/value") != null
                            && received.OfType<KeyValueList>().Any(l => l.items.Any(i => i.name == stateUri));
                    }, 60));
                    Assert.Equal("Ready", window.Do(connection.getStatus));
                    Assert.True(window.Do(connection.isConnected));
                }
                finally
                {
                    window.Do(() => GlobalSingleton.DataModel.OnLogWindowUserCommand("VelvorioConnectionTestStop"));
                    TestRobotForm.playing = false;
                }
                Assert.Null(TestRobotForm.iConnectionTestServer);
                Assert.True(Bridge.WaitFor(() => { poll(); return !window.Do(connection.isConnected); }, 30));
                Assert.NotEqual("Ready", window.Do(connection.getStatus));
                connection.close();

                Assert.Equal(-1.1, item(doubleUri + " (gRPC) DoubleValue/value"));
                Assert.Equal(new object[] { 0, 1 }, new[] { "_0", "_1" }.Select(i => item(vectorUri + " (gRPC) VectorBool/values" + i)));
                KeyValueList state = received.OfType<KeyValueList>().First(l => l.items.Any(i => i.name == stateUri));
                Assert.Equal(("State", 1.0, "Bool"), (state.category, state.items.Single().val, state.items.Single().unit));
                AttributePackage announced = received.OfType<AttributePackage>().Single(a => a.uri == doubleUri);
                Assert.Equal(("LiveData", "gRPC", "127.0.0.1", int.Parse(doubleUri.Split('_')[1])), (announced.sensorType, announced.protocol, announced.ip, announced.port));
                Assert.Equal("acme.msgs.Sonar is not a recognised message (" + unknownUri + ")", alerts.Raised.Single(a => a.IdStr == "517-956").Message);
                Assert.DoesNotContain(received.OfType<KeyObjectList>().SelectMany(l => l.items), i => i.name.StartsWith(unknownUri));
            }
        }
    }
}
