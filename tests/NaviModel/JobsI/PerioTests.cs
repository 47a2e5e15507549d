/*
 * Sends the Perio log commands through the test window and checks the node count and the log
 * messages.
 */
using Xunit;
using static Tests.JobsI.Job;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    // K 62: Perio's log commands: `perio` makes the Perio node (once), `psim` switches the simulation mode.
    public class PerioTests
    {
        [Fact]
        public void ThePerioCommandMakesOnePerioNodeAndPsimSwitchesItsSimulation()
        {
            W.Command("perio");
            var perio = Assert.Single(Nodes("UIPerio"));
            Assert.Equal("Perio", perio.EModel.Name);
            W.Command("perio");
            // A second perio command leaves the same single node in place.
            Assert.Same(perio, Assert.Single(Nodes("UIPerio")));
            W.Command("psim");
            W.Command("psim");
            var log = W.Log();
            int on = log.IndexOf("Simulation mode set to: True");
            // The True message has to come first and the False message after it. The on >= 0 test
            // comes first because IndexOf with a negative start index throws.
            Assert.True(on >= 0 && on < log.IndexOf("Simulation mode set to: False", on));
        }
    }
}
