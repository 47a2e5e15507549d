/*
 * Keeps the current PerioConfig behind a lock and numbers each accepted batch of changes with a
 * revision. A batch is applied to a copy, which is swapped in only at the end. A batch that throws
 * partway therefore leaves the held config unchanged. Readers get copies, so they cannot change
 * the held config. LatestRevision is read without the lock so the saving thread can poll it
 * cheaply.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.Perio.Clustering
{
    internal class ConfigGuard : IConfigReadOnly, IDisposable
    {
        private readonly object configLock = new object();
        private PerioConfig generalConfig = new PerioConfig();

        /// <summary>
        /// Mirrors generalConfig.revision and is updated inside the lock after each swap.
        /// </summary>
        private uint latestRevision;

        public uint LatestRevision()
        {
            return latestRevision;
        }

        public bool RegisterConfigChanges(List<ClusterChangeObject> changes)
        {
            if (changes == null)
            {
                return false;
            }

            lock (configLock)
            {
                // Work is done on a copy so an exception partway through discards the whole batch.
                PerioConfig newConfig = new PerioConfig(generalConfig);

                //the subject dictionary. 
                var subjectDict = newConfig.buoys;

                //We assume alot of changes because of deserialization. Any errors will be on the used tags.
                foreach (var subject in changes)
                {
                    // Picks the dictionary for this change; an unknown type throws and ends the
                    // batch.
                    switch (subject.ObjectType)
                    {
                        case ClusterConfigDataType.Buoy: subjectDict = newConfig.buoys; break;
                        case ClusterConfigDataType.Group: subjectDict = newConfig.groups; break;
                        case ClusterConfigDataType.Radio: subjectDict = newConfig.radios; break;
                        default: throw new Exception("ClusterManager: Serialization data type unknown (" + subject.ObjectType + "). Please contact Alvetro.");
                    }

                    switch (subject.Action)
                    {
                        case ClusterConfigActionType.Remove:
                            {
                                // Removing an id that is not present does nothing.
                                subjectDict.Remove(subject.Id);
                            }
                            break;
                        case ClusterConfigActionType.AddOrUpdate:
                            {
                                // Adds the data, or replaces the data already stored under this
                                // id.
                                if (subjectDict.ContainsKey(subject.Id))
                                {
                                    subjectDict[subject.Id] = subject.Data;
                                }
                                else
                                {
                                    subjectDict.Add(subject.Id, subject.Data);
                                }
                            }
                            break;
                        default: throw new Exception("ClusterManager: Serialization action type unknown (" + subject.Action + "). Please contact Alvetro.");
                    }
                }

                // One revision per batch, whatever its size, including an empty list. For example,
                // revision 5 plus a batch of three changes gives revision 6.
                newConfig.revision++;
                generalConfig = newConfig;
                latestRevision = generalConfig.revision;

                return true;
            }
        }

        public bool GetLatestFullConfig(out PerioConfig config)
        {
            config = null;

            lock (configLock)
            {
                if(generalConfig == null)
                {
                    return false;
                }

                // The caller gets a copy, so changing it does not affect the held config.
                config = new PerioConfig(generalConfig);
            }

            return true;
        }

        public bool OverwriteFullConfig(PerioConfig config)
        {
            if(config == null)
            {
                return false;
            }

            lock (configLock)
            {
                // Stores a copy, and latestRevision takes the given config's revision even when it
                // is lower than the current one.
                generalConfig = new PerioConfig(config);
                latestRevision = generalConfig.revision;
            }

            return true;
        }

        public void Dispose()
        {
            
        }
    }
}
