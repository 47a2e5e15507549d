/*
 * Holds a lights view model and a command that, each time it runs, flips the additional-lights
 * flag on its assigned light handler.
 */
using PrisaVex.WpfControlLibrary.Utilities;
using NaviModel.ROV_Protocols.Joystick_Information;

namespace NaviModel.WPF.ViewModels
{
  public class RovLightsViewModel : NotifyProperyChangedBase
  {
   
  }

  internal class ToggleMultipleLightsCommand : CommandBase
  {
    public ROVLightHandler Handler { get; set; }
    public override void Execute(object parameter)
    {
      Handler.UseAditionalLights = !Handler.UseAditionalLights;
    }
  }
}
