/*
 * Pairs a task ID with its result bytes; ResultHelper treats null Data as a failed attempt.
 */
namespace Alvetro.Utils.BumbleBeeGoby.HelperClasses
{
    public class TaskResult
    {
        public int ID
        {
            get { return _id; }
        }
        public byte[] Data;

        private int _id;
        
        public TaskResult(int TaskID, byte[] ResultData)
        {
            _id = TaskID;
            Data = ResultData;
        }
    }
}
