/*
 * Offers a static bus with two independent subscriber registries: one keyed by the generic message
 * type argument and one keyed by a MessageType value. The generic methods look up
 * typeof(TMessage), the compile-time type at the call site, and deliver to subscribers while
 * holding busLock. The MessageType methods instead deliver to a copy of the list taken under the
 * lock. PerioBusUser registers, unregisters and publishes through each style.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Perio.Message_Bus {
    internal class PerioBusUser : IRegistable {
        public void Register1() {
            // After Register1 this object receives both GroupUpdated and RadioUpdated messages,
            // while Unregister1 removes only the GroupUpdated subscription.
            PerioMessageBus.Register<GroupUpdated>(this);
            PerioMessageBus.Register<RadioUpdated>(this);
        }
        public void Unregister1() {
            PerioMessageBus.Unregister<GroupUpdated>(this);
        }

        public void Publish1() {
            var groupUpdateMessage = new GroupUpdated();

            PerioMessageBus.Publish(groupUpdateMessage);
        }

        public void Register2() {
            PerioMessageBus.Register2(MessageType.AddBuoy, this);
        }
        public void Unregister2() {
            PerioMessageBus.Unregister2(MessageType.AddBuoy, this);

        }
        public void Publish2() {
            var groupUpdateMessage = new GroupUpdated();

            // Publish2 routes by the MessageType passed, not by the message's class, so a
            // GroupUpdated sent under AddBuoy reaches AddBuoy subscribers.
            PerioMessageBus.Publish2(MessageType.AddBuoy, groupUpdateMessage);

        }



        public void ConsumeMessage(BasePerioMessage message) {
        }
    }

    internal static class PerioMessageBus {
        /// <summary>
        /// Keys are type arguments, so a message published through a variable typed as
        /// BasePerioMessage is looked up under BasePerioMessage, not under its concrete class.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, List<IRegistable>> registrators =
            new ConcurrentDictionary<Type, List<IRegistable>>();
        /// <summary>
        /// Kept apart from registrators: a subscriber registered one way is never reached by the
        /// other way's publish.
        /// </summary>
        private static readonly ConcurrentDictionary<MessageType, List<IRegistable>> registration2 =
            new ConcurrentDictionary<MessageType, List<IRegistable>>();

        private static readonly object busLock = new object();

        public static void Register<TMessage>(IRegistable registrator) where TMessage : BasePerioMessage {
            if (registrator == null) {
                throw new ArgumentNullException("[PerioMessageBus] registrator was not set when it was registered on the bus.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(typeof(TMessage))) {
                    registrators.TryAdd(typeof(TMessage), new List<IRegistable>());
                }

                registrators[typeof(TMessage)].Add(registrator);
            }
        }

        /// <summary>
        /// Unlike Register, TMessage carries no constraint here, so any type compiles and simply
        /// finds no list.
        /// </summary>
        public static void Unregister<TMessage>(IRegistable registrator) {
            if (registrator == null) {
                throw new ArgumentNullException("[PerioMessageBus] registrator was not set when it was being unregistered.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(typeof(TMessage))) {
                    return;
                }

                var registeredRegistrator = registrators[typeof(TMessage)].FirstOrDefault(registratorForType => registratorForType == registrator);
                registrators[typeof(TMessage)].Remove(registeredRegistrator);
            }
        }

        public static void Publish<TMessage>(TMessage message) where TMessage : BasePerioMessage {
            if (message == null) {
                throw new ArgumentNullException("[PerioMessageBus] message was not set when it was published.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(typeof(TMessage))) {
                    return;
                }

                // Consumers run inside the lock. A consumer that registers or unregisters on this
                // same thread re-enters the lock, while other threads wait for delivery to finish.
                foreach (var registratorForType in registrators[typeof(TMessage)].ToList()) {
                    registratorForType.ConsumeMessage(message);
                }
            }
        }


        /// <summary>
        /// Register2, Unregister2 and Publish2 serialize their list operations on busLock;
        /// Publish2 delivers messages outside the lock.
        /// </summary>
        public static void Register2(MessageType messageType, IRegistable registrator) {
            if (registrator == null) {
                throw new ArgumentNullException("[PerioMessageBus] registrator was not set when it was being registered.");
            }

            // The existence check runs outside the lock, but TryAdd never replaces an existing
            // list, so concurrent first registrations end up adding to the same list.
            if (!registration2.ContainsKey(messageType)) {
                registration2.TryAdd(messageType, new List<IRegistable>());
            }

            lock (busLock) {
                registration2[messageType].Add(registrator);
            }
        }

        public static void Unregister2(MessageType messageType, IRegistable registrator) {
            if (registrator == null) {
                throw new ArgumentNullException("[PerioMessageBus] registrator was not set when it was being unregistered.");
            }

            // An unknown MessageType returns without taking the lock; otherwise only the first
            // matching entry is removed.
            if (!registration2.ContainsKey(messageType)) {
                return;
            }

            lock (busLock) {
                var registeredRegistrator = registration2[messageType].FirstOrDefault(registratorForType => registratorForType == registrator);
                registration2[messageType].Remove(registeredRegistrator);
            }
        }

        public static void Publish2(MessageType messageType, BasePerioMessage message) {
            if (message == null) {
                throw new ArgumentNullException("[PerioMessageBus] message was not set when it was being published.");
            }

            if (!registration2.ContainsKey(messageType)) {
                return;
            }

            List<IRegistable> snapshot;
            lock (busLock) {
                // Copying under the lock and calling consumers outside it lets a consumer call
                // back into the bus, and lets other threads change the list, without affecting
                // this delivery.
                snapshot = registration2[messageType].ToList();
            }

            foreach (var registratorForType in snapshot) {
                registratorForType.ConsumeMessage(message);
            }
        }

    }
}
