/*
 * Wraps a caller-supplied Action in a named Command, and Execute simply invokes that action
 * whenever the command's owner runs it.
 */
using System;
using Alvetro.Utils;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>A queued command that runs the given action.</summary>
    public class GenericCreateCommand : Command
    {
        private readonly Action action;

        public GenericCreateCommand(string name, Action action) : base(name)
        {
            this.action = action;
        }

        public override void Execute()
        {
            action();
        }
    }
}
