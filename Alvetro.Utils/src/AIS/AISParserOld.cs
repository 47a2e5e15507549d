/*
 * Decodes AIS radio sentences into AISReportOld objects. ParseMessage splits a comma-separated
 * sentence, turns its armored payload into a string of '0'/'1' characters, and joins multi-part
 * messages by holding earlier parts in a static dictionary until the last part arrives. The joined
 * bits go to HandleMessage, which reads the common header and passes the rest to
 * GetMessageParameters. That method picks a per-type decoder that reads fields at fixed bit
 * offsets into a parameter dictionary. Every decoding step catches its own exceptions and returns
 * null, so callers see either a report or null.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AIS
{
    /// <summary>
    /// Static-only parser; the multi-part buffer is its only state and lives for the process,
    /// shared by every caller of ParseMessage.
    /// </summary>
    public class AISParserOld
    {
        private const string ClassName = "AISParserOld";

        /// <summary>
        /// Holds payload bits of earlier fragments under keys "mmsi.queue.number", for example
        /// "1.3.1" for fragment 1 of sequential id 3. Entries are removed only when the final
        /// fragment for the same key prefix arrives, so fragments whose last part never comes stay
        /// here.
        /// </summary>
        static readonly Dictionary<string, string> multiMessageQueue = new Dictionary<string, string>();

        /// <summary>
        /// Takes one sentence and returns a report only when the sentence completes a message: a
        /// single-part sentence, or the last part of a multi-part one whose earlier parts are
        /// buffered. Earlier parts return null after being stored. Any failure in the buffering or
        /// decoding steps also yields null.
        /// </summary>
        public static AISReportOld ParseMessage(string message)
        {
            // An empty string stops here with null; a null string would throw on Length instead.
            if (message.Length < 1) return null;
            // Field positions used below: [1] fragment count, [2] fragment number, [3] sequential
            // message id, [5] armored payload.
            string[] parts = message.Split(',');
            // Fewer than six fields means the payload field at index 5 is missing.
            if (parts.Length < 6) return null;

            // An empty sequential id field gives queue 0, so all unnumbered multi-part messages
            // share one set of buffer keys.
            int messageQueue = 0;
            if (parts[3].Length > 0)
            {
                messageQueue = Convert.ToInt32(parts[3]);
            }

            // These conversions sit outside the try blocks, so a non-numeric count or fragment
            // number throws out of ParseMessage rather than returning null.
            int messageCount = Convert.ToInt32(parts[1]);
            int messageNumber = Convert.ToInt32(parts[2]);
            // Each payload character becomes six bits, so a 28-character payload gives a
            // 168-character bit string.
            string bitString = BinaryToBitString(parts[5]);

            //Identifikation af msg, for nu sættes den til altid at være number 1.
            int mmsi = 1;

            // Only non-final fragments are buffered; the final one stays in bitString and is
            // joined in the next block. A sentence with count 1 and number 1 is never stored.
            try
            {
                //Tilføj besked til liste, hvis ikke comp-struc. 
                if (messageNumber < messageCount)
                {
                    AddMultiMessage(messageNumber, mmsi, messageQueue, bitString);
                }
            }
            catch (Exception)
            {
                return null;
            }

            //Er det sidste besked i strukturen, handle multi-messages
            bool lastMessageInMulti = messageNumber == messageCount;
            try
            {
                // A single-part message has number 1, so it skips reassembly and goes straight to
                // decoding.
                bool hasMultiMessage = messageNumber > 1;
                if (lastMessageInMulti && hasMultiMessage)
                {
                    // bitString is passed by ref so the earlier fragments can be prepended to it
                    // in place.
                    HandleMultiMessage(messageNumber, mmsi, messageQueue, ref bitString);
                }
            }
            catch (Exception)
            {
                return null;
            }

            try 
            {
                // An empty payload field gives an empty bit string and so no report.
                if (bitString != null && bitString.Length > 0)
                {
                    // Non-final fragments reach this check with their bits already buffered; they
                    // produce no report yet.
                    if (lastMessageInMulti)
                    {
                        return HandleMessage(bitString);
                    }
                    else
                    {
                        return null;
                    }

                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores one fragment. A fragment with the same key as a buffered one replaces it, so a
        /// repeated sentence or a reused sequential id keeps only the newest bits.
        /// </summary>
        private static void AddMultiMessage(int messageNumber, int mmsi, int messageQueue, string bitString)
        {
            // The mmsi argument is always 1 from ParseMessage, so keys differ only by sequential
            // id and fragment number.
            string key = mmsi + "." + messageQueue + "." + messageNumber;
            // Removing first avoids the ArgumentException that Dictionary.Add throws on a
            // duplicate key.
            if (multiMessageQueue.ContainsKey(key))
            {
                multiMessageQueue.Remove(key);
            }
            multiMessageQueue.Add(key, bitString);
        }

        /// <summary>
        /// Walks backwards from the fragment before the last one down to fragment 1. It prepends
        /// each buffered part, so the final order is 1, 2, …, last. Each entry is removed as it is
        /// used, which frees the keys for the next message with the same sequential id.
        /// </summary>
        private static void HandleMultiMessage(int messageNumber, int mmsi, int messageQueue, ref string bitString)
        {
            // For a three-part message ending at number 3 this visits i = 2 then i = 1, building
            // bits1 + bits2 + bits3.
            for (int i = messageNumber - 1; i >= 1; i--)
            {
                string key = mmsi + "." + messageQueue + "." + i;
                // The dictionary indexer throws KeyNotFoundException when a fragment is missing,
                // which ParseMessage catches and turns into null. Entries already removed in this
                // loop are not put back.
                string next = multiMessageQueue[key];
                multiMessageQueue.Remove(key);
                // A null entry stops the join early and leaves only the parts gathered so far in
                // front of the last fragment.
                if (next != null)
                    bitString = next + bitString;
                else
                    return;
            }
        }

        /// <summary>
        /// Reads the 38-bit header shared by all types: 6-bit type, 2-bit repeat indicator and
        /// 30-bit source MMSI. It passes everything after bit 38 to the type decoder. A bit string
        /// shorter than 38 characters makes Substring throw, which is swallowed to null.
        /// </summary>
        private static AISReportOld HandleMessage(string bitString)
        {
            try
            {
                // Convert.ToInt32 with base 2 parses the text of '0'/'1' characters, for example
                // "000001" gives type 1.
                int messageType = Convert.ToInt32(bitString.Substring(0, 6), 2);
                int repeatIndicator = Convert.ToInt32(bitString.Substring(6, 2), 2);
                int sourceMMSI = Convert.ToInt32(bitString.Substring(8, 30), 2);
                // Every offset in the ProcessMessage methods counts from here, so offset 0 there
                // is bit 38 of the full message.
                string message = bitString.Substring(38);

                // Unknown types and failed decodes both come back as null, and no report is built
                // for them.
                var messageParameters = GetMessageParameters(messageType, message);
                if (messageParameters == null) { return null; }

                return new AISReportOld(messageType, repeatIndicator, sourceMMSI, messageParameters);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Maps a message type to its decoder. Types 1–3 share one layout, as do 4 and 11; types
        /// 20, 22, 23 and anything above 24 fall to the default and yield null.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> GetMessageParameters(int messageType, string bitString)
        {
            try
            {
                switch (messageType)
                {
                    // Types 1, 2 and 3 fall through to the same decoder.
                    case 1:
                    case 2:
                    case 3:
                        return ProcessMessage1(bitString);
                    // Types 4 and 11 share the same field layout here.
                    case 4:
                    case 11:
                        return ProcessMessage4(bitString);
                    case 5:
                        return ProcessMessage5(bitString);
                    case 6:
                        return ProcessMessage6(bitString);
                    case 7:
                        return ProcessMessage7(bitString);
                    case 8:
                        return ProcessMessage8(bitString);
                    case 9:
                        return ProcessMessage9(bitString);
                    case 10:
                        return ProcessMessage10(bitString);
                    case 12:
                        return ProcessMessage12(bitString);
                    case 13:
                        return ProcessMessage13(bitString);
                    case 14:
                        return ProcessMessage14(bitString);
                    case 15:
                        return ProcessMessage15(bitString);
                    case 16:
                        return ProcessMessage16(bitString);
                    case 17:
                        return ProcessMessage17(bitString);
                    case 18:
                        return ProcessMessage18(bitString);
                    case 19:
                        return ProcessMessage19(bitString);
                    case 21:
                        return ProcessMessage21(bitString);
                    case 24:
                        return ProcessMessage24(bitString);
                    // Returning null here makes HandleMessage drop the whole message, header
                    // included.
                    default:
                        return null;
                }
            }
            catch (Exception)
            {

            }
            return null;
            
        }

        /// <summary>
        /// Decodes the position-report layout for types 1–3 and rejects positions that fail the
        /// range and zero checks. The trailing fields are only read when enough bits remain;
        /// otherwise they keep 0, so a short message still yields a full dictionary.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage1(string bitString)
        {
            try
            {
                // Any offset past the end of the string makes Substring throw, which the catch
                // below turns into null.
                int navigationStatus = ToInt(bitString, 0, 4);
                int rateOfTurn = ToInt(bitString, 4, 8);
                int speedOverGround = ToInt(bitString, 12, 10);

                int positionAccuracy = ToInt(bitString, 22, 1);
                // Longitude is a signed 28-bit count of 1/600000 degree; for example a raw value
                // of 6000000 gives 10.0 degrees, and the field of all ones gives -1/600000.
                double longitude = ToDouble(bitString, 23, 28) / 600000.0;
                double latitude = ToDouble(bitString, 51, 27) / 600000.0;

                int courseOverGround = 0, trueHeading = 0, uTCSecond = 0, regionalApplicationReserved = 0, raimFlag = 0, communicationState = 0;

                // The fields from offset 78 onward are read only when more than 167 bits remain
                // after the header; otherwise they stay 0.
                if (bitString.Length > 167)
                {
                    courseOverGround = ToInt(bitString, 78, 12);
                    trueHeading = ToInt(bitString, 90, 9);
                    uTCSecond = ToInt(bitString, 99, 6);
                    regionalApplicationReserved = ToInt(bitString, 105, 4);
                    raimFlag = ToInt(bitString, 109, 1);
                    communicationState = ToInt(bitString, 110, 19);
                }

                // Bounds allow up to 181 for longitude and 91 for latitude: raw 108600000 / 600000
                // = 181.0 passes because the test is strictly greater. An exact 0 in either
                // coordinate is also rejected. The speed test cannot fire for a 10-bit field,
                // whose maximum is 1023.
                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0 || speedOverGround > 1023 || latitude == 0 || longitude == 0)
                {
                    return null;
                }

                // Integers and doubles are boxed into an object-valued dictionary, so readers must
                // cast back to int or double by key.
                return new Dictionary<AISReportOld.MessageParameter, object>
            {
                { AISReportOld.MessageParameter.NavigationStatus, navigationStatus },
                { AISReportOld.MessageParameter.RateOfTurn, rateOfTurn},
                { AISReportOld.MessageParameter.SpeedOverGround, speedOverGround},
                { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                { AISReportOld.MessageParameter.Longitude, longitude },
                { AISReportOld.MessageParameter.Latitude, latitude },
                { AISReportOld.MessageParameter.CourseOverGround, courseOverGround},
                { AISReportOld.MessageParameter.TrueHeading, trueHeading},
                { AISReportOld.MessageParameter.UTCSecond, uTCSecond},
                { AISReportOld.MessageParameter.RegionalApplicationReserved, regionalApplicationReserved},
                { AISReportOld.MessageParameter.RAIMFlag, raimFlag},
                { AISReportOld.MessageParameter.CommunicationState, communicationState}
            };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Decodes the layout shared by types 4 and 11: a UTC date and time, position accuracy and
        /// a position scaled like type 1 but starting at offset 41. The same range and zero checks
        /// as type 1 apply, without the speed check.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage4(string bitString)
        {
            try
            {
                // The year takes 14 bits, so values range 0–16383 and are not range-checked here.
                int uTCYear = ToInt(bitString, 0, 14);
                int uTCMonth = ToInt(bitString, 14, 4);
                int uTCDay = ToInt(bitString, 18, 5);
                int uTCHour = ToInt(bitString, 23, 5);
                int uTCMinute = ToInt(bitString, 28, 6);
                int uTCSecond = ToInt(bitString, 34, 6);
                int positionAccuracy = ToInt(bitString, 40, 1);
                double longitude = ToDouble(bitString, 41, 28) / 600000.0;
                double latitude = ToDouble(bitString, 69, 27) / 600000.0;

                int typeOfEPFD = 0, controlLongRangeBroadcast = 0, spare = 0, rAIMFlag = 0, communicationState = 0;
                // The trailing fields from offset 96 are read only when more than 167 bits remain;
                // otherwise they stay 0.
                if (bitString.Length > 167)
                {
                    typeOfEPFD = ToInt(bitString, 96, 4);
                    controlLongRangeBroadcast = ToInt(bitString, 100, 1);
                    spare = ToInt(bitString, 101, 9);
                    rAIMFlag = ToInt(bitString, 110, 1);
                    communicationState = ToInt(bitString, 111, 19);
                }

                // A position of exactly 0 in either axis drops the whole report, date and time
                // included.
                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0 || latitude == 0 || longitude == 0)
                {
                    return null;
                }


                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.UTCYear, uTCYear},
                    { AISReportOld.MessageParameter.UTCMonth, uTCMonth},
                    { AISReportOld.MessageParameter.UTCDay, uTCDay},
                    { AISReportOld.MessageParameter.UTCHour, uTCHour},
                    { AISReportOld.MessageParameter.UTCMinute, uTCMinute},
                    { AISReportOld.MessageParameter.UTCSecond, uTCSecond},
                    { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.TypeOfEPFD, typeOfEPFD},
                    { AISReportOld.MessageParameter.ControlLongRangeBroadcast, controlLongRangeBroadcast},
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.RAIMFlag, rAIMFlag},
                    { AISReportOld.MessageParameter.CommunicationState, communicationState}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Decodes the static and voyage layout of type 5: identifiers, two six-bit text fields,
        /// dimensions, ETA, draught and destination. The destination width depends on the exact
        /// length of the remaining bits. No position is read, so there is no range check.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage5(string bitString)
        {
            try
            {
                int aISVerson = ToInt(bitString, 0, 2);
                int iMONumber = ToInt(bitString, 2, 30);
                // Call sign is 42 bits, i.e. seven six-bit characters; name is 120 bits, i.e.
                // twenty characters.
                string callSign = DecodeString(bitString, 32, 42);
                string name = DecodeString(bitString, 74, 120);
                int shipType = ToInt(bitString, 194, 8);

                int dimensionA = ToInt(bitString, 202, 9);
                int dimensionB = ToInt(bitString, 211, 9);
                int dimensionC = ToInt(bitString, 220, 6);
                int dimensionD = ToInt(bitString, 226, 6);

                // Length and breadth are stored as strings; dimensions 50 and 20 give "70", and 5
                // and 7 give "12".
                string length = (dimensionA + dimensionB).ToString();
                string breadth = (dimensionC + dimensionD).ToString();

                int fullDimension = ToInt(bitString, 232, 30);
                int typeOfEPFD = ToInt(bitString, 262, 4);

                int eTAMonth = ToInt(bitString, 266, 4);
                int eTADay = ToInt(bitString, 270, 5);
                int eTAHour = ToInt(bitString, 275, 5);
                int eTAMinute = ToInt(bitString, 280, 6);

                int maxDraught = ToInt(bitString, 286, 8);

                string destination;
                int dte;
                int spare;
                // With 420 bits remaining the destination gets 116 bits, so DecodeString keeps 19
                // whole characters and ignores the last 2 bits. With 422 bits it gets 118 bits,
                // again 19 characters plus 4 ignored bits. DTE and spare always follow the
                // destination bits.
                if (bitString.Length == 420)
                {
                    destination = DecodeString(bitString, 294, 116);
                    dte = ToInt(bitString, 410, 1);
                    spare = ToInt(bitString, 411, 1);

                }
                else if (bitString.Length == 422)
                {
                    destination = DecodeString(bitString, 294, 118);
                    dte = ToInt(bitString, 412, 1);
                    spare = ToInt(bitString, 413, 1);
                }
                else
                {
                    // Any other length reads a full 120-bit destination, and DTE at 414 needs at
                    // least 415 bits or the whole decode returns null.
                    destination = DecodeString(bitString, 294, 120);
                    dte = ToInt(bitString, 414, 1);
                    spare = ToInt(bitString, 415, 1);
                }
                
                string eTA = "";
                // A month or day of 0 leaves ETA as an empty string. For month 3, day 7, hour 14
                // and minute 5 the result is "1970-03-07T14:05:00", with the year always 1970.
                if (eTAMonth > 0 && eTADay > 0)
                {
                    eTA = "1970-" + eTAMonth.ToString("D2") + "-" + eTADay.ToString("D2") + "T" + eTAHour.ToString("D2") + ":" + eTAMinute.ToString("D2") + ":00";
                }

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.AISVerson, aISVerson},
                    { AISReportOld.MessageParameter.IMONumber, iMONumber},
                    { AISReportOld.MessageParameter.CallSign, callSign },
                    { AISReportOld.MessageParameter.Name, name },
                    { AISReportOld.MessageParameter.ShipType, shipType},
                    { AISReportOld.MessageParameter.DimensionA, dimensionA},
                    { AISReportOld.MessageParameter.DimensionB, dimensionB},
                    { AISReportOld.MessageParameter.DimensionC, dimensionC},
                    { AISReportOld.MessageParameter.DimensionD, dimensionD},
                    { AISReportOld.MessageParameter.Length, length},
                    { AISReportOld.MessageParameter.Breadth, breadth},
                    { AISReportOld.MessageParameter.FullDimension, fullDimension},
                    { AISReportOld.MessageParameter.TypeOfEPFD, typeOfEPFD},
                    { AISReportOld.MessageParameter.ETAMonth, eTAMonth},
                    { AISReportOld.MessageParameter.ETADay, eTADay},
                    { AISReportOld.MessageParameter.ETAHour, eTAHour},
                    { AISReportOld.MessageParameter.ETAMinute, eTAMinute},
                    { AISReportOld.MessageParameter.ETA, eTA},
                    { AISReportOld.MessageParameter.MaxDraught, maxDraught},
                    { AISReportOld.MessageParameter.Destination, destination},
                    { AISReportOld.MessageParameter.DTE, dte},
                    { AISReportOld.MessageParameter.Spare, spare}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Reads sequence number, destination MMSI and retransmit flag at the offsets shown; if the
        /// remaining bits end before offset 71, Substring throws and null is returned.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage6(string bitString)
        {
            try
            {
                int sequenceNumber = ToInt(bitString, 38, 2);
                int destinationMMSI = ToInt(bitString, 40, 30);
                int retransmitFlag = ToInt(bitString, 70, 1);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.SequenceNumber, sequenceNumber},
                    { AISReportOld.MessageParameter.DestinationMMSI, destinationMMSI},
                    { AISReportOld.MessageParameter.RetransmitFlag, retransmitFlag}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Returns an empty dictionary, so a type 7 message still produces a report with only its
        /// header values.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage7(string bitString)
        {
            try
            {
                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Only the first two bits are kept, stored as Spare.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage8(string bitString)
        {
            try
            {
                int spare = ToInt(bitString, 0, 2);
                
                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Spare, spare},
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Uses the type 1 layout shape with a 12-bit altitude in place of the status and turn
        /// fields. It applies the same longer-than-167 guard for trailing fields and the same range
        /// and zero checks as types 4, 18 and 19.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage9(string bitString)
        {
            try
            {
                int altitude = ToInt(bitString, 0, 12);
                int speedOverGround = ToInt(bitString, 12, 10);
                int positionAccuracy = ToInt(bitString, 22, 1);
                double longitude = ToDouble(bitString, 23, 28) / 600000.0;
                double latitude = ToDouble(bitString, 51, 27) / 600000.0;

                int courseOverGround = 0, timeStamp = 0, regionalApplicationReserved = 0, dTE = 0, spare = 0, assignedMode = 0, rAIMFlag = 0, radioStatus = 0;
                if (bitString.Length > 167)
                {
                    courseOverGround = ToInt(bitString, 78, 12);
                    timeStamp = ToInt(bitString, 90, 6);
                    regionalApplicationReserved = ToInt(bitString, 96, 8);
                    dTE = ToInt(bitString, 104, 1);
                    spare = ToInt(bitString, 105, 3);
                    assignedMode = ToInt(bitString, 108, 1);
                    rAIMFlag = ToInt(bitString, 109, 1);
                    radioStatus = ToInt(bitString, 110, 20);
                }

                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0 || latitude == 0 || longitude == 0)
                {
                    return null;
                }

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Altitude, altitude},
                    { AISReportOld.MessageParameter.SpeedOverGround, speedOverGround},
                    { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.CourseOverGround, courseOverGround},
                    { AISReportOld.MessageParameter.TimeStamp, timeStamp},
                    { AISReportOld.MessageParameter.RegionalApplicationReserved, regionalApplicationReserved},
                    { AISReportOld.MessageParameter.DTE, dTE},
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.AssignedMode, assignedMode},
                    { AISReportOld.MessageParameter.RAIMFlag, rAIMFlag},
                    { AISReportOld.MessageParameter.RadioStatus, radioStatus}
                };

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Reads a 30-bit destination MMSI between two 2-bit spare fields; fewer than 34 bits
        /// remaining gives null.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage10(string bitString)
        {
            try
            {
                int spare = ToInt(bitString, 0, 2);
                int destinationMMSI = ToInt(bitString, 2, 30);
                int spare2 = ToInt(bitString, 32, 2);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.DestinationMMSI, destinationMMSI},
                    { AISReportOld.MessageParameter.Spare2, spare2}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        //Note: 12 needs to be handled carefully:
        // https://gpsd.gitlab.io/gpsd/AIVDM.html#_type_12_addressed_safety_related_message
        //message is a bit stream. Please note well that some of the binary
        //payload data may be not padded to 6-bit alignment.

        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage12(string bitString)
        {
            try
            {
                // Fixed fields occupy the first 34 bits; everything after is treated as six-bit
                // text.
                int sequenceNumber = ToInt(bitString, 0, 2);
                int destinationMMSI = ToInt(bitString, 2, 30);
                int retransmitFlag = ToInt(bitString, 32, 1);
                int spare = ToInt(bitString, 33, 1);
                // DecodeString keeps only whole six-bit groups, so a text field of 40 bits gives 6
                // characters and drops 4 bits.
                string safetyText = DecodeString(bitString, 34, bitString.Length - 34);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.SequenceNumber, sequenceNumber},
                    { AISReportOld.MessageParameter.DestinationMMSI, destinationMMSI},
                    { AISReportOld.MessageParameter.RetransmitFlag, retransmitFlag},
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.SafetyText, safetyText}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Returns an empty dictionary, so a type 13 report carries header values only.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage13(string bitString)
        {
            try
            {
                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Everything after a 2-bit spare field is decoded as six-bit text; an empty remainder
        /// gives an empty string rather than null.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage14(string bitString)
        {
            try
            {
                int spare = ToInt(bitString, 0, 2);
                string safetyText = DecodeString(bitString, 2, bitString.Length - 2);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.SafetyText, safetyText}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Reads three message-id and slot-offset pairs and a second destination at fixed offsets.
        /// The last read ends at offset 122, so any shorter remainder makes the decode return null.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage15(string bitString)
        {
            try
            {
                int spare = ToInt(bitString, 0, 2);
                int destinationMMSI = ToInt(bitString, 2, 30);
                int messageID = ToInt(bitString, 32, 6);
                int slotOffset1 = ToInt(bitString, 38, 12);
                int spare2 = ToInt(bitString, 50, 2);

                int messageID2 = ToInt(bitString, 52, 6);
                int slotOffset2 = ToInt(bitString, 58, 12);
                int spare3 = ToInt(bitString, 70, 2);

                int destinationMMSI2 = ToInt(bitString, 72, 30);
                int messageID3 = ToInt(bitString, 102, 6);
                int slotOffset3 = ToInt(bitString, 108, 12);
                int spare4 = ToInt(bitString, 120, 2);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.DestinationMMSI, destinationMMSI},
                    { AISReportOld.MessageParameter.MessageID, messageID},
                    { AISReportOld.MessageParameter.SlotOffset1, slotOffset1},
                    { AISReportOld.MessageParameter.Spare2, spare2},

                    { AISReportOld.MessageParameter.MessageID2, messageID2},
                    { AISReportOld.MessageParameter.SlotOffset2, slotOffset2},
                    { AISReportOld.MessageParameter.Spare3, spare3},

                    { AISReportOld.MessageParameter.DestinationMMSI2, destinationMMSI2},
                    { AISReportOld.MessageParameter.MessageID3, messageID3},
                    { AISReportOld.MessageParameter.SlotOffset3, slotOffset3},
                    { AISReportOld.MessageParameter.Spare4, spare4}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Returns an empty dictionary, so a type 16 report carries header values only.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage16(string bitString)
        {
            try
            {
                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Reads the leading fields at the offsets shown and decodes the rest from offset 26 as
        /// six-bit text into Data. No range check is applied to this position.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage17(string bitString)
        {
            try
            {
                int spare = ToInt(bitString, 0, 2);
                double longitude = ToDouble(bitString, 2, 18) / 600000.0;
                double latitude = ToDouble(bitString, 20, 17) / 600000.0;
                int spare2 = ToInt(bitString, 25, 5);
                string data = DecodeString(bitString, 26, bitString.Length - 26);

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.Spare2, spare2},
                    { AISReportOld.MessageParameter.Data, data}
                };

            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Decodes the type 18 layout: after 8 reserved bits come speed, accuracy and a position in
        /// the same scaling as type 1, at offset 19. Trailing fields are read only past 167
        /// remaining bits, and the position must pass the same range and zero checks.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage18(string bitString)
        {
            try
            {
                int reservedOne = ToInt(bitString, 0, 8);
                int speedOverGround = ToInt(bitString, 8, 10);
                int positionAccuracy = ToInt(bitString, 18, 1);
                double longitude = ToDouble(bitString, 19, 28) / 600000.0;
                double latitude = ToDouble(bitString, 47, 27) / 600000.0;

                int courseOverGround = 0, trueHeading = 0, timeStamp = 0, reservedTwo = 0, spare = 0, assignedMode = 0, rAIMStatus = 0, communicationStateSelect = 0, communicationState = 0;
                // Below this length all fields from course onward keep their default 0.
                if (bitString.Length > 167) 
                {
                    courseOverGround = ToInt(bitString, 74, 12);
                    trueHeading = ToInt(bitString, 86, 9);
                    timeStamp = ToInt(bitString, 95, 6);
                    reservedTwo = ToInt(bitString, 101, 4);
                    spare = ToInt(bitString, 105, 3);
                    assignedMode = ToInt(bitString, 108, 1);
                    rAIMStatus = ToInt(bitString, 109, 1);
                    communicationStateSelect = ToInt(bitString, 110, 1);
                    communicationState = ToInt(bitString, 111, 19);
                }

                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0 || latitude == 0 || longitude == 0)
                {
                    return null;
                }

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.ReservedOne, reservedOne},
                    { AISReportOld.MessageParameter.SpeedOverGround, speedOverGround},
                    { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.CourseOverGround, courseOverGround},
                    { AISReportOld.MessageParameter.TrueHeading, trueHeading},
                    { AISReportOld.MessageParameter.TimeStamp, timeStamp},
                    { AISReportOld.MessageParameter.ReservedTwo, reservedTwo},
                    { AISReportOld.MessageParameter.Spare, spare},
                    { AISReportOld.MessageParameter.AssignedMode, assignedMode},
                    { AISReportOld.MessageParameter.RAIMStatus, rAIMStatus},
                    { AISReportOld.MessageParameter.CommunicationStateSelect, communicationStateSelect},
                    { AISReportOld.MessageParameter.CommunicationState, communicationState}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Decodes the type 19 layout: the type 18 position block plus name, ship type and
        /// dimensions. All fields after the position are read only when more than 311 bits remain
        /// after the header; otherwise strings stay "" and numbers stay 0.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage19(string bitString)
        {
            try
            {
                int reservedOne = ToInt(bitString, 0, 8);
                int speedOverGround = ToInt(bitString, 8, 10);
                int positionAccuracy = ToInt(bitString, 18, 1);
                double longitude = ToDouble(bitString, 19, 28) / 600000.0;
                double latitude = ToDouble(bitString, 47, 27) / 600000.0;

                int courseOverGround = 0, trueHeading = 0, timeStamp = 0, reservedTwo = 0;
                string shipTypeName = "";
                int shipType = 0, dimensionA = 0, dimensionB = 0, dimensionC = 0, dimensionD = 0;
                string length = "", breadth = "";
                int fullDimension = 0, fixDevice = 0, rAIMStatus = 0, dte = 0, assignedMode = 0, spare = 0;

                if (bitString.Length > 311)
                {
                    courseOverGround = ToInt(bitString, 74, 12);
                    trueHeading = ToInt(bitString, 86, 9);
                    timeStamp = ToInt(bitString, 95, 6);
                    reservedTwo = ToInt(bitString, 101, 4);
                    // The 120-bit text is stored under the Name key below, giving up to twenty
                    // characters.
                    shipTypeName = DecodeString(bitString, 105, 120);

                    shipType = ToInt(bitString, 225, 8);

                    dimensionA = ToInt(bitString, 233, 9);
                    dimensionB = ToInt(bitString, 242, 9);
                    dimensionC = ToInt(bitString, 251, 6);
                    dimensionD = ToInt(bitString, 257, 6);
                    // Dimensions 30 and 10 give Length "40"; below the length guard Length and
                    // Breadth stay empty strings.
                    length = (dimensionA + dimensionB).ToString();
                    breadth = (dimensionC + dimensionD).ToString();

                    fullDimension = ToInt(bitString, 263, 30);
                    fixDevice = ToInt(bitString, 293, 4);
                    rAIMStatus = ToInt(bitString, 297, 1);
                    dte = ToInt(bitString, 298, 1);
                    assignedMode = ToInt(bitString, 299, 1);
                    spare = ToInt(bitString, 300, 4);
                }

                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0 || latitude == 0 || longitude == 0)
                {
                    return null;
                }

                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.ReservedOne, reservedOne},
                    { AISReportOld.MessageParameter.SpeedOverGround, speedOverGround},
                    { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.CourseOverGround, courseOverGround},
                    { AISReportOld.MessageParameter.TrueHeading, trueHeading},
                    { AISReportOld.MessageParameter.TimeStamp, timeStamp},
                    { AISReportOld.MessageParameter.ReservedTwo, reservedTwo},

                    { AISReportOld.MessageParameter.Name, shipTypeName},
                    { AISReportOld.MessageParameter.ShipType, shipType},
                    { AISReportOld.MessageParameter.DimensionA, dimensionA},
                    { AISReportOld.MessageParameter.DimensionB, dimensionB},
                    { AISReportOld.MessageParameter.DimensionC, dimensionC},
                    { AISReportOld.MessageParameter.DimensionD, dimensionD},
                    { AISReportOld.MessageParameter.Length, length},
                    { AISReportOld.MessageParameter.Breadth, breadth},
                    { AISReportOld.MessageParameter.FullDimension, fullDimension},
                    { AISReportOld.MessageParameter.FixDevice, fixDevice},
                    { AISReportOld.MessageParameter.RAIMStatus, rAIMStatus},
                    { AISReportOld.MessageParameter.DTE, dte},
                    { AISReportOld.MessageParameter.AssignedMode, assignedMode},
                    { AISReportOld.MessageParameter.Spare, spare}
                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Decodes the type 21 layout: type, a 120-bit name, a position at offset 126, and, when
        /// long enough, dimensions, status flags and a name extension. Unlike the other position
        /// decoders, an exact zero coordinate is accepted; only the range bounds are checked.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage21(string bitString)
        {
            try
            {
                int typeOfAtoN = ToInt(bitString, 0, 5);
                // The name always takes 120 bits; any longer name arrives as the extension read
                // further down.
                string nameOfAtoN = DecodeString(bitString, 5, 120);

                int positionAccuracy = ToInt(bitString, 125, 1);
                double longitude = ToDouble(bitString, 126, 28) / 600000.0;
                double latitude = ToDouble(bitString, 154, 27) / 600000.0;
                int dimensionA = 0, dimensionB = 0, dimensionC = 0, dimensionD = 0;
                int referencePoint = 0, offPositionIndicator = 0, deviceFix = 0, timeStamp = 0, aTONStatus = 0, rAIMFlag = 0, virtualATONFlag = 0, assignedModeFlag = 0;
                int reservedForFuture = 0;
                // The block from offset 181 is read only when more than 271 bits remain; otherwise
                // all these fields stay 0.
                if (bitString.Length > 271)
                {
                    dimensionA = ToInt(bitString, 181, 9);
                    dimensionB = ToInt(bitString, 190, 9);
                    dimensionC = ToInt(bitString, 199, 6);
                    dimensionD = ToInt(bitString, 205, 6);
                    referencePoint = ToInt(bitString, 211, 30);
                    deviceFix = ToInt(bitString, 241, 4);
                    timeStamp = ToInt(bitString, 245, 6);
                    offPositionIndicator = ToInt(bitString, 251, 1);
                    aTONStatus = ToInt(bitString, 252, 8);
                    rAIMFlag = ToInt(bitString, 260, 1);
                    virtualATONFlag = ToInt(bitString, 261, 1);
                    assignedModeFlag = ToInt(bitString, 262, 1);
                    reservedForFuture = ToInt(bitString, 263, 1);
                    // Bits beyond 272 are treated as the name extension and appended to the
                    // 120-bit name.
                    if (bitString.Length > 272)
                    {
                        // With the length argument omitted, DecodeString reads from offset 264 to
                        // the end; for 276 bits remaining that is 12 bits, i.e. two characters.
                        string nameExtension = DecodeString(bitString, 264);
                        nameOfAtoN += nameExtension;
                    }
                }

                // Bounds are the same as the other decoders, with longitude up to 181 and latitude
                // up to 91 allowed.
                if (longitude > 181.0 || longitude < -180.0 || latitude > 91.0 || latitude < -90.0)
                {
                    return null;
                }


                return new Dictionary<AISReportOld.MessageParameter, object>
                {
                    { AISReportOld.MessageParameter.TypeOfAtoN, typeOfAtoN},
                    { AISReportOld.MessageParameter.NameOfAtoN, nameOfAtoN},
                    { AISReportOld.MessageParameter.PositionAccuracy, positionAccuracy},
                    { AISReportOld.MessageParameter.Longitude, longitude },
                    { AISReportOld.MessageParameter.Latitude, latitude },
                    { AISReportOld.MessageParameter.DimensionA, dimensionA},
                    { AISReportOld.MessageParameter.DimensionB, dimensionB},
                    { AISReportOld.MessageParameter.DimensionC, dimensionC},
                    { AISReportOld.MessageParameter.DimensionD, dimensionD},
                    { AISReportOld.MessageParameter.ReferencePoint, referencePoint},
                    { AISReportOld.MessageParameter.DeviceFix, deviceFix},
                    { AISReportOld.MessageParameter.TimeStamp, timeStamp},
                    { AISReportOld.MessageParameter.OffPositionIndicator, offPositionIndicator},
                    { AISReportOld.MessageParameter.AtoNStatus, aTONStatus},
                    { AISReportOld.MessageParameter.RAIMFlag, rAIMFlag},
                    { AISReportOld.MessageParameter.VirtualAtoNFlag, virtualATONFlag},
                    { AISReportOld.MessageParameter.AssignedModeFlag, assignedModeFlag},
                    { AISReportOld.MessageParameter.ReservedForFuture, reservedForFuture}

                };
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// The first two bits choose between the two part layouts of type 24. Part 0 gives just a
        /// name; any other value gives the ship-type, vendor, call sign, dimension and fix-type
        /// fields. The dictionary thus holds different keys depending on the part.
        /// </summary>
        private static Dictionary<AISReportOld.MessageParameter, object> ProcessMessage24(string bitString)
        {
            try
            {
                int partNumber = ToInt(bitString, 0, 2);

                Dictionary<AISReportOld.MessageParameter, object> retDic = new Dictionary<AISReportOld.MessageParameter, object>();

                // Part numbers 1, 2 and 3 all take the second branch; only 0 is treated as the
                // name part.
                if (partNumber == 0)
                {
                    string name = DecodeString(bitString, 2, 120);
                    retDic.Add(AISReportOld.MessageParameter.Name, name);
                }
                else
                {
                    int typeOfShipAndCargo = ToInt(bitString, 2, 8);
                    int vendorID = ToInt(bitString, 10, 42);
                    string callsign = DecodeString(bitString, 52, 42);
                    int fulldimensions = ToInt(bitString, 94, 30);
                    int fixtype = ToInt(bitString, 124, 4);

                    retDic.Add(AISReportOld.MessageParameter.TypeOfShipAndCargo, typeOfShipAndCargo);
                    retDic.Add(AISReportOld.MessageParameter.VendorID, vendorID);
                    retDic.Add(AISReportOld.MessageParameter.CallSign, callsign);
                    retDic.Add(AISReportOld.MessageParameter.FullDimension, fulldimensions);
                    retDic.Add(AISReportOld.MessageParameter.FixDevice, fixtype);
                }

                return retDic;
            }
            catch (Exception)
            {

            }
            return null;
        }

        #region String utility functions
        /// <summary>
        /// Reads a field as a two's-complement signed number, with the third argument as a length,
        /// not an end index. For a 4-bit field "1110" the unsigned value is 14; the top bit is set,
        /// so 2^4 = 16 is subtracted, giving -2.
        /// </summary>
        private static double ToDouble(string binary, int from, int to)
        {
            binary = binary.Substring(from, to);
            // Convert.ToInt32 with base 2 gives the unsigned value for fields under 32 bits; every
            // caller here passes 28 bits or fewer.
            double double_value = Convert.ToInt32(binary, 2);
            // A leading '1' marks a negative value in two's complement.
            if (binary[0] == '1')
            {
                double_value -= Math.Pow(2, binary.Length);
            }
            return double_value;
        }

        /// <summary>
        /// Decodes six-bit text; the third argument is a length, and -1 means "to the end of the
        /// string". Leftover bits that do not fill a six-bit group are ignored.
        /// </summary>
        private static string DecodeString(string binary, int from, int to = -1)
        {
            if (to == -1) binary = binary.Substring(from);
            else binary = binary.Substring(from, to);

            string ret = "";
            for (int i = 0; i < binary.Length / 6; i++)
            {
                int value = Convert.ToInt32(binary.Substring(i * 6, 6), 2);
                // Values 0–31 map to 64–95 and values 32–63 stay as they are: "000001" (1) becomes
                // 65, 'A', while "100000" (32) stays 32, a space.
                if (value < 32 && value >= 0) value += 64;
                // Value 0 maps to 64, '@', which is dropped wherever it appears, not only at the
                // end. Spaces are kept, so padded names keep their trailing blanks.
                if (value != 64) ret += Convert.ToChar(value);
            }
            return ret;
        }

        //Converts the binary string to bitstring of the value ascii value - 48 
        private static string BinaryToBitString(string binary)
        {
            // Builds the result by string concatenation, six characters per payload character.
            string retString = "";
            for (int i = 0; i < binary.Length; i++)
            {
                // Character codes 48–87 map to 0–39 and codes 96–120 map to 40–64. For example '1'
                // (49) gives 1, 'W' (87) gives 39 and 'w' (119) gives 63. Any other character is
                // decoded as 0.
                int value = Convert.ToInt32(binary[i]);

                if (value >= 48 && value < 88) value -= 48;
                else if (value >= 96 && value < 121) value -= 56;
                else value = 0;
                // Left-pads with zeros to six bits: value 1 has binary "1", so five zeros are
                // added first, giving "000001"; value 0 gives "000000".
                for (int j = ToBinaryString(value.ToString()).Length; j < 6; j++)
                {
                    retString += "0";
                }
                retString += ToBinaryString(value.ToString());
            }
            return retString;
        }

        /// <summary>
        /// Parses the decimal text back to an int and returns its binary digits with no leading
        /// zeros.
        /// </summary>
        private static string ToBinaryString(String input)
        {
            return Convert.ToString(Convert.ToInt32(input), 2);
        }

        /// <summary>
        /// Reads an unsigned field where the third argument is the field length: ToInt(bits, 4, 8)
        /// takes bits 4 through 11. A start or length past the end makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static int ToInt(string bitString, int from, int to, int fromBase = 2)
        {
            return Convert.ToInt32(bitString.Substring(from, to), fromBase);
        }

        
        #endregion
    }
}
