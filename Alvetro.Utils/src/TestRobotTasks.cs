namespace Alvetro.Utils.TestRobotTasks
{
    /// <summary>
    /// One step of a test robot script, as a TestRobotProjects type makes it from a script line.
    /// </summary>
    public abstract partial class Task
    {
    }
}
