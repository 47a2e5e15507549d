/*
 * Gives each packet identifier a fixed integer from 0 to 17, so any code comparing or sending the
 * number depends on these exact values.
 */
namespace IDL.ALVETRO.NaviScanOutput {

public enum PacketId_t {
  Instrument = 0,
  ProjectInfo_Request = 1,
  ProjectInfo_Reply = 2,
  ProjectGeodesy = 3,
  Broadcast_Request = 4,
  Braodcast_Reply = 5,
  Broadcast_Request2 = 6,
  Broadcast_Reply2 = 7,
  ProfileSVP_Load = 8,
  ProfileSVP_Remove = 9,
  ProfileCTD_Load = 10,
  ProfileCTD_Remove = 11,
  ProfileTide_Load = 12,
  ProfileTide_Remove = 13,
  SBDLogging_Start = 14,
  SBDLogging_Stop = 15,
  ExternClientConn = 16,
  MakeVideoOverlay = 17
}

}
