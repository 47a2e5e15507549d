/*
 * Describes one socket event for the owner's callback. kind says what happened, exception is
 * filled for ConnectionError, and raw_msg is filled for incoming and outgoing messages. timestamp
 * holds milliseconds and is stamped when the event is reported. ToString renders one line per
 * kind, adding the exception text or the message's byte count.
 */
using System;

namespace NaviSuiteCommunication
{
    public class NaviSuiteComSocketEventArgs : EventArgs
    {
        public NaviSuiteComSocketEventKind  kind;
        public System.Exception             exception;
        public byte[]                       raw_msg;
        /// <summary>
        /// Both constructors leave this at zero; NaviSuiteComSocket sets it when it reports the
        /// event.
        /// </summary>
        public long                         timestamp;

        public
        NaviSuiteComSocketEventArgs(NaviSuiteComSocketEventKind  kind_)
        {
            kind = kind_;
            exception = null;
            raw_msg = null;
        }

        /// <summary>
        /// A parameterless instance starts as Unknown, and the socket sets kind before reporting
        /// it.
        /// </summary>
        public
        NaviSuiteComSocketEventArgs()
            : this(NaviSuiteComSocketEventKind.Unknown)
        {
            return;
        }

        public override string
        ToString()
        {
            switch(kind)
            {
                case  NaviSuiteComSocketEventKind.Unknown:
                    return "NaviSuiteComSocketEventArgs: kind = Unknown";
                case  NaviSuiteComSocketEventKind.TryConnect:
                    return "NaviSuiteComSocketEventArgs: kind = TryConnect";
                case  NaviSuiteComSocketEventKind.Connected:
                    return "NaviSuiteComSocketEventArgs: kind = Connected";
                case  NaviSuiteComSocketEventKind.Disconnected:
                    return "NaviSuiteComSocketEventArgs: kind = Disconnected";
                case  NaviSuiteComSocketEventKind.ConnectionError:
                    // This kind and the two message kinds read exception or raw_msg, so those
                    // fields are expected to be filled for them.
                    return string.Format("NaviSuiteComSocketEventArgs: kind = ConnectionError: {0}", exception.ToString());
                case  NaviSuiteComSocketEventKind.IncomingMessage:
                    return string.Format("NaviSuiteComSocketEventArgs: kind = IncomingMessage: {0} bytes", raw_msg.Length);
                case  NaviSuiteComSocketEventKind.OutgoingMessage:
                    return string.Format("NaviSuiteComSocketEventArgs: kind = OutgoingMessage: {0} bytes", raw_msg.Length);
            }

            // Reached only for a kind value outside the listed cases.
            return "NaviSuiteComSocketEventArgs: Erroneous kind";
        }

    }
}
