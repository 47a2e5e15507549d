/*
 * Registers itself with the alert center when constructed and reacts to each new alert. Alerts
 * that are still snoozed are ignored. An alert at or below the popup threshold opens the alarm
 * window with that alert's category turned on. A less severe warning only marks the status bar
 * while the window is hidden.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Utils;
using System;

namespace NaviModel
{
	internal class AlarmObserver : EAlertCenter.IAlertObserver
	{
		public AlarmObserver()
		{
			EAlertCenter.Instance().Register(this);
		}

		public void OnNewAlertData(EAlertCenter.AlertData data)
		{
			try
			{
				// A snooze entry only suppresses the alert until its stored time has passed.
				if (GlobalSingleton.MF._AlarmWindow.snoozingAlerts.TryGetValue(data.IdStr, out DateTime value) && value > DateTime.Now)
				{
					return;
				}
				if (data.AlertPriority <= AlarmWindow.AlertSeverityPopup)
				{
					// The window is only toggled while hidden, so the toggle always opens it
					// rather than closing it.
					if (!GlobalSingleton.MF._AlarmWindow.Visible)
					{
						if (data.AlertPriority == AlertAbout.AlertType.Error)
						{
							GlobalSingleton.MF._AlarmWindow.ShowErrors = true;
						}
						if (data.AlertPriority == AlertAbout.AlertType.Information)
						{
							GlobalSingleton.MF._AlarmWindow.ShowInfo = true;
						}
						if (data.AlertPriority == AlertAbout.AlertType.Warning)
						{
							GlobalSingleton.MF._AlarmWindow.ShowWarnings = true;
						}
						// Toggling is marshalled to the main form's thread, while the category
						// flags above are set directly.
						GlobalSingleton.MF_Invoke(delegate
						{
							GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._AlarmWindow);
						});
					}
				}
				else if (data.AlertPriority <= AlertAbout.AlertType.Warning && AlarmWindow.AlertSeverityPopup <= AlertAbout.AlertType.Warning && GlobalSingleton.MF._AlarmWindow?.Visible == false)
				{
					GlobalSingleton.MF_Invoke(delegate
					{
						// Also marshalled to the main form's thread.
						GlobalSingleton.MF.setStatusBarAlarm();
					});
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown to the alert center.
				ECrashLog.sLogMessage("Failed to log new alert data with this error message: " + ex.Message);
			}
		}
	}
}
