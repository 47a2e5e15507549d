using System;
using System.Collections.Generic;

namespace Alvetro.Common.AlertCenter
{
    /// <summary>
    /// Collects the program's alerts and hands each one to the registered observers (the alarm window).
    /// </summary>
    public class EAlertCenter
    {
        public interface IAlertObserver
        {
            void OnNewAlertData(AlertData data);
        }

        public class AlertData
        {
            public string IdStr;
            public string Message;
            public AlertAbout.AlertType AlertPriority;
            public DateTime Time;
        }

        private static readonly EAlertCenter instance = new EAlertCenter();
        private readonly List<IAlertObserver> observers = new List<IAlertObserver>();

        public static EAlertCenter Instance()
        {
            return instance;
        }

        private bool closed;

        /// <summary>Starts (again) handing alerts to the observers; the program calls it when its main window opens.</summary>
        public void Initialize()
        {
            lock (observers)
                closed = false;
        }

        /// <summary>At program close: the observers are dropped and later alerts go nowhere.</summary>
        public void Uninitialize()
        {
            lock (observers)
            {
                closed = true;
                observers.Clear();
            }
        }

        public void Register(IAlertObserver observer)
        {
            lock (observers)
                observers.Add(observer);
        }

        public void Unregister(IAlertObserver observer)
        {
            lock (observers)
                observers.Remove(observer);
        }

        internal void Post(AlertData data)
        {
            IAlertObserver[] current;
            lock (observers)
            {
                if (closed)
                    return;
                current = observers.ToArray();
            }
            foreach (var observer in current)
                observer.OnNewAlertData(data);
        }
    }

    /// <summary>
    /// Raises an alert with an id (the code place) and a message.
    /// </summary>
    public static class AlertAbout
    {
        /// <summary>
        /// Lower values are more severe. The values from Critical (-2) to Undefined (3) are the ones an
        /// alert can be forwarded to NaviPac with; the other names are the same levels under the names
        /// their callers use.
        /// </summary>
        public enum AlertType
        {
            Critical = -2,
            Severe = -1,
            Error = 0,
            Warning = 1,
            Information = 2,
            Undefined = 3,
            Debug = 4,
            Info = Information,
            Message = Information,
            DatabaseError = Error,
            Boat = Warning
        }

        public static void Alert(AlertType type, string id, string message, DateTime? time = null)
        {
            EAlertCenter.Instance().Post(new EAlertCenter.AlertData { IdStr = id, Message = message, AlertPriority = type, Time = time ?? DateTime.Now });
        }

        public static void Warning(string id, string message)
        {
            Alert(AlertType.Warning, id, message);
        }

        public static void Info(string id, string message)
        {
            Alert(AlertType.Information, id, message);
        }

        /// <summary>A finished request reported to the user, at information level.</summary>
        public static void Success(string id, string message)
        {
            Alert(AlertType.Information, id, message);
        }

        public static void Error(string id, string message, DateTime? time = null)
        {
            EAlertCenter.Instance().Post(new EAlertCenter.AlertData { IdStr = id, Message = message, AlertPriority = AlertType.Error, Time = time ?? DateTime.Now });
        }
    }
}
