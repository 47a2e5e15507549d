/*
 * Runs queued commands on a pool of low-priority background worker threads. Add and AddCommand put
 * commands in waitQueue. Each worker in runner takes the waiting command with the lowest priprity,
 * moves it to runQueue and runs it through doRunCommand, which removes it afterwards. A worker
 * blocks on workerSem when nothing is waiting. Most methods guard both queues with the lock on
 * waitQueue and the three thread lists with the lock on workers. Control commands, and pool
 * workers waiting inside ThreadSleep, live in specialWorkers, outside the maxRunners count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
	public class ECmdManager : IDisposable
	{
        /// <summary>
        /// The count is topped up by 100 in start and stop but by only one per added command, so a
        /// woken worker may find nothing queued and simply waits again.
        /// </summary>
        Semaphore workerSem = new Semaphore(100, Int32.MaxValue);
		List<Thread> workers = new List<Thread>();
		List<Thread> specialWorkers = new List<Thread>();
		List<Thread> pausedWorkers = new List<Thread>();
		List<Command> runQueue = new List<Command>();
		List<Command> waitQueue = new List<Command>();
		/// <summary>
		/// int.Parse throws if the variable is missing or not a number.
		/// </summary>
		int cpuCnt = int.Parse(Environment.GetEnvironmentVariable("NUMBER_OF_PROCESSORS"));
		int maxRunners = 1;
		string commandName = "ECmdManager-Worker";

		public IComparer<Command> sorterClass = new priSorter();

		/// <summary>
		/// The weak reference lets a listed command be collected once it leaves the queues, even if
		/// the list is kept.
		/// </summary>
		public class tickInfo
		{
			public string str;
			public WeakReference cmd_ref;
			public tickInfo(Command cmd)
			{
				cmd_ref = new WeakReference(cmd);
				str = cmd.ToString();
			}
			public override string ToString()
			{
				return str;
			}
		}

		class priSorter : IComparer<Command>
		{
			public int Compare(Command x, Command y)
			{
				return x.priprity.CompareTo(y.priprity);
			}
		}

		/// <summary>
		/// Execute passes executeObject and the OnProgressChanged callback to the wrapped delegate,
		/// and does nothing when the delegate is null.
		/// </summary>
		public class simpleWorkerThread : Command
		{
			private simpleCommand executeCommand;
			public object executeObject;

			public simpleWorkerThread(string name, simpleCommand cmd, object obj)
				: base(name)
			{
				executeCommand = cmd;
				executeObject = obj;
			}

			public simpleWorkerThread(string name, simpleCommand cmd, object obj, int priority)
				: base(name, priority)
			{
				executeCommand = cmd;
				executeObject = obj;
			}

			public override void Execute()
			{
				if (executeCommand != null)
				{
					executeCommand(executeObject, OnProgressChanged);
				}
			}
		}

		private static ECmdManager _globalManager;
        private bool isSuspended;

        /// <summary>
        /// The first read also hooks ApplicationExit so the shared pool is stopped on exit;
        /// assigning a new manager disposes the previous one first.
        /// </summary>
        public static ECmdManager GlobalManager
        {
			get
			{
				if(_globalManager == null)
                {
                    _globalManager = new ECmdManager();
                    Application.ApplicationExit += Application_ApplicationExit;
                }
                return _globalManager;
			}
			set
			{
                if (_globalManager != null)
                {
                    _globalManager.Dispose();
                }
				_globalManager = value;
			}
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            _globalManager.stop();
        }

		/// <summary>
		/// Each thread gets up to 100 aborts with 100 ms joins, about ten seconds at most, before
		/// the waiting and running commands are disposed and dropped.
		/// </summary>
		public void stop()
		{
			lock(workers)
			{
				foreach (Thread thread in specialWorkers)
				{
					int cnt = 0;
					do
					{
						if (cnt++ == 100) break;
						thread.Abort();
					} while (thread.Join(100) == false);
				}
				specialWorkers.Clear();

				foreach (Thread thread in workers.ToArray())
				{
					int cnt = 0;
					do
					{
						if (cnt++ == 100) break;
						thread.Abort();
					} while (thread.Join(100) == false);
				}
				workers.Clear();
			}
			lock(waitQueue)
			{
				foreach(Command cmd in waitQueue)
				{
					cmd.Dispose();
				}

				waitQueue.Clear();

				foreach (Command cmd in runQueue)
				{
					cmd.Dispose();
				}

				runQueue.Clear();
			}
			workerSem.Release(100);
		}

		public int GetMaxRunners
		{
			get { return maxRunners; }
		}

		public int nCpus()
		{
			return cpuCnt;
		}

		public void start()
		{
			start(nCpus());
		}


		/// <summary>
		/// Drops at most one dead worker per call, plus the first running command bound to it, so
		/// that command stops counting in queueSize.
		/// </summary>
		public void verifyRunningThrads()
		{
			// Verify that all threads are running
			Thread stoppedThread = null;
			lock(workers)
			{
				for (int i = 0; i < workers.Count; i++)
				{
					if (workers[i].IsAlive == false)
					{
						stoppedThread = workers[i];
						workers.RemoveAt(i);
						break;
					}
				}
			}

			if (stoppedThread != null)
			{
				lock (waitQueue)
				{
					foreach (Command cmd in runQueue)
					{
						if (cmd.currentThread == stoppedThread)
						{
							runQueue.Remove(cmd);
							break;
						}
					}
				}
			}
		}


		/// <summary>
		/// With maxRunners 4 and 3 live workers, one thread is added; as background threads they
		/// don't keep the process alive.
		/// </summary>
		private void ensureStartedThreads()
		{
			verifyRunningThrads();

			lock (workers)
			{
				for (int i = workers.Count; i < maxRunners; i++)
				{
					Thread runnerThread;

					runnerThread = new Thread(new ParameterizedThreadStart(runner), 2048 * 1024);

					runnerThread.IsBackground = true;
					runnerThread.Start(ThreadIDX++);
					workers.Add(runnerThread);
				}
			}
		}

		/// <summary>
		/// Lowering nproc stops nothing here; surplus workers leave runner on their next pass
		/// through its loop.
		/// </summary>
		public void start(int nproc)
		{
			this.maxRunners = nproc;
			ensureStartedThreads();
			workerSem.Release(100);
		}

		public static int defaultPoolSize()
		{
            // 8 processors give 7 workers; 1 processor gives 0, which is raised to 1.
            var defaultSize = Environment.ProcessorCount - 1;
            return (defaultSize < 1) ? 1 : defaultSize;
        }

		public void restart()
		{
			// Read before stop clears the list, so the restarted pool keeps its size.
			int nworkers = workers.Count;
			stop();
			start(nworkers);
		}

		#region Constructor/Distructor

		public ECmdManager()
		{
			start(defaultPoolSize());
		}

		public ECmdManager(string threadName)
		{
			commandName = threadName;
			start(ECmdManager.defaultPoolSize());
		}

		public ECmdManager(string threadName, int numJobs)
		{
			commandName = threadName;
			start(numJobs);
		}

		public ECmdManager(int nproc)
		{
			start(nproc);
		}

		public void Dispose()
		{
			stop();
		}


        #endregion


		public int queueSize()
		{
			int cnt = 0;
			lock (waitQueue)
			{
				cnt += runQueue.Count;
				cnt += waitQueue.Count;
			}
			return cnt;
		}

		public delegate void parallelFnc(int count);

		/// <summary>
		/// Calls fnc once per index from 1 to loops, spread over nCpus queued commands that claim
		/// the next index under lck, then blocks until every index has finished; with loops 0 every
		/// command exits at once and the wait returns immediately.
		/// </summary>
		public void runParallel(int loops, parallelFnc fnc)
		{
			int np = nCpus();
			if (np == 0) np = 1;
			
			int cnt = 0;
			int doneCnt = 0;
			object lck = new object();
			for (int i = 0; i < np; i++)
			{
				Add("Process", delegate (object obj, progressCallback cb)
				{
					while(true)
					{
						int sCnt;
						lock(lck)
						{
							if (cnt == loops) break;
							sCnt = cnt;
							cnt = sCnt + 1;
						}
						try
						{
							// sCnt + 1 makes the indices fnc sees 1-based.
							fnc(sCnt + 1);
						}
						finally
						{
							// Counted in finally so an index whose call throws still counts toward
							// the total the wait needs.
							lock (lck)
							{
								doneCnt++;
							}
						}
					}
				});
			}

			// The wait ends once every index has finished running.
			ThreadSleep(() => { lock (lck) { return doneCnt < loops; } });
		}

		public delegate bool continueSleepDel();

		/// <summary>
		/// If the caller is a pool worker it moves to specialWorkers and a replacement starts if
		/// the pool drops below maxRunners, so commands it waits for, such as those runParallel
		/// queued, still get a thread.
		/// </summary>
		public void ThreadSleep(continueSleepDel continueSleeping)
		{
			bool specialWorker = false;
			lock (workers)
			{
				if (workers.Contains(Thread.CurrentThread))
				{
					workers.Remove(Thread.CurrentThread);
					specialWorkers.Add(Thread.CurrentThread);
					specialWorker = true;
					if (workers.Count < maxRunners)
					{
						Thread th = new Thread(new ParameterizedThreadStart(runner));
						th.IsBackground = true;
						th.Start(10);
						workers.Add(th);
					}
				}
			}

			while (continueSleeping())
			{
				Thread.Sleep(100);
			}
			// Rejoining can leave workers one above maxRunners; runner retires a surplus thread on
			// its next pass.
			if(specialWorker)
			{
				lock (workers)
				{
					specialWorkers.Remove(Thread.CurrentThread);
					workers.Add(Thread.CurrentThread);
				}
			}
		}

		/// <summary>
		/// Running commands are ticked and listed first, then the waiting ones.
		/// </summary>
		public void OnJobTick( List<tickInfo> queueList )
		{
			verifyRunningThrads();

			lock (waitQueue)
			{
				foreach (Command cmd in runQueue)
				{
					cmd.OnJobTick();
					queueList.Add(new tickInfo(cmd));
				}

				foreach(Command cmd in waitQueue)
				{
					queueList.Add(new tickInfo(cmd));
				}
			}
		}

        public bool m_bLogJobExecution = false;
        public delegate void executeLog_del(string text);
        public executeLog_del executeLog = null;

        /// <summary>
        /// Returns true when the command ended by thread abort or CancelThreadException, which
        /// makes runner retire the calling worker.
        /// </summary>
        protected virtual bool doRunCommand(Command cmd)
        {
            bool thAbort = false;
            int sIdx = 0;
            if (m_bLogJobExecution)
                sIdx = ECrashLog.sScopeBeg("EXECUTING COMMAND: " + cmd._cmdName + " (" + cmd.GetType() + ")");

            DateTime startTime = DateTime.Now;
            if(executeLog != null)
            {
                executeLog(startTime.ToStringHH() + " Starting job " + cmd._cmdName);
            }

            try
            {
                cmd.doExecute();
            }
            catch (ThreadAbortException)
            {
                thAbort = true;
                // Without ResetAbort the abort would rethrow after this block and the command
                // would stay in runQueue.
                Thread.ResetAbort();
            }
            catch (ProgressForm.CancelThreadException)
            {
                thAbort = true;
            }

            if (m_bLogJobExecution)
            {
                ECrashLog.sScopeEnd(sIdx);
            }

            DateTime endTime = DateTime.Now;
            if (executeLog != null)
            {
                executeLog(DateTime.Now.ToStringHH() + " Ended job " + cmd._cmdName + " after " + EUtil.Format(endTime - startTime));
            }
            lock (waitQueue)
            {
                runQueue.Remove(cmd);
            }
            return thAbort;
        }


		/// <summary>
		/// Runs a control command on its dedicated thread, outside both queues, then takes that
		/// thread out of specialWorkers.
		/// </summary>
		private void controlCmdRunner(object incmd)
		{
			Command cmd = (Command)incmd;
			Thread.CurrentThread.Name = commandName;
			cmd.currentThread = Thread.CurrentThread;
			doRunCommand(cmd);
			cmd.currentThread = null;

			lock (workers)
			{
				specialWorkers.Remove(Thread.CurrentThread);
			}
		}

		/// <summary>
		/// Returning false means nothing was waiting, so runner blocks on the semaphore.
		/// </summary>
		private bool runnerOneLoop( ref bool removeWorker)
		{
			Command cmd = null;
			// picking the command with the lowest priority value
			lock (waitQueue)
			{
				if (waitQueue.Count > 0)
				{
					try
					{
						cmd = waitQueue.MinBy((x => x.priprity));
						waitQueue.Remove(cmd);
						runQueue.Add(cmd);
					}
					catch(Exception)
					{
						// On any error while picking or moving the command, the whole wait queue
						// is dropped and a permit is given back.
						workerSem.Release();
						cmd = null;
						waitQueue.Clear();
					}
				}
			}


			if (cmd == null)
			{
				return false;
			}

			if (cmd != null)
			{
				cmd.currentThread = Thread.CurrentThread;
				removeWorker = doRunCommand(cmd);
				cmd._haveRun = true;
				cmd.currentThread = null;
				cmd = null;
			}

			return true;
		}

		private int ThreadIDX = 0;
		/// <summary>
		/// True when no command is queued or running.
		/// </summary>
		public bool isDone {  get { return queueSize() == 0; }}

		private void runner(object idx)
		{
			Thread.CurrentThread.Name = commandName + " " + ((int)idx).ToString("00");
			Thread.CurrentThread.Priority = ThreadPriority.Lowest;
			while (true)
			{
				if (isSuspended)
				{
					bool paused;
					lock (workers)
					{
						// Rechecked under the lock Resume takes; an Interrupt sent before Sleep
						// starts is still delivered once the thread blocks.
						paused = isSuspended;
						if (paused) pausedWorkers.Add(Thread.CurrentThread);
					}
					try
					{
						if (paused) Thread.Sleep(-1);
					}
					catch (Exception e)
					{
						// The Interrupt from Resume lands here and is ignored; only an abort ends
						// the worker.
						if (e is ThreadAbortException) break;
					}
				}
				bool removeWorker = false;
				if (runnerOneLoop(ref removeWorker) == false)
				{
					workerSem.WaitOne();
				}
				lock (workers)
				{
					if (workers.Count > maxRunners || removeWorker)
					{
						if (workers.Contains(Thread.CurrentThread))
							workers.Remove(Thread.CurrentThread);
						break;
					}
				}
			}
		}

		public void RemoveCommands(List<Command> cmds)
		{
			foreach(var cmd in cmds)
			{
				RemoveCommand(cmd);
			}
		}

		public void RemoveCommand(Command cmd)
		{
			RemoveCommand(cmd, false);
		}

		/// <summary>
		/// A found running command's thread is aborted and replaced by start(workers.Count + 1),
		/// which also resets maxRunners: 4 workers drop to 3, then start(4) adds one.
		/// </summary>
		public void RemoveCommand(Command cmd, bool force)
		{
			bool fnd;
			lock (waitQueue)
			{
				fnd = waitQueue.Remove(cmd);
				if (!fnd && force)
				{
					fnd = runQueue.Remove(cmd);
				}
			}
			if (fnd)
			{
				Thread th = cmd.currentThread;
				if (th != null)
				{
					lock(workers)
					{
						workers.Remove(th);
					}
					if (cmd.commandAborted != null)
					{
						cmd.commandAborted();
					}
					th.Abort();
					cmd.currentThread = null;
					start(workers.Count + 1);
				}
                cmd.Remove();
			}
		}

		public Command Add(string name, simpleCommand cmd)
		{
			Command wth = new simpleWorkerThread(name, cmd, null);
			AddCommand(wth);
            return wth;
		}

		public Command Add(string name, simpleCommand cmd, object obj)
		{
			Command wth = new simpleWorkerThread(name, cmd, obj);
			AddCommand(wth);
            return wth;
		}

		public void Add(string name, simpleCommand cmd, object obj, bool isControlCommand)
		{
			AddCommand(new simpleWorkerThread(name, cmd, obj), isControlCommand);
		}

		public void Add(string name, simpleCommand cmd, object obj, int priority)
		{
			AddCommand(new simpleWorkerThread(name, cmd, obj, priority));
		}

		public void AddCommand(Command cmd) { AddCommand(cmd, false); }
		/// <summary>
		/// Control commands get an untracked foreground thread, so queueSize and isDone ignore
		/// them; other commands are queued and wake one worker.
		/// </summary>
		public void AddCommand(Command cmd, bool controlCommand)
		{
			if (controlCommand)
			{
				lock (workers)
				{
					Thread runnerThread;
					runnerThread = new Thread(new ParameterizedThreadStart(controlCmdRunner));
					runnerThread.Start(cmd);
					specialWorkers.Add(runnerThread);
				}
			}
			else
			{
				lock (waitQueue)
				{
					waitQueue.Add(cmd);
				}

				ensureStartedThreads();

				workerSem.Release();
			}
		}


		#region blackhole interface
		/// <summary>
		/// Matches executeObject by reference, and only on the exact type simpleWorkerThread.
		/// </summary>
		public bool SimpleCommandExist(object obj  )
		{
			lock (waitQueue)
			{
				foreach (Command cmd in runQueue)
				{
					if (cmd.GetType() == typeof(simpleWorkerThread))
					{
						if (((simpleWorkerThread)cmd).executeObject == obj)
						{
							return true;
						}
					}
				}
				foreach (Command cmd in waitQueue)
				{
					if (cmd.GetType() == typeof(simpleWorkerThread))
					{
						if (((simpleWorkerThread)cmd).executeObject == obj)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true when the command was removed or was never there, false when it is already
		/// running, in which case it is left alone.
		/// </summary>
		public bool TryCancelSimpleCommand(object obj)
		{
			lock (waitQueue)
			{
				foreach (Command cmd in waitQueue)
				{
					if (cmd.GetType() == typeof(simpleWorkerThread))
					{
						if (((simpleWorkerThread)cmd).executeObject == obj)
						{
							waitQueue.Remove(cmd);
							return true;
						}
					}
				}
				foreach (Command cmd in runQueue)
				{
					if (cmd.GetType() == typeof(simpleWorkerThread))
					{
						if (((simpleWorkerThread)cmd).executeObject == obj)
						{
							return false;
						}
					}
				}
			}
			return true;

		}
		#endregion

		/// <summary>
		/// Running commands continue; workers pause at their next loop pass, and one blocked on the
		/// semaphore pauses only after it wakes.
		/// </summary>
		public void Pause()
		{
			isSuspended = true;
        }

		/// <summary>
		/// The flag is cleared before interrupting, so woken workers don't pause again straight
		/// away.
		/// </summary>
		public void Resume()
		{
            isSuspended = false;
            lock (workers)
            {
                foreach (var Thread in pausedWorkers)
                {
                    Thread.Interrupt();
                }
                pausedWorkers.Clear();
            }
        }

		public int WorkerThreadCount()
		{
			lock (workers)
			{
				return workers.Count;
			}
		}

		/// <summary>
		/// Matches by substring of _cmdName and aborts running matches through RemoveCommand before
		/// forcing a collection and waiting for finalizers.
		/// </summary>
		public void StopAllCommandsContainingId(string id)
		{
			lock (waitQueue)
			{
				foreach (var cmd in waitQueue.ToArray())
				{
					if (cmd._cmdName.Contains(id))
					{
						RemoveCommand(cmd, true);
					}
				}
			}
			lock (runQueue)
			{
				foreach (var cmd in runQueue.ToArray())
				{
					if (cmd._cmdName.Contains(id))
					{
						RemoveCommand(cmd, true);
					}
				}
			}

			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
