/*
 * Starts one local gRPC test server per protobuf message type and records which URI refers to
 * which type, so a client can connect to each port and check that it decodes a known payload.
 * StartTest first fills uriType by walking the type names upward from the current port. It then
 * walks testMessages again, binding each server to the same run of ports, starting it and
 * advancing the port field. Every server streams its fixed message, packed in Any, three times
 * with a one-second pause after each write, and then ends the call. GetUriType hands out the live
 * map, and EndTest shuts the servers down in the background.
 */
using static Alvetro.Utils.TestRobotForm;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Vellevan.Common.Msgs;
using Vellevan.Msgs.Common;
using Vellevan.Msgs.Energy;
using Vellevan.Msgs.Geometry;
using Vellevan.Msgs.GrpcChannel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BoolValue = Google.Protobuf.WellKnownTypes.BoolValue;
using DoubleValue = Google.Protobuf.WellKnownTypes.DoubleValue;
using FloatValue = Google.Protobuf.WellKnownTypes.FloatValue;
using Int32Value = Google.Protobuf.WellKnownTypes.Int32Value;
using Int64Value = Google.Protobuf.WellKnownTypes.Int64Value;
using UInt32Value = Google.Protobuf.WellKnownTypes.UInt32Value;
using UInt64Value = Google.Protobuf.WellKnownTypes.UInt64Value;
namespace RovBridge.Velvorio
{
    /// <summary>
    /// The servers it starts are held on the instance, so EndTest only reaches servers that
    /// StartTest started on the same object.
    /// </summary>
    class Test : IConnectionTest
    {
        /// <summary>
        /// Next port to hand out. StartTest advances it by one per entry in testMessages, so after
        /// a first full run over the 31 entries it holds 43031, and a second run would start above
        /// the first range.
        /// </summary>
        int port = 43000;
        /// <summary>
        /// Keyed by the message type's full name and filled by StartTest. A repeated StartTest
        /// assigns new servers to the same keys, replacing the earlier references.
        /// </summary>
        public Dictionary<string, Server> servers = new Dictionary<string, Server>();
        /// <summary>
        /// Maps a URI built from the type name and port to the type's full name, e.g.
        /// google.protobuf.DoubleValue served on 43001 gives google/protobuf/DoubleValue_43001.
        /// Entries are only added, never removed, so the map stays filled after EndTest.
        /// </summary>
        public Dictionary<string, string> uriType = new Dictionary<string, string>();
        /// <summary>
        /// Writes per stream. Because each write is followed by a one-second sleep, one call lasts
        /// about three seconds.
        /// </summary>
        static readonly int iterations = 3;
        /// <summary>
        /// Schließt die asynchronen Operationen der Prüfroutinen ab
        /// (Servershutdown).
        /// </summary>
        private async void EndTestAsync()
        {
            // Servers are shut down one after another, because each ShutdownAsync is awaited
            // before the next one is requested.
            foreach (KeyValuePair<string, Grpc.Core.Server> p in servers)
            {
                // ShutdownAsync stops new calls and lets calls in progress finish, so a stream
                // still in its write loop can hold this step for up to about three seconds.
                await p.Value.ShutdownAsync();
            }

        }

        /// <summary>
        /// Returns as soon as EndTestAsync reaches its first await that is not yet complete, so
        /// servers may still be running when it returns. Because EndTestAsync is async void, an
        /// exception during shutdown does not come back through this call.
        /// </summary>
        public void EndTest()
        {
            EndTestAsync();
        }

        /// <summary>
        /// Returns the map itself, not a copy, so callers see later additions, and any change they
        /// make alters this instance's map. It is empty until StartTest has run.
        /// </summary>
        public Dictionary<string, string> GetUriType()
        {
            return uriType;
        }

        /// <summary>
        /// Needs testMessages filled, which its field initializer does at construction. The two
        /// loops rely on Keys and the dictionary's own pairs enumerating in the same order, so the
        /// port suffix in each URI matches the port its server is bound to.
        /// </summary>
        public void StartTest()
        {
            // Local copy so the first loop can count ahead without moving the field. The second
            // loop then advances port itself over the same range.
            var t_port = port;
            foreach (var k in testMessages.Keys)
            {
                // Dots become slashes and the port is appended. If google.protobuf.Int32Value is
                // enumerated fourth on a first run, its key is google/protobuf/Int32Value_43003.
                uriType.Add(k.Replace(".", "/") + string.Format("_{0}", t_port), k);
                t_port++;
            }
            // Same dictionary as the loop above, so on a first run the Nth server gets port 43000
            // + N - 1, matching the suffix of the Nth URI.
            foreach (var e in testMessages)
            {
                // Each server hosts only VelvorioConnection.VelvorioMethod and binds to loopback
                // without TLS. The handler is the delegate stored for this type, so the payload a
                // client receives depends only on which port it connects to.
                servers[e.Key] = new Server
                {
                    Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) },
                    Services = { // add the service this server implements
                        ServerServiceDefinition.CreateBuilder().AddMethod (VelvorioConnection.VelvorioMethod,
                        e.Value).Build()
                    }
                };
                // Start binds the port. If the port is taken, Start throws and the loop stops:
                // servers started earlier keep running, and the remaining types get no server.
                servers[e.Key].Start();
                // Moved on only after Start returned, so a failed start leaves port at the number
                // that could not be bound.
                port++;
            }

        }

        /// <summary>
        /// Handler per message type, keyed by the protobuf full name; the format call yields just
        /// that name. A type can appear only once, because a repeated key makes the collection
        /// initializer throw when the object is constructed. Each handler ignores its request and
        /// call context and builds one fixed message. It then writes that message packed in Any,
        /// whose type URL carries the type's full name, so the client can tell which type to
        /// unpack.
        /// </summary>
        private readonly Dictionary<string, ServerStreamingServerMethod<ServiceArguments, Any>> testMessages = new Dictionary<string, ServerStreamingServerMethod<ServiceArguments, Any>>
        {
            {
                string.Format("{0}", BoolValue.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Built once per call and reused for all three writes, so every write on a
                    // stream carries identical bytes.
                    var msg = new BoolValue
                    {
                        Value = true
                    };

                    // Thread.Sleep blocks the thread running this handler for a second after each
                    // write instead of yielding it. The call completes when the lambda returns
                    // after the third sleep.
                    for (var i = 0; i < iterations; ++i)
                    {
                        // Each write is awaited before the next, so at most one write is pending
                        // on the stream at a time.
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", DoubleValue.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Negative and fractional, so a decoded value that lost either the sign or the
                    // fraction differs from it.
                    var msg = new DoubleValue
                    {
                        Value = -1.1
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", FloatValue.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // 1.1f is stored as the nearest float, so a client comparing it must use that
                    // float value, not the double 1.1.
                    var msg = new FloatValue
                    {
                        Value = 1.1f
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Int32Value.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // -1 in a signed 32-bit field; the same bits read as unsigned would give
                    // 4294967295.
                    var msg = new Int32Value
                    {
                        Value = -1
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Int64Value.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // -1 in a signed 64-bit field; read as unsigned 64 bits it would be
                    // 18446744073709551615.
                    var msg = new Int64Value
                    {
                        Value = -1
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", UInt32Value.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // The unsigned wrappers get the small positive value 1.
                    var msg = new UInt32Value
                    {
                        Value = 1
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", UInt64Value.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Same value as the 32-bit unsigned case, here in the 64-bit wrapper.
                    var msg = new UInt64Value
                    {
                        Value = 1
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                    string.Format("{0}", StringList.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Each handler builds its own Header rather than sharing one; this one
                        // carries timestamp 2 and frame a.
                        var header = new Header
                        {
                            Timestamp = 2,
                            FrameId = "a"
                        };

                        // The repeated List field is filled through the collection initializer, so
                        // the client sees two entries in the order a, b.
                        var msg = new StringList
                        {
                            Header =header,
                            List =
                            {
                                "a", "b"
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", BoolStamped.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Same header values as the StringList handler, built again for this
                        // message.
                        var header = new Header
                        {
                            Timestamp = 2,
                            FrameId = "a"
                        };

                        // A header plus a single boolean state set to true.
                        var msg = new BoolStamped
                        {
                            Header =header,
                            State = true
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                string.Format("{0}", HandshakeData.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // sender/test is just a payload value; it is not one of the keys StartTest
                    // writes to uriType, which all end in an underscore and a port.
                    var msg = new HandshakeData
                    {
                        Uri = "sender/test",
                        Type = "a"
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Header.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // A bare Header sent as the top-level message, with the values the StringList
                    // and BoolStamped handlers embed.
                    var msg = new Header
                    {
                        Timestamp = 2,
                        FrameId = "a"
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                    string.Format("{0}", UInt8Value.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // UInt8Value is not in Google.Protobuf.WellKnownTypes, unlike the seven
                        // wrapper types above, so it comes from one of the project's message
                        // namespaces.
                        var msg = new UInt8Value
                        {
                            Value = 1
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorBool.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Repeated values keep their order, so the client sees false and then
                        // true.
                        var msg = new VectorBool
                        {
                            Values =
                            {
                                false, true
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorBytes.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Values is a single bytes field set by assignment, not a repeated field.
                        // CopyFrom copies the two-byte array into an immutable ByteString.
                        var msg = new VectorBytes
                        {
                            Values = Google.Protobuf.ByteString.CopyFrom(new byte[]{1, 2 })
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorDouble.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Same two values as the vector that the MatrixX handler further down
                        // wraps.
                        var msg = new VectorDouble
                        {
                            Values =
                            {
                                -1.1, 2.2
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorFloat.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Float literals, so the decoded values are the float approximations of
                        // -1.1 and 2.2, not the doubles.
                        var msg = new VectorFloat
                        {
                            Values =
                            {
                                -1.1f, 2.2f
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorInt32.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // A negative and a positive entry, in that order.
                        var msg = new VectorInt32
                        {
                            Values =
                            {
                                -1, 2
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", VectorString.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Two entries, a then b, as in the StringList handler.
                        var msg = new VectorString
                        {
                            Values =
                            {
                                "a", "b"
                            }
                        };

                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                    string.Format("{0}", BatteryInfo.Descriptor.FullName),
                    async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                        ServerCallContext context) =>
                    {
                        // Header for the single-battery message; the two-battery handler uses
                        // timestamp 1 instead.
                        var header = new Header
                        {
                            Timestamp = 2,
                            FrameId = "a"
                        };

                        // Every field set here gets a distinct value, running from -1, 2 and 3 up
                        // to 16.16, so a field decoded into the wrong member shows up as a wrong
                        // number.
                        var msg = new BatteryInfo
                        {
                            Header = header,
                            Address = -1,
                            StatusFlags = 2,
                            FaultFlags = 3,
                            Temp = 4.4f,
                            MaxTemp = 5.5f,
                            MinTemp = 6.6f,
                            Current = 7.7f,
                            AvgCurrent = 8.8f,
                            MaxCurrent = 9.9f,
                            MinCurrent = 10.10f,
                            RelCapacity = 11.11f,
                            DesCapacity = 12.12f,
                            AbsCapacity = 13.13f,
                            MaxAbsCapacity = 14.14f,
                            Voltage = 15.15f,
                            CellStackVoltage = 16.16f,
                        };

                        // Same write-and-sleep loop as the other handlers: three copies, about
                        // three seconds.
                        for (var i = 0; i < iterations; ++i)
                        {
                            await respondStream.WriteAsync(Any.Pack(msg));
                            Thread.Sleep(1000);
                        }
                    }
                },
                {
                string.Format("{0}", BatteryInfos.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream, ServerCallContext context) =>
                {
                    // First battery's header uses timestamp 1, which is how it differs from the
                    // single BatteryInfo handler's message.
                    var header = new Header
                    {
                        Timestamp = 1,
                        FrameId = "a"
                    };

                    // Same field values as the single BatteryInfo handler apart from the header
                    // timestamp.
                    var battery1 = new BatteryInfo
                    {
                        Header = header,
                        Address = -1,
                        StatusFlags = 2,
                        FaultFlags = 3,
                        Temp = 4.4f,
                        MaxTemp = 5.5f,
                        MinTemp = 6.6f,
                        Current = 7.7f,
                        AvgCurrent = 8.8f,
                        MaxCurrent = 9.9f,
                        MinCurrent = 10.10f,
                        RelCapacity = 11.11f,
                        DesCapacity = 12.12f,
                        AbsCapacity = 13.13f,
                        MaxAbsCapacity = 14.14f,
                        Voltage = 15.15f,
                        CellStackVoltage = 16.16f,
                    };

                    // Separate header, so the two batteries can be told apart by timestamp 1
                    // against 2 and frame a against 2.
                    var header2 = new Header
                    {
                        Timestamp = 2,
                        FrameId = "2"
                    };

                    // Continues the numbering from -17, 18 and 19 up to 32.32, so none of its
                    // values coincide with those of the first battery.
                    var battery2 = new BatteryInfo
                    {
                        Header = header2,
                        Address = -17,
                        StatusFlags = 18u,
                        FaultFlags = 19u,
                        Temp = 20.2f,
                        MaxTemp = 21.21f,
                        MinTemp = 22.22f,
                        Current = 23.23f,
                        AvgCurrent = 24.24f,
                        MaxCurrent = 25.25f,
                        MinCurrent = 26.26f,
                        RelCapacity = 27.27f,
                        DesCapacity = 28.28f,
                        AbsCapacity = 29.29f,
                        MaxAbsCapacity = 30.30f,
                        Voltage = 31.31f,
                        CellStackVoltage = 32.32f,
                    };

                    // Infos keeps insertion order, so battery1 is element 0 and battery2 is
                    // element 1.
                    var msg = new BatteryInfos
                    {
                        Infos =
                        {
                            battery1, battery2
                        }
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", PowerInfo.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Timestamp 1 and frame a, as in the first battery of the BatteryInfos
                    // handler.
                    var header = new Header
                    {
                        Timestamp = 1,
                        FrameId = "a"
                    };
                    // Power is not Voltage times Current (2.2 × 3.3 = 7.26), so a client checking
                    // fields must compare against the sent 4.4 rather than derive it from the
                    // other two.
                    var msg = new PowerInfo
                    {
                        Header = header,
                        User ="b",
                        Voltage = 2.2,
                        Current = 3.3,
                        Power = 4.4
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", PowerInfos.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream, ServerCallContext context) =>
                {
                    // Same header values as the single PowerInfo handler.
                    var header = new Header
                    {
                        Timestamp = 1,
                        FrameId = "a"
                    };
                    // Identical to the message of the single PowerInfo handler, so element 0 can
                    // be checked with the same expected values.
                    var power1 = new PowerInfo
                    {
                        Header = header,
                        User ="b",
                        Voltage = 2.2,
                        Current = 3.3,
                        Power = 4.4
                    };

                    // Distinct timestamp and frame, so the two entries can be told apart by their
                    // headers.
                    var header2 = new Header
                    {
                        Timestamp = 5,
                        FrameId = "c"
                    };

                    // User d and values 6.6, 7.7 and 8.8 differ in every field from the first
                    // entry.
                    var power2 = new PowerInfo
                    {
                        Header = header2,
                        User ="d",
                        Voltage = 6.6,
                        Current = 7.7,
                        Power = 8.8
                    };

                    // Order is kept: power1 is element 0 and power2 is element 1.
                    var msg = new PowerInfos
                    {
                        Infos ={ power1, power2 }
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", MatrixX.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // The vector that MatrixX carries; its values match the VectorDouble handler's
                    // message.
                    var data = new VectorDouble
                    {
                        Values =
                        {
                            -1.1, 2.2
                        }
                    };

                    // Only Values is set; any other fields of MatrixX keep their defaults.
                    var msg = new MatrixX
                    {
                        Values = data
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", PointCloud.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Timestamp 1 and frame a, as in the PowerInfo handlers.
                    var header = new Header
                    {
                        Timestamp = 1,
                        FrameId = "a"
                    };
                    // Six parallel repeated fields with two entries each, i.e. two points. Point 0
                    // is X 2.2, Y 4.4, Z 6.6 with colour 8.8, 10.10, 12.12; point 1 takes the
                    // second entry of each list.
                    var msg = new PointCloud
                    {
                        Header = header,
                        X =
                        {
                            2.2f, 3.3f
                        },
                        Y =
                        {
                            4.4f, 5.5f
                        },
                        Z =
                        {
                            6.6f, 7.7f
                        },
                        R =
                        {
                            8.8f, 9.9f
                        },
                        G =
                        {
                            10.10f, 11.11f
                        },
                        B =
                        {
                            12.12f, 13.13f
                        }
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", PointXYZRGB.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // One point with coordinates and colour channels all as floats; it has no
                    // header, unlike PointCloud.
                    var msg = new PointXYZRGB
                    {
                        X = 1.1f,
                        Y = 2.2f,
                        Z = 3.3f,
                        R = 4.4f,
                        G = 5.5f,
                        B = 6.6f
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Quaternion.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Not normalised: 1.1² + 2.2² + 3.3² + 4.4² = 36.3, so a client that
                    // normalises the quaternion before comparing will not get these values back.
                    var msg = new Quaternion
                    {
                        W = 1.1,
                        X = 2.2,
                        Y = 3.3,
                        Z = 4.4
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Transform.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Translation part of the transform, the same numbers as the Vector3 handler's
                    // message.
                    var translation = new Vector3
                    {
                        X = 1.1,
                        Y = 2.2,
                        Z = 3.3
                    };

                    // Rotation, also not unit length: its squared components sum to 139.15.
                    var rotation = new Quaternion
                    {
                        W = 4.4,
                        X = 5.5,
                        Y = 6.6,
                        Z = 7.7
                    };

                    // Both parts are set, so neither arrives as a default message.
                    var msg = new Transform
                    {
                        Translation = translation,
                        Rotation = rotation
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", TransformStamped.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Timestamp 8 sets this message apart from the other stamped ones, which use 1
                    // or 2.
                    var header = new Header
                    {
                        Timestamp = 8,
                        FrameId = "a"
                    };
                    // Same translation and rotation values as the Transform handler, built again
                    // for this message.
                    var translation = new Vector3
                    {
                        X = 1.1,
                        Y = 2.2,
                        Z = 3.3
                    };

                    var rotation = new Quaternion
                    {
                        W = 4.4,
                        X = 5.5,
                        Y = 6.6,
                        Z = 7.7
                    };

                    var transform = new Transform
                    {
                        Translation = translation,
                        Rotation = rotation
                    };

                    // ChildFrameId b differs from the header's frame a, so the client can check
                    // the two frame fields independently.
                    var msg = new TransformStamped
                    {
                        Header = header,
                        ChildFrameId = "b",
                        Transform = transform
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", TransformStampedArray.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Element 0 repeats the TransformStamped handler's message value for value,
                    // built again here.
                    var header = new Header
                    {
                        Timestamp = 8,
                        FrameId = "a"
                    };
                    var translation = new Vector3
                    {
                        X = 1.1,
                        Y = 2.2,
                        Z = 3.3
                    };

                    var rotation = new Quaternion
                    {
                        W = 4.4,
                        X = 5.5,
                        Y = 6.6,
                        Z = 7.7
                    };

                    var transform = new Transform
                    {
                        Translation = translation,
                        Rotation = rotation
                    };

                    var transformStamped = new TransformStamped
                    {
                        Header = header,
                        ChildFrameId = "b",
                        Transform = transform
                    };

                    // Second element changes every value: timestamp 9 and frames c and d.
                    var header2 = new Header
                    {
                        Timestamp = 9,
                        FrameId = "c"
                    };
                    // Translation of the second element, 10.1, 11.11 and 12.12, none of which
                    // appear in the first element.
                    var translation2 = new Vector3
                    {
                        X = 10.1,
                        Y = 11.11,
                        Z = 12.12
                    };

                    // Rotation of the second element, 13.13 up to 16.16.
                    var rotation2 = new Quaternion
                    {
                        W = 13.13,
                        X = 14.14,
                        Y = 15.15,
                        Z = 16.16
                    };

                    var transform2 = new Transform
                    {
                        Translation = translation2,
                        Rotation = rotation2
                    };

                    // Child frame d, against b in the first element.
                    var transformStamped2 = new TransformStamped
                    {
                        Header = header2,
                        ChildFrameId = "d",
                        Transform = transform2
                    };

                    // Transforms keeps the order given, so element 0 is the timestamp-8 transform
                    // and element 1 the timestamp-9 one.
                    var msg = new TransformStampedArray
                    {
                        Transforms =
                        {
                            transformStamped, transformStamped2
                        }
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Vector2.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Two-component vector with the same X and Y as the Vector3 handler below.
                    var msg = new Vector2
                    {
                        X = 1.1,
                        Y = 2.2,
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            },
            {
                string.Format("{0}", Vector3.Descriptor.FullName),
                async (ServiceArguments requestStream, IServerStreamWriter<Any> respondStream,
                    ServerCallContext context) =>
                {
                    // Last entry; on a first run it is the 31st server if the dictionary
                    // enumerates in insertion order.
                    var msg = new Vector3
                    {
                        X = 1.1,
                        Y = 2.2,
                        Z = 3.3
                    };

                    for (var i = 0; i < iterations; ++i)
                    {
                        await respondStream.WriteAsync(Any.Pack(msg));
                        Thread.Sleep(1000);
                    }
                }
            }
        };
    }
}
