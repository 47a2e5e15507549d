/*
 * Holds one serial port, sends requests on it and turns the bytes it receives into reply messages.
 * Send writes a whole frame under a lock so frames from several callers do not interleave. The
 * port's DataReceived handler appends whatever arrived to a shared buffer, then Parse takes
 * complete frames off its front. Each frame is checked by rebuilding it with RequestMessage.Frame
 * from its own address, command and payload. Connect must run before Send or any reply can arrive.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Alvetro.Teledyne_Bowtech_LED_K_3200.Messages;

namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol
{
    /// <summary>
    /// One serial port (RS-485, 9600 8N1) shared by every light on it. Received bytes are cut
    /// into frames (see RequestMessage for the layout); each frame with a good checksum is
    /// raised through OnMessageReceived, bad ones are dropped up to the next CR LF.
    /// </summary>
    public class BowtechProtocol
    {
        /// <summary>
        /// Handlers run inside the receive handler while the buffer lock is held, so a slow handler
        /// delays the parsing of later bytes.
        /// </summary>
        public delegate void MessageReceived(IReplyMessage replyMessage);

        public event MessageReceived OnMessageReceived;

        public string Port { get; }

        public bool IsConnected
        {
            get { return this.serialPort.IsOpen; }
        }

        private readonly SerialPort serialPort;
        /// <summary>
        /// Bytes not yet parsed; a partial frame stays here until the rest arrives.
        /// </summary>
        private readonly List<byte> received = new List<byte>();
        private readonly object sendLock = new object();

        public BowtechProtocol(string port)
        {
            this.Port = port;
            this.serialPort = new SerialPort(port, 9600, Parity.None, 8, StopBits.One);
            this.serialPort.DataReceived += SerialPort_DataReceived;
        }

        public void Connect()
        {
            if (!this.serialPort.IsOpen)
                this.serialPort.Open();
        }

        public void Stop()
        {
            if (this.serialPort.IsOpen)
                this.serialPort.Close();
        }

        public void Send(RequestMessage message)
        {
            byte[] bytes = message.ToByteArray();
            // Holding the lock across the whole Write keeps one message's bytes together when
            // several threads send.
            lock (this.sendLock)
            {
                this.serialPort.Write(bytes, 0, bytes.Length);
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Only what is buffered now is read; Parse copes with frames that are split over
            // several events.
            byte[] buffer = new byte[this.serialPort.BytesToRead];
            int count = this.serialPort.Read(buffer, 0, buffer.Length);
            // The buffer is appended to and parsed under one lock, so two overlapping events
            // cannot cut it up at the same time.
            lock (this.received)
            {
                this.received.AddRange(buffer.Take(count));
                Parse();
            }
        }

        private void Parse()
        {
            // Shortest frame: address, command, length 0, checksum, CR, LF.
            while (this.received.Count >= 6)
            {
                // The third byte is the payload length, so a length of 4 gives a 10-byte frame.
                int length = this.received[2];
                int frameLength = length + 6;
                if (this.received.Count < frameLength)
                    return;

                byte[] frame = this.received.Take(frameLength).ToArray();
                // A rebuilt frame differs from the received one if any byte differs, so a bad
                // checksum or a bad terminator both reject the frame.
                byte[] expected = RequestMessage.Frame(frame[0], (EMessageType)frame[1], frame.Skip(3).Take(length).ToArray());
                if (!frame.SequenceEqual(expected))
                {
                    // The search starts at index 1 so each rejected frame drops at least its first
                    // byte; with no line feed yet, the whole buffer is cleared.
                    int end = this.received.FindIndex(1, b => b == RequestMessage.LineFeed);
                    this.received.RemoveRange(0, end < 0 ? this.received.Count : end + 1);
                    continue;
                }

                this.received.RemoveRange(0, frameLength);
                this.OnMessageReceived?.Invoke(new ReplyMessage(frame[0], (EMessageType)frame[1], frame.Skip(3).Take(length).ToArray()));
            }
        }
    }
}
