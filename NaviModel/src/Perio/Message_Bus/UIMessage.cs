/*
 * Declares UIMessage and two empty subtypes for buoy add and delete.
 */
namespace NaviModel.Perio.Message_Bus
{
    public class UIMessage : BasePerioMessage
    {
    }

    public class BuoyAddedMessage :UIMessage
    {
    }
    public class BuoyDeletedMessage : UIMessage
    {
    }
}
