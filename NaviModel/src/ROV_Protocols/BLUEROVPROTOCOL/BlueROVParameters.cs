/*
 * Keeps a lock-guarded cache of ROV parameters keyed by name, filled through Add, and asks the ROV
 * for values through a linked MavLinkSender. The retrieval methods send ReadParam requests, then
 * poll the cache every 50 ms until each requested name is present or timeout_s seconds pass. A
 * name already in the cache counts as received at once. The blocking methods need LinkSender to
 * have been called and throw otherwise. The threaded methods run on Task.Run, repeat requests
 * every 3 seconds and report through a callback. Set forwards a write to the sender and leaves the
 * cache as it is.
 */
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL.MAVLink_Components;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL
{
    public static class BlueROVParameters
    {
        /// <summary>
        /// Dictionary containing the parameter names and values of the parameters retrieved from the ROV.
        /// </summary>
        private static readonly Dictionary<string, BlueROVParameterValue> parameters = new Dictionary<string, BlueROVParameterValue>();

        /// <summary>
        /// Shared by every request and write; null until LinkSender is called.
        /// </summary>
        private static MavLinkSender sender;

        #region Making the class work
        public static void LinkSender(MavLinkSender senderToLink)
        {
            sender = senderToLink;
        }
        #endregion

        #region Retrieving parameters without blocking the calling thread
        public static void TryRetrieveMultipleThreaded(string[] parameterNames, int timeout_s, Action<bool, float[]> callback)
        {
            Task.Run(() => TryRetrieveMultipleTask(parameterNames, timeout_s, callback));
        }

        public static void TryRetrieveThreaded(string parameterName, int timeout_s, Action<bool, float> callback)
        {
            Task.Run(() => TryRetrieveTask(parameterName, timeout_s, callback));
        }

        /// <summary>
        /// Names must be distinct, since received.Add throws ArgumentException on a duplicate key.
        /// </summary>
        private static void TryRetrieveMultipleTask(string[] parameterNames, int timeout_s, Action<bool, float[]> callback)
        {
            var received = new Dictionary<string, bool>();
            foreach (var parameterName in parameterNames)
            {
                received.Add(parameterName, false);
            }
            var start = DateTime.Now;
            var lastRequest = DateTime.Now.AddSeconds(-3);
            // lastRequest starts 3 seconds back, so the first ReadParam is sent at once, and again
            // every 3 seconds for names still missing.
            while ((DateTime.Now - start).TotalSeconds < timeout_s)
            {
                // With no sender linked, no requests are sent, but the loop still polls the cache,
                // so values added through Add can still complete the call.
                if (TimeToSendRequest(lastRequest, 3) && sender != null)
                {
                    foreach (var parameterName in parameterNames)
                    {
                        if (!received[parameterName])
                        {
                            sender.ReadParam(parameterName);
                        }
                    }
                    lastRequest = DateTime.Now;
                }
                // The flags are checked before this pass updates them, so a value that has just
                // arrived is reported on the next pass, about 50 ms later, in the order of
                // parameterNames.
                if (AllReceived(received))
                {
                    var parameterValues = new float[parameterNames.Length];
                    for (int i = 0; i < parameterNames.Length; i++)
                    {
                        parameterValues[i] = GetValue(parameterNames[i]);
                    }
                    callback(true, parameterValues);
                    return;
                }
                foreach (var parameterName in parameterNames)
                {
                    if (Contains(parameterName))
                    {
                        received[parameterName] = true;
                    }
                }
                Thread.Sleep(50);
            }
            // On timeout the callback gets false and a null array.
            callback(false, null);
        }

        /// <summary>
        /// The cache is checked only on passes where no request is due. The first pass sends the
        /// request, and checking starts on the next pass.
        /// </summary>
        private static void TryRetrieveTask(string parameterName, int timeout_s, Action<bool, float> callback)
        {
            var start = DateTime.Now;
            var lastRequest = DateTime.Now.AddSeconds(-3);
            while ((DateTime.Now - start).TotalSeconds < timeout_s)
            {
                if (TimeToSendRequest(lastRequest, 3))
                {
                    if (sender != null)
                    {
                        sender.ReadParam(parameterName);
                        lastRequest = DateTime.Now;
                    }
                }
                else
                {
                    if (Contains(parameterName))
                    {
                        callback(true, GetValue(parameterName));
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            callback(false, -1);
        }

        /// <summary>
        /// Uses the Seconds part of the elapsed TimeSpan: for example, 3.4 s gives 3, which is at
        /// least 3, so the result is true. Callers start lastRequest 3 s back, so the first check
        /// is true.
        /// </summary>
        private static bool TimeToSendRequest(DateTime timeOfLastRequest, int timeBetweenRequests)
        {
            return (DateTime.Now - timeOfLastRequest).Seconds >= timeBetweenRequests;
        }
        #endregion

        #region Interface with the rest of the application
        /// <summary>
        /// Blocks the caller for up to timeout_s seconds and sends each request only once. On
        /// success the values come back in the order of parameterNames.
        /// </summary>
        public static bool TryRetrieveMultiple(string[] parameterNames, int timeout_s, out float[] parameterValues)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender", "sender is null. It should be linked using the LinkSender method");
            }
            var received = new Dictionary<string, bool>();
            foreach (var parameterName in parameterNames)
            {
                sender.ReadParam(parameterName);
                received.Add(parameterName, false);
            }
            var start = DateTime.Now;
            // A timeout of zero or less skips the loop, so the method returns false even when
            // every name is already cached.
            while ((DateTime.Now - start).TotalSeconds < timeout_s)
            {
                if (AllReceived(received))
                {
                    parameterValues = new float[parameterNames.Length];
                    for (int i = 0; i < parameterNames.Length; i++)
                    {
                        parameterValues[i] = GetValue(parameterNames[i]);
                    }
                    return true;
                }
                foreach (var parameterName in parameterNames)
                {
                    if (Contains(parameterName))
                    {
                        received[parameterName] = true;
                    }
                }
                Thread.Sleep(50);
            }
            parameterValues = null;
            return false;
        }

        /// <summary>
        /// The -1 written on timeout is only filler; the bool result is what tells success.
        /// </summary>
        public static bool TryRetrieve(string parameterName, int timeout_s, out float parameterValue)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender", "sender is null. It should be linked using the LinkSender method");
            }
            sender.ReadParam(parameterName);
            var start = DateTime.Now;
            while ((DateTime.Now - start).TotalSeconds < timeout_s)
            {
                if (Contains(parameterName))
                {
                    parameterValue = GetValue(parameterName);
                    return true;
                }
                Thread.Sleep(50);
            }
            parameterValue = -1;
            return false;
        }

        /// <summary>
        /// The cache keeps its old entry for this name until Add is called for it again.
        /// </summary>
        public static void Set(string parameterName, float parameterValue, MAVLink.MAV_PARAM_TYPE parameterType)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName", "Parameter name is null");
            }
            if (sender == null)
            {
                throw new ArgumentNullException("sender", "sender is null. It should be linked using the LinkSender method");
            }
            sender.SetParam(parameterName, parameterValue, parameterType);
        }

        /// <summary>
        /// A null name throws inside the try and the exception is swallowed, so the call does
        /// nothing. An existing name gets a new wrapper, which resets Taken to false.
        /// </summary>
        public static void Add(string parameterName, float parameterValue)
        {
            try
            {
                if (parameterName == null)
                {
                    throw new ArgumentNullException("parameterName", "Parameter name is null");
                }
                var value = new BlueROVParameterValue(parameterValue);
                lock (parameters)
                {
                    parameters[parameterName] = value;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A null name is reported as absent rather than throwing.
        /// </summary>
        public static bool Contains(string parameterName)
        {
            if (parameterName == null)
            {
                return false;
            }
            lock (parameters)
            {
                return parameters.ContainsKey(parameterName);
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Throws KeyNotFoundException for a missing name, so callers check Contains first. Reading
        /// Value also marks the entry as Taken.
        /// </summary>
        private static float GetValue(string parameterName)
        {
            lock (parameters)
            {
                return parameters[parameterName].Value;
            }
        }

        /// <summary>
        /// An empty dictionary gives true, so an empty name array succeeds at once with an empty
        /// value array.
        /// </summary>
        private static bool AllReceived(Dictionary<string, bool> received)
        {
            foreach (var status in received.Values)
            {
                if (!status)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
