using System;
using System.Text.RegularExpressions;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Makes this program's robot steps from script lines: the command word, then its arguments separated
    /// by tabs (RightClick's two parts in parentheses); see TestRobotNMTasks for the commands; null for an
    /// unknown command.
    /// </summary>
    public class TestRobotNMProjects : TestRobotProjects
    {
        public override Alvetro.Utils.TestRobotTasks.Task GetTaskFromScriptLine(string s)
        {
            string[] parts = s.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string[] args = new string[parts.Length - 1];
            Array.Copy(parts, 1, args, 0, args.Length);
            switch (parts[0].Trim())
            {
                case "New": return new TestRobotNMTasks.New();
                case "InitLocalTemp": return new TestRobotNMTasks.InitLocalTemp();
                case "PrepareDirectory": return new TestRobotNMTasks.PrepareDirectory(args[0]);
                case "Drop": return new TestRobotNMTasks.Drop(args[0]);
                case "RightClick":
                    // "(tree\path) (menu|item)": the two parenthesised parts, however they are separated.
                    var groups = Regex.Matches(string.Join("\t", args), @"\([^)]*\)");
                    return new TestRobotNMTasks.RightClick(groups[0].Value, groups[1].Value);
                case "WaitJobs": return new TestRobotNMTasks.WaitJobs();
                default: return null;
            }
        }
    }
}
