namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    /// <summary>The controller that turns the stick input into thrust; one at a time.</summary>
    interface IJoystickController : IControl
    {
    }

    /// <summary>The controller that adds the pilot's trim to the thrust.</summary>
    interface ITrimController : IControl
    {
    }
}
