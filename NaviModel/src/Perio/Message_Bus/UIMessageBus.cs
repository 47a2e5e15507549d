/*
 * Specializes the shared base bus for UIMessage. Each override forwards to the base, so all
 * UIMessageBus instances share the registry of BasePerioMessageBus<UIMessage>.
 */
namespace NaviModel.Perio.Message_Bus {
    internal class UIMessageBus : BasePerioMessageBus<UIMessage> {
        public override void Register(IRegistable registrator, UIMessage message) {
            base.Register(registrator, message);
        }

        public override void Unregister(IRegistable registrator, UIMessage message) {
            base.Unregister(registrator, message);
        }


        public override void Publish(UIMessage message) {
            base.Publish(message);
        }
    }
}
