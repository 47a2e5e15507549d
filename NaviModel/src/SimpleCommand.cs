/*
 * Base for commands handed to GlobalSingleton.addCommand: startThread passes the private w
 * wrapper, mainThreadEndMethod and this instance, and w forwards the progress callback to the
 * subclass's wExecute.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static NaviModel.GlobalSingleton;

namespace NaviModel
{
    public abstract class SimpleCommand
    {
        public object[] argsin;
        public object[] argsout;

        public abstract void wExecute(progressCallback cb);

        public void startThread(GlobalSingleton.simpleDel mainThreadEndMethod)
        {
            GlobalSingleton.addCommand((string)null, new Alvetro.Utils.simpleCommand(w), mainThreadEndMethod, this);
        }

        private void w(object o, progressCallback cb)
        {
            wExecute(cb);
        }
    }
}
