using System;
using System.IO;
using System.Threading.Tasks;

namespace NaviModel.Event
{
    class EcUpdateChecker
    {
        public bool needupdate;
        bool running;
        string fn;
        EventCollection ec;
        public DateTime timeoffile = DateTime.MinValue;
        public void ontimer(int ticks,string fn,EventCollection ec)
        {
            this.fn = fn;
            this.ec = ec;
            // Only ticks divisible by seven start a check, and the running flag keeps a second
            // background check from starting while one is pending.
            if (ticks % 7 == 0)
            {
                if(!running)
                {
                    running = true;
                    Task.Run(new Action(updateexternalupdate));
                }
                
            }
        }
        void updateexternalupdate()
        {


            try
            {
                FileInfo fi = new FileInfo(fn);
                var t = fi.LastWriteTime;
                // A newer last-write time than timeoffile marks the file as needing an update.
                bool nu = t > timeoffile;

                // The result is passed to aaa through GlobalSingleton.MF_BeginInvoke rather than
                // applied on the worker.
                GlobalSingleton.MF_BeginInvoke(() => { aaa(nu); });
               
            }
            catch (Exception)
            { }

            // Cleared even after an exception, so a failed read doesn't stop later checks.
            running = false;

        }
        void aaa(bool nu)
        {
            // Refresh runs only when the flag changes, not on every check.
            if (nu == needupdate) return;
            needupdate = nu;
            ec.Refresh();
        }
    }
}
