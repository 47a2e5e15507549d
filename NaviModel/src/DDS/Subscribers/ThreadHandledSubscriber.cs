/*
 * Moves sample handling off the reader callback. Each arriving sample is counted and queued, and a
 * worker thread started on the first sample dequeues the samples in order and raises
 * DataAvailable. Dispose clears the processing flag, so the loop ends after its current pass and
 * no later sample restarts it. The base then stops and releases the reader.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using EMWCore.Interfaces;
using EMWCore.Models;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.Licence.EUtil;

namespace NaviModel.DDS.Subscribers
{
    public class ThreadHandledSubscriber<T> : RenriNixDDSSubscriber<T>, IThreadHandledSubscriber<T>
    {
        public event ThreadSubscriberDataAvailableHandler<T> DataAvailable;
        
        private readonly ConcurrentQueue<T> _dataMessages;
        private Thread _dataProcessingThread;
        private bool _isProcessingDDSMessages;
        private bool _isDisposed;

        public ThreadHandledSubscriber(IDDSNode node, EQosSettings qos, string topicName) : base(node, qos, topicName)
        {
            _dataMessages = new ConcurrentQueue<T>();
            _isProcessingDDSMessages = false;
        }
        
        public void HandleDataAvailable(T data)
        {
            DataAvailable?.Invoke(data);
        }

        protected override void OnDataAvailable(T data)
        {
            // Starts the worker on the first sample only. Later calls return early, as they do
            // after Dispose.
            InitializeThread();

            m_FreqCalc.RegisterPackageArrived();
            _dataMessages.Enqueue(data);
        }

        private void InitializeThread()
        {
            if (_isProcessingDDSMessages || _isDisposed)
                return;
            
            _isProcessingDDSMessages = true;
            _dataProcessingThread = new Thread(ProcessDDSMessages);
            _dataProcessingThread.Start();
        }

        /// <summary>
        /// Number of samples queued but not yet handed to DataAvailable.
        /// </summary>
        public int GetMessagesWaitingForProcessing()
        {
            return _dataMessages.Count;
        }

        private void ProcessDDSMessages()
        {
            while (_isProcessingDDSMessages)
            {
                try
                {
                    // When the queue is empty the loop sleeps 10 ms instead of spinning.
                    if (_dataMessages.TryDequeue(out T progressionData))
                    {
                        HandleDataAvailable(progressionData);
                    }
                    else if (_dataMessages.IsEmpty)
                    {
                        Thread.Sleep(10);
                    }
                }
                catch (NotImplementedException ex)
                {
                    // Handler exceptions are logged and the loop keeps running. A
                    // NotImplementedException also raises an alert.
                    AlertAbout.Error("E7832", ex.Message);
                    Alvetro.Utils.ECrashLog.sLogMessage("E7832 " + ex.Message);
                }
                catch (Exception ex)
                {
                    Alvetro.Utils.ECrashLog.sLogMessage("E7833 " + ex.Message);
                }
                
                Thread.Yield();
            }
        }

        public override void Dispose()
        {
            _isDisposed = true;
            _dataProcessingThread = null;
            _isProcessingDDSMessages = false;
            base.Dispose();
        }
    }
}
