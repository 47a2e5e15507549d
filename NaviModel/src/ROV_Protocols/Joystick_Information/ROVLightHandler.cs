using PrisaVex.WpfControlLibrary.Utilities;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// The ROV's light control state: whether the additional lights are used along with the main
    /// ones (toggled by ToggleMultipleLightsCommand).
    /// </summary>
    public class ROVLightHandler : NotifyProperyChangedBase
    {
        bool useAditionalLights;

        public bool UseAditionalLights
        {
            get => useAditionalLights;
            set => SetProperty(ref useAditionalLights, value);
        }
    }
}
