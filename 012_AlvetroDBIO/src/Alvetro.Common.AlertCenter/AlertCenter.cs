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
                current = observers.ToArray();
            foreach (var observer in current)
                observer.OnNewAlertData(data);
        }
    }

    /// <summary>
    /// Raises an alert with an id (the code place) and a message.
    /// </summary>
    public static class AlertAbout
    {
        /// <summary>Lower values are more severe.</summary>
        public enum AlertType
        {
            Error,
            Warning,
            Information
        }

        public static void Error(string id, string message, DateTime? time = null)
        {
            EAlertCenter.Instance().Post(new EAlertCenter.AlertData { IdStr = id, Message = message, AlertPriority = AlertType.Error, Time = time ?? DateTime.Now });
        }
    }
}
