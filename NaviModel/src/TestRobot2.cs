using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>The debug menu's robot: an empty robot window with this program's steps, for scripts to be dropped on.</summary>
    public class TestRobot2
    {
        public readonly TestRobotForm form = new TestRobotForm(new TestRobotNMProjects());

        public TestRobot2()
        {
            form.Show(GlobalSingleton.MF);
        }
    }
}
