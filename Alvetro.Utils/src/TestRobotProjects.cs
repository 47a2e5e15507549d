/*
 * Base for turning one robot script line into a task.
 */
namespace Alvetro.Utils
{
    public abstract class TestRobotProjects
    {
        public abstract TestRobotTasks.Task GetTaskFromScriptLine(string s);
    }
}
