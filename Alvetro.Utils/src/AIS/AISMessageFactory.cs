/*
 * Decodes one AIS message payload into an AISReport. Produce reads the common header (message
 * type, repeat indicator, MMSI) from the first 38 positions of the string and cuts it off.
 * GetParameters then picks one ProduceMessageN method by message type, and that method reads its
 * fields by start offset and width through AISParserUtility. Offsets in every producer count from
 * the start of the string left after the header, not from the start of the full payload. Each
 * producer returns a new dictionary keyed by AISParameter. No state is shared between calls, so
 * the static methods can be called in any order.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AIS
{
    /// <summary>
    /// Static dispatcher from AIS message type to a field layout; it holds no fields, so nothing
    /// persists between decoded messages.
    /// </summary>
    internal class AISMessageFactory
    {
        /// <summary>
        /// Entry point: returns a report holding the header values and the decoded fields, or null
        /// when the message type has no producer.
        /// </summary>
        public static AISReport Produce(string payload)
        {
            try
            {
                // Header widths are 6 + 2 + 30 = 38, which is why the data part starts at index 38
                // below.
                uint messageID = AISParserUtility.ToUInt(payload, 0, 6);
                uint repeat = AISParserUtility.ToUInt(payload, 6, 2);
                int mmsi = AISParserUtility.ToInt(payload, 8, 30);
                // Cutting the header here rebases every later offset, so message 1's longitude at
                // offset 23 sits at position 61 of the full payload.
                string data = payload.Substring(38);
                // The MMSI goes down as decimal text only because message 24 looks at its first
                // two digits.
                var parameters = GetParameters(messageID, mmsi.ToString(), data);
                // Null comes only from the default branch of GetParameters; types 6, 7, 8 and 13
                // return an empty dictionary instead, so they still yield a report.
                if (parameters == null) return null;
                return new AISReport(messageID, repeat, mmsi, parameters);
            }
            catch (Exception)
            {
                // Exceptions from the parser utility or from Substring on a payload shorter than
                // 38 reach the caller unchanged, with their stack trace kept by the bare throw.
                throw;
            }
        }

        /// <summary>
        /// Maps a message type to its producer and returns that producer's dictionary, or null for
        /// a type with no case.
        /// </summary>
        private static Dictionary<AISParameter, object> GetParameters(uint messageID, string mmsi, string payload)
        {
            try
            {
                // Types 2 and 3 share type 1's layout, 11 shares 4's and 13 shares 7's; those
                // cases go through one-line forwarding methods.
                switch (messageID)
                {
                    case 1: return ProduceMessage1(payload);
                    case 2: return ProduceMessage2(payload);
                    case 3: return ProduceMessage3(payload);
                    case 4: return ProduceMessage4(payload);
                    case 5: return ProduceMessage5(payload);
                    case 6: return ProduceMessage6(payload);
                    case 7: return ProduceMessage7(payload);
                    case 8: return ProduceMessage8(payload);
                    case 9: return ProduceMessage9(payload);
                    case 10: return ProduceMessage10(payload);
                    case 11: return ProduceMessage11(payload);
                    case 12: return ProduceMessage12(payload);
                    case 13: return ProduceMessage13(payload);
                    case 14: return ProduceMessage14(payload);
                    case 15: return ProduceMessage15(payload);
                    case 16: return ProduceMessage16(payload);
                    case 17: return ProduceMessage17(payload);
                    case 18: return ProduceMessage18(payload);
                    case 19: return ProduceMessage19(payload);
                    case 20: return ProduceMessage20(payload);
                    case 21: return ProduceMessage21(payload);
                    case 22: return ProduceMessage22(payload);
                    case 23: return ProduceMessage23(payload);
                    // Only type 24 receives the MMSI text, which decides how its part B is read.
                    case 24: return ProduceMessage24(payload, mmsi);
                    case 25: return ProduceMessage25(payload);
                    case 26: return ProduceMessage26(payload);
                    case 27: return ProduceMessage27(payload);
                    // Any type without a case lands here, and Produce turns the null into a null
                    // report.
                    default: return null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Producer

        /// <summary>
        /// Position report layout used for types 1, 2 and 3; offsets run from 0 to 129, for a data
        /// part of at least 130 positions.
        /// </summary>
        private static Dictionary<AISParameter, object> ProduceMessage1(string payload)
        {
            var status = AISParserUtility.ToEnum<NavigationalStatus>(payload, 0, 4);
            var rateOfTurn = AISParserUtility.ToDouble(payload, 4, 8, 3);
            var speedOverGround = AISParserUtility.ToSpeedOverGround(payload, 12, 10);
            var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 22, 1);
            var longitude = AISParserUtility.ToGeographicCoordinate(payload, 23, 28);
            var latitude = AISParserUtility.ToGeographicCoordinate(payload, 51, 27);
            var courseOverGround = AISParserUtility.ToCourseOverGround(payload, 78, 12);
            var trueHeading = AISParserUtility.ToUInt(payload, 90, 9);
            var timestamp = AISParserUtility.ToUInt(payload, 99, 6);
            // The field read ends at 106 and the RAIM flag starts at 110, so positions 107 to 109
            // are not decoded.
            var specialManeuver = AISParserUtility.ToEnum<SpecialManeuvreIndicator>(payload, 105, 2);
            var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 110, 1);
            var syncState = AISParserUtility.ToEnum<SyncState>(payload, 111, 2);
            var slotTimeout = AISParserUtility.ToInt(payload, 113, 3);
            var submessage = AISParserUtility.ToUInt(payload, 116, 14);
			// Built with a collection initializer, which calls Add, so listing the same key twice
			// would throw ArgumentException when the dictionary is created.
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.NavigationalStatus, status },
				{ AISParameter.RateOfTurn, rateOfTurn },
				{ AISParameter.SpeedOverGround, speedOverGround },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.CourseOverGround, courseOverGround },
				{ AISParameter.TrueHeading, trueHeading },
				{ AISParameter.Timestamp, timestamp },
				{ AISParameter.SpecialManeuvreIndicator, specialManeuver },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.SyncState, syncState },
				{ AISParameter.SlotTimeout, slotTimeout },
				{ AISParameter.SubMessage, submessage }
			};
		}

		/// <summary>
		/// Type 2 has the same field layout as type 1, so the dictionary keys and value types match
		/// exactly.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage2(string payload)
        {
            return ProduceMessage1(payload);
        }

        /// <summary>
        /// Type 3 is decoded with the type 1 layout as well.
        /// </summary>
        private static Dictionary<AISParameter, object> ProduceMessage3(string payload)
        {
            return ProduceMessage1(payload);
        }

        /// <summary>
        /// Station report layout, shared with type 11; it yields UTC date and time parts, position,
        /// fix device and the same RAIM, sync and slot tail as type 1.
        /// </summary>
        private static Dictionary<AISParameter, object> ProduceMessage4(string payload)
        {
            // Each UTC part is boxed as uint, so consumers must unbox UTCYear and the rest as
            // uint.
            var year = AISParserUtility.ToUInt(payload, 0, 14);
            var month = AISParserUtility.ToUInt(payload, 14, 4);
            var day = AISParserUtility.ToUInt(payload, 18, 5);
            var hour = AISParserUtility.ToUInt(payload, 23, 5);
            var minute = AISParserUtility.ToUInt(payload, 28, 6);
            var second = AISParserUtility.ToUInt(payload, 34, 6);
            var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 40, 1);
            var longitude = AISParserUtility.ToGeographicCoordinate(payload, 41, 28);
            var latitude = AISParserUtility.ToGeographicCoordinate(payload, 69, 27);
            var positionFixingDevice = AISParserUtility.ToEnum<PositionFixingDevice>(payload, 96, 4);
            // These tail fields sit at the same offsets as in type 1 (110 onward), and positions
            // 100 to 109 are skipped.
            var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 110, 1);
            var syncState = AISParserUtility.ToEnum<SyncState>(payload, 111, 2);
            var slotTimeout = AISParserUtility.ToInt(payload, 113, 3);
            uint submessage = AISParserUtility.ToUInt(payload, 116, 14);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.UTCYear, year },
				{ AISParameter.UTCMonth, month },
				{ AISParameter.UTCDay, day },
				{ AISParameter.UTCHour, hour },
				{ AISParameter.UTCMinute, minute },
				{ AISParameter.UTCSecond, second },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.PositionFixingDevice, positionFixingDevice },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.SyncState, syncState },
				{ AISParameter.SlotTimeout, slotTimeout },
				{ AISParameter.SubMessage, submessage }
			};
		}

		/// <summary>
		/// Static and voyage data layout; the three text fields use widths 42, 120 and 120, and the
		/// last field read is the single position at 384.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage5(string payload)
		{
			var version = AISParserUtility.ToEnum<AISVersion>(payload, 0, 2);
			var imoNumber = AISParserUtility.ToUInt(payload, 2, 30);
			var callSign = AISParserUtility.ToString(payload, 32, 42);
			var name = AISParserUtility.ToString(payload, 74, 120);
			var shipType = AISParserUtility.ToEnum<ShipType>(payload, 194, 8);
			// Dimension is boxed as int here and in type 21, but as uint in types 19 and 24, so
			// its unboxing type depends on the message type.
			var dimension = AISParserUtility.ToInt(payload, 202, 30);
			var positionFixingDevice = AISParserUtility.ToEnum<PositionFixingDevice>(payload, 232, 4);
			var etaMonth = AISParserUtility.ToUInt(payload, 236, 4);
			var etaDay = AISParserUtility.ToUInt(payload, 240, 5);
			var etaHour = AISParserUtility.ToUInt(payload, 245, 5);
			var etaMinute = AISParserUtility.ToUInt(payload, 250, 6);
			// Draught goes through its own converter rather than ToUInt, so its boxed type is
			// whatever ToDraught returns.
			var draught = AISParserUtility.ToDraught(payload, 256, 8);
			var destination = AISParserUtility.ToString(payload, 264, 120);
			var dataTerminal = AISParserUtility.ToEnum<DataTerminal>(payload, 384, 1);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.AISVersion, version },
				{ AISParameter.IMONumber, imoNumber },
				{ AISParameter.CallSign, callSign },
				{ AISParameter.VesselName, name },
				{ AISParameter.ShipType, shipType },
				{ AISParameter.Dimension, dimension },
				{ AISParameter.PositionFixingDevice, positionFixingDevice },
				{ AISParameter.UTCEtaMonth, etaMonth },
				{ AISParameter.UTCEtaDay, etaDay },
				{ AISParameter.UTCEtaHour, etaHour },
				{ AISParameter.UTCEtaMinute, etaMinute },
				{ AISParameter.Draught, draught },
				{ AISParameter.Destination, destination },
				{ AISParameter.DataTerminal, dataTerminal }
			};
		}

		/// <summary>
		/// Returns an empty dictionary, not null, so a type 6 report carries only its header
		/// values.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage6(string payload)
        {
            var seqNumber = AISParserUtility.ToUInt(payload, 0, 2);
            var MMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
            var retransmitFlag = AISParserUtility.ToEnum<RetransmitFlag>(payload, 32, 1);
            var spare = AISParserUtility.ToUInt(payload, 34, 10);
            var applicationID = AISParserUtility.ToUInt(payload, 44, 6);
            var binaryData = AISParserUtility.ToString(payload, 50);

            return new Dictionary<AISParameter, object>();
        }

        /// <summary>
        /// Returns an empty dictionary, so types 7 and 13 give reports with header values only.
        /// </summary>
        private static Dictionary<AISParameter, object> ProduceMessage7(string payload)
        {
            var MMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
            var spare = AISParserUtility.ToUInt(payload, 32, 2);

            return new Dictionary<AISParameter, object>();
        }

        /// <summary>
        /// Returns an empty dictionary, so a type 8 report carries only its header values.
        /// </summary>
        private static Dictionary<AISParameter, object> ProduceMessage8(string payload)
        {
            var spare = AISParserUtility.ToUInt(payload, 2, 10);
            var applicationID = AISParserUtility.ToUInt(payload, 12, 6);
            var binaryData = AISParserUtility.ToString(payload, 18);

            return new Dictionary<AISParameter, object>();
        }

		/// <summary>
		/// Position report with altitude in place of status and rate of turn; offsets 12 to 89
		/// match type 1, while the tail uses different offsets: data terminal at 104, assigned mode
		/// at 108, RAIM at 109 and a 20-wide radio status at 110.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage9(string payload)
		{
			var altitude = AISParserUtility.ToUInt(payload, 0, 12);
			var speedOverGround = AISParserUtility.ToSpeedOverGround(payload, 12, 10);
			var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 22, 1);
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 23, 28);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 51, 27);
			var courseOverGround = AISParserUtility.ToCourseOverGround(payload, 78, 12);
			var timestamp = AISParserUtility.ToUInt(payload, 90, 6);
			var dataTerminal = AISParserUtility.ToEnum<DataTerminal>(payload, 104, 1);
			var assignedMode = AISParserUtility.ToEnum<AssignedModeFlag>(payload, 108, 1);
			var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 109, 1);
			var radioStatus = AISParserUtility.ToUInt(payload, 110, 20);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Altitude, altitude },
				{ AISParameter.SpeedOverGround, speedOverGround },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.CourseOverGround, courseOverGround },
				{ AISParameter.Timestamp, timestamp },
				{ AISParameter.DataTerminal, dataTerminal },
				{ AISParameter.AssignedModeFlag, assignedMode },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.RadioStatus, radioStatus }
			};
		}

		/// <summary>
		/// Yields a single entry, DestinationMMSI1, read from offset 2 with width 30.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage10(string payload)
		{
			var destinationMMSI1 = AISParserUtility.ToUInt(payload, 2, 30);

			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.DestinationMMSI1, destinationMMSI1 },
			};
		}

		/// <summary>
		/// Type 11 uses the type 4 layout, so it gives the same UTC, position and tail keys.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage11(string payload)
		{
			return ProduceMessage4(payload);
		}

		/// <summary>
		/// Addressed text message: sequence number, destination, retransmit flag, then text from
		/// offset 34, read with no fixed width.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage12(string payload)
		{
			var sequenceNumber = AISParserUtility.ToUInt(payload, 0, 2);
			var destinationMMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
			var retransmitFlag = AISParserUtility.ToEnum<RetransmitFlag>(payload, 32, 1);
			var text = AISParserUtility.ToString(payload, 34);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.SequenceNumber, sequenceNumber },
				{ AISParameter.DestinationMMSI1, destinationMMSI1 },
				{ AISParameter.RetransmitFlag, retransmitFlag },
				{ AISParameter.Text, text }
			};
		}

		/// <summary>
		/// Type 13 forwards to the type 7 producer and so also returns an empty dictionary.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage13(string payload)
		{
			return ProduceMessage7(payload);
		}

		/// <summary>
		/// Text field starts at offset 2 and is read without a width, so the whole rest of the data
		/// part feeds it.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage14(string payload)
		{
			var text = AISParserUtility.ToString(payload, 2);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Text, text }
			};
		}

		/// <summary>
		/// Reads one interrogation: the MMSI at 2, the requested message type at 32 and its slot
		/// offset at 38, ending at 49.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage15(string payload)
		{
			var MMSI = AISParserUtility.ToUInt(payload, 2, 30);
			var type1 = AISParserUtility.ToUInt(payload, 32, 6);
			var slotOffset1 = AISParserUtility.ToUInt(payload, 38, 12);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.InterrogatedMMSI, MMSI },
				{ AISParameter.MessageType1, type1 },
				{ AISParameter.SlotOffset1, slotOffset1 }
			};
		}

		/// <summary>
		/// Reads one destination with its offset and increment; offsets end at 53.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage16(string payload)
		{
			var destinationMMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
			var offset1 = AISParserUtility.ToUInt(payload, 32, 12);
			var increment1 = AISParserUtility.ToUInt(payload, 44, 10);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.DestinationMMSI1, destinationMMSI1 },
				{ AISParameter.Offset1, offset1 },
				{ AISParameter.Increment1, increment1 }
			};
		}

		/// <summary>
		/// Uses the narrower coordinate widths 18 and 17 (types 22, 23 and 27 do the same) instead
		/// of 28 and 27; the rest from offset 42 is stored under the Text key.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage17(string payload)
		{
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 2, 18);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 20, 17);
			var data = AISParserUtility.ToString(payload, 42);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.Text, data }
			};
		}

		/// <summary>
		/// Position report whose data starts with speed at offset 8, so its position and course sit
		/// 4 positions earlier than in type 1 (longitude at 19 rather than 23), and true heading
		/// and timestamp follow at 86 and 95.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage18(string payload)
		{
			var speedOverGround = AISParserUtility.ToSpeedOverGround(payload, 8, 10);
			var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 18, 1);
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 19, 28);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 47, 27);
			var courseOverGround = AISParserUtility.ToCourseOverGround(payload, 74, 12);
			var trueHeading = AISParserUtility.ToUInt(payload, 86, 9);
			var timestamp = AISParserUtility.ToUInt(payload, 95, 6);
			// Each of the five flags from 103 to 107 is one position wide and decoded to its own
			// enum type.
			var csUnit = AISParserUtility.ToEnum<CSUnit>(payload, 103, 1);
			var displayFlag = AISParserUtility.ToEnum<DisplayFlag>(payload, 104, 1);
			var dscFlag = AISParserUtility.ToEnum<DSCFlag>(payload, 105, 1);
			var bandFlag = AISParserUtility.ToEnum<BandFlag>(payload, 106, 1);
			var message22Flag = AISParserUtility.ToEnum<Message22Flag>(payload, 107, 1);
			var assignedMode = AISParserUtility.ToEnum<AssignedModeFlag>(payload, 108, 1);
			var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 109, 1);
			var radioStatus = AISParserUtility.ToUInt(payload, 110, 20);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.SpeedOverGround, speedOverGround },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.CourseOverGround, courseOverGround },
				{ AISParameter.TrueHeading, trueHeading },
				{ AISParameter.Timestamp, timestamp },
				{ AISParameter.CSUnit, csUnit },
				{ AISParameter.DisplayFlag, displayFlag },
				{ AISParameter.DSCFlag, dscFlag },
				{ AISParameter.BandFlag, bandFlag },
				{ AISParameter.Message22Flag, message22Flag },
				{ AISParameter.AssignedModeFlag, assignedMode },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.RadioStatus, radioStatus }
			};
		}

		/// <summary>
		/// Extended position report: the same offsets as type 18 up to the timestamp at 95, then
		/// name, ship type, dimension, fix device and three one-position flags ending at 269.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage19(string payload)
		{
			var speedOverGround = AISParserUtility.ToSpeedOverGround(payload, 8, 10);
			var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 18, 1);
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 19, 28);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 47, 27);
			var courseOverGround = AISParserUtility.ToCourseOverGround(payload, 74, 12);
			var trueHeading = AISParserUtility.ToUInt(payload, 86, 9);
			var timestamp = AISParserUtility.ToUInt(payload, 95, 6);
			var name = AISParserUtility.ToString(payload, 105, 120);
			var shipType = AISParserUtility.ToEnum<ShipType>(payload, 225, 8);
			// Dimension is boxed as uint here, unlike the int in types 5 and 21.
			var dimension = AISParserUtility.ToUInt(payload, 233, 30);
			var positionFixingDevice = AISParserUtility.ToEnum<PositionFixingDevice>(payload, 263, 4);
			var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 267, 1);
			var dataTerminal = AISParserUtility.ToEnum<DataTerminal>(payload, 268, 1);
			var assignedMode = AISParserUtility.ToEnum<AssignedModeFlag>(payload, 269, 1);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.SpeedOverGround, speedOverGround },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.CourseOverGround, courseOverGround },
				{ AISParameter.TrueHeading, trueHeading },
				{ AISParameter.Timestamp, timestamp },
				{ AISParameter.VesselName, name },
				{ AISParameter.ShipType, shipType },
				{ AISParameter.Dimension, dimension },
				{ AISParameter.PositionFixingDevice, positionFixingDevice },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.DataTerminal, dataTerminal },
				{ AISParameter.AssignedModeFlag, assignedMode }
			};
		}

		/// <summary>
		/// Reads one reservation: offset (12 wide), slot count (4), timeout (3) and increment (11),
		/// covering positions 2 to 31.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage20(string payload)
		{
			var offset1 = AISParserUtility.ToUInt(payload, 2, 12);
			var reservedSlots1 = AISParserUtility.ToUInt(payload, 14, 4);
			var timeout1 = AISParserUtility.ToUInt(payload, 18, 3);
			var increment1 = AISParserUtility.ToUInt(payload, 21, 11);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Offset1, offset1 },
				{ AISParameter.ReservedSlots1, reservedSlots1 },
				{ AISParameter.Timeout1, timeout1 },
				{ AISParameter.Increment1, increment1 }
			};
		}

		/// <summary>
		/// Aid-to-navigation report; the name comes from two parts, the fixed 120-wide field at 5
		/// and an open-ended extension from 234.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage21(string payload)
		{
			var typeOfAtoN = AISParserUtility.ToEnum<TypeOfAtoN>(payload, 0, 5);
			var name = AISParserUtility.ToString(payload, 5, 120);
			var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 125, 1);
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 126, 28);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 154, 27);
			var dimension = AISParserUtility.ToInt(payload, 181, 30);
			var positionFixingDevice = AISParserUtility.ToEnum<PositionFixingDevice>(payload, 211, 4);
			// Timestamp is boxed as int here but as uint in types 1, 9, 18 and 19, so readers of
			// the Timestamp key must allow for both.
			var timestamp = AISParserUtility.ToInt(payload, 215, 6);
			var offPostionIndicator = AISParserUtility.ToEnum<OffPositionIndicator>(payload, 221, 1);
			var atonStatus = AISParserUtility.ToInt(payload, 222, 8);
			var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 230, 1);
			var virtualAtoN = AISParserUtility.ToEnum<VirtualAtoNFlag>(payload, 231, 1);
			var assignedMode = AISParserUtility.ToEnum<AssignedModeFlag>(payload, 232, 1);
			// The extension is joined to the name under one key, so a report holds the full name
			// and no separate extension entry.
			var nameExtension = AISParserUtility.ToString(payload, 234);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.TypeOfAtoN, typeOfAtoN },
				{ AISParameter.NameOfAtoN, name + nameExtension },
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.Dimension, dimension },
				{ AISParameter.PositionFixingDevice, positionFixingDevice },
				{ AISParameter.Timestamp, timestamp },
				{ AISParameter.OffPositionIndicator, offPostionIndicator },
				{ AISParameter.AtoNStatus, atonStatus },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.VirtualAtoNFlag, virtualAtoN },
				{ AISParameter.AssignedModeFlag, assignedMode }
			};
		}

		/// <summary>
		/// Channel management layout whose middle part, positions 31 to 100, is read either as a
		/// geographic area or as two destination MMSIs, picked by the Addressed flag at 101.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage22(string payload)
		{
			var channelA = AISParserUtility.ToUInt(payload, 2, 12);
			var channelB = AISParserUtility.ToUInt(payload, 14, 12);
			var transmitMode = AISParserUtility.ToUInt(payload, 26, 4);
			var power = AISParserUtility.ToEnum<Power>(payload, 30, 1);

			// The flag and the fields after it are read first because their value decides how the
			// middle part is read.
			var addressed = AISParserUtility.ToEnum<Addressed>(payload, 101, 1);
			var channelABand = AISParserUtility.ToEnum<ChannelABand>(payload, 102, 1);
			var channelBBand = AISParserUtility.ToEnum<ChannelBBand>(payload, 103, 1);
			var zoneSize = AISParserUtility.ToUInt(payload, 104, 3);

			var data = new Dictionary<AISParameter, object>();

			// Broadcast: four coordinates at 31, 49, 66 and 84 with widths 18, 17, 18, 17, so the
			// last one ends at 100 just before the flag.
			if (addressed == Addressed.Broadcast)
			{
				var ne1 = AISParserUtility.ToGeographicCoordinate(payload, 31, 18);
				var ne2 = AISParserUtility.ToGeographicCoordinate(payload, 49, 17);
				var sw1 = AISParserUtility.ToGeographicCoordinate(payload, 66, 18);
				var sw2 = AISParserUtility.ToGeographicCoordinate(payload, 84, 17);
				data.Add(AISParameter.NELongitude, ne1);
				data.Add(AISParameter.NELatitude, ne2);
				data.Add(AISParameter.SWLongitude, sw1);
				data.Add(AISParameter.SWLatitude, sw2);
			}
			else
			{
				// Addressed: MMSIs at 31 and 66, each 30 wide; positions 61 to 65 lie between them
				// and are not read.
				var destinationMMSI1 = AISParserUtility.ToUInt(payload, 31, 30);
				var destinationMMSI2 = AISParserUtility.ToUInt(payload, 66, 30);
				data.Add(AISParameter.DestinationMMSI1, destinationMMSI1);
				data.Add(AISParameter.DestinationMMSI2, destinationMMSI2);
			}

			// These keys are added in both branches; the branches use disjoint keys, so no Add
			// here can collide with one above.
			data.Add(AISParameter.ChannelA, channelA);
			data.Add(AISParameter.ChannelB, channelB);
			data.Add(AISParameter.TransmitMode, transmitMode);
			data.Add(AISParameter.Power, power);
			data.Add(AISParameter.Addressed, addressed);
			data.Add(AISParameter.ChannelABand, channelABand);
			data.Add(AISParameter.ChannelBBand, channelBBand);
			data.Add(AISParameter.ZoneSize, zoneSize);

			return data;
		}

		/// <summary>
		/// Group assignment: area corners at 2, 20, 37 and 55, then station and ship type;
		/// positions 84 to 105 are not read before transmit mode at 106.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage23(string payload)
		{
			var ne1 = AISParserUtility.ToGeographicCoordinate(payload, 2, 18);
			var ne2 = AISParserUtility.ToGeographicCoordinate(payload, 20, 17);
			var sw1 = AISParserUtility.ToGeographicCoordinate(payload, 37, 18);
			var sw2 = AISParserUtility.ToGeographicCoordinate(payload, 55, 17);
			var stationType = AISParserUtility.ToEnum<StationType>(payload, 72, 4);
			var shipType = AISParserUtility.ToEnum<ShipType>(payload, 76, 8);
			var transmitMode = AISParserUtility.ToEnum<TransmitMode>(payload, 106, 2);
			var reportInterval = AISParserUtility.ToEnum<ReportInterval>(payload, 108, 4);
			// The QuiteTime value is a 4-wide uint at 112, the last field read.
			var quiteTime = AISParserUtility.ToUInt(payload, 112, 4);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.NELongitude, ne1 },
				{ AISParameter.NELatitude, ne2 },
				{ AISParameter.SWLongitude, sw1 },
				{ AISParameter.SWLatitude, sw2 },
				{ AISParameter.StationType, stationType },
				{ AISParameter.ShipType, shipType },
				{ AISParameter.TransmitMode, transmitMode },
				{ AISParameter.ReportInterval, reportInterval },
				{ AISParameter.QuiteTime, quiteTime }
			};
		}

		/// <summary>
		/// Static data report in two parts chosen by the 2-wide part number at offset 0: 0 yields
		/// only the vessel name, any other value yields the part B fields.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage24(string payload, string mmsi)
		{
			var partB = AISParserUtility.ToUInt(payload, 0, 2);
			var data = new Dictionary<AISParameter, object>();
			if (partB == 0)
			{
				var name = AISParserUtility.ToString(payload, 2, 120);
				data.Add(AISParameter.VesselName, name);
			}
			else
			{
				// Reads the decimal MMSI text; for example MMSI 981234567 gives "98" and makes
				// positions 94 to 123 a mothership MMSI, while 211234567 makes them a dimension.
				var isMothershipMMSI = mmsi[0] == '9' && mmsi[1] == '8';
				var shipType = AISParserUtility.ToEnum<ShipType>(payload, 2, 8);
				// The vendor ID is an 18-wide text field; the unit model code and serial number
				// that follow are numeric.
				var vendorID = AISParserUtility.ToString(payload, 10, 18);
				var unitModelCode = AISParserUtility.ToUInt(payload, 28, 4);
				var serialNumber = AISParserUtility.ToUInt(payload, 32, 20);
				var callSign = AISParserUtility.ToString(payload, 52, 42);
				if (isMothershipMMSI)
				{
					// Only one of MothershipMMSI and Dimension is present in a part B dictionary,
					// so consumers must check which key exists.
					var mothershipMMSI = AISParserUtility.ToUInt(payload, 94, 30);  // The MMSI number of the associated mothership when Part B Message is received and the 9X MMSI indicates that the attached vessel is an auxiliary craft. 
					data.Add(AISParameter.MothershipMMSI, mothershipMMSI);
				}
				else
				{
					var dimension = AISParserUtility.ToUInt(payload, 94, 30);  // See Message #5. 
					data.Add(AISParameter.Dimension, dimension);
				}
				data.Add(AISParameter.ShipType, shipType);
				data.Add(AISParameter.VendorID, vendorID);
				data.Add(AISParameter.UnitModelCode, unitModelCode);
				data.Add(AISParameter.SerialNumber, serialNumber);
				data.Add(AISParameter.CallSign, callSign);
			}
			// PartNumber is added for both parts, so a consumer can tell which keys to expect
			// before reading them.
			data.Add(AISParameter.PartNumber, partB);
			return data;
		}

		/// <summary>
		/// Reads the Addressed flag, a 1-wide structured flag stored as BinaryDataFlag, a
		/// destination, a 16-wide application ID at 32 and the open-ended rest from 48 as Data.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage25(string payload)
		{
			var addressed = AISParserUtility.ToEnum<Addressed>(payload, 0, 1);
			var structured = AISParserUtility.ToUInt(payload, 1, 1);
			var destinationMMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
			var applicationID = AISParserUtility.ToUInt(payload, 32, 16);
			var data = AISParserUtility.ToString(payload, 48);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Addressed, addressed },
				{ AISParameter.BinaryDataFlag, structured },
				{ AISParameter.DestinationMMSI1, destinationMMSI1 },
				{ AISParameter.ApplicationID, applicationID },
				{ AISParameter.Data, data }
			};
		}

		/// <summary>
		/// Identical in offsets and keys to the type 25 producer, so both types give dictionaries
		/// of the same shape.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage26(string payload)
		{
			var addressed = AISParserUtility.ToEnum<Addressed>(payload, 0, 1);
			var structured = AISParserUtility.ToUInt(payload, 1, 1);
			var destinationMMSI1 = AISParserUtility.ToUInt(payload, 2, 30);
			var applicationID = AISParserUtility.ToUInt(payload, 32, 16);
			var data = AISParserUtility.ToString(payload, 48);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.Addressed, addressed },
				{ AISParameter.BinaryDataFlag, structured },
				{ AISParameter.DestinationMMSI1, destinationMMSI1 },
				{ AISParameter.ApplicationID, applicationID },
				{ AISParameter.Data, data }
			};
		}

		/// <summary>
		/// Compact position report with narrower fields: coordinates 18 and 17 wide, speed 6 wide
		/// and course 9 wide, passed to the same converters that type 1 calls with widths 10 and
		/// 12; the last field read is at 56.
		/// </summary>
		private static Dictionary<AISParameter, object> ProduceMessage27(string payload)
		{
			var positionAccuracy = AISParserUtility.ToEnum<PositionAccuracy>(payload, 0, 1);
			var raimFlag = AISParserUtility.ToEnum<RAIMFlag>(payload, 1, 1);
			var status = AISParserUtility.ToEnum<NavigationalStatus>(payload, 2, 4);
			var longitude = AISParserUtility.ToGeographicCoordinate(payload, 6, 18);
			var latitude = AISParserUtility.ToGeographicCoordinate(payload, 24, 17);
			var speedOverGround = AISParserUtility.ToSpeedOverGround(payload, 41, 6);
			var courseOverGround = AISParserUtility.ToCourseOverGround(payload, 47, 9);
			var positionStatus = AISParserUtility.ToEnum<GNSSPositionStatus>(payload, 56, 1);
			return new Dictionary<AISParameter, object>
			{
				{ AISParameter.PositionAccuracy, positionAccuracy },
				{ AISParameter.RAIMFlag, raimFlag },
				{ AISParameter.NavigationalStatus, status },
				{ AISParameter.Longitude, longitude },
				{ AISParameter.Latitude, latitude },
				{ AISParameter.SpeedOverGround, speedOverGround },
				{ AISParameter.CourseOverGround, courseOverGround },
				{ AISParameter.GNSSPositionStatus, positionStatus }
			};
		}
		#endregion
	}
}
