/*
 * Handler signature for receiving a garage location message.
 */
namespace NaviModel.MissionPlan
{
    public delegate void GarageLocationEvent(GarageLocationMessage m);
}
