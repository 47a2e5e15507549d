namespace NaviModel
{
    public partial class SyncRoot
    {
        /// <summary>This program's role and the master's service address, as the settings store holds them.</summary>
        public class ConfigSettings
        {
            public bool IsSupervisor;
            public string RemoteIP;
            public string Port;
            public Constants.StartStopType StartStop;
        }

        /// <summary>The current settings (read again from the settings store).</summary>
        public static ConfigSettings GetConfigSettings()
        {
            Settings.ReadSettingsFromFile();
            return new ConfigSettings { IsSupervisor = IsSupervisor(), RemoteIP = Settings.MasterIP, Port = Settings.Port, StartStop = Settings.StartStop };
        }
    }
}
