/*
 * Base for long-running jobs: a subclass implements Execute and reports through OnProgressChanged,
 * whose progress setter passes each value and the Status text to the onProgress callback.
 * doExecute marks the job started, runs Execute on the calling thread, then calls
 * OnCommandCompleted, which notifies CommandCompleted handlers at most once. WaitForFinished pumps
 * Windows Forms messages until completion, until _haveRun is set, or until an optional
 * ProgressForm stops running, in which case currentThread is aborted if one is set.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    public abstract class Command : IDisposable
    {
        public Action commandAborted;
        public object tag;
        public Thread currentThread;

        protected static string[] _wheel = new[] { "\\", "|", "/", "-" };
        protected static string[] _progressDots = new[] { ".  ", " . ", "  ." };

        public progressCallback onProgress;

        public string Status => $"{_cmdName}: {_status}";

        public string _cmdName;
        protected string _status;
        protected bool started = false;
        private double m_dLastPRogress = 0;
        /// <summary>
        /// Every set, including the reset to 0 on completion, invokes onProgress with the new value
        /// and the current Status.
        /// </summary>
        public double m_dProgress
        {
            get
            {
                return m_dLastPRogress;
            }
            protected set
            {
                m_dLastPRogress = value;
                if (onProgress != null)
                {
                    onProgress.Invoke(m_dLastPRogress, Status);
                }
            }
        }

        protected int _wheelIndex = 0;
        protected int _dotIndex = 0;

        public bool _haveRun = false;
        public int priprity = 15;

        public Command(string cmdName)
        {
            this._cmdName = cmdName;
        }

        public Command(string cmdName, int priority)
        {
            this._cmdName = cmdName;
            this.priprity = priority;
        }

        /// <summary>
        /// Advances the spinner and dot indices cyclically; with four wheel frames the index runs
        /// 0, 1, 2, 3, 0.
        /// </summary>
        public virtual void OnJobTick()
        {
            _wheelIndex = (_wheelIndex + 1) % _wheel.Length;
            _dotIndex = (_dotIndex + 1) % _progressDots.Length;
        }

        /// <summary>
        /// Picks the text by case: before start or with NaN progress, only the name; with no
        /// status, name and percent, e.g. 0.4567 gives "name 45.67%"; with negative progress, the
        /// status plus a bouncing frame; a status ending in % as is; otherwise status plus percent.
        /// </summary>
        public override string ToString()
        {
            if (!started)
            {
                return _cmdName;
            }
            if (double.IsNaN(m_dProgress))
            {
                return _cmdName;
            }
            string sText = _status;
            if (String.IsNullOrEmpty(sText))
            {
                return _cmdName + " " + (m_dProgress * 100).ToString("F2") + "%";
            }
            if (m_dProgress < 0)
            {
                var anims = new[] { " [:      ]", " [ :     ]", " [   :   ]", " [     : ]", " [      :]", " [     : ]", " [   :   ]", " [ :     ]" };

                // Maps the current millisecond 0..999 onto the eight frames, e.g. 500 ms gives 500
                // * 8 / 1000 = 4.
                var idx = (DateTime.Now.Millisecond * anims.Length) / 1000;
                return sText + anims[idx];
            }
            if (sText.EndsWith("%"))
            {
                return sText;
            }
            return sText + " " + (m_dProgress * 100).ToString("F2") + "%";
        }
        public void doExecute()
        {
            started = true;
            Execute();
            this.OnCommandCompleted(null);
        }

        public virtual bool IsStarted()
        {
            return started;
        }
        public abstract void Execute();

        /// <summary>
        /// Progress is stored first, so the onProgress callback fired by that setter still sees the
        /// previous _status text.
        /// </summary>
        protected void OnProgressChanged(double dProgress, string sText)
        {
            m_dProgress = dProgress;
            _status = sText;
        }

        public virtual event CommandEventHandler CommandCompleted;

        /// <summary>
        /// The completedCalled flag turns repeat calls into no-ops, so handlers run at most once;
        /// Remove then drops all handlers.
        /// </summary>
        public void OnCommandCompleted(object ob)
        {
            if (completedCalled)
            {
                return;
            }
            completedCalled = true;
            m_dProgress = 0;
            if (CommandCompleted != null)
            {
                CommandCompleted(this, ob);
            }
            this.Remove();
        }

        public virtual void Remove()
        {
            this.CommandCompleted = null;
        }

        public virtual void Dispose()
        {
            Remove();
        }

        bool completedCalled = false;

        /// <summary>
        /// done is set by the completion handler; the loop also stops when _haveRun is set, or when
        /// the form no longer reports running, in which case currentThread, if set, is aborted.
        /// </summary>
        public void WaitForFinished(bool showProgressFrm = false)
        {
            var done = false;
            ProgressForm pf = null;
            if (showProgressFrm)
            {
                pf = new ProgressForm(_cmdName, _cmdName);
                onProgress += (pcnt, message) => { pf.onProgress(pcnt, message); };
                pf.Show();
            }
            CommandCompleted += (a, b) => { done = true;if(pf!=null) { pf.running = false; } };
            while (!done)
            {
                Application.DoEvents();
                if (_haveRun)
                {
                    break;
                }
                if(pf!=null && !pf.running)
                {
                    var t = currentThread;
                    if (t == null)
                    {
                        break;
                    }
                    t.Abort();
                    break;
                }
            }
            if (pf != null)
            {
                pf.Close();
            }
        }
    }
}
