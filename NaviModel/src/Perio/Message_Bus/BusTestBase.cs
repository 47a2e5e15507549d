/*
 * Defines a small bus shape whose methods all have empty bodies, a UIBus that forwards Register to
 * it, and a BusUser that calls it; nothing is stored or delivered.
 */
namespace NaviModel.Perio.Message_Bus {
    internal abstract class BusTestBase<TMessage> where TMessage : BasePerioMessage {
        /// <summary>
        /// Only Register is virtual, so UIBus can override it; Unregister and Publish always run
        /// the base bodies.
        /// </summary>
        public virtual void Register(IRegistable reg, TMessage message) {
        }

        public void Unregister(IRegistable reg, TMessage message) {

        }
        public void Publish(TMessage message) {

        }

    }

    internal class UIBus : BusTestBase<UIMessage> {

        public override void Register(IRegistable reg, UIMessage message) {
            base.Register(reg, message);
        }

    }

    internal class BusUser : IRegistable {
        public UIBus bus = new UIBus();

        public void SendMessageToBus() {
            bus.Register(this, new BuoyAddedMessage());
            bus.Publish(new BuoyAddedMessage() );
            bus.Publish(new BuoyDeletedMessage() );
        }

        public void ConsumeMessage(BasePerioMessage message) {
        }
    }
}
