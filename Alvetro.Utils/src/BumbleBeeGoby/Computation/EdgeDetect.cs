using System;
using System.Text;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;

namespace Alvetro.Utils.BumbleBeeGoby.Computation
{
    public class EdgeDetect : IComputation
    {
        public TaskResult GetCompute(int TaskID, byte[] Data)
        {
            byte[] res;
            try
            {
                //write temp file, then delete//
                string thisTmp = "task" + TaskID + ".jpg";
                System.IO.File.WriteAllBytes(thisTmp, Data);
                EdgeDetector.EdgeEntry result = EdgeDetector.burnEdgesToPipeImage(thisTmp, false);
                res = Encoding.Unicode.GetBytes(result.toString());
                System.IO.File.Delete(thisTmp);
            }
            catch (Exception)
            {
                // On any error null is returned, so ResultHelper treats it as a failure
                // and retries; the temp file may be left behind.
                res = null;
            }

            return new TaskResult(TaskID, res);
        }

        
    }
}
