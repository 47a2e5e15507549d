using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static NaviModel.Perio.PerioState;

namespace NaviModel.Perio.Clustering
{
    //The singleton cluster manager. This should not be dependent on perio game!
    public class ClusterManager : IDisposable
    {
        /// <summary>
        /// Nested subclass that exposes a setter for the inherited state field, so only the manager
        /// changes the server state.
        /// </summary>
        private class PerioStateEditor : PerioState
        {
            public static void Set(ServerState newState)
            {
                state = newState;
            }
        }

        private ConfigGuard config;
        private LocalStorage localStore;
        
        private Func<PerioConfig, bool> BecomeActive;
        private Func<bool> BecomePassive;

        public ClusterManager(Func<PerioConfig, bool> BecomeActive, Func<bool> BecomePassive)
        {
            this.BecomeActive = BecomeActive;
            this.BecomePassive = BecomePassive;

            config = new ConfigGuard();
            localStore = new LocalStorage(config);

            // Loading and activation run on a worker thread, so the constructor returns before the
            // config is loaded.
            Task.Run(BecomeActiveTask);
        }

        //this is part of the constructor.
        private void BecomeActiveTask()
        {
            // State stays BecomingActive if the file fails to load or the callback returns false.
            PerioStateEditor.Set(ServerState.BecomingActive);

            if(LoadConfigFile(out PerioConfig from_file))
            {
                if(BecomeActive.Invoke(from_file))
                {
                    PerioStateEditor.Set(ServerState.Active);
                }
            }
        }

        public void TestBecomeActive()
        {
            BecomeActive.Invoke(null);
        }

        public void Dispose()
        {
            localStore.Dispose();
            config.Dispose();
        }

        /// <summary>
        /// Changes can only be done client side, this is not possible to do on the server.
        /// </summary>
        /// <param name="changes"></param>
        /// <returns></returns>
        public bool RegisterConfigChanges(List<ClusterChangeObject> changes)
        {
            if (config.RegisterConfigChanges(changes))
            {
                // Saving happens on the storage thread; this call only wakes it.
                localStore.RequestSaveConfig(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the in-memory config with the file and hands back a private copy, so the caller
        /// cannot change the guarded state.
        /// </summary>
        public bool LoadConfigFile(out PerioConfig newConfig)
        {
            newConfig = null;

            if (localStore.LoadConfig(out PerioConfig from_file))
            {
                if (config.OverwriteFullConfig(from_file))
                {
                    if (config.GetLatestFullConfig(out newConfig))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Forces the serverbox to save its config.
        /// </summary>
        public void RequestSaveConfigFile(bool force = false)
        {
            localStore.RequestSaveConfig(force);
        }
    }
}
