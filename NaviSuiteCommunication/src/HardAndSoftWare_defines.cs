using System;
using System.Runtime.InteropServices;

using static Alvetro.Utils.Extensions;

namespace NaviSuiteCommunication
{
    #region Onshore - RM
    /// <summary>
    /// Command codes for messages between vessel, supervising and onshore applications. Each value
    /// is the code both ends must agree on, so existing values must not be renumbered or reused.
    /// Value 0x13 is not assigned.
    /// </summary>
    public enum HK_CMD
    {
        CMD_NULL			            = 0x00, 
        CMD_KH_NEW_ORD_DATA             = 0x01, // Obsolete
        CMD_KH_UPDATE                   = 0x02, // Obsolete
        CMD_KH_ID_ADD_DATA              = 0x03, // Obsolete
        CMD_KH_RAW_DATA                 = 0x04, // Obsolete
        CMD_KH_EVENT                    = 0x05,
        CMD_KH_REINIT                   = 0x06, // Obsolete
        CMD_KH_REINIT_OBJECT            = 0x07,
        CMD_KH_REMOVE_OBJECT            = 0x08,
        CMD_KH_LOG_STATUS               = 0x09,
        CMD_KH_TAILBUOY_DATA            = 0x0A, // Obsolete
        CMD_KH_BIRD_DATA                = 0x0B, // Obsolete
        CMD_KH_ADVIS_MSG                = 0x0C, // Obsolete
        CMD_KH_REMOVE_MLB               = 0x0D, // Obsolete
        CMD_KH_LOAD_WAYPOINT            = 0x0E, // Obsolete
        CMD_KH_UPDATE_WAYPOINT          = 0x0F, // Obsolete
        CMD_KH_AIS_DATA                 = 0x10,
        CMD_KH_OBJECT_DETAILS           = 0x11, //Object Details.
        CMD_KH_GEODESY				    = 0x12, // Geodesy
        CMD_HK_NEW_LINE_DATA            = 0x14, // Bull Eye
        CMD_HK_SIDEBOAT_RUNLINE		    = 0x15, // Side Boat Runline
        CMD_HK_NEW_WAYPOINT_BEARING     = 0x16,
        CMD_HK_REMOVE_WAYPOINT_BEARING  = 0x17,
        CMD_HK_24					    = 0x18, 
        CMD_HK_START_RUNLINE            = 0x19, // Obsolete
        CMD_HK_STOP_RUNLINE             = 0x1A, // Obsolete
        CMD_HK_RUNLINE_PRIORITY         = 0x1B, // Obsolete
        CMD_HK_UPDATE_WAYPOINT_OBSOLETE = 0x1C, // Obsolete
        CMD_HK_NEW_RUNLINE_OBSOLETE     = 0x28, // Obsolete
        CMD_HK_LOAD_RUNLINE_OBSOLETE    = 0x29, // Obsolete
        CMD_HK_START_SEGMENT            = 0x2A,
        CMD_HK_STOP_SEGMENT             = 0x2B,
        CMD_HK_INVERT_RUNLINE_OBSOLETE  = 0x2C, // Obsolete
        CMD_HK_REMOVE_RUNLINE_OBSOLETE  = 0x2D, // Obsolete
        CMD_HK_LOAD_RUNLINE_EXTERNALLY  = 0x2E,
        CMD_HK_REMOVE_RUNLINE_EXTERNALLY= 0x2F,
        CMD_HK_UPDATE_RUNLINE           = 0x30,
        CMD_HK_DP_WAYPOINT_DATA         = 0x31, // Sends DP waypoint from OperationController to Helmsman.
        CMD_HK_START_SEGMENT_FROM_ONSHORE = 0x32,
        CMD_HK_STOP_SEGMENT_FROM_ONSHORE  = 0x33,
        CMD_HK_UPDATE_RUNLINE_FROM_ONSHORE = 0x34,
        CMD_HK_DP_WAYPOINT_DATA_FROM_ONSHORE = 0x35, // Sends DP waypoint from OnShorexxx to Helmsman.

        /// <summary>
        /// The 0x40 block holds requests exchanged between Helmsman instances.
        /// </summary>
        CMD_HH_MASTER_REQUEST			   = 0x40, // Master - Slave.
        CMD_HH_USER_BROADCAST              = 0x41, // Broadcast string to all slaves.
        CMD_HH_LOAD_RAWDATA_OBSOLETE       = 0x42, // Obsolete
        CMD_HH_REQUEST_SCREENDUMP          = 0x43, // Request a screendump from one or all users.
        CMD_HH_SCREEN_DUMPED               = 0x44, // Answer to the request CMD_HH_REQUEST_SCREENDUMP with reply containing file name.
        CMD_HH_REQUEST_REFRESH_OBJECT      = 0x45,

        /// <summary>
        /// The 0x80 block covers object load, update, remove and synchronize between Helmsman
        /// instances.
        /// </summary>
        CMD_HH_LOAD_OBJECT                 = 0x80,
        CMD_HH_UPDATE_OBJECT               = 0x81,
        CMD_HH_REMOVE_OBJECT               = 0x82,
        CMD_HH_SYNCHRONIZE_OBJECT          = 0x83, // Syncronize object. Responsibility of Master. Backup sends HH_LOAD_OBJECT with no priority.
        CMD_HH_LOAD_DISPLAYLINE_OBSOLETE   = 0x96, // Obsolete
        CMD_HH_LOAD_WAYPOINT_OBSOLETE      = 0x97, // Obsolete
        CMD_HH_LOAD_TARGET_OBSOLETE        = 0x98,
        CMD_HH_LOAD_DXF_OBSOLETE           = 0x99, // Obsolete
        CMD_HH_LOAD_DX90_OBSOLETE          = 0x9A, // Obsolete
        CMD_HH_LOAD_MODELDATA              = 0x9B, 

        CMD_HH_ALARM                       = 0xC9,

        /// <summary>
        /// When this code is used, the actual operation is given by an HK_SUB_CMD value.
        /// </summary>
        CMD_SUB                            = 0xFF, // Command contains a sub command.


        // 1000-1999: Command not sent to UDP sockets on reflective memory network
        CMD_KK_NEW_ID                      = 1000, // CommandID
        /// <summary>
        /// Codes from 1000 upward do not fit in one byte, so they can only travel where the command
        /// field is wider than a byte.
        /// </summary>
        CMD_KK_ALARM                       = 1001, // Send alarm messages from one program to another via the command link sockets.
        CMD_KK_DUSBL_CORRECTION            = 1002, // Send module id and correction RM -> Operation controller and vice versa.

        // 1024-1099 is reserved for onshore used commands.
        CMD_RM_UPDATE_ANCHOR               = 1024,
        /// <summary>
        /// CMD_RM codes 1044 to 1047 are not assigned; CMD_RM_MOVE_MLB stays inside the 1024 to
        /// 1099 range.
        /// </summary>
        CMD_RM_UPDATE_BARGE                = 1025,
        CMD_RM_ASSIGN                      = 1026,
        CMD_RM_DEASSIGN_OBSOLETE           = 1027, // Obsolete
        CMD_RM_PICKUP                      = 1028,
        CMD_RM_PICKEDUP                    = 1029,
        CMD_RM_DROP                        = 1030,
        CMD_RM_DROPPED                     = 1031, // report from ahv's that a anchor has been dropped.
        CMD_RM_RACK                        = 1032,
        CMD_RM_RACKED                      = 1033,
        CMD_RM_MOVED                       = 1034, // Onshore server report anchor have been moved.
        CMD_RM_UNUSED                      = 1035, // Return an anchor when no longer supposed to be assigned to a ahv.
        CMD_RM_PROPOSED                    = 1036,
        CMD_RM_REFRESH_TUG                 = 1037,
        CMD_RM_TUG_INFORMATION             = 1038,
        // Anchor handling commands the program sends from its anchor control (no file shows their
        // codes; 1039 to 1043 are this program's own choice inside the free RM block).
        HK_CMD_RM_MOVE_ANCHOR              = 1039, // New anchor position placed by the user.
        HK_CMD_RM_ANCHOR_RECALLED          = 1040,
        HK_CMD_RM_RESET_ANCHOR             = 1041, // Anchor back at its fairlead, awaiting deploy.
        HK_CMD_RM_UNDERWAY                 = 1042, // Anchor on its tug, going to the proposed position.
        HK_CMD_RM_ANCHOR_ONBOARD           = 1043,
        CMD_RM_MOVE_MLB                    = 1048,
		/// <summary>
		/// Outside the 1000 to 1999 and 1024 to 1099 blocks described above.
		/// </summary>
		CMD_ADCP_DATA = 2000, // External Ocean current data arriving

		/// <summary>
		/// The 3000 block is used by the supervisor, supervised master and coverage assist
		/// exchange.
		/// </summary>
		CMD_HK_STARTSTOP_SUPERVISOR                       = 3000, // Start/stop supervision
	    CMD_HK_SUPERVISOR_SEND_RUNLINE                    = 3001, 	// Send runline from SupervisedMaster to Master
																	// Send runline from Master to SupervisedMaster
	    CMD_HK_SUPERVISOR_VEHICLE_CONTROL_MESSAGE         = 3002, 	// Sending vehicle control message containing vehicle speed recommendations set by the Supervised slave to the Master
	    CMD_HK_SUPERVISOR_SEND_BOUNDARY                   = 3003, 	// Used in many scenarios. 
	                                                                // Sending boundary from Supervised Master to Master
	                                                                // Sending Boundary from Master to SupervisedMaster
	                                                                //Also used when requesting boundary for Coverage Assist.
	    CMD_HK_SUPERVISOR_SEND_STATICOBJECT_FILE_TOMASTER = 3004, // Sends a static object file from the SupervisedMaster to the Master or vice versa.
	    CMD_HK_SUPERVISOR_START_COVERAGE_ASSIST           = 3005, // Start CA mode on the Slave
	    CMD_HK_SUPERVISOR_STOP_COVERAGE_ASSIST            = 3006, // Stop CA mode on the Slave
	    CMD_HK_SUPERVISOR_COVERAGE_ASSIST_REQUEST_SETTINGS    = 3007,// Settings fields edited on the Slave setting dialog. 
																		// Boundary received. 
																		//Channel Width or Run-in adjusted on SLave
																		// Slave sending the message to make sure that the other client has the correct settings.
	    CMD_HK_SUPERVISOR_COVERAGE_ASSIST_SEND_SETTINGS       = 3008, // Master asking the slave for its settings
	    CMD_HK_MASTER_COVERAGE_ASSIST_SEND_SETTINGS           = 3009, // Master sending the message requesting the slaves settings. Happens when user switches a Master into CoverageAssist mode
	    CMD_HK_SUPERVISOR_COVERAGE_ASSIST_RUNLINE             = 3010, // SubCommand. 
																		// Slave is pulled out to do adjust headings.
																		// Slave is done adjusting and is ready for the next Runline
	    CMD_HK_SUPERVISOR_BUILD_ONLINE_DTM                 = 3011, // Request the Supervised Master To Do BOTH, along the specified line  
	                                                               // 1. Run a MultibeamSurvey in order to survey and generate a DTM grid
                                                                   //     (Master has got upperleft, lowerright on the boundary file and will supply gridsize, pingFrequency, speed and depth)
	                                                               // 2. Send the DTM grid to the Master via AG3 using AG6 for control framework
	    CMD_HK_SUPERVISOR_ACKNOWLEDGE                         = 3012,
	    /// <summary>
	    /// 3015 to 3047 are not assigned; CMD_HK_MASTER_DELETEOBJECT sits apart at 3048.
	    /// </summary>
	    CMD_HK_SUPERVISOR_DELETEOBJECT                        = 3013,
	    CMD_HK_SENDFILE                                       = 3014,
	    CMD_HK_MASTER_DELETEOBJECT                            = 3048,

	    // Commands from Master in order to tell Slave to add an object to the NaviSuiteCommunicator object list meaning that the object gets saved 
	    CMD_HK_MASTER_ADDEDOBJECT                             = 4000
    };
    #endregion

    #region Geodesy
    /// <summary>
    /// Values are implicit and follow declaration order, so NO_DATUM_SHIFT is 0 and DS_NADCON is 4.
    /// Inserting or reordering members changes the stored numbers.
    /// </summary>
    public enum dateshift
    {
        NO_DATUM_SHIFT,
        NORMAL_BW,
        NORTH_SEA,
        BURSA_WOLF,
        DS_NADCON,
        // The two seven-parameter shifts the program takes over as Helmert shifts (codes after
        // the ones above, this program's own).
        molodenskyBadekas,
        locatCorrect
    };
    #endregion

    #region EMRI AutoPilot
    /// <summary>
    /// EMRI autopilot parameters for ground navigation at sea.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HK_EMRI_AUTOPILOT
    {
        /// <summary>
        /// EMRI autopilot arbitrary move.
        /// </summary>
        public int no;

        /// <summary>
        /// EMRI autopilot mode.
        /// Including NAVIPAC mode and rate turn, max. rudder.
        /// </summary>
        public int mode;

        /// <summary>
        /// EMRI autopilot internal state.
        /// </summary>
        public int state;

        /// <summary>
        /// Rate of turn.
        /// </summary>
        public double rot;

        /// <summary>
        /// Heading.
        /// </summary>
        public double wd;

        /// <summary>
        /// New bearing to next waypoint.
        /// Should be the bearing that the vessel have later on.
        /// </summary>
        public double nbrg;

        /// <summary>
        /// Centre of turning circle.
        /// </summary>
        public double centerE, centerN;

    };
    #endregion

    #region HK_LINE_TYPE
    /// <summary>
    /// Defines line types.
    /// Separate into reserved and non reserved bits.
    /// </summary>
    public enum HK_LINE_TYPE
    {
        /// <summary>
        /// Line ignore type.
        /// </summary>
        LT_IGNORE = 0x00000000,
        /// <summary>
        /// Single-bit flags that are combined by OR even though the enum has no [Flags] attribute.
        /// Bit 0x4 is not assigned.
        /// </summary>
        LT_REFERENCE = 0x00000001,
        LT_STAR = 0x00000002,
        LT_PARALLEL = 0x00000008,
        LT_CROSS = 0x00000010,
        LT_WAYPOINT = 0x00000020,
        LT_STRAIGHT = 0x00000040,
        LT_CIRCLEARC = 0x00000080,
        LT_WAVE = 0x00000100,
        LT_BARGE = 0x00000200,
        LT_ACTIVE = 0x00000400,
        LT_CLIPPED = 0x00000800,
        LT_AUTOPILOT = 0x00001000,

        /// <summary>
        /// Great circle and rhumb line are separate bits, so a value can carry either, both or
        /// neither.
        /// </summary>
        LT_GREATCIRCLE = 0x00002000,
        LT_RHUMBLINE = 0x00004000,

        /// <summary>
        /// Have been split due to length in LT_LINE999 files.
        /// </summary>
        LT_SPLIT = 0x00008000,

        /// <summary>
        /// LT_SPLIT + RESERVED BITS NOT IN USE.
        /// </summary>
        LT_MASK_SUBDIVIDED = 0x0000E100,

        /// <summary>
        /// Display factual runline from last survey.
        /// </summary>
        LT_AS_FACTUAL = 0x10000000

    };
    #endregion HK_LINE_TYPE

    #region HK_MLB_MODE
    /// <summary>
    /// Specify MLB mode and option.
    /// </summary>
    public enum HK_MLB_MODE
    {
        /// <summary>
        /// Bit flags. MLB_IGNORE (0) means no option is set, so it cannot be tested with an AND
        /// against a mask.
        /// </summary>
        MLB_IGNORE = 0x0,
        MLB_OFFSET = 0x1,
        MLB_DYNAMIC = 0x2,
        MLB_POSITION = 0x4
    }
    #endregion HK_MLB_MODE

    #region HK_NAVIPAC_MODE
    /// <summary>
    /// Enum constant that controls the setting of NaviPac
    /// </summary>
    public enum HK_NAVIPAC_MODE
    {
        /// <summary>
        /// All modes share base 0x1000, and the low bits select the variant. For example, 0x1001 is
        /// rig and 0x1002 is tug, both within rig move. FriendlyName supplies the display text.
        /// </summary>
        [FriendlyName("Normal")]        /// <summary> Normal heading setting </summary>        
        NPM_NORMAL = 0x1000,

        [FriendlyName("Rig")]           /// <summary> Rig relative heading setting </summary>        
        NPM_RIGMOVE_RIG = 0x1001,

        [FriendlyName("Tug")]           /// <summary> Tug relative heading setting </summary>        
        NPM_RIGMOVE_TUG = 0x1002,

        [FriendlyName("Cable Laying")]  /// <summary> Cable laying mode  ( setting heading relative to active runline ) </summary>        
        NPM_CABLELAYING = 0x1010,

        [FriendlyName("Side Boat")]     /// <summary> Side boat mode  ( heading and target speed relative to RM boat ) </summary>                
        NPM_SIDEBOAT = 0x1020,

        // The operating modes the program tells apart (no file shows their codes; these values
        // are this program's own, outside the 0x1000 heading settings).
        [FriendlyName("Undefined")]
        NL_UNDEFINED = 0,

        [FriendlyName("View")]          /// <summary> Planning: objects are viewed, not controlled </summary>
        View = 0x2000,

        [FriendlyName("Online")]
        NAVIPAC_MODE_ONLINE = 0x2001,

        [FriendlyName("Educational")]   /// <summary> Training mode; object 0 is the training vessel </summary>
        NAVIPAC_MODE_EDUCATIONAL = 0x2002,

        [FriendlyName("Rig Move Actual")]
        RIG_MOVE_ACTUAL_MODE = 0x2003,

        [FriendlyName("Rig Move Proposed")]
        RIG_MOVE_PROP_MODE = 0x2004,

        [FriendlyName("Simulation (Remote)")]
        Mode_Simulation_Remote = 0x2005,

        [FriendlyName("Survey (Remote)")]
        Mode_Survey_Remote = 0x2006
    }
    #endregion HK_NAVIPAC_MODE

    #region HK_POS_VALID
    /// <summary>
    /// Positioning information flow.
    /// </summary>
    public enum HK_POS_VALID
    {
        /// <summary> Less than one yard between both systems</summary>   
        PV_ALLOK = 1,

        /// <summary> Between one and two yards between systems </summary>   
        PV_WATCHOUT,

        /// <summary> More than two yards' difference between systems </summary>   
        PV_NOGOOD,

        /// <summary> No used anymore </summary>           
        PV_NOGOODERASE_OBSOLETE
    }
    #endregion HK_POS_VALID

    #region HK_SEGMENT_STATE
    /// <summary>
    /// Specifies an array of flags, that indicates a current status of a segment.
    /// </summary>
    public enum HK_SEGMENT_STATE
    {
        /// <summary>
        /// SS_NULL means no flag is set. The masks below group several flags so they can be tested
        /// at once.
        /// </summary>
        SS_NULL = 0x00,

        SS_PASSIVE = 0x01,

        SS_SELECTED = 0x02,          

        SS_LOGGING = 0x04,         

        SS_BEINGEDITED = 0x08,      

        /// <summary>
        /// 0x0e is SS_SELECTED, SS_LOGGING and SS_BEINGEDITED together. It does not include
        /// SS_PASSIVE.
        /// </summary>
        SS_MASK_ACTIVE = 0x0e,      

        SS_SURVEYEDPARTIAL = 0x10,    

        SS_SURVEYED = 0x20,           

        /// <summary>
        /// 0x30 is SS_SURVEYEDPARTIAL plus SS_SURVEYED. Any non-zero AND with this mask means at
        /// least partly surveyed.
        /// </summary>
        SS_MASK_SURVEY = 0x30,        

        SS_RESERVED40 = 0x40,         

        SS_RESERVED80 = 0x80

    }
    #endregion HK_SEGMENT_STATE

    #region HK_SUB_CMD
    /// <summary>
    /// Specifies type of CMD_SUB.
    /// </summary>
    public enum HK_SUB_CMD
    {
        /// <summary>
        /// Sub-command codes carried with CMD_SUB. KH values use 1 to 9, HK values use 20 to 27,
        /// and chase-system tracking uses 40 and 41.
        /// </summary>
        SUBCMD_NULL = 0,
        SUBCMD_KH_SCS_REQUEST_WP = 1,

        /// <summary> Sent from boat to onhsore. Paparmetrers: none </summary>
        SUBCMD_KH_SCS_STATUS = 2,

        /// <summary> Obsolete </summary> 
        SUBCMD_KH_RESERVED3 = 3,

        /// <summary> Reservered </summary>
        SUBCMD_KH_RESERVED4 = 4,

        /// <summary> Reservered </summary>
        SUBCMD_KH_RESERVED5 = 5,

        /// <summary> Reservered </summary>
        SUBCMD_KH_RESERVED6 = 6,

        /// <summary> Reservered </summary>
        SUBCMD_KH_RESERVED7 = 7,

        /// <summary> Reservered </summary>
        SUBCMD_KH_RESERVED8 = 8,

        /// <summary> Notify a RM to send arc message information </summary>
        SUBCMD_KH_REQUEST_ARC = 9,

        /// <summary> Reservered </summary>
        SUBCMD_HK_RESERVED20 = 20,

        /// <summary> Reservered </summary>
        SUBCMD_HK_RESERVED21 = 21,

        /// <summary> RM to ARC program </summary>
        SUBCMD_HK_ARC_ACK = 22,

        /// <summary> RM to ARC program - From boat to ON-shore </summary>
        SUBCMD_HK_START_ARC = 23,

        /// <summary> RM to ARC program  - From boat to ON-shore </summary>
        SUBCMD_HK_ARC_PREWARNING = 24,

        /// <summary> Reservered </summary>
        SUBCMD_HK_RESERVED25 = 25,

        /// <summary> Reservered </summary>
        SUBCMD_HK_RESERVED26 = 26,

        /// <summary>  Arc command has returned a value - From boat to ON-shore </summary>
        SUBCMD_HK_STOP_ARC = 27,

        /// <summary> Send waypoints to chase system </summary>
        SUBCMD_HK_SCS_START_TRACK = 40,

        /// <summary> Is send after a waypoint passage is detected </summary>
        SUBCMD_HK_SCS_NEXT_WP = 41
    }
    #endregion HK_SUB_CMD

    #region HK_WAYPOINT_STATE
    /// <summary>
    /// Specifies the RM state of a mooring line waypoint.
    /// </summary>
    [Flags]
    public enum HK_WAYPOINT_STATE
    {
        /// <summary>
        /// This is a [Flags] enum, so states combine. WPS_NULL (0) means none are set, and
        /// FriendlyName gives the display text.
        /// </summary>
        [FriendlyName("None")]
        WPS_NULL = 0x0000,

        /// <summary>
        ///  For LD chaser its power limiter;
        ///  Allowing or not to exceed WS2.
        /// </summary>
        [FriendlyName("Racked")]
        WPS_RACKED = 0x0001,

        [FriendlyName("Tracking")]
        WPS_TRACKING = 0x0002,

        WPS_RECOVERING_OBSOLETE = 0x0004,

        [FriendlyName("Laid")]
        WPS_LAID = 0x0008,

        [FriendlyName("Unused")]
        WPS_UNUSED = 0x0010,

        /// <summary>
        /// RESERVED
        /// </summary>
        WPS_RESERVED20 = 0x0020,

        /// <summary>
        /// RESERVED
        /// </summary>
        WPS_RESERVED40 = 0x0040,

        /// <summary>
        /// WPS_CENTER uses bit 0x100. Bits 0x80 and 0x200 to 0x8000 are not assigned.
        /// </summary>
        WPS_CENTER = 0x0100,

        /// <summary>
        /// Assigned and proposed sit above 16 bits (0x10000 and 0x20000), so storing them needs
        /// more than a 16-bit field.
        /// </summary>
        [FriendlyName("Assigned")]
        WPS_ASSIGNED = 0x10000,

        WPS_PROPOSED = 0x20000,

        // Anchor states with no WPS flag of their own (no file shows their codes; these values
        // are this program's own, one state each, above the WPS bits).
        ANCHOR_NOT_READY = 0x100001,
        ANCHOR_LOST = 0x100002,
        ANCHOR_RECALLED = 0x100003,
        ANCHOR_BOUY_LOST = 0x100004,
        ANCHOR_DEPRECIATED = 0x100005,
        ANCHOR_NEW = 0x100006,
        /// <summary> The anchor's new (proposed) position is the one presented. </summary>
        HK_WAYPOINT_PRESENT_NEW = 0x100007,
        HAS_STATE_RECOVERED = 0x100008,

        // States of a state-change request.
        hkWaypointState_unacknowledged = 0x200001,
        hkWaypointState_granted = 0x200002,

        // Vehicle (DCC) states, which share one line style.
        OUT_OF_BOTTOM = 0x400001,
        DRIVING = 0x400002,
        PARK = 0x400003,
        DRAGGING = 0x400004,
        FLUSH = 0x400005,
        DIVE_CHECK_DONE = 0x400006,
        MANUAL = 0x400007
    }
    #endregion

    #region eFileType
    /// <summary>
    /// Negative values are sentinels for files that cannot be saved or loaded, or whose type is
    /// undefined. Note that a negative value ANDed with FT_FILETYPEMASK gives 0xFFF (4095), not a
    /// real type.
    /// </summary>
    public enum eFileTypes
    {
        FT_UNSAVEABLE	            = -3,
        FT_UNLOADABLE	            = -2,
        FT_UNDEFINED	            = -1,
        FT_NULL			            = 0,
        FT_RLN			            = 1,
        FT_RLE			            = 2,
        FT_RLJ_OBSOLETE             = 3,
        FT_RL2			            = 4,
        FT_RLX			            = 5,
        FT_POI			            = 6,
        FT_ASC			            = 7,
        FT_XCA			            = 8,
        FT_HMP			            = 9,
        FT_SZ			            = 10,
        FT_Rx3			            = 11,
        FT_WPT			            = 12,
        FT_WP2			            = 13,
        FT_CIR			            = 14,
        FT_NLP			            = 15,
        FT_NPD			            = 16,
        FT_NLXY			            = 17,
        FT_TIMPAN		            = 18,
        FT_HYDAP		            = 19,
        FT_SHP			            = 20,
        FT_DIS			            = 21,
        FT_DXF			            = 22,
        FT_DWG			            = 23,
        FT_PGN			            = 24,
        FT_000			            = 25,
        FT_DIG			            = 26,
        FT_dx4			            = 27,
        FT_dx5			            = 28,
        FT_dx6			            = 29,
        FT_DTM			            = 30,
        FT_SEM			            = 31,
        FT_DB			            = 32,
        FT_TIF			            = 33,
        FT_SBD53		            = 34,
        FT_SBD60		            = 35,
        FT_EM1000		            = 36,
        FT_EM3000		            = 37,
        FT_NED			            = 38,
        FT_RAW			            = 39,
        FT_XSE			            = 40,
        FT_ASCII		            = 41,
        FT_TXT			            = 42,
        FT_DEF			            = 43,
        FT_ALL			            = 44,
        FT_XML			            = 45,
        FT_TPL			            = 46,
        FT_XY			            = 47,
        FT_XYZ			            = 48,
        /// <summary>
        /// Equals the number of codes from FT_NULL (0) through FT_XYZ (48). Adding a type in that
        /// range means updating this count.
        /// </summary>
        FT_NOOFFILETYPES            = 49,
        /// <summary>
        /// Codes from 100 upward are spaced in blocks, with gaps left between groups.
        /// </summary>
        FT_DYNAMIC		            = 100,
        FT_DYNAMICOBSOLETED         = 101,
        FT_OBSOLETE_DISPLAYLINE     = 102,
        FT_OBSOLETE_AUTOCAD         = 103,
        FT_OBSOLETE_LAYER           = 104,
        FT_OBSOLETE_EVENT           = 105,
        FT_OBSOLETE_MANUALEVENT     = 106,
        FT_OBSOLETE_AUTOMATICEVENT  = 107,
        FT_OBSOLETE_MAP             = 108,
        FT_OBSOLETE_XYCM            = 109,
        FT_OBSOLETE_CM932           = 110,
        FT_OBSOLETE_CM933_CMAP      = 111,
        FT_OBSOLETE_CM933_S52       = 112,
        FT_OBSOLETE_MODEL           = 113,
        FT_OBSOLETE_MODELDATA       = 114,
        FT_OBSOLETE_ACTIVEMODEL     = 115,
        FT_OBSOLETE_UNION           = 116,
        FT_OBSOLETE_CONNECTIONLINE  = 117,
        FT_OBSOLETE_ANCHORLINE      = 118,
        FT_OBSOLETE_ASSIGNMENTLINE  = 119,
        FT_OBSOLETE_MIDLINEOBJECT   = 120,
        FT_OBSOLETE_MLBLINE         = 121,
        FT_OBSOLETE_MLMLINE         = 122,
        FT_OBSOLETE_TAILBUOYLINE    = 123,
        FT_OBSOLETE_COLLISION       = 124,
        FT_OBSOLETE_RUNLINE         = 125,
        FT_OBSOLETE_ACTIVERUNLINE   = 126,
        FT_OBSOLETE_TRACKPLOT       = 127,
        FT_OBSOLETE_COVERAGE        = 128,
        FT_OBSOLETE_WAYPOINT        = 129,
        FT_OBSOLETE_ANCHOR          = 130,
        FT_OBSOLETE_PROPOSED        = 131,
        FT_OBSOLETE_ANCHORSTATE     = 132,
        FT_RUNLINE                  = 140,
        FT_ACTIVERUNLINE            = 141,
        FT_WAYPOINT                 = 150,
        FT_ANCHOR                   = 151,
        FT_PROPOSED                 = 152,
        FT_ANCHORSTATE              = 153,
        FT_DISPLAYLINE              = 160,
        FT_AUTOCAD                  = 161,
        FT_LAYER                    = 162,
        FT_EVENT                    = 170,
        FT_MANUALEVENT              = 171,
        FT_AUTOMATICEVENT           = 172,
        FT_TRACKPLOT                = 180,
        FT_COVERAGE                 = 181,
        FT_MODEL                    = 200,
        FT_MODELDATA                = 201,
        FT_ACTIVEMODEL              = 202,
        FT_UNION                    = 240,
        FT_CONNECTIONLINE           = 241,
        FT_ANCHORLINE               = 242,
        FT_ASSIGNMENTLINE           = 243,
        FT_MIDLINEOBJECT            = 244,
        FT_MLBLINE                  = 245,
        FT_MLMLINE                  = 246,
        FT_TAILBUOYLINE             = 247,
        FT_COLLISION                = 248,
        FT_MAP                      = 260,
        FT_XYCM                     = 261,
        FT_CM932                    = 262,
        FT_CM933_CMAP               = 263,
        FT_CM933_S52                = 264,
        FT_EC2007_INLAND            = 265,
        FT_EC2007_TRADITIONAL       = 266,
        FT_EC2007_SIMPLIFIED        = 267,
        FT_JOB                      = 300,
        FT_GENERIC                  = 301,
        FT_ASSIGNED                 = 302,
        FT_BINARY                   = 400,
        FT_CM93                     = 401,
        FT_CM93ATTR                 = 402,
        FT_DATA                     = 403,
        FT_DISPLAYLINES             = 404,
        FT_RUNLINES                 = 405,
        FT_SETUP                    = 406,
        FT_TESTDATA                 = 407,
        FT_WAYPOINTS                = 408,
        FT_TEMPLATE                 = 500,
        FT_SHAREDFOLDER_OBSOLETE    = 501,
        /// <summary>
        /// 0xFFF (4095) holds every type code, the largest being 501. For example, FT_RUNLINE |
        /// FT_SERVERCONTAINER is 0x108C, and ANDing that with this mask gives 140 back.
        /// </summary>
        FT_FILETYPEMASK             = 0x00000FFF,
        /// <summary>
        /// A flag bit just above the type-code mask, so it never overlaps a type code.
        /// </summary>
        FT_SERVERCONTAINER          = 0x00001000,
        /// <summary>
        /// 0x1FFF is FT_FILETYPEMASK plus FT_SERVERCONTAINER.
        /// </summary>
        FT_SERVERTYPEMASK           = 0x00001FFF,
        /// <summary>
        /// 0x7FFF additionally covers bits 0x2000 and 0x4000, which have no named meaning here.
        /// </summary>
        FT_ALLMASK                  = 0x00007FFF	
    };
    #endregion eFileType

    #region tag_eHelmsmanLevels
    /// <summary>
    /// HL_ALONE (0) sets no bit. The other levels are single bits, and HL_SILENT (0x100) is kept
    /// apart from the role bits.
    /// </summary>
    public enum tag_eHelmsmanLevels
    {
        HL_ALONE		= 0x00,
        HL_SINGLEMASTER	= 0x01,
        HL_MASTER		= 0x02,
        HL_SLAVE		= 0x04,
        HL_SIDEBOAT		= 0x08,
        HL_SILENT		= 0x100
    };
    #endregion tag_eHelmsmanLevels
}
