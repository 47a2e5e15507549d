/*
 * Contract for a light with an integer level that can be stepped or set, switched off or on, and
 * disabled or enabled.
 */
namespace NaviModel.ROV_Protocols.Lights
{
    interface ILight
    {
        int LightLevel { get; }
        void IncrementLightLevel();
        void DecrementLightLevel();
        void AdjustLightLevel(int lightLevel);
        void TurnOff();
        void TurnOn();
        void Disable();
        void Enable();
    }
}
