// Stands for gstreamer-sharp's Gst namespace (Application, Object, Element, Bin, Pipeline,
// ElementFactory, Parse, Bus, Message, Event, Buffer and their enums): each wrapper owns one
// reference to the native GStreamer object and hands every call on to libgstreamer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Gst
{
    public enum State { VoidPending = 0, Null = 1, Ready = 2, Paused = 3, Playing = 4 }

    public enum StateChangeReturn { Failure = 0, Success = 1, Async = 2, NoPreroll = 3 }

    /// <summary>GstStateChange: the from-state shifted left by three, or'd with the to-state.</summary>
    public enum StateChange
    {
        NullToReady = 10, ReadyToPaused = 19, PausedToPlaying = 28, PlayingToPaused = 35, PausedToReady = 26, ReadyToNull = 17
    }

    public enum Format { Undefined = 0, Default = 1, Bytes = 2, Time = 3, Buffers = 4, Percent = 5 }

    public enum FlowReturn { Ok = 0, NotLinked = -1, Flushing = -2, Eos = -3, NotNegotiated = -4, Error = -5, NotSupported = -6 }

    [Flags]
    public enum MessageType
    {
        /// <summary>
        /// Only a few of GstMessageType's flags are named here; gstreamer-sharp's MessageType also
        /// has Tag, Buffering, Qos, Any and others, so a filter that asks for those has no name to
        /// use in this stub.
        /// </summary>
        Unknown = 0, Eos = 1 << 0, Error = 1 << 1, Warning = 1 << 2, Info = 1 << 3,
        StateChanged = 1 << 6, AsyncDone = 1 << 21, StreamStart = 1 << 28
    }

    public delegate bool BusFunc(Bus bus, Message message);

    public delegate void SyncMessageHandler(object o, SyncMessageArgs args);

    public class SyncMessageArgs : EventArgs
    {
        public Message Message { get; internal set; }
    }

    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException(string message) : base(message) { }
    }

    public static class Application
    {
        public static void Init()
        {
            int argc = 0;
            IntPtr argv = IntPtr.Zero;
            Native.gst_init(ref argc, ref argv);
        }

        /// <summary>Hands the arguments to GStreamer's option parsing; the ones it does not take stay.</summary>
        public static void Init(ref string[] args)
        {
            var all = new string[args.Length + 1];
            all[0] = AppDomain.CurrentDomain.FriendlyName;
            Array.Copy(args, 0, all, 1, args.Length);
            var strings = new IntPtr[all.Length];
            for (int i = 0; i < all.Length; i++) strings[i] = Marshal.StringToHGlobalAnsi(all[i]);
            IntPtr argv = Marshal.AllocHGlobal(IntPtr.Size * (all.Length + 1));
            Marshal.Copy(strings, 0, argv, all.Length);
            Marshal.WriteIntPtr(argv, IntPtr.Size * all.Length, IntPtr.Zero);
            int argc = all.Length;
            IntPtr argvIn = argv;
            Native.gst_init(ref argc, ref argvIn);
            var rest = new List<string>();
            for (int i = 1; i < argc; i++) rest.Add(Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(argvIn, i * IntPtr.Size)));
            args = rest.ToArray();
            foreach (var s in strings) Marshal.FreeHGlobal(s);
            Marshal.FreeHGlobal(argv);
        }
    }

    /// <summary>How a wrapper comes by its native object.</summary>
    internal enum Ownership
    {
        /// <summary>A new, floating reference (factory, parse, constructors): sunk and owned.</summary>
        Sink,
        /// <summary>A full reference handed over: owned as it is.</summary>
        Take,
        /// <summary>A reference lent for a call: a new one is added and owned.</summary>
        AddRef,
        /// <summary>Valid only while the lender is (a message's source): never released here.</summary>
        Borrow
    }

    public class Object : IDisposable
    {
        private readonly bool owned;

        public IntPtr Handle { get; private set; }

        internal Object(IntPtr handle, Ownership ownership = Ownership.Sink)
        {
            owned = ownership != Ownership.Borrow;
            Handle = ownership == Ownership.Sink ? Native.g_object_ref_sink(handle)
                : ownership == Ownership.AddRef ? Native.g_object_ref(handle)
                : handle;
        }

        ~Object()
        {
            Dispose();
        }

        /// <summary>
        /// Read-only here; gstreamer-sharp's Name can also be set.
        /// </summary>
        public string Name => Native.TakeString(Native.gst_object_get_name(Handle));

        public GLib.GType NativeType => new GLib.GType(Marshal.ReadIntPtr(Marshal.ReadIntPtr(Handle)));

        /// <summary>Wraps a native object as the most derived of Object, Element, Bin and Pipeline.</summary>
        internal static Object Wrap(IntPtr handle, Ownership ownership)
        {
            if (handle == IntPtr.Zero) return null;
            IntPtr type = Marshal.ReadIntPtr(Marshal.ReadIntPtr(handle));
            if (Native.g_type_is_a(type, Native.gst_pipeline_get_type())) return new Pipeline(handle, ownership);
            if (Native.g_type_is_a(type, Native.gst_bin_get_type())) return new Bin(handle, ownership);
            if (Native.g_type_is_a(type, Native.gst_element_get_type())) return new Element(handle, ownership);
            return new Object(handle, ownership);
        }

        public virtual void Dispose()
        {
            if (Handle == IntPtr.Zero) return;
            if (owned) Native.g_object_unref(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public override string ToString() => Name;
    }

    public class Element : Object
    {
        private Bus bus;

        internal Element(IntPtr handle, Ownership ownership = Ownership.Sink) : base(handle, ownership) { }

        /// <summary>Sets a property from its value's text, as gst-launch does; unknown names throw.</summary>
        public object this[string property]
        {
            // In gstreamer-sharp this indexer sits on Gst.Object and can also be read; here it is
            // on Element only, write-only, and it passes the value on as text.
            set
            {
                if (Native.g_object_class_find_property(Marshal.ReadIntPtr(Handle), property) == IntPtr.Zero)
                    throw new PropertyNotFoundException("Property " + property + " not found on " + Name);
                string text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Native.gst_util_set_object_arg(Handle, property, text);
            }
        }

        public Bus Bus => bus ?? (bus = Handle == IntPtr.Zero ? null : new Bus(Native.gst_element_get_bus(Handle)));

        public State CurrentState
        {
            get
            {
                Native.gst_element_get_state(Handle, out int state, out int _, 0);
                return (State)state;
            }
        }

        public StateChangeReturn SetState(State state) => (StateChangeReturn)Native.gst_element_set_state(Handle, (int)state);

        public StateChangeReturn GetState(out State state, out State pending, ulong timeout)
        {
            var ret = Native.gst_element_get_state(Handle, out int s, out int p, timeout);
            state = (State)s;
            pending = (State)p;
            return (StateChangeReturn)ret;
        }

        /// <summary>The clock the element runs on, or null before it has one.</summary>
        public Clock Clock
        {
            get
            {
                IntPtr clock = Native.gst_element_get_clock(Handle);
                return clock == IntPtr.Zero ? null : new Clock(clock);
            }
        }

        public bool QueryPosition(Format format, out long cur) => Native.gst_element_query_position(Handle, (int)format, out cur);

        public bool QueryDuration(Format format, out long duration) => Native.gst_element_query_duration(Handle, (int)format, out duration);

        public StateChangeReturn ChangeState(StateChange transition) => (StateChangeReturn)Native.gst_element_change_state(Handle, (int)transition);

        public bool Link(Element dest) => Native.gst_element_link(Handle, dest.Handle);

        public bool SendEvent(Event gstEvent) => Native.gst_element_send_event(Handle, gstEvent.Take());

        public override void Dispose()
        {
            // The bus wrapper holds its own reference, as gstreamer-sharp's do: a thread still popping from it (a bus
            // loop) keeps it alive, and it is released when that wrapper is collected.
            bus = null;
            base.Dispose();
        }
    }

    public class Bin : Element
    {
        internal Bin(IntPtr handle, Ownership ownership = Ownership.Sink) : base(handle, ownership) { }

        public bool Add(Element element) => Native.gst_bin_add(Handle, element.Handle);

        public void Add(params Element[] elements)
        {
            foreach (var element in elements) Add(element);
        }

        public IEnumerable<Element> IterateElements()
        {
            IntPtr iterator = Native.gst_bin_iterate_elements(Handle);
            IntPtr value = Marshal.AllocHGlobal(24);
            try
            {
                for (int i = 0; i < 24; i++) Marshal.WriteByte(value, i, 0);
                // 1 = GST_ITERATOR_OK; DONE, RESYNC and ERROR end the walk.
                while (Native.gst_iterator_next(iterator, value) == 1)
                {
                    var element = (Element)Wrap(Native.g_value_get_object(value), Ownership.AddRef);
                    Native.g_value_unset(value);
                    yield return element;
                }
            }
            finally
            {
                Native.gst_iterator_free(iterator);
                Marshal.FreeHGlobal(value);
            }
        }
    }

    public class Clock : Object
    {
        internal Clock(IntPtr handle) : base(handle, Ownership.Take) { }

        /// <summary>The clock's current time in nanoseconds.</summary>
        public ulong Time => Native.gst_clock_get_time(Handle);
    }

    public class Pipeline : Bin
    {
        public Pipeline() : base(Native.gst_pipeline_new(null)) { }

        internal Pipeline(IntPtr handle, Ownership ownership) : base(handle, ownership) { }

        /// <summary>Latency in nanoseconds; ulong.MaxValue (GST_CLOCK_TIME_NONE) leaves GStreamer's own.</summary>
        public ulong Latency
        {
            // Write-only here; gstreamer-sharp's Latency can also be read back.
            set => Native.gst_pipeline_set_latency(Handle, value);
        }
    }

    public static class ElementFactory
    {
        public static Element Make(string factoryName) => Make(factoryName, null);

        public static Element Make(string factoryName, string name) =>
            (Element)Object.Wrap(Native.gst_element_factory_make(factoryName, name), Ownership.Sink);
    }

    public static class Parse
    {
        /// <summary>Builds the elements a gst-launch description names; any parse error throws.</summary>
        public static Element Launch(string pipelineDescription)
        {
            IntPtr handle = Native.gst_parse_launch(pipelineDescription, out IntPtr error);
            var element = (Element)Object.Wrap(handle, Ownership.Sink);
            if (error != IntPtr.Zero)
            {
                element?.Dispose();
                throw new GLib.GException(error);
            }
            return element;
        }
    }

    public class Bus : Object
    {
        // Native callbacks must stay reachable while GStreamer may call them.
        private static readonly Dictionary<IntPtr, Native.BusCallback> watches = new Dictionary<IntPtr, Native.BusCallback>();
        private Native.SyncMessageCallback syncCallback;
        private ulong syncHandlerId;
        private SyncMessageHandler syncMessage;

        internal Bus(IntPtr handle) : base(handle, Ownership.Take) { }

        /// <summary>
        /// Returns nothing here, whereas gstreamer-sharp's AddWatch returns the uint id of the
        /// main-loop source it adds.
        /// </summary>
        public void AddWatch(BusFunc func)
        {
            Native.BusCallback callback = (bus, message, data) => func(this, new Message(message, true));
            lock (watches) watches[Handle] = callback;
            Native.gst_bus_add_watch(Handle, callback, IntPtr.Zero);
        }

        public void RemoveWatch()
        {
            Native.gst_bus_remove_watch(Handle);
            lock (watches) watches.Remove(Handle);
        }

        public void EnableSyncMessageEmission() => Native.gst_bus_enable_sync_message_emission(Handle);

        public void DisableSyncMessageEmission() => Native.gst_bus_disable_sync_message_emission(Handle);

        /// <summary>Raised on the posting (streaming) thread for every message, once emission is enabled.</summary>
        public event SyncMessageHandler SyncMessage
        {
            add
            {
                if (syncCallback == null)
                {
                    syncCallback = (bus, message, data) => syncMessage?.Invoke(this, new SyncMessageArgs { Message = new Message(message, true) });
                    syncHandlerId = Native.g_signal_connect_data(Handle, "sync-message", syncCallback, IntPtr.Zero, IntPtr.Zero, 0);
                }
                syncMessage += value;
            }
            remove => syncMessage -= value;
        }

        public Message TimedPopFiltered(ulong timeout, MessageType types)
        {
            IntPtr message = Native.gst_bus_timed_pop_filtered(Handle, timeout, (int)types);
            return message == IntPtr.Zero ? null : new Message(message, false);
        }

        public override void Dispose()
        {
            if (syncCallback != null && Handle != IntPtr.Zero)
            {
                Native.g_signal_handler_disconnect(Handle, syncHandlerId);
                syncCallback = null;
            }
            base.Dispose();
        }
    }

    /// <summary>
    /// Only the text form is kept here, taken once when the wrapper is built; gstreamer-sharp's
    /// Structure wraps the live GstStructure and offers Name and field getters.
    /// </summary>
    public class Structure
    {
        private readonly string text;

        internal Structure(IntPtr handle)
        {
            text = Native.TakeString(Native.gst_structure_to_string(handle));
        }

        public override string ToString() => text;
    }

    /// <summary>A GstCaps (media type description); its text is the caps' own serialisation.</summary>
    public class Caps : IDisposable
    {
        private IntPtr handle;

        internal Caps(IntPtr handle)
        {
            this.handle = handle;
        }

        ~Caps()
        {
            Dispose();
        }

        public IntPtr Handle => handle;

        public static Caps FromString(string caps) => new Caps(Native.gst_caps_from_string(caps));

        public override string ToString() => Native.TakeString(Native.gst_caps_to_string(handle));

        public void Dispose()
        {
            if (handle != IntPtr.Zero) Native.gst_mini_object_unref(handle);
            handle = IntPtr.Zero;
        }
    }

    public class Message : IDisposable
    {
        private IntPtr handle;
        private readonly bool owned;

        /// <summary>Messages handed to callbacks are borrowed; popped ones are owned and unreffed on Dispose.</summary>
        internal Message(IntPtr handle, bool borrowed)
        {
            this.handle = handle;
            owned = !borrowed;
        }

        ~Message()
        {
            Dispose();
        }

        public IntPtr Handle => handle;

        public MessageType Type => (MessageType)Marshal.ReadInt32(handle, Native.MessageTypeOffset);

        public Object Src => Object.Wrap(Marshal.ReadIntPtr(handle, Native.MessageSrcOffset), Ownership.Borrow);

        public Structure Structure
        {
            get
            {
                IntPtr structure = Native.gst_message_get_structure(handle);
                return structure == IntPtr.Zero ? null : new Structure(structure);
            }
        }

        public void ParseError(out GLib.GException error, out string debug)
        {
            Native.gst_message_parse_error(handle, out IntPtr err, out IntPtr dbg);
            error = err == IntPtr.Zero ? null : new GLib.GException(err);
            debug = Native.TakeString(dbg);
        }

        public void Dispose()
        {
            if (owned && handle != IntPtr.Zero) Native.gst_mini_object_unref(handle);
            handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Only end-of-stream events can be built here; gstreamer-sharp's Event also has factories such
    /// as NewSeek and the flush events.
    /// </summary>
    public class Event
    {
        private IntPtr handle;

        private Event(IntPtr handle)
        {
            this.handle = handle;
        }

        public static Event NewEos() => new Event(Native.gst_event_new_eos());

        /// <summary>Sending an event hands its reference to GStreamer.</summary>
        internal IntPtr Take()
        {
            var h = handle;
            handle = IntPtr.Zero;
            return h;
        }
    }

    public class Buffer
    {
        private IntPtr handle;

        public Buffer(byte[] data)
        {
            handle = Native.gst_buffer_new_allocate(IntPtr.Zero, (UIntPtr)data.Length, IntPtr.Zero);
            Native.gst_buffer_fill(handle, UIntPtr.Zero, data, (UIntPtr)data.Length);
        }

        /// <summary>Pushing a buffer hands its reference to GStreamer.</summary>
        internal IntPtr Take()
        {
            var h = handle;
            handle = IntPtr.Zero;
            return h;
        }
    }
}
