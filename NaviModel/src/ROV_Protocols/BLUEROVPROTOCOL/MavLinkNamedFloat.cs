/*
 * Immutable pair of a name and a float value, both set only by the constructor.
 */
namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL
{
    public class MavLinkNamedFloat
    {
        public string Name { get; private set; }
        public float Value { get; private set; }

        public MavLinkNamedFloat(string name, float value)
        {
            Name = name;
            Value = value;
        }
    }
}
