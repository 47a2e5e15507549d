/*
 * Bridges the application to ROS 2 through the ros2cs bindings. One publishing node and one
 * subscribing node each run their own background thread, and they share a static table of topic
 * message types and names. The application stages outgoing messages with AddMessageToRos.
 * HandleRosMessages hands staged messages to the publishing node and pulls the latest received
 * ones into the same dictionary, where RecieveRosMessage reads them. A topic carries data only
 * after StartTopic names it on a node, which makes that node rebuild itself and its publishers or
 * subscriptions on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ROS2;
using Alvetro.Common.MGeometry;
using std_msgs.msg;
using geometry_msgs.msg;
using uuv_gazebo_ros_plugins_msgs.msg;
using builtin_interfaces.msg;
using nav_msgs.msg;

namespace NaviModel.ROV_Protocols.ROS2CS
{
    class RosManager
    {
        public enum Topic
        {
            Joystick,
            RollController,
            PitchController,
            HeadingController,
            DepthController,
            RollReference,
            PitchReference,
            HeadingReference,
            DepthReference,
            PoseEuler,
            PoseOdometry,
            ThrusterCommands,
            TemperatureControl,
            TemperaturePower,
            DVLBool,
            FLS,
            mobulaOdometry,
            mobulaOrientation,
            mobulaWrench,
            mobulaOutputWrench
        }

        /// <summary>
        /// Filled only by the constructor with one publisher node and one subscriber node; a Nodes
        /// value with no entry here makes StartTopic do nothing.
        /// </summary>
        private List<AlvetroRos> nodeList = new List<AlvetroRos>();

        public enum Nodes
        {
            ROVLoopPublisher,
            ROVLoopSubscriber,
            JoystickPublisher,
            ROVFLSSubscriber,
        }

        public enum PublisherSubscriberType
        {
            Publisher,
            Subscriber
        }

        public class AlvetroRosTopicType
        {
            public Topic topic;
            public PublisherSubscriberType pubsubType;
            public Message messageType;
            
            public string topicName = string.Empty;

            public AlvetroRosTopicType(Topic topic, Message messageType, PublisherSubscriberType pubsubType)
            {
                this.topic = topic;
                this.messageType = messageType;
                this.pubsubType = pubsubType;
            }
        }

        /// <summary>
        /// Static and shared by every node and every RosManager instance. Only these four topics
        /// can be started. Each message instance serves only to supply the generic type for
        /// CreateTopic, and StartTopic writes the ROS topic name into the matching entry.
        /// </summary>
        static List<AlvetroRosTopicType> topicTypes = new List<AlvetroRosTopicType> 
        {
            new AlvetroRosTopicType(Topic.mobulaOdometry, new Odometry(), PublisherSubscriberType.Publisher),
            new AlvetroRosTopicType(Topic.mobulaOrientation, new Vector3Stamped(), PublisherSubscriberType.Publisher),
            new AlvetroRosTopicType(Topic.mobulaWrench, new Wrench(), PublisherSubscriberType.Subscriber),
            new AlvetroRosTopicType(Topic.mobulaOutputWrench, new Wrench(), PublisherSubscriberType.Publisher),
        };

        /// <summary>
        /// messagePairs holds at most one message per topic: staged outgoing messages until
        /// HandleRosMessages hands them over, and the last value read for subscribed topics.
        /// </summary>
        Dictionary<Topic, Message> messagePairs = new Dictionary<Topic, Message>();
        /// <summary>
        /// activeTopics is a list, so starting a topic twice adds it twice, and one StopTopic then
        /// leaves it listed.
        /// </summary>
        List<Topic> activeTopics = new List<Topic>();
        public RosManager()
        {
            // Ros2cs.Init runs before the nodes are built, since each node's constructor starts a
            // thread that loops only while Ros2cs.Ok() holds.
            Ros2cs.Init();

            nodeList.Add(new AlvetroRosPublisher(Nodes.ROVLoopPublisher, topicTypes));
            nodeList.Add(new AlvetroRosSubscriber(Nodes.ROVLoopSubscriber, topicTypes));
        }

        public void StartTopic(Topic topic, string topicname, Nodes node)
        {
            // Only the first node with that Nodes value is used, and the topic is recorded as
            // active only when such a node exists. The node call throws from its First lookup when
            // the topic is not in topicTypes, before the topic is recorded.
            AlvetroRos alvetroNode = nodeList.Where(nodes => nodes.GetName() == node).FirstOrDefault();
            if (alvetroNode != null)
            {
                alvetroNode.StartTopic(topic, topicname);
                activeTopics.Add(topic);
            }
        }

        public void StopTopic(Topic topic)
        {
            // The node is found by the topics it currently carries, so a topic that was never
            // started on any node is ignored.
            AlvetroRos alvetroNode = nodeList.Where(nodes => nodes.GetTopics().Contains(topic)).FirstOrDefault();
            if (alvetroNode != null)
            {
                alvetroNode.StopTopic(topic);
                activeTopics.Remove(topic);
            }
        }
        
        public void AddMessage(Topic topic, Message message)
        {
            var node = nodeList.Where(nodes => nodes.GetTopics().Contains(topic)).First();
        }

        PublisherSubscriberType getPublisherSubscriberType(Topic topic)
        {
            var topictype = topicTypes.Where(topicType => topicType.topic == topic).First();
            return topictype.pubsubType;
        }

        /// <summary>
        /// Replaces rather than queues: a second call before HandleRosMessages overwrites the first
        /// message, so only the latest one is handed over.
        /// </summary>
        public void AddMessageToRos(Topic topic, Message message)
        {
            if (messagePairs.ContainsKey(topic))
            {
                messagePairs.Remove(topic);
            }
            messagePairs.Add(topic, message);

        }

        public void HandleRosMessages()
        {
            // Only topics from topicTypes that were started are handled, which also keeps the
            // First call in getPublisherSubscriberType from failing.
            foreach (var topic in topicTypes.Select( topictype => topictype.topic ))
            {
                if (activeTopics.Contains(topic))
                {
                    AlvetroRos alvetroNode = nodeList.Where(nodes => nodes.GetTopics().Contains(topic)).FirstOrDefault();

                    if (alvetroNode != null)
                    {
                        if (getPublisherSubscriberType(topic) == PublisherSubscriberType.Publisher)
                        {
                            Message message;

                            if (messagePairs.TryGetValue(topic, out message))
                            {
                                // The staged message is removed once handed over, so it is passed
                                // to the node only once; the node thread publishes it on its next
                                // pass.
                                alvetroNode.AddMessage(topic, message);
                                messagePairs.Remove(topic);
                            }
                        }
                        else if (getPublisherSubscriberType(topic) == PublisherSubscriberType.Subscriber)
                        {
                            // GetMessage also clears the subscriber's slot. When nothing arrived
                            // since the previous call, the stored value becomes default(T), or
                            // null when the node has no subscriber for the topic, and
                            // RecieveRosMessage returns that value.
                            var message = alvetroNode.GetMessage(topic);
                            messagePairs.Remove(topic);
                            messagePairs.Add(topic, message);
                        }
                        
                    }
                }
            }            
        }

        public static sensor_msgs.msg.Joy CreateJoyMessage(double[] linearXYZ, double[] rotationXYZ, int[] buttonValues, string frameId = "")
        {
            // Axes always has six entries: the linear values then the rotation values, converted
            // to float. For example, {1,2,3} and {0.5,0,0} give [1,2,3,0.5,0,0]. Fewer than six
            // inputs leave trailing zeros; more than six throw IndexOutOfRangeException.
            float[] converedValues = new float[6];
            var tempArray = linearXYZ.Concat(rotationXYZ).ToArray();
            int indexCount = 0;
            foreach(double i in tempArray)
            {
                converedValues[indexCount] = (float)i;
                indexCount++;
            }
            var msg = new sensor_msgs.msg.Joy() { 
                Header = CreateHeader(frameId),
                Axes = converedValues,
                Buttons = buttonValues
            };
            return msg;
        }

        public static std_msgs.msg.Bool CreateBoolMessage(bool boolean)
        {
            var msg = new std_msgs.msg.Bool() { Data = boolean }; 
            return msg;
        }

        public static uuv_gazebo_ros_plugins_msgs.msg.FloatStamped CreateFloatStampedMessage(double value, string frameId = "")
        {
            var msg = new uuv_gazebo_ros_plugins_msgs.msg.FloatStamped()
            {
                Header = CreateHeader(frameId),
                Data = value
            };

            return msg;
        }

        public static std_msgs.msg.Header CreateHeader(string frameId)
        {
            var msg = new std_msgs.msg.Header()
            {
                Frame_id = frameId,
                Stamp = new builtin_interfaces.msg.Time()
                {
                    Sec = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    Nanosec = (uint)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 1000 * 1000000)
                } 
            };
            return msg;
        }


        public static nav_msgs.msg.Odometry CreateOdometry(EMatrix point, EMatrix quaternion, EMatrix linearVelocity, EMatrix angularVelocity, string frameId = "")
        {
            // Only the pose and twist are filled; the covariance arrays keep whatever the message
            // constructor sets.
            var msg = new nav_msgs.msg.Odometry()
            {
                Header = CreateHeader(frameId),
                Pose = CreatePoseWithCovariance(point, quaternion),
                Twist = CreateTwistWithCovariance(linearVelocity, angularVelocity)
            };
            return msg;                
        }

        public static geometry_msgs.msg.PoseWithCovariance CreatePoseWithCovariance(EMatrix point, EMatrix quaternion)
        {
            var poseWithCovariance = new geometry_msgs.msg.PoseWithCovariance()
            {
                Pose = CreatePose(point, quaternion)
            };
            return poseWithCovariance;
        }

        public static geometry_msgs.msg.Pose CreatePose(EMatrix point, EMatrix quaternion)
        {
            var pose = new geometry_msgs.msg.Pose()
            {
                Position = CreatePoint(point),
                Orientation = CreateQuaternion(quaternion)
            };
            return pose;
        }

        /// <summary>
        /// EMatrix arguments are read as column vectors: rows 0, 1 and 2 of column 0 become X, Y
        /// and Z.
        /// </summary>
        public static geometry_msgs.msg.Point CreatePoint(EMatrix point)
        {
            var pt = new geometry_msgs.msg.Point()
            {
                X = point[0, 0],
                Y = point[1, 0],
                Z = point[2, 0]
            };
            return pt;
        }

        public static geometry_msgs.msg.Quaternion CreateQuaternion(EMatrix quaternion)
        {
            // The quaternion is read in x, y, z, w row order, with the scalar part in row 3.
            var quat = new geometry_msgs.msg.Quaternion()
            {
                X = quaternion[0, 0],
                Y = quaternion[1, 0],
                Z = quaternion[2, 0],
                W = quaternion[3, 0]
            };
            return quat;
        }

        public static geometry_msgs.msg.TwistWithCovariance CreateTwistWithCovariance(EMatrix linearVelocity, EMatrix angularVelocity)
        {
            var twistWithCovariance = new geometry_msgs.msg.TwistWithCovariance()
            {
                Twist = CreateTwist(linearVelocity, angularVelocity)
            };
            return twistWithCovariance;
        }

        public static geometry_msgs.msg.Twist CreateTwist(EMatrix linearVelocity, EMatrix angularVelocity)
        {
            var twist = new geometry_msgs.msg.Twist() 
            { 
                Linear = CreateVector3(linearVelocity), 
                Angular = CreateVector3(angularVelocity) 
            };
            return twist;
        }

        public static geometry_msgs.msg.Vector3Stamped CreateVector3Stamped(EMatrix vector, string frameId = "")
        {
            var vector3Stamped = new geometry_msgs.msg.Vector3Stamped()
            {
                Header = CreateHeader(frameId),
                Vector = CreateVector3(vector)
            };
            return vector3Stamped;
        }

        public static geometry_msgs.msg.Vector3 CreateVector3(EMatrix vector)
        {
            var vector3 = new geometry_msgs.msg.Vector3()
            {
                X = vector[0, 0],
                Y = vector[1, 0],
                Z = vector[2, 0]
            };
            return vector3;
        }

        public static geometry_msgs.msg.Wrench CreateWrench(EMatrix wrench)
        {
            var msg = new Wrench();
            // Expects six rows, with torque in rows 0–2 and force in rows 3–5, the reverse of the
            // Force-then-Torque field order; any other length returns the message as constructed.
            if (wrench.Length == 6)
            {
                msg.Force.X = wrench[3, 0];
                msg.Force.Y = wrench[4, 0];
                msg.Force.Z = wrench[5, 0];
                msg.Torque.X = wrench[0, 0];
                msg.Torque.Y = wrench[1, 0];
                msg.Torque.Z = wrench[2, 0];
            }
            return msg;
        }



        /// <summary>
        /// Returns null when no entry exists for the topic; for subscribed topics the entry is
        /// refreshed only by HandleRosMessages, so call that first.
        /// </summary>
        public Message RecieveRosMessage(Topic topic)
        {
            Message message;
            if (messagePairs.TryGetValue(topic, out message))
            {
                return message;
            }
            return null;
        } 


        /// <summary>
        /// Each instance owns one ROS node and one background thread. StartTopic, StopTopic and the
        /// thread's CreateTopics share topicLock and the restartTopics flag. Clearing spinning ends
        /// the subscriber's spin loop, so the thread returns to CreateTopics and rebuilds the node
        /// from the current topic list.
        /// </summary>
        public abstract class AlvetroRos
        {
            public Nodes name;
            public INode node;
            public Thread thread;
            public bool spinning;
            public List<AlvetroTopic> alvetroTopics = new List<AlvetroTopic>();
            private List<AlvetroRosTopicType> topicTypes;

            private List<Topic> topics;

            public bool restartTopics;

            private readonly object topicLock = new object();

            public AlvetroRos(Nodes name, List<AlvetroRosTopicType> topicTypes)
            {
                this.name = name;
                // The thread starts at the end of this base constructor, after topics and
                // topicTypes are assigned; node stays null until the first StartTopic triggers a
                // rebuild.
                this.thread = new System.Threading.Thread(Callback);
                topics = new List<Topic>();
                this.topicTypes = topicTypes;

                this.thread.Start();
            }
            public Nodes GetName()
            {
                return name;
            }

            public List<Topic> GetTopics()
            {
                return topics;
            }

            public void StartNode()
            {
                spinning = true;
            }

            public void StopNode()
            {
                spinning = false;
            }

            public void StartTopic(Topic topic, string topicname)
            {
                // The lock covers the whole if statement. The new name goes into the shared
                // topicTypes entry, restartTopics asks the thread to rebuild, and clearing
                // spinning breaks the subscriber's spin loop so the rebuild happens promptly. A
                // topic that is already present changes nothing, including its name.
                lock (topicLock)
                if (!topics.Contains(topic))
                {
                    topics.Add(topic);
                    topicTypes.Where(topictype => topictype.topic == topic).First().topicName = topicname;
                    restartTopics = true;
                    spinning = false;
                }
            }

            public void StopTopic(Topic topic)
            {
                lock (topicLock)
                {
                    // Removing an absent topic still forces a rebuild.
                    topics.Remove(topic);
                    restartTopics = true;
                    spinning = false;
                }
            }

            public void AddMessage(Topic topic, Message message)
            {
                lock (topicLock)
                {
                    foreach(var alvetroTopic in alvetroTopics)
                    {
                        if (alvetroTopic.TopicMatch(topic))
                        {
                            alvetroTopic.AddMessage(message);
                        }
                    }
                }
            }

            public Message GetMessage(Topic topic)
            {
                AlvetroSubscriber subscriber;
                lock (topicLock)
                {
                    // The lock covers only the lookup. Call this only on a subscriber node: on a
                    // publisher node, a matching topic fails the cast with InvalidCastException.
                    subscriber = (AlvetroSubscriber)alvetroTopics.Where(alvetroTopic => alvetroTopic.TopicMatch(topic)).FirstOrDefault();
                }
                if(subscriber != null)
                {
                    var message = subscriber.GetMessage();
                    // Reading clears the slot, so each received message is returned at most once.
                    subscriber.RemoveMessage();
                    return message;
                }
                return null;
            }

            public abstract void CreateTopic<T>(Topic topic, string topicName) where T : Message, new();

            private void Callback()
            {
                // IsBackground keeps this thread from holding the process open. The loop
                // alternates between rebuilding topics when asked and running the derived
                // CallbackLoop until Ros2cs.Ok() turns false.
                Thread.CurrentThread.IsBackground = true;
                while (Ros2cs.Ok())
                {
                    CreateTopics();
                    CallbackLoop();
                }
            }

            public void CreateTopics()
            {
                lock (topicLock)
                {
                if (restartTopics)
                {
                    // The old node is removed before a new one with the same name, the Nodes value
                    // as text, is created.
                    if(node!=null)
                        Ros2cs.RemoveNode(node);

                    try
                    {
                        node = Ros2cs.CreateNode(name.ToString());
                    }
                    catch
                    { 
                        
                    }

                    alvetroTopics.Clear();
                    
                    foreach(var topic in topics)
                    {
                        var topictype = topicTypes.Where(type => type.topic == topic).First();
                        // Reflection picks CreateTopic on the runtime subclass and closes it over
                        // the runtime type of the topic's sample message. For example, an Odometry
                        // entry calls CreateTopic<Odometry>(topic, name).
                        GetType()
                        .GetMethod("CreateTopic") // This is the method
                        .MakeGenericMethod(topictype.messageType.GetType()) // Set the generic model
                        .Invoke(this, new object[] { topic, topictype.topicName });
                    }

                    // Set only after every topic has been created; StartTopic and StopTopic wait on
                    // topicLock, so a restart requested meanwhile is applied on the next pass.
                    restartTopics = false;
                    
                }

                // spinning is set on every pass, not only after a rebuild, so StopNode ends only
                // the current spin loop and spinning resumes on the next pass.
                spinning = true;
                }
                
            }

            public abstract void CallbackLoop();
        }

        public class AlvetroRosSubscriber : AlvetroRos
        {
            public AlvetroRosSubscriber(Nodes name, List<AlvetroRosTopicType> topicTypes) : base(name, topicTypes)
            {

            }

            public override void CallbackLoop()
            {
                while (spinning)
                {
                    // Spins the node with a 0.1 timeout per call until StartTopic, StopTopic or
                    // StopNode clears spinning; received messages arrive through the subscription
                    // callbacks.
                    Ros2cs.SpinOnce(node, 0.1);
                }
            }

            public override void CreateTopic<T>(Topic topic, string topicName)
            {
                try
                {
                    // Each received message is stored through AddMessage under topicLock,
                    // overwriting any unread one. If creating the subscription throws, the topic
                    // stays out of alvetroTopics until the next rebuild.
                    alvetroTopics.Add(new AlvetroSubscriber<T>(topic, node.CreateSubscription<T>(topicName, (T message) => { AddMessage(topic, message); })));
                }
                catch
                {

                }              
            }
        }

        public class AlvetroRosPublisher : AlvetroRos
        {
            public AlvetroRosPublisher(Nodes name, List<AlvetroRosTopicType> topicTypes) : base(name, topicTypes)
            {
               
            }

            public override void CallbackLoop()
            {
                // Every entry is cast to AlvetroPublisher, which holds because this node only
                // creates publishers. Each pass publishes each pending message once and then waits
                // 20 ms, so a message replaced before its pass is never sent.
                foreach (AlvetroPublisher alvetroTopic in alvetroTopics)
                {
                    if (alvetroTopic.MessagePending())
                    {
                        try
                        {
                            alvetroTopic.Publish();
                        }
                        catch
                        {
                            // A failed publish asks CreateTopics to rebuild the node on the next
                            // pass; the rebuild clears alvetroTopics, so the unsent message is
                            // dropped.
                            restartTopics = true;
                        }
                    }
                }

                Thread.Sleep(20);
            }

            public override void CreateTopic<T>(Topic topic, string topicName)
            {
                alvetroTopics.Add(new AlvetroPublisher<T>(topic, node.CreatePublisher<T>(topicName)));
            }
        }

        public abstract class AlvetroTopic
        {
            public Topic topic;

            public abstract void AddMessage(Message message);
            public abstract void RemoveMessage();

            /// <summary>
            /// Topic objects are matched by enum value alone, so AddMessage on a node reaches every
            /// object created for that topic.
            /// </summary>
            public bool TopicMatch(Topic topic)
            {
                return this.topic == topic;
            }
        }

        public abstract class AlvetroSubscriber : AlvetroTopic
        {
            public abstract Message GetMessage();
        }

        public class AlvetroSubscriber<T> : AlvetroSubscriber where T : Message, new()
        {
            public Subscription<T> subscriber;
            /// <summary>
            /// Holds only the latest received message; default(T) means nothing is unread.
            /// </summary>
            public T message;

            public AlvetroSubscriber(Topic topic, Subscription<T> subscriber)
            {
                this.topic = topic;
                this.subscriber = subscriber;
                this.message = default(T);
            }

            public override Message GetMessage()
            {
                return message;
            }

            public override void AddMessage(Message message)
            {
                this.message = (T)message;
            }

            public override void RemoveMessage()
            {
                this.message = default(T);
            }

        }

        public abstract class AlvetroPublisher: AlvetroTopic
        {        
            public abstract void Publish();
            public abstract bool MessagePending();
        }

        public class AlvetroPublisher<T> : AlvetroPublisher where T : Message, new()
        {
            public Publisher<T> publisher;
            public T message;

            public AlvetroPublisher(Topic topic, Publisher<T> publisher)
            {
                this.topic = topic;
                this.publisher = publisher;
                this.message = default(T);
            }

            public override void Publish()
            {
                // The message is cleared only after Publish returns, so a throwing Publish leaves
                // it pending until the rebuild replaces this object.
                publisher.Publish(message);
                RemoveMessage();
            }

            public override bool MessagePending()
            {
                return message != null && !message.Equals(default(T));
            }

            public override void AddMessage(Message message)
            {
                this.message = (T)message;
            }

            public override void RemoveMessage()
            {
                this.message = default(T);
            }
        }
    }
}
