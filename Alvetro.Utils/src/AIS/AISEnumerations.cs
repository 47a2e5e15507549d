/*
 * Enumerations for AIS messages: AISParameter names the fields a message can carry, and the
 * smaller enums list the possible states of single fields such as the band, display and DSC flags
 * or the AIS version.
 */
namespace Alvetro.Utils.AIS
{
	/// <summary>
	/// No member sets an explicit value, so each number is its position counting from zero;
	/// inserting or reordering members shifts every later number, e.g. Latitude is 5.
	/// </summary>
	public enum AISParameter {
		NavigationalStatus,
		RateOfTurn,
		SpeedOverGround,
		PositionAccuracy,
		Longitude,
		Latitude,
		CourseOverGround,
		TrueHeading,
		Timestamp,
		SpecialManeuvreIndicator,
		RAIMFlag,
		CommunicationStatus,
		SyncState,
		SlotTimeout,
		SubMessage,
		TypeOfAtoN,
		NameOfAtoN,
		Dimension,
		OffPositionIndicator,
		AtoNStatus,
		VirtualAtoNFlag,
		AssignedModeFlag,
		PositionFixingDevice,
		UTCYear,
		UTCMonth,
		UTCDay,
		UTCHour,
		UTCMinute,
		UTCSecond,
		AISVersion,
		IMONumber,
		CallSign,
		VesselName,
		ShipType,
		UTCEtaMonth,
		UTCEtaDay,
		UTCEtaHour,
		UTCEtaMinute,
		Draught,
		Destination,
		DataTerminal,
		Altitude,
		RadioStatus,
		DestinationMMSI1,
		DestinationMMSI2,
		SequenceNumber,
		RetransmitFlag,
		Text,
		InterrogatedMMSI,
		MessageType1,
		MessageType2,
		MessageType3,
		SlotOffset1,
		SlotOffset2,
		SlotOffset3,
		Offset1,
		Offset2,
		Offset3,
		Offset4,
		Increment1,
		Increment2,
		Increment3,
		Increment4,
		CSUnit,
		DisplayFlag,
		DSCFlag,
		BandFlag,
		Message22Flag,
		Timeout1,
		Timeout2,
		Timeout3,
		Timeout4,
		ReservedSlots1,
		ReservedSlots2,
		ReservedSlots3,
		ReservedSlots4,
		ChannelA,
		ChannelB,
		TransmitMode,
		Power,
		NELongitude,
		NELatitude,
		SWLongitude,
		SWLatitude,
		Addressed,
		ChannelABand,
		ChannelBBand,
		ZoneSize,      
		StationType,
		ReportInterval,
		QuiteTime,
		PartNumber,    
		VendorID,      
		UnitModelCode, 
		SerialNumber,  
		MothershipMMSI,
		BinaryDataFlag,
		ApplicationID, 
		Data,
	    GNSSPositionStatus
	}

	/// <summary>
	/// Broadcast is 0 and Addressed is 1, so casting a one-bit value maps 0 to Broadcast.
	/// </summary>
	public enum Addressed {
		Broadcast,
		Addressed
	}

	public enum BandFlag {
		CannotUseAnyPartOfMarineChannel,
		CanUseAnyPartOfMarineChannel
	}

	public enum CSUnit {
		ClassBSOTDMAUnit,
		ClassBCSUnit
	}

	public enum DisplayFlag {
		NoVisualDisplay,
		HasDisplay
	}

	public enum DSCFlag {
		NoDSCCapability,
		DSCCapability
	}

	public enum ChannelABand {
		Default,
		Hz12_5
	}

	public enum ChannelBBand {
		Default,
		Hz12_5
	}

	public enum AssignedModeFlag {
		AutonomousAndContinuous,
		Assigned
	}

	/// <summary>
	/// Ready is declared first here, so value 0 means ready and 1 means not ready.
	/// </summary>
	public enum DataTerminal {
		DataTerminalReady,
		DataTerminalNotReady
	}

	/// <summary>
	/// The four members cover values 0 to 3, with ITU1371 as 0.
	/// </summary>
	public enum AISVersion {
		ITU1371,
		FutureEdition1,
		FutureEdition2,
		FutureEdition3
	}
}
