/*
 * A camera instrument with values from 1000 to 2000 that rests at the centre value of 1500 and
 * moves in steps of 5. GroupId is set only in the constructor and is not serialized, so the
 * parameterless constructor leaves it at 0.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information
{
    class DefenderCameraInstrument : BaseCameraInstrument
    {
        public byte GroupId { get; }

        public DefenderCameraInstrument(string name, int id, byte groupId) : base(name, id)
        {
            GroupId = groupId;
        }

        public DefenderCameraInstrument() : base()
        {
        }

        public override double GetStepValue()
        {
            return 5;
        }

        public override double GetMaxValue()
        {
            return 2000;
        }

        public override double GetMinValue()
        {
            return 1000;
        }

        public override string GetTypeName()
        {
            return "DefenderCameraInstrument";
        }

        public override double GetZeroValue()
        {
            return 1500;
        }
    }

}
