/*
 * Keeps a list of subscribers per message type and hands each published message to the subscribers
 * of its exact runtime type. Register and Unregister use the message argument only for its type.
 * Every step runs under one lock, including the ConsumeMessage calls in Publish. Because the
 * fields are static in a generic class, every bus built on the same TMessage shares one registry,
 * while buses for different TMessage types keep separate ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Perio.Message_Bus {
    internal abstract class BasePerioMessageBus<TMessage>
        where TMessage : BasePerioMessage {
        // Subscribers: Each Type stores a list of registered listeners.
        // Type Key is Buoy, Radio, Group, etc.
        private static readonly ConcurrentDictionary<Type, List<IRegistable>> registrators = new ConcurrentDictionary<Type, List<IRegistable>>();
        // Used to prevent race conditions while modifying shared resources
        private static readonly object busLock = new object();

        public virtual void Register(IRegistable registrator, TMessage message) {
            if (registrator == null) {
                throw new ArgumentNullException("[BasePerioMessageBus] registrator was not set when it was registered on the bus.");
            }

            if (message == null) {
                throw new ArgumentNullException("[BasePerioMessageBus] message was not set when it was registered on the bus.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(message.GetType())) {
                    registrators.TryAdd(message.GetType(), new List<IRegistable>());
                }

                // The same subscriber can be added twice and then receives each message twice.
                registrators[message.GetType()].Add(registrator);
            }
        }

        public virtual void Unregister(IRegistable registrator, TMessage message) {
            if (registrator == null) {
                throw new ArgumentNullException("[PerioMessageBus] registrator was not set when it was being unregistered on the bus.");
            }

            if (message == null) {
                throw new ArgumentNullException("[BasePerioMessageBus] message was not set when it was being unregistered on the bus.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(message.GetType())) {
                    return;
                }

                // Only the first matching entry is removed. If none matches, FirstOrDefault gives
                // null and Remove changes nothing.
                var registeredRegistrator = registrators[message.GetType()].FirstOrDefault(registratorForType => registratorForType == registrator);
                registrators[message.GetType()].Remove(registeredRegistrator);
            }
        }

        public virtual void Publish(TMessage message) {
            if (message == null) {
                throw new ArgumentNullException("[PerioMessageBus] message was not set when it was published.");
            }

            lock (busLock) {
                if (!registrators.ContainsKey(message.GetType())) {
                    return;
                }

                // Iterating a copy lets a consumer register or unregister during delivery. Such
                // reentrant calls on the same thread don't block because the lock is already held,
                // but other threads wait until every consumer returns.
                foreach (IRegistable registratorForType in registrators[message.GetType()].ToList()) {
                    registratorForType.ConsumeMessage(message);
                }
            }
        }
    }
}
