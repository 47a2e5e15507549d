/*
 * Owns the serial port and turns its incoming bytes into parsed responses. Open attaches
 * SerialPort_DataReceived, which reads every available byte and feeds Parse one byte at a time.
 * Parse keeps its state in fields between calls. When a frame's checksum matches, it raises
 * ResponseParsed with the header fields, device type and data. Open and Write report failure as
 * false instead of throwing, and subclasses such as ROVCommunication send through Write.
 */
using System;
using System.IO.Ports;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Communication_Protocols.Serial_Communication_Information
{
    class SerialCommunication
    {
        public delegate void OnResponseParsed(byte id, byte flags, byte csrAddress, byte length, byte deviceType, byte[] payloadData);
        public event OnResponseParsed ResponseParsed;

        private SerialPort serialPort;
        private bool responseReceived = false;

        public SerialCommunication()
        {
            serialPort = new SerialPort();
            // A Write blocked for 500 ms throws TimeoutException, which Write turns into false.
            serialPort.ReadTimeout = 500;
            serialPort.WriteTimeout = 500;
        }

        public static string[] GetSerialPorts()
        {
            return SerialPort.GetPortNames();
        }

        public bool Open(string port, int baudRate)
        {
            try
            {
                // If the port is already open, the new name and baud rate are ignored and true is
                // returned.
                if (!serialPort.IsOpen)
                {
                    serialPort.PortName = port;
                    serialPort.BaudRate = baudRate;
                    // Detached before attaching, so reopening after Close leaves a single handler.
                    serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(SerialPort_DataReceived);
                    serialPort.Open();
                }

            }
            catch (Exception e)
            {
                // Any failure, such as a missing or busy port, returns false; the exception is not
                // rethrown.
                return false;
            }
            return true;
        }

        public bool Write(byte[] buffer, int count)
        {
            try
            {
                serialPort.Write(buffer, 0, count);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public bool IsOpen()
        {
            return serialPort.IsOpen;
        }

        public bool Close()
        {
            serialPort.Close();
            // True once the port reports that it is closed.
            return !serialPort.IsOpen;
        }

        /// <summary>
        /// SerialPort raises this event on a worker thread, so Parse and its fields run there while
        /// Write may be called from other threads.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads only what is buffered now. A frame split across events still completes because
            // the parser state lives in fields.
            byte[] buffer = new byte[serialPort.BytesToRead];
            serialPort.Read(buffer, 0, buffer.Length);

            
            foreach (byte data in buffer)
            {
                Parse(data);
                if (responseReceived)
                {
                    // After a complete frame, the parser gets a fresh 255-byte buffer, so the next
                    // frame starts in zeroed memory.
                    this.buffer = new byte[255];
                    responseReceived = false;
                }
            }
        }

        #region ParseMethods
        /// <summary>
        /// Header plus payload must fit in 255 bytes; Parse abandons a frame once index reaches
        /// this size.
        /// </summary>
        private byte[] buffer = new byte[255];
        
        private enum PARSER_STATES
        {
            UNSYNC,         //not synchronized
            SYNC,           //sync has finished, next step is to handle header
            HEADER,         //handle the header information
            PAYLOAD,        //depending on the header, expect certain number of bytes to
            XSUM            //check to see if the running checksum has come out properly
        };

        private PARSER_STATES parseState;
        private int index;
        private byte runningChecksum;

        public void Parse(byte data)
        {
            NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information.Header header = new NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Header_Information.Header();
            // The header is decoded from the buffer on every byte, so its fields describe the
            // current frame only after bytes 0-6 are in.
            header.FromByteArray(buffer);

            switch (parseState)
            {
                case PARSER_STATES.UNSYNC:
                    {
                        if (data == 0xFA || data == 0xFD)
                        {
                            index = 0;
                            runningChecksum = data;
                            buffer[index++] = data;
                            parseState = PARSER_STATES.SYNC;
                        }
                        break;
                    }
                case PARSER_STATES.SYNC:
                    {
                        if (data == 0xAF || data == 0xDF)
                        {
                            runningChecksum ^= data;
                            buffer[index++] = data;
                            parseState = PARSER_STATES.HEADER;
                        }
                        else
                        {
                            parseState = PARSER_STATES.UNSYNC;
                        }
                        break;
                    }
                case PARSER_STATES.HEADER:
                    {
                        buffer[index++] = data;
                        // Byte 6 is checked against the XOR of bytes 0-5. Folding it in afterwards
                        // zeroes the running checksum when it matched, so the payload checksum
                        // starts fresh.
                        if (index == 7)
                        {
                            if (data == runningChecksum)
                            {
                                if (header.Length > 0)
                                {
                                    parseState = PARSER_STATES.PAYLOAD;
                                }
                                else
                                {
                                    parseState = PARSER_STATES.XSUM;
                                }
                            }
                            else
                            {
                                parseState = PARSER_STATES.UNSYNC;
                            }
                        }
                        runningChecksum ^= data;
                        break;
                    }
                case PARSER_STATES.PAYLOAD:
                    {
                        if (AcceptId(header.Id, (header.Sync[0] == 0xFD)))
                        {
                            buffer[index++] = data;
                        }
                        else
                        {
                            ++index;
                        }

                        runningChecksum ^= data;
                        if (index >= buffer.Length)
                        {
                            parseState = PARSER_STATES.UNSYNC;
                        }

                        // With header.Length 3, payload bytes fill positions 7-9 and index 10
                        // moves to XSUM.
                        if (index == (7 + header.Length))
                        {
                            parseState = PARSER_STATES.XSUM;
                        }
                        break;
                    }
                case PARSER_STATES.XSUM:
                    {
                        if ((data == runningChecksum) && (AcceptId(header.Id, (header.Sync[0] == 0xFD))))
                        {
                            // The first payload byte is the device type. The rest, trimmed with
                            // header.Length - 1 because Length also counts that byte, is the data.
                            byte[] payloadData = NaviModel.ROV_Protocols.Utility.SubArray(buffer, 7, -1);
                            byte deviceType = ResponseDeviceType(payloadData);
                            byte[] data2 = ResponsePayloadData(payloadData).SubArray(0, header.Length - 1);

                            // Raised only when a handler is subscribed, and handlers run on the
                            // DataReceived worker thread.
                            ResponseParsed?.Invoke(header.Id, header.Flags, header.CSRAddress, header.Length, deviceType, data2);
                            responseReceived = true;
                        }
                        parseState = PARSER_STATES.UNSYNC;
                        break;
                    }
                default:
                    {
                        parseState = PARSER_STATES.UNSYNC;
                        break;
                    }
            }
        }

        private bool AcceptId(byte id, bool isResponse)
        {
            if (isResponse)
            {
                return true;
            }
            else
            {
                return true;
            }
        }

        private byte ResponseDeviceType(byte[] payload)
        {
            return payload[0];
        }

        private byte[] ResponsePayloadData(byte[] payload)
        {
            return payload.SubArray(1, -1);
        }
        #endregion
    }
}
