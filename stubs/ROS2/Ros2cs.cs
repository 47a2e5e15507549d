// Stand-in for the ROS 2 C# client library (namespace ROS2: Ros2cs, INode, Publisher<T>, Subscription<T>,
// Message), which no registry serves and whose ROS 2 runtime is not installed here. No DDS/ROS network: a
// plain in-process bus, so the code runs. A message published on a topic name is queued for every
// subscription with the same name and handed to its callback when that subscription's node spins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ROS2
{
    /// <summary>What every ROS 2 message type is.</summary>
    public interface Message { }

    public interface INode
    {
        Publisher<T> CreatePublisher<T>(string topic) where T : Message, new();
        Subscription<T> CreateSubscription<T>(string topic, Action<T> callback) where T : Message, new();
    }

    public static class Ros2cs
    {
        private static volatile bool initialized;
        private static readonly List<Node> nodes = new List<Node>();

        public static void Init() { initialized = true; }

        /// <summary>True from Init on (nothing here shuts ROS down).</summary>
        public static bool Ok() { return initialized; }

        public static INode CreateNode(string name)
        {
            if (!initialized) throw new InvalidOperationException("Ros2cs.Init has not been called.");
            var node = new Node(name);
            lock (nodes) nodes.Add(node);
            return node;
        }

        public static void RemoveNode(INode node)
        {
            lock (nodes) nodes.Remove((Node)node);
        }

        /// <summary>Runs the callbacks of the node's subscriptions for the messages waiting for them;
        /// with none waiting, waits up to timeoutSec for one.</summary>
        public static void SpinOnce(INode node, double timeoutSec)
        {
            var spun = (Node)node;
            if (spun == null || !spun.Spin()) Thread.Sleep(TimeSpan.FromSeconds(timeoutSec));
        }

        internal static void Deliver(string topic, Message message)
        {
            List<Node> current;
            lock (nodes) current = nodes.ToList();
            foreach (var node in current) node.Enqueue(topic, message);
        }

        private class Node : INode
        {
            private readonly string name;
            private readonly List<ISubscription> subscriptions = new List<ISubscription>();

            public Node(string name) { this.name = name; }

            public Publisher<T> CreatePublisher<T>(string topic) where T : Message, new()
            {
                return new Publisher<T>(topic);
            }

            public Subscription<T> CreateSubscription<T>(string topic, Action<T> callback) where T : Message, new()
            {
                var subscription = new Subscription<T>(topic, callback);
                lock (subscriptions) subscriptions.Add(subscription);
                return subscription;
            }

            public void Enqueue(string topic, Message message)
            {
                lock (subscriptions)
                    foreach (var subscription in subscriptions.Where(s => s.Topic == topic)) subscription.Enqueue(message);
            }

            public bool Spin()
            {
                List<ISubscription> current;
                lock (subscriptions) current = subscriptions.ToList();
                bool any = false;
                foreach (var subscription in current) any |= subscription.TakeAll();
                return any;
            }
        }
    }

    internal interface ISubscription
    {
        string Topic { get; }
        void Enqueue(Message message);
        bool TakeAll();
    }

    public class Publisher<T> where T : Message, new()
    {
        private readonly string topic;

        internal Publisher(string topic) { this.topic = topic; }

        public void Publish(T message) { Ros2cs.Deliver(topic, message); }
    }

    public class Subscription<T> : ISubscription where T : Message, new()
    {
        private readonly Action<T> callback;
        private readonly Queue<T> waiting = new Queue<T>();

        internal Subscription(string topic, Action<T> callback)
        {
            Topic = topic;
            this.callback = callback;
        }

        public string Topic { get; }

        void ISubscription.Enqueue(Message message)
        {
            if (message is T typed) lock (waiting) waiting.Enqueue(typed);
        }

        bool ISubscription.TakeAll()
        {
            bool any = false;
            while (true)
            {
                T message;
                lock (waiting)
                {
                    if (waiting.Count == 0) return any;
                    message = waiting.Dequeue();
                }
                callback(message);
                any = true;
            }
        }
    }
}
