/*
 * Base for toolbox commands that take a progress callback and produce a result object. The
 * inherited parameterless Execute always throws, so callers use Execute(progressCallback) and then
 * GetResult.
 */
using System;
using Alvetro;
using Alvetro.Common;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.SVToolbox
{
    public abstract class SVTAbstractCommand : Command
    {
        public SVTAbstractCommand(String cmdName) : base(cmdName) { }
        public SVTAbstractCommand(String cmdName, int priority) : base(cmdName, priority) { }

        public virtual String Label
        {
            get { return _cmdName; }
        }
        
        public override void Execute()
        {
            throw new NotSupportedException("Must use method: public abstract void Execute(progressCallback cb) to execute command");
        }

        public abstract void Execute(progressCallback cb);
        public abstract object GetResult();
    }
}
