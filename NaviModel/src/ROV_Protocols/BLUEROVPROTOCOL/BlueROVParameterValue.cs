/*
 * Wraps one parameter value whose getter sets Taken to true, while the constructor writes through
 * the setter, so Taken starts false.
 */
namespace NaviModel.ROV_Protocols.BLUEROVPROTOCOL
{
    internal class BlueROVParameterValue
    {
        private float value;
        public float Value { get { Taken = true; return value; } set { this.value = value; } }
        public bool Taken { get; set; }

        public BlueROVParameterValue(float value)
        {
            Value = value;
        }
    }
}
