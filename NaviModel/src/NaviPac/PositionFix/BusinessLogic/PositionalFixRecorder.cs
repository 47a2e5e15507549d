/*
 * Records position fix samples in the background. Each recording adds a fix to the manager,
 * registers its data container in a shared list and starts a task that polls every 100 ms.
 * AddPositionalDataRecord copies each incoming sample into every registered container. Once the
 * requested count is reached, or the container is marked complete, the task unregisters the
 * container, trims any excess samples, marks it complete and notifies the manager. The shared list
 * is guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    internal class PositionalFixRecorder
    {
        private readonly List<PositionalFixDataContainer> _positionalFixLists = new List<PositionalFixDataContainer>();
        private readonly object _positionaldataLock = new object();
        /// <summary>
        /// Replaced at each new recording. The cancellationToken property reads the current field,
        /// so running tasks check the newest source, not the one that existed when they started.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private CancellationToken cancellationToken => this.cancellationTokenSource.Token;

        public void BeginNewPositionalFixRecording(IPositionFixManager man, Guid VesselId, short ObjectNo, string vesselName, int positionalFixSamplesToTake = 20)
        {
            // A non-positive count or a null manager returns at once, with no fix added.
            if (positionalFixSamplesToTake <= 0)
            {
                return;
            }
            if (man == null)
            {
                return;
            }
            cancellationTokenSource = new CancellationTokenSource();
            PositionalFixDataContainer positionalData = new PositionalFixDataContainer()
            {
                PositionalFixSamplesRequested = positionalFixSamplesToTake,
                ObjectNo = ObjectNo,
                VesselId = VesselId,
                VesselName = vesselName,
                RecordingStart_UTC = DateTime.UtcNow
            };
            // The fix is added before sampling starts, so observers see it while it is still
            // empty.
            Guid posFixGuid = man != null ? man.AddPositionalFix(positionalData) :  Guid.Empty;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    // The container is registered inside the task, so samples arriving before the
                    // task starts are not captured.
                    lock (_positionaldataLock)
                    {
                        _positionalFixLists.Add(positionalData);
                    }

                    // The count is read without the lock. The loop also stops when
                    // SamplingIsComplete is set elsewhere.
                    while (positionalData.positionalFixData.Count < positionalData.PositionalFixSamplesRequested && !positionalData.SamplingIsComplete)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            lock (_positionaldataLock)
                            {
                                _positionalFixLists.Remove(positionalData);
                            }
                            return;
                        }
                        // A cancelled token makes this wait throw OperationCanceledException
                        // inside the task; the catch below only wraps the StartNew call.
                        Task.Delay(100, cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);
    	            }

                    lock (_positionaldataLock)
                    {
                        _positionalFixLists.Remove(positionalData);
                    }

                    // Samples can arrive between the last check and unregistering, so only the
                    // first positionalFixSamplesToTake are kept. With 20 requested and 22 present,
                    // RemoveRange(20, 2) drops the last two.
                    if (positionalData.positionalFixData.Count > positionalFixSamplesToTake)
                    {
                        positionalData.positionalFixData.RemoveRange(positionalFixSamplesToTake, positionalData.positionalFixData.Count - positionalFixSamplesToTake);
                    }

                    // Completion is set before the notification, so listeners see a finished
                    // container.
                    positionalData.SamplingIsComplete = true;

                	man.NotifyListeners(PositionFixUpdateType.PositionFixSamplingComplete, posFixGuid);
                
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
        }

        /// <summary>
        /// Holds the lock while iterating, because recording tasks add and remove containers
        /// concurrently.
        /// </summary>
        public void AddPositionalDataRecord(PositionalFixData sourceData)
        {
            lock (_positionaldataLock)
            {
                foreach (PositionalFixDataContainer positionalFixList in _positionalFixLists)
                {
                    //Deep copy
                    EVector3D fixPosition = new EVector3D(sourceData.position_m);
                    // Each container gets its own vector and unit object, built inside the loop,
                    // so no sample objects are shared between recordings or with the caller.
                    positionalFixList.AddFixSample(new PositionalFixData
                    {
                        npu = new NaviPacUnits
                        {
                            m_per_u_xy = sourceData.npu.m_per_u_xy,
                            m_per_u_z = sourceData.npu.m_per_u_z
                        },
                        position_m = fixPosition,
                        GridHeading = sourceData.GridHeading, 
                        TrueHeading = sourceData.TrueHeading,
                        waypointRange = sourceData.waypointRange,
                        waypointBearing = sourceData.waypointBearing,
                        KP = sourceData.KP,
                        DCC = sourceData.DCC,
                        EOL = sourceData.EOL,
                        SOL = sourceData.SOL,
                        TimeStamp = sourceData.TimeStamp
                    });
                }
            }
        }
    }
}
