/*
 * Holds a decoded AIS message in public, writable fields, with its extra decoded values kept in a
 * dictionary keyed by the nested MessageParameter enum. Unlike AISReport, the header numbers are
 * int and the class has no lookup or formatting methods.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AIS {
    public class AISReportOld {
        /// <summary>
        /// Members take implicit values from 0 upward in declaration order, so inserting or
        /// reordering members changes the number behind every later member, and any stored integer
        /// form would shift.
        /// </summary>
        public enum MessageParameter {
            NavigationStatus,
            RateOfTurn,
            SpeedOverGround,
            PositionAccuracy,
            Longitude,
            Latitude,
            CourseOverGround,
            TrueHeading,
            UTCYear,
            UTCMonth,
            UTCDay,
            UTCHour,
            UTCMinute,
            UTCSecond,
            RegionalApplicationReserved,
            RAIMFlag,
            CommunicationState,
            AISVerson,
            IMONumber,
            CallSign,
            Name,
            ShipType,
            DimensionA,
            DimensionB,
            DimensionC,
            DimensionD,
            Length,
            Breadth,
            FullDimension,
            FixDevice,
            ETAMonth,
            ETADay,
            ETAHour,
            ETAMinute,
            ETA,
            MaxDraught,
            Destination,
            DTE,
            Spare,
            Spare2,
            RadioStatus,
            ReservedOne,
            ReservedTwo,
            ReservedForFuture,
            TimeStamp,
            AssignedMode,
            RAIMStatus,
            Altitude,
            ControlLongRangeBroadcast,
            CommunicationStateSelect,
            TypeOfAtoN,
            NameOfAtoN,
            ReferencePoint,
            DeviceFix,
            OffPositionIndicator,
            AtoNStatus,
            VirtualAtoNFlag,
            TypeOfEPFD,
            AssignedModeFlag,
            Part,
            VendorID,
            SequenceNumber,
            DestinationMMSI,
            RetransmitFlag,
            SafetyText,
            MessageID,
            SlotOffset1,
            MessageID2,
            SlotOffset2,
            MessageID3,
            Spare3,
            DestinationMMSI2,
            SlotOffset3,
            Spare4,
            Data,
            TypeOfShipAndCargo,
            MMSIAcknowledgement,
    }

        /// <summary>
        /// These are public fields, so any code can change the header after construction.
        /// </summary>
        public int MessageID;
        public int RepeatIndicator;
        public int MMSI;
        /// <summary>
        /// The constructor does not set this, so it stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime TimeOfReportReceived;
        /// <summary>
        /// The constructor replaces this empty dictionary with the caller's instance. After
        /// construction the field holds that instance, or null if null was passed.
        /// </summary>
        public Dictionary<MessageParameter, object> MessageParameters = new Dictionary<MessageParameter, object>();

        public AISReportOld(int messageID, int repeatIndicator, int mmsi, Dictionary<MessageParameter, object> messageParameters) {
            this.MessageID = messageID;
            this.RepeatIndicator = repeatIndicator;
            this.MMSI = mmsi;
            this.MessageParameters = messageParameters;
        }
    }
}
