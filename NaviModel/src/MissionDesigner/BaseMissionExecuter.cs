using MissionDesigner.Missions;

namespace MissionDesigner
{
    /// <summary>
    /// Runs a mission's tasks in order: tells its listeners when a task starts, pauses or resumes and
    /// when the mission ends, and the progress (percent of tasks started, -1 when no mission runs).
    /// Going past the last task ends the mission.
    /// </summary>
    public class BaseMissionExecuter
    {
        public delegate void TaskHandler(BaseMission mission);
        public delegate void ProgressHandler(int progress);
        public delegate void MissionHandler();

        public event TaskHandler OnTaskStart;
        public event MissionHandler OnTaskPause;
        public event MissionHandler OnTaskUnpause;
        public event MissionHandler OnMissionEnd;
        public event ProgressHandler OnProgressChanged;

        private readonly object sync = new object();
        private MissionContainer container;
        private bool active, paused;
        private int activeIndex = -1;

        public void SetMissionContainer(MissionContainer missionContainer)
        {
            lock (sync) container = missionContainer;
        }

        public bool IsActive() { lock (sync) return active; }
        public bool IsPaused() { lock (sync) return paused; }
        public int GetActiveTaskIndex() { lock (sync) return activeIndex; }

        /// <summary>Starts the first task; false without tasks.</summary>
        public bool StartMission()
        {
            lock (sync)
            {
                if (container == null || container.Missions.Count == 0) return false;
                active = true;
            }
            return StartTask(0);
        }

        /// <summary>Starts the task at index (ending the mission when index is past the last one).</summary>
        public bool StartTask(int index)
        {
            BaseMission mission;
            int progress;
            lock (sync)
            {
                if (!active || index < 0) return false;
                if (index >= container.Missions.Count)
                {
                    EndLocked();
                    mission = null; progress = -1;
                }
                else
                {
                    activeIndex = index;
                    paused = false;
                    mission = container.Missions[index];
                    progress = index * 100 / container.Missions.Count;
                }
            }
            if (mission == null)
            {
                OnMissionEnd?.Invoke();
                OnProgressChanged?.Invoke(-1);
                return false;
            }
            OnTaskStart?.Invoke(mission);
            OnProgressChanged?.Invoke(progress);
            return true;
        }

        public bool StopMission()
        {
            lock (sync)
            {
                if (!active) return false;
                EndLocked();
            }
            OnMissionEnd?.Invoke();
            OnProgressChanged?.Invoke(-1);
            return true;
        }

        /// <summary>Pauses the running task or resumes it; false when no mission runs.</summary>
        public bool TogglePause()
        {
            bool nowPaused;
            lock (sync)
            {
                if (!active) return false;
                paused = !paused;
                nowPaused = paused;
            }
            if (nowPaused) OnTaskPause?.Invoke();
            else OnTaskUnpause?.Invoke();
            return true;
        }

        private void EndLocked()
        {
            active = false;
            paused = false;
            activeIndex = -1;
        }
    }
}
