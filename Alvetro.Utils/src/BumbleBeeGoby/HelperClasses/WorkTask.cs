/*
 * One unit of a job, with a done flag and a failure count; ResultHelper indexes its job list by
 * ID, so each ID must equal the task's list position.
 */
namespace Alvetro.Utils.BumbleBeeGoby.HelperClasses
{
    public class WorkTask
    {
        private int _id;

        public int ID
        {
            get { return _id; }
        }

        public byte[] Data;
        public bool Done;
        public int Failed;
        
        public WorkTask(int TaskID, byte[] TaskData)
        {
            _id = TaskID;
            Data = TaskData;
            Done = false;
            Failed = 0;
        }
    }
}
