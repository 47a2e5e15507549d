using Xunit;
using static Tests.JobsI.Job;

namespace Tests.JobsI
{
    // K 62: Perio's log commands: `perio` makes the Perio node (once), `psim` switches the simulation mode.
    public class PerioTests
    {
        [Fact]
        public void ThePerioCommandMakesOnePerioNodeAndPsimSwitchesItsSimulation()
        {
            Command("perio");
            var perio = Assert.Single(Nodes("UIPerio"));
            Assert.Equal("Perio", perio.EModel.Name);
            Command("perio");
            Assert.Same(perio, Assert.Single(Nodes("UIPerio")));
            Command("psim");
            Command("psim");
            var log = Log();
            int on = log.IndexOf("Simulation mode set to: True");
            Assert.True(on >= 0 && on < log.IndexOf("Simulation mode set to: False", on));
        }
    }
}
