/*
 * Publishes the lights flag under "ROV State" as ON tagged good, or OFF tagged warning.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.ROV_Protocols
{
    internal class ROVLightState
    {
        public bool Enabled;
        public void AddLiveData(ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, Enabled ? "ON{state=good}" : "OFF{state=warning}", "Lights", "ROV State");
        }
    }
}
