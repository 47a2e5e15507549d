/*
 * Computes and formats per-event values for one Event, drawing on the global data model, surveys,
 * pipes, tracks, runlines and videos: KP, depths, signed distances to pipe, flags, runline and
 * track, geographic degree parts, video names and paths, volume and clock position on a pipe.
 * GetDynamicDataValue is the central switch, GetDynamicData turns its result into text, and
 * ReplaceTagsWithData substitutes "[EnumName]" tags, then size and linked properties, then the
 * event's static values, into template text. GetDataString and GetDataObject run that substitution
 * and then try to read the result as a number, a date, a left()/decimal() call or a calculator
 * expression. [KP] and [LinkedKP] are skipped by the tag pass and are resolved only by the
 * ReplaceKPKeysWithFormattedValue helpers. Several getters write back to the event: height, volume
 * and its cache, the local and UTC time static values, and a projected-height draw object.
 */
namespace NaviModel.Event
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using Alvetro.Utils;
    using static Alvetro.Utils.Extensions;
    using Alvetro.Common.MGeometry;
    using NaviModel.ProjectTree;
    using Alvetro.Common.Utils.Calculator;

    /// <summary>
    /// A class for getting, storing and editing dynamic event data
    /// </summary>
    public class DynamicEventData
    {
        /// <summary>
        /// The event every instance method reads. The static helpers take the event as a parameter
        /// instead, so they can also be called for other events, such as the linked one in
        /// GetLinkedKP.
        /// </summary>
        public readonly Event m_Ev;

        /// <summary>
        /// Backing field for m_Calc; it stays null until an expression is first evaluated.
        /// </summary>
        private Calculator _Calc;
        /// <summary>
        /// Creates one Calculator per instance on first use and reuses it for every later
        /// GetDataString or GetDataObject call on this instance.
        /// </summary>
        private Calculator m_Calc { get { return _Calc ?? (_Calc = new Calculator()); } }

        /// <summary>
        /// Shared table of "[Name]" tag text paired with its enum value, for all instances. The
        /// first ReplaceTagsWithData call builds it, and it is kept from then on.
        /// </summary>
        private static List<KeyValuePair<string, DynamicEventTypes>> vValues;

        /// <summary>
        /// Each member's name in square brackets is the tag text that ReplaceTagsWithData and
        /// KeyNeedsHyperLink look for, so renaming a member changes which templates still resolve.
        /// The FriendlyName text plays no part in tag matching, because the tags are built from the
        /// member names.
        /// </summary>
        public enum DynamicEventTypes
        {
            [FriendlyName("KP")]
            KP,
            [FriendlyName("Height")]
            Height,
            [FriendlyName("Easting")]
            Easting,
            [FriendlyName("Northing")]
            Northing,
            [FriendlyName("Depth")]
            Depth,
            [FriendlyName("Rejected")]
            Rejected,
            [FriendlyName("Width")]
            Width,
            [FriendlyName("Diameter")]
            Diameter,
            [FriendlyName("Length")]
            Length,
            [FriendlyName("Rotation")]
            Rotation,
            /// <summary>
            /// The tag for this member is [Date]. GetDynamicDataValue also records a valid value as
            /// the "Time (Local)" static value on the event.
            /// </summary>
            [FriendlyName("Dynamic Time (Local)")]
            Date,
            [FriendlyName("Dynamic Time (UTC)")]
            DateUTC,
            [FriendlyName("DTM Depth")]
            DTMDepth,
            [FriendlyName("Distance to Seabed")]
            DistanceToSeabed,
            [FriendlyName("Distance To Pipe")]
            DistanceToPipe,
            [FriendlyName("DCC")]
            DistanceToRunline,
            [FriendlyName("Distance To Track")]
            DistanceToTrack,
            [FriendlyName("Distance To Left Seabed Inner Flag")]
            DistanceToLeftSeabedInner,
            [FriendlyName("Distance To Right Seabed Inner Flag")]
            DistanceToRightSeabedInner,
            [FriendlyName("Distance To Left Seabed Outer Flag")]
            DistanceToLeftSeabedOuter,
            [FriendlyName("Distance To Right Seabed Outer Flag")]
            DistanceToRightSeabedOuter,
            [FriendlyName("Distance To CoverFlag")]
            DistanceToCoverFlag,
            [FriendlyName("Clock Position On Pipe")]
            ClockPositionOnPipe,
            [FriendlyName("Clock Position On Pipe Start")]
            ClockPositionOnPipeStart,
            [FriendlyName("Clock Position On Pipe End")]
            ClockPositionOnPipeEnd,
            [FriendlyName("Distance Along Runline")]
            DistanceAlongRunline,
            [FriendlyName("Side Of Pipe")]
            SideOfPipe,
            [FriendlyName("Geographical East")]
            GeoEast,
            [FriendlyName("Geographical North")]
            GeoNorth,
            /// <summary>
            /// GeoEast_AsDateTime and GeoNorth_AsDateTime have no case in GetDynamicDataValue. They
            /// yield null, which GetDynamicData turns into an empty string.
            /// </summary>
            [FriendlyName("Geographical East - Degrees Minutes Seconds")]
            GeoEast_AsDateTime,
            [FriendlyName("Geographical North - Degrees Minutes Seconds")]
            GeoNorth_AsDateTime,
            [FriendlyName("Pipe Diameter")]
            PipeDiameter,
            [FriendlyName("Video Name 1")]
            VideoName1,
            [FriendlyName("Video Name 2")]
            VideoName2,
            [FriendlyName("Video Name 3")]
            VideoName3,
            [FriendlyName("Video Name 4")]
            VideoName4,
            [FriendlyName("Video Name 5")]
            VideoName5,
            [FriendlyName("Video Name 6")]
            VideoName6,
            [FriendlyName("Video Name 7")]
            VideoName7,
            [FriendlyName ("Video Time")]
            VideoTime,
            [FriendlyName("Linked Length")]
            LinkedLength,
            [FriendlyName("Projected Height")]
            ProjectedHeight,
            [FriendlyName("Track Depth")]
            TrackDepth,
            [FriendlyName("Track Roll")]
            TrackRoll,
            [FriendlyName("Track Pitch")]
            TrackPitch,
            [FriendlyName("Track Heading")]
            TrackHeading,
            [FriendlyName("Numeric Position in Tree")]
            NumericPositionInTree,
            [FriendlyName("Linked KP")]
            LinkedKP,
            [FriendlyName("Linked Length in KP")]
            LinkedLengthKP,
            [FriendlyName("Linked Easting")]
            LinkedEasting,
            [FriendlyName("Linked Northing")]
            LinkedNorthing,
            [FriendlyName("Linked Depth")]
            LinkedDepth,
            [FriendlyName("Latitude Degrees")]
            Latitude_Degree,
            [FriendlyName("Longitude Degrees")]
            Longitude_Degreee,
            [FriendlyName("Latitude Minutes")]
            Latitude_Minutes,
            [FriendlyName("Longitude Minutes")]
            Longitude_Minutes,
            [FriendlyName("Latitude Seconds")]
            Latitude_Seconds,
            [FriendlyName("Longitude Seconds")]
            Longitude_Seconds,
            [FriendlyName("Latitude Millisecond")]
            Latitude_Millisecond,
            [FriendlyName("Longitude Millisecond")]
            Longitude_Millisecond,
            [FriendlyName("Latitude Cardinal Point")]
            Latitude_Cardinal_Point,
            [FriendlyName("Longitude Cardinal Point")]
            Longitude_Cardinal_Point,
            [FriendlyName("Volume")]
            Volume,
            /// <summary>
            /// Still-image tags are resolved through Event.GetVideoStill, and KeyNeedsHyperLink
            /// reports them as needing anchor tags.
            /// </summary>
            [FriendlyName("Video1StillImage")]
            Video1StillImage,
            [FriendlyName("Video2StillImage")]
            Video2StillImage,
            [FriendlyName("Video3StillImage")]
            Video3StillImage,
            [FriendlyName("Video4StillImage")]
            Video4StillImage,
            [FriendlyName("Video5StillImage")]
            Video5StillImage,
            [FriendlyName("Video6StillImage")]
            Video6StillImage,
            [FriendlyName("Video7StillImage")]
            Video7StillImage,
            [FriendlyName("ScreenshotStillImage")]
            ScreenshotStillImage,
            /// <summary>
            /// Video1 to Video7 resolve through Event.GetVideos. VideoSource1 to VideoSource7
            /// resolve to the stored file path of the N-th video for the event time, ordered by
            /// label.
            /// </summary>
            [FriendlyName("Video1")]
            Video1,
            [FriendlyName("Video2")]
            Video2,
            [FriendlyName("Video3")]
            Video3,
            [FriendlyName("Video4")]
            Video4,
            [FriendlyName("Video5")]
            Video5,
            [FriendlyName("Video6")]
            Video6,
            [FriendlyName("Video7")]
            Video7,
            [FriendlyName("VideoSource1")]
            VideoSource1,
            [FriendlyName("VideoSource2")]
            VideoSource2,
            [FriendlyName("VideoSource3")]
            VideoSource3,
            [FriendlyName("VideoSource4")]
            VideoSource4,
            [FriendlyName("VideoSource5")]
            VideoSource5,
            [FriendlyName("VideoSource6")]
            VideoSource6,
            [FriendlyName("VideoSource7")]
            VideoSource7,

            /// <summary>
            /// Level tags read m_Ev.GetLevel with 1, 2 or 3.
            /// </summary>
            [FriendlyName("Level 1")]
            Level1,
            [FriendlyName("Level 2")]
            Level2,
            [FriendlyName("Level 3")]
            Level3,
            /// <summary>
            /// These four tags cast the event to DLPointEvent in GetDynamicDataValue. For any other
            /// event type that direct cast throws instead of returning a value.
            /// </summary>
            [FriendlyName("Confidence Threshold")]
            ConfidenceThreshold,
            [FriendlyName("Confidence")]
            SmoothedConfidence,
            [FriendlyName("Smoothing Window Size")]
            SmoothingWindowSize,
            [FriendlyName("Spatial Frame Interval")]
            SpatialFrameInterval,
        }

        /// <summary>
        /// Stores the event as given. The instance methods read it and the data model on every call
        /// and keep no cached values of their own, so results follow later changes to either.
        /// </summary>
        public DynamicEventData(Event ev)
        {
            m_Ev = ev;
        }

        /// <summary>
        /// Get the types of dynamic values available for this event 
        /// The list contains the types that should be available in the drop down menu for the gui
        /// </summary>
        public static List<DynamicEventTypes> GetDynamicTypesForGui()
        {
            // The subset offered in the GUI drop-down for general values. A new list is built on
            // every call, so callers may change it freely.
            return new List<DynamicEventTypes>
            {
                DynamicEventTypes.KP,
                DynamicEventTypes.Depth,
                DynamicEventTypes.Height,
                DynamicEventTypes.Date,
                DynamicEventTypes.DateUTC,
                DynamicEventTypes.DistanceToPipe,
                DynamicEventTypes.DistanceToRunline,
                DynamicEventTypes.DistanceToTrack,
                DynamicEventTypes.ClockPositionOnPipe,
                DynamicEventTypes.DistanceAlongRunline,
                DynamicEventTypes.SideOfPipe,
            };
        }

        /// <summary>
        /// Get the types of dynamic values available for for creating hyper links for this event 
        /// The list contains the types that should be available in the drop down menu for the gui
        /// </summary>
        public static List<DynamicEventTypes> GetDynamicVideoClipsTypesForGui()
        {
            // Video clip tags offered for hyperlinks; all seven are also accepted by
            // KeyNeedsHyperLink.
            return new List<DynamicEventTypes>
            {
                DynamicEventTypes.Video1,
                DynamicEventTypes.Video2,
                DynamicEventTypes.Video3,
                DynamicEventTypes.Video4,
                DynamicEventTypes.Video5,
                DynamicEventTypes.Video6,
                DynamicEventTypes.Video7,
            };
        }

        /// <summary>
        /// Get the types of dynamic values default source for scrapping a video time stamp 
        /// </summary>
        public static List<DynamicEventTypes> GetDynamicVideoSourcesForGui()
        {
            // Tags that resolve to stored video file paths through GetVideoSource, used as the
            // default source when scraping a video time stamp.
            return new List<DynamicEventTypes>
            {
                DynamicEventTypes.VideoSource1,
                DynamicEventTypes.VideoSource2,
                DynamicEventTypes.VideoSource3,
                DynamicEventTypes.VideoSource4,
                DynamicEventTypes.VideoSource5,
                DynamicEventTypes.VideoSource6,
                DynamicEventTypes.VideoSource7,
            };
        }
        
        /// <summary>
        /// Get the types of dynamic values available for creating still images. Video name should be defined 
        /// </summary>
        public static List<DynamicEventTypes> GetDynamicVideoImageTypesForGui()
        {
            // Still-image tags; all of these are also in KeyNeedsHyperLink's third group.
            return new List<DynamicEventTypes>
            {
                DynamicEventTypes.Video1StillImage,
                DynamicEventTypes.Video2StillImage,
                DynamicEventTypes.Video3StillImage,
                DynamicEventTypes.Video4StillImage,
                DynamicEventTypes.Video5StillImage,
                DynamicEventTypes.Video6StillImage,
                DynamicEventTypes.Video7StillImage,
                DynamicEventTypes.ScreenshotStillImage,
            };
        }

        /// <summary>
        /// Get the unit for the value of the dynamic type. The unit is used in a way that the unit can be displayed next to the value
        /// Example DynamicEventData.GetUnitForViewing(DynamicEventData.DynamicEventTypes.Depth) + DynamicEventData.GetDynamicDataValue(DynamicEventData.DynamicEventTypes.Depth)
        /// Will result in a string like this : 3,23m
        /// </summary>
        public static string GetUnitForViewing(DynamicEventTypes t)
        {
            // Lengths and horizontal distances take the XY unit, vertical values the Z unit, and
            // KP and volume their own units. Rotation gets a degree sign. Unitless types, and any
            // type without a case such as DateUTC, get an empty string. These must match the
            // conversion GetDynamicDataValue applies with useCustomUnit; for example, Height is
            // converted with GetZValue and labelled with the Z unit.
            switch (t)
            {
                case DynamicEventTypes.KP:
                    return GlobalUnitScheme.GetKPUnitShortName();
                case DynamicEventTypes.Height:
                    return GlobalUnitScheme.GetZUnitShortName();
                case DynamicEventTypes.Volume:
                    return GlobalUnitScheme.GetVolumeUnitShortName();
                case DynamicEventTypes.Easting:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.Northing:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.Depth:
                    return GlobalUnitScheme.GetZUnitShortName();
                case DynamicEventTypes.Rejected:
                    return "";
                case DynamicEventTypes.Width:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.Diameter:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.Length:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.Rotation:
                    // A literal degree sign; GetDynamicDataValue never converts rotation values
                    // through the unit scheme.
                    return "\u00B0";
                case DynamicEventTypes.Date:
                    return "";
                case DynamicEventTypes.DTMDepth:
                    return GlobalUnitScheme.GetZUnitShortName();
                case DynamicEventTypes.DistanceToSeabed:
                    return GlobalUnitScheme.GetZUnitShortName();
                case DynamicEventTypes.DistanceToPipe:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToRunline:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToTrack:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToLeftSeabedInner:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToRightSeabedInner:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToLeftSeabedOuter:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToRightSeabedOuter:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.DistanceToCoverFlag:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.ClockPositionOnPipe:
                    return "";
                case DynamicEventTypes.ClockPositionOnPipeStart:
                    return "";
                case DynamicEventTypes.ClockPositionOnPipeEnd:
                    return "";
                case DynamicEventTypes.DistanceAlongRunline:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.SideOfPipe:
                    return "";
                case DynamicEventTypes.GeoEast:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.GeoNorth:
                    return GlobalUnitScheme.GetXYUnitShortName();
                case DynamicEventTypes.ConfidenceThreshold:
                    return "";
                case DynamicEventTypes.SmoothedConfidence:
                    return "";
                case DynamicEventTypes.SpatialFrameInterval:
                    return "";
                case DynamicEventTypes.SmoothingWindowSize:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Get the value of a dynamic value of type enumValue
        /// Formatted as a string the the desired number of decimals
        /// </summary>
        private string GetDynamicData(DynamicEventTypes enumValue, int decimalCount, string dateFormat)
        {
            // Always asks for display units, so text produced from tags is in the user's chosen
            // units. Direct callers of GetDynamicDataValue with the default argument get
            // unconverted values instead.
            object res = GetDynamicDataValue(enumValue, true);

            if (res != null)
            {
                // Builds a composite format such as "{0:F2}" when decimalCount is 2. The doubled
                // braces produce literal braces, so 3.14159 becomes "3.14".
                string format = String.Format("{{0:F{0}}}", decimalCount);

                if (res is double)
                {
                    double newString = (double) res;
                    // The invariant culture keeps a point as the decimal separator. GetDataString
                    // and GetDataObject rely on this when they parse the result back with the
                    // invariant culture.
                    return String.Format(CultureInfo.InvariantCulture, format, newString);
                }

                if (res is float)
                {
                    float newString = (float) res;
                    return String.Format(CultureInfo.InvariantCulture, format, newString);
                }

                if (res is DateTime)
                {
                    DateTime newString = (DateTime) res;
                    if (dateFormat == "")
                    {
                        // An empty dateFormat falls back to the sortable "s" pattern:
                        // year-month-day, then T, then the time. A null dateFormat does not match
                        // this test and goes to ToString(null), which uses the general format.
                        return newString.ToString("s");
                    }
                    else
                    {
                        return newString.ToString(dateFormat);
                    }
                }
                // Strings, the Rejected boolean, ints and any other type are printed with their
                // own ToString.
                return res.ToString();
            }
            // A null result, as from a type without a case, becomes an empty string, so the tag
            // simply disappears from the text.
            return String.Empty;
        }

        /// <summary>
        /// Get the value of a dynamic value of type enumValue
        /// </summary>
        public object GetDynamicDataValue(DynamicEventTypes enumValue, bool useCustomUnit = false)
        {
            // Stays null for any type without a case; GetDynamicData treats that as "no value".
            object spResult = null;

            switch (enumValue)
            {
                case DynamicEventTypes.KP:
                    // KP is never unit-converted here. Conversion to the KP unit happens only in
                    // GetFormattedKP.
                    spResult = DynamicEventData.GetKP(m_Ev);
                    break;
                case DynamicEventTypes.Height:
                    // With useCustomUnit the value goes through GlobalUnitScheme; without it the
                    // raw getter result is returned. GetHeight also writes the height onto the
                    // event either way.
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(DynamicEventData.GetHeight(m_Ev)) : DynamicEventData.GetHeight(m_Ev);
                    break;
                case DynamicEventTypes.Volume:
                    // Volume is scaled by a factor rather than passed through a conversion call.
                    // GetVolume stores the unscaled result on the event.
                    spResult = useCustomUnit ? GetVolume(m_Ev) * GlobalUnitScheme.GetVolumeUnitScale() : DynamicEventData.GetVolume(m_Ev);
                    break;
                case DynamicEventTypes.Easting:
                    // Location_m is multiplied by 100 elsewhere in this class when it is compared
                    // with centimetre pipe and track geometry, so these raw coordinates are
                    // metres.
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(m_Ev.Location_m.x) : m_Ev.Location_m.x;
                    break;
                case DynamicEventTypes.Northing:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(m_Ev.Location_m.y) : m_Ev.Location_m.y;
                    break;
                case DynamicEventTypes.Depth:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(m_Ev.Location_m.z) : m_Ev.Location_m.z;
                    break;
                case DynamicEventTypes.Rejected:
                    // Returns the boolean itself, which GetDynamicData prints with bool.ToString.
                    spResult = m_Ev.Rejected;
                    break;
                case DynamicEventTypes.Width:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetWidth(m_Ev)) : DynamicEventData.GetWidth(m_Ev);
                    break;
                case DynamicEventTypes.Diameter:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDiameter(m_Ev)) : DynamicEventData.GetDiameter(m_Ev);
                    break;
                case DynamicEventTypes.Length:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetLength(m_Ev)) : DynamicEventData.GetLength(m_Ev);
                    break;
                case DynamicEventTypes.Rotation:
                    spResult = DynamicEventData.GetRotation(m_Ev);
                    break;
                case DynamicEventTypes.Date:
                    // A valid time is also written to the event's static values under "Time
                    // (Local)". The static-value pass in ReplaceTagsWithData can then substitute
                    // [Time (Local)] later in the same call. DateTime.MinValue is treated as "no
                    // time" and leaves the static values untouched.
                    spResult = DynamicEventData.GetDate(m_Ev);
                    if ((DateTime)spResult != DateTime.MinValue)
                    {
                        m_Ev.AddStaticValue("Time (Local)", ((DateTime)spResult).ToStringRR()??"");
                    }
                    break;
                case DynamicEventTypes.DateUTC:
                    // Same lookup as Date, converted with ToUniversalTime and stored under "Time
                    // (UTC)".
                    spResult = DynamicEventData.GetDate(m_Ev).ToUniversalTime();
                    if ((DateTime)spResult != DateTime.MinValue)
                    {
                        m_Ev.AddStaticValue("Time (UTC)", ((DateTime)spResult).ToStringRR()??"");
                    }
                    break;
                case DynamicEventTypes.DTMDepth:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(DynamicEventData.GetDTMDepth(m_Ev)) : DynamicEventData.GetDTMDepth(m_Ev);
                    break;
                case DynamicEventTypes.DistanceToSeabed:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(DynamicEventData.GetDistanceToSeabed(m_Ev)) : DynamicEventData.GetDistanceToSeabed(m_Ev);
                    break;
                case DynamicEventTypes.DistanceToPipe:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToPipe(m_Ev)) : DynamicEventData.GetDistanceToPipe(m_Ev);
                    break;
                case DynamicEventTypes.DistanceToRunline:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToRunline(m_Ev)) : DynamicEventData.GetDistanceToRunline(m_Ev);
                    break;
                case DynamicEventTypes.DistanceToTrack:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToTrack(m_Ev)) : DynamicEventData.GetDistanceToTrack(m_Ev);
                    break;
                case DynamicEventTypes.DistanceToLeftSeabedInner:
                    // The five flag distances share GetDistanceToFlag; they differ only in which
                    // digitized line type is read from the closest pipe.
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.LeftSeabedInner)) : DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.LeftSeabedInner);
                    break;
                case DynamicEventTypes.DistanceToRightSeabedInner:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.RightSeabedInner)) : DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.RightSeabedInner);
                    break;
                case DynamicEventTypes.DistanceToLeftSeabedOuter:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.LeftSeabedOuter)) : DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.LeftSeabedOuter);
                    break;
                case DynamicEventTypes.DistanceToRightSeabedOuter:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.RightSeabedOuter)) : DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.RightSeabedOuter);
                    break;
                case DynamicEventTypes.DistanceToCoverFlag:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.Cover)) : DynamicEventData.GetDistanceToFlag(m_Ev, EDigitizedLine.Types.Cover);
                    break;
                case DynamicEventTypes.ClockPositionOnPipe:
                    // All four clock types come from one computation in GetClockPositionOnPipe.
                    // They return strings such as "03:00" or "L", never numbers.
                    spResult = GetClockPositionOnPipe(m_Ev, ClockType.ClockPosition);
                    break;
                case DynamicEventTypes.ClockPositionOnPipeStart:
                    spResult = GetClockPositionOnPipe(m_Ev, ClockType.ClockStart);
                    break;
                case DynamicEventTypes.ClockPositionOnPipeEnd:
                    spResult = GetClockPositionOnPipe(m_Ev, ClockType.ClockEnd);
                    break;
                case DynamicEventTypes.DistanceAlongRunline:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(DynamicEventData.GetDistanceAlongRunline(m_Ev)) : DynamicEventData.GetDistanceAlongRunline(m_Ev);
                    break;
                case DynamicEventTypes.SideOfPipe:
                    spResult = GetClockPositionOnPipe(m_Ev, ClockType.SideOfPipe);
                    break;
                case DynamicEventTypes.GeoEast:
                    // Geographic values come back in degrees regardless of useCustomUnit.
                    spResult = GetGeoEast(m_Ev);
                    break;
                case DynamicEventTypes.GeoNorth:
                    spResult = GetGeoNorth(m_Ev);
                    break;
                case DynamicEventTypes.Latitude_Degree:
                    // Degree, minute, second and millisecond parts are already zero-padded
                    // strings. GetDynamicData passes them through unchanged and does not apply
                    // decimalCount.
                    spResult = GetLatitudeDegree(m_Ev);
                    break;
                case DynamicEventTypes.Longitude_Degreee:
                    spResult = GetLongitudeDegree(m_Ev);
                    break;
                case DynamicEventTypes.Latitude_Minutes:
                    spResult = GetLatitudeMinutes(m_Ev);
                    break;
                case DynamicEventTypes.Longitude_Minutes:
                    spResult = GetLongitudeMinutes(m_Ev);
                    break;
                case DynamicEventTypes.Latitude_Seconds:
                    spResult = GetLatitudeSeconds(m_Ev);
                    break;
                case DynamicEventTypes.Longitude_Seconds:
                    spResult = GetLongitudeSeconds(m_Ev);
                    break;
                case DynamicEventTypes.Latitude_Millisecond:
                    spResult = GetLatitudeMillisecond(m_Ev);
                    break;
                case DynamicEventTypes.Longitude_Millisecond:
                    spResult = GetLongitudeMillisecond(m_Ev);
                    break;
                case DynamicEventTypes.Latitude_Cardinal_Point:
                    spResult = GetLatitudeCardinal_Point(m_Ev);
                    break;
                case DynamicEventTypes.Longitude_Cardinal_Point:
                    spResult = GetLongitudeCardinal_Point(m_Ev);
                    break;
                case DynamicEventTypes.PipeDiameter:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(GetPipeDiameter(m_Ev)) : GetPipeDiameter(m_Ev);
                      break;
                case DynamicEventTypes.LinkedLength:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetXYValue(GetLinkedLength(m_Ev)) : GetLinkedLength(m_Ev);
                    break;
                case DynamicEventTypes.VideoName1:
                case DynamicEventTypes.VideoName2:
                case DynamicEventTypes.VideoName3:
                case DynamicEventTypes.VideoName4:
                case DynamicEventTypes.VideoName5:
                case DynamicEventTypes.VideoName6:
                case DynamicEventTypes.VideoName7:
                    // All seven name tags share one helper, which picks the video from the enum
                    // value. The event time is looked up again on every call.
                    spResult = DynamicEventData.GetVideoName(DynamicEventData.GetDate(m_Ev), enumValue);
                    break;
                    case DynamicEventTypes.VideoSource1:
                case DynamicEventTypes.VideoSource2:
                case DynamicEventTypes.VideoSource3:
                case DynamicEventTypes.VideoSource4:
                case DynamicEventTypes.VideoSource5:
                case DynamicEventTypes.VideoSource6:
                case DynamicEventTypes.VideoSource7:
                    spResult = DynamicEventData.GetVideoSource(DynamicEventData.GetDate(m_Ev), enumValue);
                    break;
                case DynamicEventTypes.VideoTime:
                    // Seconds into the first video for the event time, or -1 when there is none.
                    spResult = GetVideoTime(DynamicEventData.GetDate(m_Ev));
                    break;
                case DynamicEventTypes.ProjectedHeight:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(GetProjectedHeight(m_Ev)) : GetProjectedHeight(m_Ev);
                    break;
                case DynamicEventTypes.TrackDepth:
                    spResult = useCustomUnit ? GlobalUnitScheme.GetZValue(GetTrackDepth(m_Ev)) : GetTrackDepth(m_Ev);
                    break;
                case DynamicEventTypes.TrackRoll:
                    spResult = GetTrackRoll(m_Ev);
                    break;
                case DynamicEventTypes.TrackPitch:
                    spResult = GetTrackPitch(m_Ev);
                    break;
                case DynamicEventTypes.TrackHeading:
                    spResult = GetTrackHeading(m_Ev);
                    break;
                case DynamicEventTypes.NumericPositionInTree:
                    // A zero-padded string, so a plain text sort matches tree order.
                    spResult = GetNumericPositionInTree(m_Ev);
                    break;
                case DynamicEventTypes.LinkedKP:
                    spResult = GetLinkedKP(m_Ev);
                    break;
                case DynamicEventTypes.LinkedLengthKP:
                    // Unlike LinkedLength, the linked KP values are never unit-converted.
                    spResult = GetLinkedLengthKP(m_Ev);
                    break;
                case DynamicEventTypes.LinkedEasting:
                    spResult = GetLinkedEasting(m_Ev);
                    break;
                case DynamicEventTypes.LinkedNorthing:
                    spResult = GetLinkedNorthing(m_Ev);
                    break;
                case DynamicEventTypes.LinkedDepth:
                    spResult = GetLinkedDepth(m_Ev);
                    break;
                case DynamicEventTypes.Video1StillImage:
                case DynamicEventTypes.Video2StillImage:
                case DynamicEventTypes.Video3StillImage:
                case DynamicEventTypes.Video4StillImage:
                case DynamicEventTypes.Video5StillImage:
                case DynamicEventTypes.Video6StillImage:
                case DynamicEventTypes.Video7StillImage:
                    // Each still-image lookup receives a fresh empty set and every ImagingSeries
                    // selectable in the data model.
                    spResult = Event.GetVideoStill(m_Ev, enumValue, new HashSet<string>(), GlobalSingleton.DataModel.getSelectables<NaviModel.VideoImaging.ImagingSeries>(), true);
                    break;
                case DynamicEventTypes.ScreenshotStillImage:
                    spResult = Event.GetScreenshotFileName(m_Ev);
                    break;
                case DynamicEventTypes.Video1:
                case DynamicEventTypes.Video2:
                case DynamicEventTypes.Video3:
                case DynamicEventTypes.Video4:
                case DynamicEventTypes.Video5:
                case DynamicEventTypes.Video6:
                case DynamicEventTypes.Video7:
                    spResult = Event.GetVideos(m_Ev, enumValue);
                    break;
                case DynamicEventTypes.Level1:
                    spResult = m_Ev.GetLevel(1);
                    break;
                case DynamicEventTypes.Level2:
                    spResult = m_Ev.GetLevel(2);
                    break;
                case DynamicEventTypes.Level3:
                    spResult = m_Ev.GetLevel(3);
                    break;
                case DynamicEventTypes.ConfidenceThreshold:
                    // Direct cast: an event that is not a DLPointEvent throws InvalidCastException
                    // here rather than producing null.
                    spResult = ((DLPointEvent)this.m_Ev).ConfidenceThreshold;
                    break;
                case DynamicEventTypes.SmoothedConfidence:
                    spResult = ((DLPointEvent)this.m_Ev).SmoothingConfidence;
                    break;
                case DynamicEventTypes.SpatialFrameInterval:
                    spResult = ((DLPointEvent)this.m_Ev).SpatialFrameInterval;
                    break;
                case DynamicEventTypes.SmoothingWindowSize:
                    spResult = ((DLPointEvent)this.m_Ev).SmoothingWindowSize;
                    break;
                default:
                    break;
            }

            return spResult;
        }

        /// <summary>
        /// Videos for the time are ordered by Label, so the numbering is stable between calls.
        /// VideoSourceN returns the m_sFile path of the N-th one, or an empty string when fewer
        /// than N videos are found. For example, with videos labelled A, B and C, VideoSource2
        /// returns B's path.
        /// </summary>
        private static string GetVideoSource(DateTime dateTime, DynamicEventTypes enumValue)
        {
            // Queried fresh and re-sorted on every call; nothing is cached between tags.
            List<Video> videosForTime = VideoManager.GetVideosForTime(dateTime).OrderBy(o => o.Label).ToList();
            switch (enumValue)
            {
                case DynamicEventTypes.VideoSource1:
                    if (videosForTime.Count < 1)
                        return string.Empty;
                    return videosForTime[0].m_sFile;
                case DynamicEventTypes.VideoSource2:
                    if (videosForTime.Count < 2)
                        return string.Empty;
                    return videosForTime[1].m_sFile;
                case DynamicEventTypes.VideoSource3:
                    if (videosForTime.Count < 3)
                        return string.Empty;
                    return videosForTime[2].m_sFile;
                case DynamicEventTypes.VideoSource4:
                    if (videosForTime.Count < 4)
                        return string.Empty;
                    return videosForTime[3].m_sFile;
                case DynamicEventTypes.VideoSource5:
                    if (videosForTime.Count < 5)
                        return string.Empty;
                    return videosForTime[4].m_sFile;
                case DynamicEventTypes.VideoSource6:
                    if (videosForTime.Count < 6)
                        return string.Empty;
                    return videosForTime[5].m_sFile;
                case DynamicEventTypes.VideoSource7:
                    if (videosForTime.Count < 7)
                        return string.Empty;
                    return videosForTime[6].m_sFile;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the distance from the point to the closest flag of the enumvalue flagtype. Returns 0 if no closest pipe or no pipe has this flag type
        /// </summary>
        /// <example>
        /// GetDistanceToFlag(ev, EDigitizedLine.Types.LeftSeabedInner)
        /// Uses the flag for the left seabed inner</example>
        /// <param name="ev"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        private static double GetDistanceToFlag(Event ev, EDigitizedLine.Types flag)
        {
            //Get the pipe segment the track is closest to in cm
            EPipeLine closestPipe = GetClosestPipe(ev);
            //Get a line of the wanted type, if the closest segment has one
            var flagLine = closestPipe?.getFlagLine(flag);
            // With no closest pipe, or when that pipe has no line of this type, the method returns
            // 0. That result looks the same as a point lying exactly on the flag line.
            if (flagLine != null)
            {
                //the KP of the event
                var eventKP = GetKP(ev);
                //Follow the closest pipe segment to the event KP
                var flagPoints = flagLine.m_vPointList_cm;
                // The KP list paired with the flag's centimetre points lets PointAlongLine
                // interpolate the position at the event's KP.
                var flagKpList = flagLine.GetvKpList();
                // Point on the flag line at the same KP as the event, in centimetres.
                var pointOnFlagLine = Geometry.PointAlongLine(flagPoints, flagKpList, eventKP);
                // The pipe's interpolated normal is used, not one taken from the flag line. The
                // result is the event position in centimetres minus the flag point, dotted with
                // this normal and scaled by 0.01. For example, an event 150 cm from the flag point
                // along the normal gives 1.5; on the other side the sign flips.
                var normal = closestPipe.getInterpolatedNormalAt(eventKP);
                //Return the distance found along the normal

                return ((ev.Location_m * 100) - pointOnFlagLine).dot(normal) * 0.01;
            }
            return 0;
        }

        /// <summary>
        /// Returns true if this key is used with anchor tags for video production. 
        /// </summary>
        public static bool KeyNeedsHyperLink(string key)
        {
            // Keys must match exactly, brackets included and case-sensitive, such as "[Video1]";
            // concatenating the enum value inserts the member name. Video, video source and
            // still-image tags need anchor tags; any other key returns false.
            if (key == "[" + DynamicEventTypes.Video1 + "]" ||
                key == "[" + DynamicEventTypes.Video2 + "]" ||
                key == "[" + DynamicEventTypes.Video3 + "]" ||
                key == "[" + DynamicEventTypes.Video4 + "]" ||
                key == "[" + DynamicEventTypes.Video5 + "]" ||
                key == "[" + DynamicEventTypes.Video6 + "]" ||
                key == "[" + DynamicEventTypes.Video7 + "]")
            {
                return true;
            }

            if (key == "[" + DynamicEventTypes.VideoSource1 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource2 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource3 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource4 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource5 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource6 + "]" ||
                key == "[" + DynamicEventTypes.VideoSource7 + "]")
            {
                return true;
            }

            if (key == "[" + DynamicEventTypes.Video1StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video2StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video3StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video3StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video4StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video5StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video6StillImage + "]" ||
                key == "[" + DynamicEventTypes.Video7StillImage + "]" ||
                key == "[" + DynamicEventTypes.ScreenshotStillImage + "]" 
                )
            {
                return true;

            }

            return false;
        }

        /// <summary>
        /// Get linked depth
        /// If there is linked length - use Event Height as Depth (meters)
        /// Else get depth of the linked event (meters)
        /// </summary>
        private double GetLinkedDepth(Event ev)
        {
            // A non-zero LinkedHeight wins. Otherwise the linked event's own z is used. With no
            // linked event, the stored LinkedHeight is returned, which may be 0.
            if (ev.LinkedEvent != null)
            {
                if(ev.LinkedHeight != 0)
                {
                    return ev.LinkedHeight;
                }
                else
                {
                    return ev.LinkedEvent.Location_m.z;
                }
            }
            return ev.LinkedHeight;
        }

        /// <summary>
        /// Get linked northing (meters)
        /// </summary>
        private double GetLinkedNorthing(Event ev)
        {
            // 0 stands for "no linked event" and cannot be told apart from a real zero coordinate.
            if (ev.LinkedEvent != null)
            {
                return ev.LinkedEvent.Location_m.y;
            }
            return 0;
        }

        /// <summary>
        /// Get linked easting (meters)
        /// </summary>
        private double GetLinkedEasting(Event ev)
        {
            // Same rule as the northing: 0 when there is no linked event.
            if (ev.LinkedEvent != null)
            {
                return ev.LinkedEvent.Location_m.x;
            }
            return 0;
        }

        /// <summary>
        /// Get linked length in meters (KP)
        /// </summary>
        private double GetLinkedLengthKP(Event ev)
        {
            // A non-zero stored linked length wins. Otherwise the KP difference is used: an event
            // at KP 1.250 with a linked event at KP 1.100 gives 0.150, never negative because of
            // Math.Abs.
            if (ev.LinkedEvent != null)
            {
                if (ev.LinkedLength != 0)
                {
                    return ev.LinkedLength;
                }
                else
                {
                    // The event KP comes from m_Ev and the linked KP from ev. GetDynamicDataValue
                    // always passes m_Ev, so both refer to the same event.
                    var eventKP = GetKP(this.m_Ev);
                    var linkedKP = GetLinkedKP(ev);
                    return Math.Abs(eventKP - linkedKP);
                }
            }
            return ev.LinkedLength;

        }

        /// <summary>
        /// Get Linked KP (meters)
        /// </summary>
        private static double GetLinkedKP(Event ev)
        {
            if (ev.LinkedEvent != null)
            {
                // Reads the linked event's KP through its own GetDynamicData. The unboxing cast
                // requires that call to return a boxed double.
                return (double)ev.LinkedEvent.GetDynamicData(DynamicEventTypes.KP);
            }
            return 0;
        }


        /// <summary>
        /// Get position of the event in the event tree
        /// </summary>
        private string GetNumericPositionInTree(Event ev)
        {
            // An event with no parent gets "-1".
            if (ev.m_Parent == null)
            {
                return "-1";
            }
            else
            {
                // Five-digit zero padding turns index 7 into "00007", so text order matches tree
                // order for up to 99999 children. An event missing from its parent's children gets
                // IndexOf -1, which formats as "-00001".
                return string.Format("{0:00000}", ev.m_Parent.m_Children.IndexOf(ev));
            }
        }

        /// <summary>
        /// Gets the heading value at the given date
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetTrackHeading(Event ev)
        {
            // Heading, pitch and roll come from whichever track record GetAnyTrackRecordForTime
            // returns for the event time, and fall back to 0 when there is none. The angles are
            // returned as stored, without unit conversion.
            DateTime tid = DynamicEventData.GetDate(ev);
            var trackEvent = GlobalSingleton.DataModel.GetAnyTrackRecordForTime(tid);
            return trackEvent?.m_heading ?? 0;
        }

        /// <summary>
        /// Gets the pitch value at the given date
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetTrackPitch(Event ev)
        {
            DateTime tid = DynamicEventData.GetDate(ev);
            var trackEvent = GlobalSingleton.DataModel.GetAnyTrackRecordForTime(tid);
            return trackEvent?.m_pitch ?? 0;
        }

        /// <summary>
        /// Gets the roll value at the given date
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetTrackRoll(Event ev)
        {
            DateTime tid = DynamicEventData.GetDate(ev);
            var trackEvent = GlobalSingleton.DataModel.GetAnyTrackRecordForTime(tid);
            return trackEvent?.m_roll ?? 0;
        }
        
        /// <summary>
        /// Gets the depth of the rov in meters at the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetTrackDepth(Event ev)
        {
            // Uses the same time-based track lookup as heading, pitch and roll.
            DateTime tid = DynamicEventData.GetDate(ev);
            var trackEvent = GlobalSingleton.DataModel.GetAnyTrackRecordForTime(tid);
            // Track z is scaled by 0.01 into metres; a missing record gives 0.
            return (trackEvent?.z ?? 0) * 0.01;
        }

        /// <summary>
        /// Gets the projected height of the event
        /// The propejected height is how high you would need to go from the center of an event to be able to see it in the corner of a rectangle
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetProjectedHeight(Event ev)
        {
            // Only rectangle events have a projected height. Every other event type returns 0
            // without touching its draw objects.
            if (!(ev is RectangleEvent rec))
            {
                return 0;
            }

            //This calculation is made with the track, so the track needs to be known
            if (GlobalSingleton.DataModel.getTrack() == null)
            {
                return 0;
            }
            EVector3D closePoint, farPoint;
            EVector3D closePoint0;
            EVector3D closePoint1;

            //Find the corner and track point to use in the calculation
            var track = FindNearestTrackPoint(rec, out closePoint, out farPoint, out closePoint0, out closePoint1);
            // The track point is the ROV record where one of two vertical planes through the
            // rectangle crosses the track. Null means neither plane met it, and the result is 0.
            if (track != null)
            {
                //Find how far it is to the corner along the ground
                var distanceToCorner = closePoint.horizontalDistance(farPoint);
                //Find how far the backup point is from the corner
                var angle = (farPoint - track).HorizontalAnglePotitive;
                // The horizontal angle from farPoint to the track point is taken as degrees and
                // converted to radians. Its tangent turns the ground distance into a height: 500
                // cm to the corner at 30 degrees gives about 288.7 cm.
                var heightDistance = Math.Tan(Math.PI / 180.0 * angle) * distanceToCorner;
                // Adds the vertical difference between the near and far edge midpoints. With
                // closePoint 20 cm above farPoint, the example becomes about 308.7 cm, returned as
                // 3.087.
                heightDistance += closePoint.z - farPoint.z;

                // Any earlier projected-height drawing is removed before the new one is added, so
                // repeated reads leave exactly one on the event. The new drawing uses the event's
                // symbol color.
                ev.m_vDrawObjects.RemoveAll(x => x is ProjectedHeightDrawObject);
                ev.m_vDrawObjects.Add(new ProjectedHeightDrawObject(farPoint, track, heightDistance, closePoint0, closePoint1, ev.m_EventGui.SymbolColor));

                return heightDistance * 0.01;
            }

            return 0;
        }

        /// <summary>
        /// Find the nearest track poin to a rectangle event. 
        /// Also outputs the corner for the projection outordered to the references
        /// </summary>
        /// <param name="rec">The rectangle to use in the calculation</param>
        /// <param name="closePoint">The corner to the track line intersects</param>
        /// <param name="farPoint">The corner opposite to the closePoint</param>
        /// <param name="closePoint0">The corner more perpendicular to the corridor direction</param>
        /// <param name="closePoint1">The corner most perpendicular to the corridor direction</param>
        /// <returns>The nearest track point to the rectangle</returns>
        private EVector3D FindNearestTrackPoint(RectangleEvent rec, out EVector3D closePoint, out EVector3D farPoint, out EVector3D closePoint0, out EVector3D closePoint1)
        {
            // Corners come back in GetCornersAbs order. The planes below pair p2 with p3 and p1
            // with p4 on one axis, and p1 with p2 and p3 with p4 on the other, treating each pair
            // as an opposite-edge pair.
            rec.GetCornersAbs(out EVector3D p1, out EVector3D p2, out EVector3D p3, out EVector3D p4);
            /// Calculate a plane between the top and bottom of the rectangle 

            var middleBottom = (p2 + p3) / 2;
            var middleTop = (p1 + p4) / 2;
            // The third point sits straight above the centre between the two edge midpoints. The
            // three points are therefore not collinear and define a vertical plane through the
            // rectangle.
            var middleUp = (middleBottom + middleTop) / 2;
            middleUp.z += 100; /// The plane also goes 100m above the rectangle so the full rectangle will intersect it

            // This plane runs through the middles of edges p2–p3 and p1–p4, splitting the
            // rectangle lengthwise.
            EPlane up = new EPlane(middleBottom, middleTop, middleUp);

            /// Calculate a plane from the left side 

            var middleLeft = (p2 + p1) / 2;
            var middleRight = (p3 + p4) / 2;
            var middleSide = (middleLeft + middleRight) / 2;
            middleSide.z += 100; /// The plane also goes 100m above the rectangle so the full rectangle will intersect it

            // The second vertical plane crosses the first, running through the middles of edges
            // p1–p2 and p3–p4.
            EPlane side = new EPlane(middleLeft, middleRight, middleSide);

            /// The rov in the nearest intersection of the plane with the track
            var rovinfoUp = GlobalSingleton.DataModel.getTrack().GetRovInfoFromPlane(up);
            // Either call may return null when the track never crosses that plane.
            var rovinfoSide = GlobalSingleton.DataModel.getTrack().GetRovInfoFromPlane(side);
            TrackRecord rovinfo;

            /// Choose the best one if there are both and return null if there is none
            if (rovinfoUp != null && rovinfoSide != null)
            {
                // Distances are measured from the rectangle centre in centimetres, and the
                // crossing nearer the rectangle wins. On a tie the side plane is chosen.
                var distanceUp = rovinfoUp.Distance(rec.Location_m * 100);
                var distanceSide = rovinfoSide.Distance(rec.Location_m * 100);
                rovinfo = distanceUp < distanceSide ? rovinfoUp : rovinfoSide;
            }
            else
            {
                // When only one plane met the track, that crossing is used.
                rovinfo = rovinfoUp ?? rovinfoSide;
            }

            if (rovinfo == null)
            {
                // Out parameters must be assigned on every path, so all four are set to null. The
                // caller checks only the returned record.
                closePoint = null;
                farPoint = null;
                closePoint0 = null;
                closePoint1 = null;
                return null;
            }

            /// Order the points by distance to the track intersection
            var endpoints = new List<EVector3D> { p1, p2, p3, p4 }.OrderBy(rovinfo.Distance).ToList();
            
            /// Output the corners in reference to the first results
            closePoint = (endpoints[0] + endpoints[1]) / 2;
            // The two corners nearest the track record form the near edge and the other two the
            // far edge. GetProjectedHeight measures between the midpoints of those edges.
            farPoint = (endpoints[2] + endpoints[3]) / 2;
            // The two nearest corners are also returned individually for the drawing object.
            closePoint0 = endpoints[0];
            closePoint1 = endpoints[1];
            return rovinfo;
        }

        /// <summary>
        /// Gets the linked length of the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private double GetLinkedLength(Event ev)
        {
            if (ev.LinkedEvent != null)
            {
                // Distance between the two event locations; 0 when there is no linked event.
                return ev.Location_m.Distance(ev.LinkedEvent.Location_m);
            }
            return 0;
        }
        
        /// <summary>
        /// gets the time corresponding to the position in the video
        /// </summary>
        /// <param name="dateTime">The point in time if video playback was started at the beginning </param>
        private double GetVideoTime(DateTime dateTime)
        {
            // Takes the first video the manager returns, unsorted, unlike the name and source
            // lookups, which order by label.
            var video = VideoManager.GetVideosForTime(dateTime).FirstOrDefault();
            // For example, an event 90 s after the video's StartTime gives 90.0.
            if(video != null)
                return (dateTime - video.StartTime).TotalSeconds;

            // -1 means "no video at this time". It is still a number, so calculator expressions
            // use it as it is.
            return -1;
        }

        /// <summary>
        /// Get video name
        /// </summary>
        private static string GetVideoName(DateTime dateTime, DynamicEventTypes enumValue)
        {
            // Same label ordering as GetVideoSource, so VideoNameN and VideoSourceN refer to the
            // same video. Only the file name part of the path is kept.
            List<Video> videosForTime = VideoManager.GetVideosForTime(dateTime).OrderBy(o => o.Label).ToList();
            switch (enumValue)
            {
                case DynamicEventTypes.VideoName1:
                    if (videosForTime.Count < 1)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[0].m_sFile);
                case DynamicEventTypes.VideoName2:
                    if (videosForTime.Count < 2)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[1].m_sFile);
                case DynamicEventTypes.VideoName3:
                    if (videosForTime.Count < 3)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[2].m_sFile);
                case DynamicEventTypes.VideoName4:
                    if (videosForTime.Count < 4)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[3].m_sFile);
                case DynamicEventTypes.VideoName5:
                    if (videosForTime.Count < 5)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[4].m_sFile);
                case DynamicEventTypes.VideoName6:
                    if (videosForTime.Count < 6)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[5].m_sFile);
                case DynamicEventTypes.VideoName7:
                    if (videosForTime.Count < 7)
                        return string.Empty;
                    return Path.GetFileName(videosForTime[6].m_sFile);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns string with numbers only, then string treated as math expression is made, then string with function is made
        /// then if nothing is returned original string is returned
        /// </summary>
        public string GetDataString(string dataString, int decimalCount, string dateFormat)
        {
            // Tags are replaced first, so every later check sees the substituted text.
            string converted = ReplaceTagsWithData(dataString, decimalCount, dateFormat);

            int intVal;
            // Pure integers and invariant decimals are returned unchanged, so decimalCount is not
            // applied again here. Numbers that came from tags were already formatted by
            // GetDynamicData.
            if (Int32.TryParse(converted, out intVal))
            {
                return converted;
            }

            double doubleVal;
            // NumberStyles.Any also accepts thousands separators, currency symbols and exponents,
            // so "1,000" counts as a number and is returned as it is.
            if (Double.TryParse(converted, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleVal))
            {
                return converted;
            }

            // Five characters with a colon at index 2, such as the "03:00" clock strings, are
            // returned unchanged. They are therefore not read as a time of day or as a calculator
            // expression.
            if (converted != null)
                if (converted.Length == 5 && converted[2] == ':')
                {
                    return converted;
                }
            DateTime datetimeVal;
            // Exact parsing with the caller's dateFormat. On success the value is rendered again
            // with the same format.
            if (DateTime.TryParseExact(converted, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeVal))
            {
                if (!string.IsNullOrEmpty(dateFormat))
                {
                    converted = datetimeVal.ToString(dateFormat);
                }
                return converted;
            }
            // A forgiving parse is the fallback; DateTime.MinValue marks failure, as the next test
            // shows.
            datetimeVal = EUtil.parseTimeForgiving(converted);
            if (datetimeVal != DateTime.MinValue)
            {
                if (!string.IsNullOrEmpty(dateFormat))
                {
                    converted = datetimeVal.ToString(dateFormat);
                }

                return converted;
            }

            // left(text,n) calls are rewritten before decimal() calls and before math, so a left()
            // result can feed a calculation. An exception leaves converted as it was before the
            // failing step.
            if (!string.IsNullOrEmpty(converted))
            {
                try
                {
                    const string substringFunction = "left";
                    if (converted.ToLower().Contains(substringFunction))
                    {
                        // For example, "left(abcdef,3)" becomes "abc" and "ID-left(abcdef,3)"
                        // becomes "ID-abc".
                        converted = PerformLeftOperation(converted, substringFunction, GetSubStringMiddle);
                    }
                }
                catch (Exception)
                {
                    /* Do nothing! */
                }
            }

            if (!string.IsNullOrEmpty(converted))
            {
                try
                {
                    const string decimalFunction = "decimal";
                    if (converted.ToLower().Contains(decimalFunction))
                    {
                        // For example, "decimal(5,3)" becomes "005" and "decimal(2.5,2)" becomes
                        // "2.50".
                        converted = PerformLeftOperation(converted, decimalFunction, GetDecimalMiddle);
                    }
                }
                catch (Exception)
                {
                    /* Do nothing */
                }
            }

            if (!string.IsNullOrEmpty(converted))
            {
                try
                {
                    double mathStrings;
                    // Only a successful, finite evaluation is used; NaN or infinity leaves the
                    // text unchanged. For example, "[Depth]*2" with a depth of 3.25 and
                    // decimalCount 2 becomes "3.25*2", and if the calculator accepts it, the
                    // result is returned as "6.50".
                    if (m_Calc.calc(converted, out mathStrings, null) && !double.IsNaN(mathStrings) && !double.IsInfinity(mathStrings))
                    {
                        return String.Format(CultureInfo.InvariantCulture,
                            String.Format("{{0:F{0}}}", decimalCount), mathStrings);
                    }
                }
                catch (Exception)
                {
                    /* Do nothing */
                }
            }
            // Text that is neither a number, a date nor a valid expression is returned as the
            // substituted text.
            return converted;
        }

        /// <summary>
        /// Formats arg[0] with arg[1] as the digit count. Integers are zero-padded with "D", and
        /// decimals get fixed places with "F" in the invariant culture. A non-numeric value or
        /// count, or any exception, returns arg[0] unchanged.
        /// </summary>
        private string GetDecimalMiddle(string[] arg)
        {
            try
            {
                var val = arg[0];
                var decimalCount = int.Parse(arg[1]);
                int intV = int.MinValue;
                if (int.TryParse(val, out intV))
                {
                    // "D3" on 5 gives "005", and on -5 gives "-005".
                    return intV.ToString("D" + $"{decimalCount}");
                }

                double doubleV = double.NaN;
                // Reached only for non-integers, so "2" is padded as an integer rather than given
                // decimal places.
                if (double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleV))
                {
                    return doubleV.ToString("F" + $"{decimalCount}", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
            }
            return arg[0];
        }

        /// <summary>
        /// Each pass rewrites the first remaining occurrence of the function name, matched
        /// case-insensitively. The loop runs once per occurrence counted in the input; the yielded
        /// index only sets the number of passes. Calls whose parentheses do not close, or that lack
        /// exactly two comma-separated arguments, are left in place.
        /// </summary>
        private static string PerformLeftOperation(string converted, string substringFunction, Func<string[], string> GetMiddle)
        {
            foreach (var index in GetAllIndexes(converted, substringFunction))
            {
                var index1 = converted.ToLower().IndexOf(substringFunction.ToLower());
                var index2 = index1 + substringFunction.Length;
                // Text right after the function name, expected to start with "(".
                var parensAndStuff = converted.Substring(index2);

                Stack<int> inds = new Stack<int>();

                // On success the stack holds every recorded parenthesis position. First() on a
                // Stack yields the last one pushed, which is the closing ")"; Last() yields the
                // opening "(". For "(abcdef,3)" that gives first 9 and last 0.
                if (isSurroundedByParens(parensAndStuff, inds))
                {
                    var first = inds.First();
                    var last = inds.Last();
                    // Text between the outer parentheses, "abcdef,3" in the example.
                    var rest = parensAndStuff.Substring(last + 1, first - last - 1);
                    // Every comma splits, so an argument that itself contains a comma yields more
                    // than two parts, and that call is skipped.
                    var parametersSplit = rest.Split(',');

                    if (parametersSplit.Length == 2)
                    {
                        // The prefix before the function name. IndexOf runs on the lower-cased
                        // text and uses the lower-case function names passed in.
                        var need = converted.Substring(0,
                            converted.ToLower().IndexOf(substringFunction, StringComparison.Ordinal));
                        var x = GetMiddle(parametersSplit);
                        // The suffix after the closing parenthesis, which sits at index2 + first
                        // in converted, running to the end of the text.
                        var s = converted.Substring(index2 + first + 1, converted.Length - first - index2 - 1);
                        converted = need + x + s;
                    }
                }
            }
            return converted;
        }

        /// <summary>
        /// Returns the first n characters of the first argument, with n capped at its length, so
        /// "left(ab,5)" gives "ab". A non-integer or negative count throws, and GetDataString's
        /// catch keeps the text.
        /// </summary>
        private static string GetSubStringMiddle (string[] parametersSplit)
        {
            var x = int.Parse(parametersSplit[1]);
            if (x > parametersSplit[0].Length)
            {
                x = parametersSplit[0].Length;
            }

            return parametersSplit[0].Substring(0, x);
        }

        /// <summary>
        /// Scans from the start. Each "(" pushes its index, and each ")" pushes its index only when
        /// the stack is not empty. The scan stops with true at the first ")" that makes the stack
        /// count even. Any other character clears found, so true is only returned through that
        /// stop. For example, "((a))" pushes 0, 1 and 3, then stops at 4 with four entries.
        /// </summary>
        private static bool isSurroundedByParens(string s, Stack<int> stack)
        {
            bool found = false;
            bool stop = false;
            for (int i = 0; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case ('('):
                        stack.Push(i);
                        found = false;
                        stop = false;
                        break;
                    case (')'):
                        // A ")" before any "(" is ignored.
                        if (stack.Any())
                        {
                            stack.Push(i);
                            if (stack.Count % 2 == 0)
                            {
                                found = true;
                                stop = true;
                            }
                        }
                        break;
                    default:
                        found = false;
                        break;
                }
                if (stop)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Lazily yields each match position of matchString in the lower-cased source. Escaping
        /// makes characters such as "(" match literally, but matchString is not lower-cased, so
        /// callers must pass lower-case names.
        /// </summary>
        public static IEnumerable<int> GetAllIndexes(string source, string matchString)
        {
            matchString = Regex.Escape(matchString);
            foreach (Match match in Regex.Matches(source.ToLower(), matchString))
            {
                yield return match.Index;
            }
        }

        /// <summary>
        /// Returns object with strings only, then math object if math expression is possible (int of double), then string treated as math expression 
        /// then if nothing is returned original object is returned as a string. We use this for calculations. Math objects with ints and doubles are nice.. as so we can get expresions to return int
        /// 0 as just "0" - and presumably can more easily add this to event data info calcualtions in the future. 
        /// </summary>
        public object GetDataObject(string dataString, int decimalCount, string dateFormat)
        {
            // Same substitution as GetDataString, but the result comes back typed: an int first,
            // then a double, then a DateTime, then a calculator result as a double, and otherwise
            // the text.
            string converted = ReplaceTagsWithData(dataString, decimalCount, dateFormat);

            int intVal;
            if (Int32.TryParse(converted, out intVal))
            {
                // For example, with decimalCount 0, "[Width]" resolving to "2" returns the int 2
                // rather than a double.
                return intVal;
            }

            double doubleVal;
            if (Double.TryParse(converted, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleVal))
            {
                return doubleVal;
            }
            
            DateTime datetimeVal;
            // Unlike GetDataString, this uses a general invariant parse instead of the caller's
            // dateFormat, and it has no left() or decimal() handling.
            if (DateTime.TryParse(converted,CultureInfo.InvariantCulture,DateTimeStyles.None,out datetimeVal))
            {
                return datetimeVal;
            }

            if (!String.IsNullOrEmpty(converted))
            {
                try
                {
                    double mathStrings;
                    if
                    (m_Calc.calc(converted, out mathStrings, null) && !double.IsNaN(mathStrings) && !double.IsInfinity(mathStrings))
                    {
                        // The raw double is returned without applying decimalCount.
                        return mathStrings;
                    }
                }
                catch (Exception)
                {
                    /* Do nothing... */
                }
            }
            return converted;
        }

        /// <summary>
        /// Returns a string with all of the key value pair that matches dynamic info  are replaces with the dynamic info event. (like [KP] is replaces with kp)
        /// </summary>
        /// <returns></returns>
        public string ReplaceTagsWithData(string dataString, int decimalCount, string dateFormat)
        {
            // strCopy tracks the text with every resolved tag removed. Once it is blank, nothing
            // else is left to resolve, and the remaining passes are skipped.
            var strCopy = dataString;
            if (DynamicEventData.vValues == null)
            {
                // Builds one "[Name]" key per enum member, such as "[Depth]", in declaration
                // order, which is also the order of replacement.
                DynamicEventData.vValues = Enum.GetValues(typeof(DynamicEventTypes)).OfType<DynamicEventTypes>()
                    .Select(x => new KeyValuePair<string, DynamicEventTypes>(string.Format("[{0}]", x), x)).ToList();
            }

            foreach (var keyValue in DynamicEventData.vValues)
            {
                // dataString must be non-null, since Trim is called on its copy.
                if (string.IsNullOrEmpty(strCopy.Trim()))
                {
                    // Ends the loop early once every tag seen so far has been consumed and only
                    // whitespace remains.
                    break;
                }

                bool cleanUp = false;
                // KP tags are left in place for ReplaceKPKeysWithFormattedValue, which formats
                // them for viewing or export.
                if (keyValue.Key == "[KP]" || keyValue.Key == "[LinkedKP]")
                    continue;
                {
                    // Contains is case-sensitive while the replacement ignores case, so only an
                    // exact-case tag starts a replacement. The loop repeats until no exact-case
                    // occurrence remains.
                    while (dataString.Contains(keyValue.Key))
                    {
                        // The value is in display units with the caller's decimals and date
                        // format. For Date and DateUTC this call also records the static time
                        // values on the event.
                        var val = this.GetDynamicData(keyValue.Value, decimalCount, dateFormat);

                        dataString = dataString.Replace(keyValue.Key, val, System.StringComparison.OrdinalIgnoreCase);

                        cleanUp = true;
                    }

                    if (cleanUp)
                    {
                        // Removes the tag from the tracking copy only. strCopy never receives
                        // values, so it reflects the text that is still unresolved.
                        strCopy = strCopy.Replace(keyValue.Key, "");
                    }
                }
            }

            // Runs after the enum pass, so tags sharing an enum name, such as [Length], are
            // already replaced by then. This step supplies the remaining tags such as [Area] and
            // [LinkedHeight].
            dataString = ReplaceTagsWithDataForSizeProperties(dataString,strCopy);

            dataString = ReplaceTagsWithDataForLinkedProperties(dataString, strCopy);


            // Static values run last, so names added during this call, such as "Time (Local)" from
            // a [Date] tag, can be substituted as well.
            if (this.m_Ev != null && !string.IsNullOrEmpty(strCopy.Trim()))
            {
                foreach (var pair in this.m_Ev.GetStaticValues())
                {
                    string s = "[" + pair.Key + "]";

                    // KP static values are skipped for the same reason as in the enum pass.
                    if (s == "[KP]" || s == "[LinkedKP]")
                    {
                        continue;
                    }

                    while (dataString.Contains(s))
                    {
                        dataString = dataString.Replace(s, pair.Value, System.StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return dataString;

        }

        /// <summary>
        /// Raw stored property values in the invariant culture, without unit conversion or
        /// decimalCount rounding.
        /// </summary>
        private string ReplaceTagsWithDataForSizeProperties(string dataString, string strCopy)
        {
            var vPropertyValues = new Dictionary<string, string>()
            {
                {
                    "Length",
                     m_Ev.Length.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "Width",
                     m_Ev.Width.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "Height",
                     m_Ev.Height.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "Area",
                     m_Ev.Area.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "Volume",
                     m_Ev.Volume.ToString(CultureInfo.InvariantCulture)
                },
            };
            return ReplaceTagsWithDataForProperties(vPropertyValues, dataString, strCopy);
        }

        /// <summary>
        /// Raw linked values in the invariant culture; [LinkedHeight_KP] is resolved only through
        /// this table.
        /// </summary>
        private string ReplaceTagsWithDataForLinkedProperties(string dataString, string strCopy)
        {
            var vPropertyValues = new Dictionary<string, string>()
            {
                {
                    "LinkedHeight",
                     m_Ev.LinkedHeight.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "LinkedHeight_KP",
                     m_Ev.LinkedHeight_KP.ToString(CultureInfo.InvariantCulture)
                },
                {
                    "LinkedLength",
                     m_Ev.LinkedLength.ToString(CultureInfo.InvariantCulture)
                }
            };
            return ReplaceTagsWithDataForProperties(vPropertyValues, dataString, strCopy);
        }

        /// <summary>
        /// Shared replacement step; like the static-value pass, it does nothing once strCopy is
        /// blank.
        /// </summary>
        private string ReplaceTagsWithDataForProperties(Dictionary<string, string> vPropertyValues, string dataString, string strCopy)
        {
            if (this.m_Ev != null && !string.IsNullOrEmpty(strCopy.Trim()))
            {
                foreach (var pair in vPropertyValues)
                {
                    string s = "[" + pair.Key + "]";

                    while (dataString.Contains(s))
                    {
                        dataString = dataString.Replace(s, pair.Value, System.StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            return dataString;
        }

        /// <summary>
        /// gets the volume in m3 
        /// </summary>
        public static double GetVolume(Event ev)
        {
            // Starts from the stored volume. Without a DB survey, or when its tree has no
            // database, that value is returned and written back unchanged.
            double height = ev.Volume;
            if (GlobalSingleton.DataModel.GetSurvey() is DBSurvey survey)
            {
                var tree = survey?.tree?.db;
                if (tree == null)
                {
                    return height;
                }

                // The measuring points from GetHeightMeasurePoints(25) define both the cache key
                // and the base area.
                List<EVector3D> points = ev.GetHeightMeasurePoints(25);
                int hash = 0;
                foreach (var point in points)
                {
                    // Combines the point hashes in order with multiply-and-xor, letting int
                    // overflow wrap. Changing any point, or their order, gives a new key.
                    hash = (hash * 397) ^ point.GetHashCode();
                }

                // A cache hit returns the stored volume without recomputing it or writing
                // ev.Volume.
                if (hash == ev._volumeCache.Item1)
                {
                    return ev._volumeCache.Item2;
                }

                // The base area is the convex hull of the measuring points.
                var convexHull = Geometry.GetConvexHull(points);

                // GetDTMZ is applied to the hull points. InterpolateInvalid_z then fills entries
                // still at the Int32.MinValue marker, so missing survey data does not leave the
                // base surface at that marker.
                survey.GetDTMZ(convexHull, 1);
                Geometry.InterpolateInvalid_z(convexHull, Int32.MinValue);

                //cast area to a polygon
                EPolygon2D basePolygon = new EPolygon2D(convexHull);

                TinSurvey tin = null;
                try
                {
                    // A TIN built from the hull points acts as the base surface. Exceptions while
                    // building it are swallowed, and only a null TIN skips the grid pass.
                    tin = new TinSurvey();
                    tin.EModel.Name = "BaseTin";
                    tin.LoadPoints(convexHull);
                }
                catch (Exception)
                {
                }


                if (tin != null)
                {
                    //find all the tiles in the survey that is touched by the polygon
                    var tilePoints = Geometry.getTilesInBoundary(basePolygon, tree.mapSize_cm(32));
                    var cellsize = survey.GetCellsize();
                    var surveyZ = new List<double>();
                    var convexHullZ = new List<double>();


                    foreach (int[] i in tilePoints)
                    {
                        var a = new int[] { i[0], i[1] };
                        // Converts the tile index into the tile origin in easting and northing.
                        tree.tile2en(a[0], a[1], 32, out long x, out long y);

                        var oriX = (int)x;
                        var oriY = (int)y;
                        /// Go trough every x and y pos in tile
                        int mapsize = tree.m_mapInfo.mapsize;
                        for (int moveY = 0; moveY < mapsize; moveY++)
                        {
                            for (int moveX = 0; moveX < mapsize; moveX++)
                            {
                                // Cell positions step by the survey cell size from the tile
                                // origin. Only cells inside the hull contribute, and both lists
                                // grow together, so they stay the same length and aligned.
                                var posX = oriX + moveX * cellsize;
                                var posY = oriY + moveY * cellsize;
                                EVector3D tilepos = new EVector3D(posX, posY);
                                if (basePolygon.pointInside(tilepos))
                                {
                                    convexHullZ.Add(tin.GetDTMZ(posX, posY));
                                    surveyZ.Add(survey.GetDTMZ(posX, posY));
                                }
                            }
                        }
                    }
                    Geometry.InterpolateInvalid_z(convexHullZ, Int32.MinValue);
                    // Gaps in both height lists are interpolated before subtraction, so marker
                    // values never enter the volume.
                    Geometry.InterpolateInvalid_z(surveyZ, Int32.MinValue);

                    double volume = 0;
                    double negativeVolume = 0;

                    // Area of one cell after scaling by 0.01 twice; a 50-unit cell gives 0.25.
                    double pointArea = cellsize * 0.01 * cellsize * 0.01;

                    for (int i = 0; i < convexHullZ.Count; i++)
                    {
                        // Base surface minus survey surface, scaled by 0.01. For example, base
                        // 1200 and survey 1000 give 2.0, which adds 2.0 × 0.25 = 0.5 for a 50-unit
                        // cell. Only cells where the base lies above the survey increase the
                        // returned volume.
                        double height2 = (convexHullZ[i] - surveyZ[i]) * 0.01;
                        if (height2 < 0)
                        {
                            negativeVolume += pointArea * height2;
                        }
                        else
                        {
                            volume += pointArea * height2;
                        }
                    }
                    height = volume;

                    // Caches the result with the point hash, so the grid walk repeats only when
                    // the measuring points change.
                    ev._volumeCache = new Tuple<int, double>(hash, height);
                }
            }
            // The result is stored on the event whenever the cache check did not return first.
            ev.Volume = height;
            return height;
        }

        /// <summary>
        /// gets the height
        /// </summary>
        public static double GetHeight(Event ev)
        {
            // Height is the spread between the lowest and highest DTM z at the measuring points.
            // Without a survey, the stored height is kept.
            var survey = GlobalSingleton.DataModel.GetSurvey();
            if (survey != null)
            {
                List<EVector3D> points = ev.GetHeightMeasurePoints(25);

                // With fewer than two points no spread can be measured, so the stored height is
                // returned.
                if (points.Count <= 1)
                {
                    ev.Height = ev.Height;
                    return ev.Height;
                }
                double height = 0;


                // Fills the points' z from the survey. Points left at Int32.MinValue are excluded
                // from the min and max below.
                survey.GetDTMZ(points, 1);

                double min = Int32.MaxValue;
                double max = Int32.MinValue;
                foreach (EVector3D point in points.Where(vec => vec.z != Int32.MinValue))
                {
                    min = Math.Min(min, point.z);
                    max = Math.Max(max, point.z);
                }

                // If no point got a valid z, the height stays 0. For example, z values 1000 and
                // 1250 give (1250 - 1000) × 0.01 = 2.5.
                if (max != Int32.MinValue && min != Int32.MaxValue)
                {
                    height = (max - min) * 0.01;
                }

                // Writes the new height back to the event, so the stored value follows the survey.
                ev.Height = height;
                return height;
            }

            ev.Height = ev.Height;
            return ev.Height;
        }

        /// <summary>
        /// Longitude in degrees from the event's easting and northing, or 0 when no geodesy is set
        /// up.
        /// </summary>
        private static double GetGeoEast(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return 0;
            }

            return
                GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(new EVector2D(ev.Location_m.x, ev.Location_m.y))
                    .x;
        }

        /// <summary>
        /// Latitude in degrees, or 0 without geodesy.
        /// </summary>
        private static double GetGeoNorth(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return 0;
            }

            return
                GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(new EVector2D(ev.Location_m.x, ev.Location_m.y))
                    .y;
        }

        /// <summary>
        /// Get the latitude in Degrees
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLatitudeDegree(Event ev)
        {
            // Each latitude getter repeats the conversion, splits xy.y into degrees, minutes,
            // seconds and milliseconds, and keeps one part. Without geodesy the result is empty
            // text.
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.y, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            // Three-digit padding, so 5 degrees becomes "005".
            return string.Format("{0:000}", intOutDegrees);
        }

        /// <summary>
        /// Get the latitude in Minutes
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLatitudeMinutes(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.y, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            // Two-digit padding, so 7 minutes becomes "07".
            return string.Format("{0:00}", intOutMinutes);
        }

        /// <summary>
        /// Get the latitude in Seconds
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLatitudeSeconds(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.y, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            return string.Format("{0:00}", intOutSeconds);
        }

        /// <summary>
        /// Get the latitude in Millisecond
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLatitudeMillisecond(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.y, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            // Three-digit padding, so 42 becomes "042".
            return string.Format("{0:000}", intOutMillisecond);
        }

        /// <summary>
        /// Get the latitude Cardinal Point
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLatitudeCardinal_Point(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            // A latitude of exactly zero counts as north.
            if (xy.y < 0)
                return "S";
            else return "N";
        }

        /// <summary>
        /// Get the longitude in Degrees
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLongitudeDegree(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            // The longitude getters split xy.x instead of xy.y, with the same padding as latitude.
            Geometry.getDegreesMinutesSeconds(xy.x, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            return string.Format("{0:000}", intOutDegrees);
        }

        /// <summary>
        /// Get the longitude in Minutes
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLongitudeMinutes(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.x, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            return string.Format("{0:00}", intOutMinutes);
        }

        /// <summary>
        /// Get the longitude in Seconds
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLongitudeSeconds(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.x, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            return string.Format("{0:00}", intOutSeconds);
        }

        /// <summary>
        /// Get the longitude in Millisecond
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLongitudeMillisecond(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            int intOutDegrees;
            int intOutMinutes;
            int intOutSeconds;
            int intOutMillisecond;
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            Geometry.getDegreesMinutesSeconds(xy.x, out intOutDegrees, out intOutMinutes, out intOutSeconds, out intOutMillisecond);
            return string.Format("{0:000}", intOutMillisecond);
        }

        /// <summary>
        /// Get the longitude Cardinal Point
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private string GetLongitudeCardinal_Point(Event ev)
        {
            if (GlobalSingleton.DataModel.GetGeodesy() == null)
            {
                return string.Empty;
            }
            var geoNorth = ev.Location_m.y;
            var geoEast = ev.Location_m.x;
            var xy = GlobalSingleton.DataModel.GetGeodesy()
                .EN2LonLat_deg(new EVector2D(geoEast, geoNorth));
            // A longitude of exactly zero counts as east.
            if (xy.x < 0)
                return "W";
            else return "E";
        }

        /// <summary>
        /// Gets the width of the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        public static double GetWidth(Event ev)
        {
            // A stored non-zero width wins; 0 means "not set", and the event is asked to compute
            // one.
            double width = ev.Width;
            if (width != 0)
            {
                return width;
            }
            return ev.GetWidth();
        }

        /// <summary>
        /// Gets the diameter of the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetDiameter(Event ev)
        {
            return ev.GetDiameter();
        }

        /// <summary>
        /// Gets the Length of the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        public static double GetLength(Event ev)
        {
            // With a linked event, the linked length is the length, even when it is 0 and a stored
            // length exists.
            if (ev.LinkedEvent != null)
            {
                return ev.LinkedLength;
            }
            
            double length = ev.Length;
            if (length != 0)
            {
                return length;
            }
            return ev.GetLength();
        }

        /// <summary>
        /// Gets the Rotation of the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetRotation(Event ev)
        {
            //Only if numbers set else automated
            double rotation = ev.Rotation;
            // Same rule as width: a stored non-zero rotation wins, and 0 asks the event to compute
            // one.
            if (rotation != 0)
            {
                return rotation;
            }
            return ev.GetRotation();
        }

        /// <summary>
        /// Gets the kp of the event in KP
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetKP(Event ev)
        {
            // Without a runline the KP is 0, the same value an event at the runline start would
            // get. GetNearestRunline is called first, and the KP is then read through ev.runline.
            if (ev.GetNearestRunline() == null)
            {
                return 0;
            }
            return ev.runline.PositionToKp(ev.Location_m);
        }

        /// <summary>
        /// Gets the date for the event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static DateTime GetDate(Event ev)
        {
            // The event time comes from the data model's position-to-time lookup; every time-based
            // getter here goes through this.
            return GlobalSingleton.DataModel.getTimeForPosition(ev);
        }

        /// <summary>
        /// Gets the depth of the event in DTM
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetDTMDepth(Event ev)
        {
            var survey = GlobalSingleton.DataModel?.GetSurvey();
            if (survey != null)
            {
                // Queries the survey at the event position scaled by 100 and scales the result
                // back by 0.01. Without a survey the result is 0.
                return survey.GetBestZ(ev.Location_m.x * 100, ev.Location_m.y * 100, "Average", 100000) * 0.01;
            }
            else return 0;
        }

        /// <summary>
        /// Gets the distance from the event to the DTM in meters.
        /// Negative numbers with the event above the seabed
        /// </summary>
        private static double GetDistanceToSeabed(Event ev)
        {
            // For example, a DTM depth of -50 with event z -48 gives -2. Without a survey this is
            // just the negated z.
            return GetDTMDepth(ev) - ev.Location_m.Z;
        }

        /// <summary>
        /// Gets the closest Pipe to an event
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static EPipeLine GetClosestPipe(Event ev)
        {
            // The pipe is chosen by KP, not by distance: the first pipe in selectable order whose
            // KP range contains the event KP, with 0.001 tolerance at each end.
            var selectables = GlobalSingleton.DataModel.getSelectables<EPipeLine>();
            if (selectables.Any())
            {
                // Return the first pipe whose KP range covers the KP of the event.
                if (selectables.Any(x => x.m_vPoints_cm.Any()))
                {
                    var position = GetKP(ev);
                    // Overlapping pipes resolve to whichever comes first; no match returns null.
                    return selectables.Where(x => x.minKP - 0.001 <= position && x.maxKP + 0.001 >= position).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the diameter to the pipe segment
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetPipeDiameter(Event ev)
        {
            //Get the closest pipe
            EPipeLine closestPipe = GetClosestPipe(ev);
            if (closestPipe != null)
            {
                //Find the event position in meters
                EVector3D pos = ev.GetCenterPositionENZ_cm() * 0.01;
                //If the event position is known
                if (pos != null)
                {
                    //Find the KP to the pipe
                    double kp = GlobalSingleton.DataModel.GetKp(pos);

                    // The KP is computed again from the event's centre position through the data
                    // model, not taken from GetKP. The diameter is read in centimetres and
                    // returned in metres.
                    return closestPipe.getPipeDiameterAtKp_cm(kp) * 0.01;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the distance from the track center point to the mark. using a pipe segment whick is closest 
        /// The calculation is done using the closest normal
        /// </summary>
        /// <param name="ev">Event to get the data from</param>
        private static double GetDistanceToPipe(Event ev)
        {
            //Get the pipe segment the track is closest to in cm
            EPipeLine closestPipe = GetClosestPipe(ev);
            // For example, an event 120 cm from the pipe point along the normal gives 1.2,
            // negative on the other side. The result is 0 when no pipe covers the event KP.
            if (closestPipe != null)
            {
                //the KP of the event
                var eventKP = GetKP(ev);
                //Follow the closest pipe segment to the event KP
                var pipePoints = closestPipe.m_vPoints_cm;
                var pipeKPList = closestPipe.m_vKPList;
                var pointOnPipe = Geometry.PointAlongLine(pipePoints, pipeKPList, eventKP);
                var normal = closestPipe.getInterpolatedNormalAt(eventKP);

                //Return the distance found along the normal
                return ((ev.Location_m * 100) - pointOnPipe).dot(normal) * 0.01;
            }
            return 0;
        }

        /// <summary>
        /// Gets the distance from the event to the track in meters
        /// </summary>
        private static double GetDistanceToTrack(Event ev)
        {
            // Track position at the event time on the active track, in centimetres.
            var track = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(GetDate(ev), true);
            if (track != null)
            {
                EVector3D normal = null;
                // 1e300 is GetKpAndNormal's failure value; with no normal no sign can be decided,
                // so 0 is returned. The normal is passed by reference for the call to fill.
                if (GlobalSingleton.DataModel.GetKpAndNormal(track * 0.01, ref normal) == 1e300)
                {
                    return 0;
                }
                // Horizontal distance in metres; the sign is set next from the normal.
                double dist = track.horizontalDistance(ev.Location_m * 100) * 0.01;
                // The result is negative when the vector from event to track points against the
                // normal. For example, a 3 m distance with a negative dot product returns -3.
                if ((track - ev.Location_m * 100).dot(normal) * 0.01 < 0)
                {
                    return dist * -1.0;
                }

                return dist;
            }
            else return 0;
        }

        /// <summary>
        /// Gets the distance from the event to the Runline in meters
        /// </summary>
        private static double GetDistanceToRunline(Event ev)
        {
            var runline = ev.GetNearestRunline();
            if (runline == null)
            {
                return 0;
            }
            EVector3D closestpoint = null;
            double kp = 0;
            double distance = 0;
            // positionToEverything fills distance and kp by reference. This getter keeps the
            // distance; GetDistanceAlongRunline keeps the kp from the same call.
            runline.positionToEverything(ev.Location_m, ref closestpoint, ref distance, ref kp);
            //got result in meter
            return distance;
        }


        /// <summary>
        /// Gets the distance along the runline to the the point perpendicular to the position of the event
        /// </summary>
        private static double GetDistanceAlongRunline(Event ev)
        {

            var runline = ev.GetNearestRunline();
            if (runline == null)
            {
                return 0;
            }
            EVector3D closestpoint = null;
            double kp = 0;
            double distance = 0;
            // Same call as in GetDistanceToRunline; the kp output is returned as the distance
            // along the runline.
            runline.positionToEverything(ev.Location_m, ref closestpoint, ref distance, ref kp);
            //got result in meter

            //the length along the runline
            return kp;
        }

        /// <summary>
        /// The pipe here is the one whose bounding-box centre is horizontally nearest the event,
        /// which can differ from GetClosestPipe's KP-based choice. Returns empty text when no pipe
        /// has points or the event is null.
        /// </summary>
        private static string GetClockPositionOnPipe(Event ev, ClockType clockType)
        {
            var selectables = GlobalSingleton.DataModel.getSelectables<EPipeLine>();
            if (selectables.Any() && selectables.Any(x => x.m_vPoints_cm.Any()) && ev != null)
            {
                //Get the point on the pipe that is closest to the event 
                EPipeLine closestPipe = selectables
                    .Where(x => x.GetBoundingBox() != null)
                    .OrderBy(x =>
                        new EVector3D(x.GetBoundingBox().Center.x, x.GetBoundingBox().Center.y, x.GetBoundingBox().Center.z)
                         .horizontalDistance(ev.Location_m * 100))
                    .FirstOrDefault();
                if (closestPipe != null)
                {
                    //Use the point on the pipe to calculate a clock pos with the rest of the function, x and y are used for the calculation
                    var points = closestPipe.m_vPoints_cm;
                    var kpList = closestPipe.m_vKPList;
                    var kp = GetKP(ev);
                    var pointAlongLine = Geometry.PointAlongLine(points, kpList, kp);
                    var normal = closestPipe.getInterpolatedNormalAt(kp);
                    var evPos = ev.Location_m * 100;
                    // x is the signed offset across the pipe along its normal and y the height
                    // above the pipe point, both in centimetres.
                    var x = normal.dot(evPos - pointAlongLine);
                    var y = evPos.z - pointAlongLine.z;

                    // The project's SideOfPipeOnPipeMark setting decides the side when x is
                    // practically zero.
                    return GetClockPosition(x, y, clockType, GlobalSingleton.DataModel.projectSettings.eventSettings.SideOfPipeOnPipeMark);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the clock position of a given x y point. Y coordinates is height, and the x coordinate is horizontal
        /// </summary>
        /// <example>
        /// The x,y 0,1 point would be clock position 12 and 0
        /// </example>
        /// <param name="x">X coordinate for the clock position</param>
        /// <param name="y">Y coordinate for the clock position</param>
        /// <param name="clockType"> Different clock types for getting different numbers out i function</param>
        /// <param name="onPipe"> for when they are in the exact middle</param>
        public static string GetClockPosition(double x, double y, ClockType clockType, PipeSide onPipe)
        {
            // The angle of (-y, x) in degrees, times 2, gives clock minutes on a 12-hour face with
            // 720 per turn. For example, 45 degrees gives 90, which reads 01:30.
            int numberOfClockNumbers = (int)Math.Round((new EVector2D(-y, x)).anglexDEG() * 12 * 60 / 360);
            if (numberOfClockNumbers == 0)
            {
                // 0 maps to 720, so the top reads 12:00 rather than 00:00.
                numberOfClockNumbers = 720;
            }
            // For example, 90 gives 1 hour and 30 minutes.
            int hourswidevalue = numberOfClockNumbers / 60;
            int minuteswideValue = numberOfClockNumbers - hourswidevalue * 60;
            string clockPositionValue = string.Format("{0:00}:{1:00}", hourswidevalue, minuteswideValue);
            // ClockStart keeps the hour part, such as "01:00" for 90.
            string clockPositionValueStart = string.Format("{0:00}:00", hourswidevalue);
            // ClockEnd puts the minute part in the first field, so 90 gives "30:00".
            string clockPositionValueEnd = string.Format("{0:00}:00", minuteswideValue);

            // An offset under 0.001 counts as on the pipe and uses the supplied side. Otherwise a
            // negative x is left and a positive x is right.
            string onSidePosition = GetPipeSideString(Math.Abs(x) < 0.001 ? onPipe : x < 0 ? PipeSide.Left : PipeSide.Right);

            switch (clockType)
            {
                case ClockType.ClockPosition:
                    return clockPositionValue;
                case ClockType.ClockStart:
                    return clockPositionValueStart;
                case ClockType.ClockEnd:
                    return clockPositionValueEnd;
                case ClockType.SideOfPipe:
                    return onSidePosition;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get a string for a given pipe side enum type
        /// </summary>
        /// <param name="pipeSide"> The pipe side to get the string for </param>
        private static string GetPipeSideString (PipeSide pipeSide)
        {
            // Short codes returned as SideOfPipe output; None and unknown values give empty text.
            switch (pipeSide)
            {
                case PipeSide.Left:
                    return "L";
                case PipeSide.Right:
                    return "R";
                case PipeSide.Over:
                    return "O";
                case PipeSide.Under:
                    return "U";
                case PipeSide.TouchingLeft:
                    return "TL";
                case PipeSide.TouchingRight:
                    return "TR";
                case PipeSide.TouchingOver:
                    return "TO";
                case PipeSide.TouchingUnder:
                    return "TU";
                case PipeSide.BothSide:
                    return "B";
                case PipeSide.Circumferential:
                    return "C";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Selects which of GetClockPosition's strings is returned from its single computation.
        /// </summary>
        public enum ClockType
        {
            ClockPosition,
            ClockStart,
            ClockEnd,
            SideOfPipe
        }

        /// <summary>
        /// Pipe side categories. GetClockPosition itself produces only Left, Right or the value
        /// passed in.
        /// </summary>
        public enum PipeSide
        {
            None,
            Left,
            Right,
            Over,
            Under,
            BothSide,
            TouchingLeft,
            TouchingRight,
            TouchingOver,
            TouchingUnder,
            Circumferential
        }

        /// <summary>
        /// Export variant: KP values go through GlobalUnitScheme.GetKPValue with fixed decimals in
        /// the invariant culture.
        /// </summary>
        public static string ReplaceKPKeysWithFormattedValueForExporting(Event e, string keyString, int decimalCount = 6)
        {
            return ReplaceKPKeysWithFormattedValue(e, keyString, decimalCount, true);
        }
        /// <summary>
        /// Viewing variant: KP values are formatted with FormatWithKPUnit.
        /// </summary>
        public static string ReplaceKPKeysWithFormattedValueForViewing(Event e, string keyString, int decimalCount = 6)
        {
            return ReplaceKPKeysWithFormattedValue(e, keyString, decimalCount, false);
        }

        /// <summary>
        /// Parses with the current culture, unlike the invariant parsing elsewhere in this class.
        /// Null or empty text returns false.
        /// </summary>
        public static bool IsDouble(string text)
        {
            double parsedDouble = 0;
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            return Double.TryParse(text, out parsedDouble);
        }

        private static String ReplaceKPKeysWithFormattedValue(Event e, string keyString, int decimalCount, bool forExport)
        {
            // The key is first resolved through the event's dynamic string. An empty result falls
            // back to the raw key, so a bare "[KP]" still works.
            string value = e.GetDynamicString(keyString, false);
            if (String.IsNullOrEmpty(value))
            {
                value = keyString;
            }
            // Raw invariant text keeps a point as the decimal separator, so the calculator can
            // read the substituted expression.
            String kpString = GetKP(e).ToString(CultureInfo.InvariantCulture);
            String linkedKPString = GetLinkedKP(e).ToString(CultureInfo.InvariantCulture);
            // Exact tags are formatted directly, without the calculator.
            if (value.Equals("[KP]"))
            {
                kpString = GetFormattedKP(kpString, decimalCount, forExport);
                return kpString;
            }
            if (value.Equals("[LinkedKP]"))
            {
                linkedKPString = GetFormattedKP(linkedKPString, decimalCount, forExport);
                return linkedKPString;
            }
            // Any text containing "KP" is treated as a possible expression. For example,
            // "[KP]+0.5" with KP 1.2 becomes "1.2+0.5", which evaluates to 1.7 and is then
            // formatted.
            if (value.Contains("KP") || value.Contains("LinkedKP"))
            {
                try
                {
                    String convertedValue = value.Replace("[KP]", kpString).Replace("[LinkedKP]", linkedKPString);
                    double res;
                    if (
                        (new Calculator()).calc(convertedValue, out res, null) && !double.IsNaN(res) && !double.IsInfinity(res))
                    {
                        return GetFormattedKP(res, decimalCount, forExport);
                    }
                }
                catch (Exception)
                {
                    /* Do nothing... */
                }
                // If evaluation fails, the tags are replaced in place, using the viewing format
                // for both variants.
                string kpStringFromated = GetFormattedKP(kpString, decimalCount, false);
                string linkedKPStringFormated = GetFormattedKP(linkedKPString, decimalCount, false);
                return value.Replace("[KP]", kpStringFromated).Replace("[LinkedKP]", linkedKPStringFormated);
            }
            // Text without "KP" in it passes through unchanged.
            return value;
        }

        public static string GetFormattedKP(string kpAsKp, int decimalCount, bool forExport)
        {
            double kp;
            // A failed parse leaves kp at 0, so unreadable text formats as zero.
            double.TryParse(kpAsKp, NumberStyles.Any, CultureInfo.InvariantCulture, out kp);
            return GetFormattedKP(kp, decimalCount, forExport);
        }

        public static string GetFormattedKP(double kp, int decimalCount, bool forExport)
        {
            if (forExport)
            {
                // decimalCount 3 gives the format "F3", so a converted value of 1.5 becomes
                // "1.500".
                return GlobalUnitScheme.GetKPValue(kp).ToString("F" + decimalCount.ToString(),
                CultureInfo.InvariantCulture);
            }
            else
            {
                return kp.FormatWithKPUnit(decimalCount);
            }
        }
    }
}
