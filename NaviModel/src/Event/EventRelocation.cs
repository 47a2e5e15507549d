/*
 * Moves events to new map positions worked out from another source: a pipe, the track, the KP
 * runline, the terrain model, a digitized line, the camera target, the video cursor, or a time, KP
 * or coordinate value stored on the event. The public RelocateEvent overloads choose a
 * LocationFrom* helper from the BasedOn value, and the helper overwrites Location_m. KP and time
 * sources go through CurvedAxis objects, which map a point to an along-axis value, a sideways
 * offset and a height, and back again. The overloads note the location before and after the move,
 * and they queue a Refresh through GlobalSingleton.MF_Invoke only when the location appears to
 * have changed.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using SelroNor;
using Alvetro.Utils;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NaviModel.Event
{

    public class EventRelocation
    {
        /// <summary>
        /// Source used to compute the new location; StaticProperty and Dynamicproperty also need a
        /// PropertyType and a property name.
        /// </summary>
        public enum BasedOn { Pipe, Track, Runline, DTM, DigitizedLine, CameraTarget, VideoCursor, StaticProperty, Dynamicproperty };

        /// <summary>
        /// How a property string is read: as a date/time on the track, as a KP along a runline, or
        /// as "x y [z]" coordinates.
        /// </summary>
        public enum PropertyType { Time, KP, Location };

        /// <summary>
        /// Single-event entry point. Returns without doing anything unless the EventingRelocate
        /// program feature check passes. dol, when given, is passed on as a sideways shift along
        /// the line normal for the pipe, track, runline and digitized-line sources. propertyType
        /// and propertyName are used only by the two property sources.
        /// </summary>
        public static void RelocateEvent(Event ev, BasedOn basedOn, PropertyType propertyType, string propertyName, bool refreshEvent = true, double? dol = null)
        {

            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EventingRelocate)) { return; }

            // The event's KP is read once up front and is used by the Pipe, Runline and
            // DigitizedLine cases.
            double kp = (double)ev.GetDynamicData(DynamicEventData.DynamicEventTypes.KP);
            // A separate copy of the current location, so the change check below compares against
            // the position from before the helper ran.
            Alvetro.Common.MGeometry.EVector3D oldPos = new Alvetro.Common.MGeometry.EVector3D(ev.Location_m);

            switch (basedOn)
            {
                case BasedOn.Pipe:
                    LocationFromPipe(ref ev, kp, null, dol);
                    break;
                case BasedOn.Track:
                    LocationFromTrack(ref ev, dol);
                    break;
                case BasedOn.Runline:
                    LocationFromRunline(ref ev, kp, dol);
                    break;
                case BasedOn.DTM:
                    LocationFromDTM(ref ev);
                    break;
                case BasedOn.DigitizedLine:
                    LocationFromDigitizedLine(ref ev, kp, null, dol);
                    break;
                case BasedOn.CameraTarget:
                    LocationFromCameraTarget(ref ev);
                    break;
                case BasedOn.VideoCursor:
                    LocationFromVideoCursor(ref ev);
                    break;
                case BasedOn.StaticProperty:
                    LocationFromStaticProperty(ref ev, propertyType, propertyName);
                    break;
                case BasedOn.Dynamicproperty:
                    LocationFromDynamicProperty(ref ev, propertyType, propertyName);
                    break;
            }


            // Refresh is skipped when refreshEvent is false or when the chosen source left the
            // location unchanged, for example when no pipe covers the event's KP.
            if (refreshEvent && !ev.Location_m.equalTo(oldPos))
            {
                GlobalSingleton.MF_Invoke(delegate
                {
                    ev.Refresh(ev);
                });
            }
        }

        /// <summary>
        /// The dynamic value is formatted as "yyyy/MM/dd HH:mm:ss.fff" so that a time value can be
        /// parsed back by DateTime.TryParse in the Time case.
        /// </summary>
        private static void LocationFromDynamicProperty(ref Event ev, PropertyType propertyType, string propertyName)
        {
            string value = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(propertyName), 3, "yyyy/MM/dd HH:mm:ss.fff");

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            LocationFromProperty(ref ev, propertyType, value);
        }

        private static void LocationFromStaticProperty(ref Event ev, PropertyType propertyType, string propertyName)
        {
            string value = ev.GetStaticValue(propertyName);

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            LocationFromProperty(ref ev, propertyType, value);
        }
        /// <summary>
        /// The list form always reads static values; the dynamic list form is reached by calling
        /// LocationFromProperty directly with isStatic false.
        /// </summary>
        private static void LocationFromStaticProperty(ref List<Event> evs, PropertyType propertyType, string propertyName)
        {
            LocationFromProperty(ref evs, propertyType, propertyName, true);
        }

        /// <summary>
        /// List version of the property relocation. Each event is skipped when its property is null
        /// or empty. The KP and Time cases build their axes once and reuse them for every event,
        /// instead of rebuilding them per event as the single-event version does.
        /// </summary>
        private static void LocationFromProperty(ref List<Event> evs, PropertyType propertyType, string propertyName, bool isStatic)
        {
            // Always true, so it never blocks the coordinate parse in the Location case.
            bool defaultZSearch = true;

            switch (propertyType)
            {
                case PropertyType.KP:

                    double num;
                    // Each selectable runline is tried in turn. A later runline starts from the
                    // location set by an earlier one, so the last runline that returns a point
                    // decides the final location.
                    foreach (Runline.NMRunline runline in GlobalSingleton.DataModel.getSelectables<Runline.NMRunline>())
                    {
                        PolylineCollectionParameters par = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, runline as ENMSelectable);
                        runline.getPolylineCollection(par);

                        List<EVector3D> points = par.getAllPoints();
                        // The axis is parameterized by the KP of each runline vertex, so the first
                        // axis coordinate is a KP value.
                        List<double> relevantKps = points.Select(point => GlobalSingleton.DataModel.GetKp(point)).ToList();

                        CurvedAxis axis = new CurvedAxis(points, relevantKps);

                        foreach (Event ev in evs)
                        {
                            string value = "";
                            if (isStatic)
                            {
                                value = ev.GetStaticValue(propertyName);
                                if (string.IsNullOrEmpty(value)) continue;
                            }

                            if (!isStatic)
                            {
                                value = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(propertyName), 3, "yyyy/MM/dd HH:mm:ss.fff");
                                if (string.IsNullOrEmpty(value)) continue;
                            }

                            // Commas become dots before parsing, so "12,5" and "12.5" both give
                            // 12.5.
                            if (double.TryParse(value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                            {
                                double s, texKp, z;
                                // The event is projected onto the axis to keep its sideways offset
                                // (texKp) and height (z). Only the along-axis value is then
                                // replaced by the parsed KP, so an event 3 m off the line stays 3
                                // m off at the new KP.
                                axis.xyz2stz(ev.Location_m, out s, out texKp, out z);
                                EVector3D newEvP = axis.stz2xyz(new EVector3D(num, texKp, z));

                                if (newEvP != null)
                                {
                                    ev.Location_m = newEvP;
                                }
                            }

                        }
                    }

                    break;

                case PropertyType.Time:
                    // Uses whatever getTrack(null) returns; without a track, nothing can be
                    // relocated by time.
                    ETrack track = GlobalSingleton.DataModel.getTrack(null);

                    if (track == null)
                    {
                        GlobalSingleton.LogError("No Track found for Event Relocation based on time");
                        return;
                    }

                    // The time-parameterized track pieces are built once for the whole list.
                    List<CurvedAccessHelper> accessHelpers = CurvedAccessHelpers(track);

                    foreach (Event ev in evs)
                    {
                        string value = "";

                        if (isStatic)
                        {
                            value = ev.GetStaticValue(propertyName);
                            if (string.IsNullOrEmpty(value)) continue;
                        }

                        if (!isStatic)
                        {
                            value = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(propertyName), 3, "yyyy/MM/dd HH:mm:ss.fff");
                            if (string.IsNullOrEmpty(value)) continue;
                        }

                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time))
                        {
                            RelocateAccordingToDateTime(track, ev, accessHelpers, time);
                        }

                        if (DateTime.TryParseExact(value, "yyyy/MM/dd HH.mm.ss.fff", CultureInfo.InvariantCulture,
                         DateTimeStyles.AssumeLocal, out DateTime time2))
                        {
                            RelocateAccordingToDateTime(track, ev, accessHelpers, time2);
                        }
                    }
                    break;
                case PropertyType.Location:

                    foreach (Event ev in evs)
                    {
                        string value = "";
                        if (isStatic)
                        {
                            value = ev.GetStaticValue(propertyName);
                            if (string.IsNullOrEmpty(value)) continue;
                        }

                        if (!isStatic)
                        {
                            value = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(propertyName), 3, "yyyy/MM/dd HH:mm:ss.fff");
                            if (string.IsNullOrEmpty(value)) continue;
                        }

                        // Spaces, commas and semicolons separate the numbers, and dots are read as
                        // decimal points. For example, "100.5 200" gives x = 100.5 and y = 200.
                        string[] parts = value.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                        // Needs at least two numeric parts. The first two numbers become x and y
                        // directly, with no transformation.
                        if (parts.Count() >= 2 && defaultZSearch && double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                            double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
                        {
                            // The current height is kept unless a third number parses.
                            double z = ev.Location_m.z;
                            if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double locHeight))
                            {
                                z = locHeight;
                            }

                            ev.Location_m = new EVector3D(x, y, z);
                        }

                    }

                    break;

            }
        }

        /// <summary>
        /// Builds one CurvedAxis per continuous piece of every track line. SplitTrackLine breaks a
        /// line at long gaps, using 150 as the threshold, so that interpolation never crosses a
        /// gap. Each axis is parameterized by seconds since the earliest time in its piece: times
        /// 10:00:00, 10:00:02 and 10:00:05 become 0, 2 and 5.
        /// </summary>
        private static List<CurvedAccessHelper> CurvedAccessHelpers(ETrack track)
        {
            var trackLines = track.getChildren<TrackLine>();
            List<CurvedAccessHelper> helper = new List<CurvedAccessHelper>();
            foreach (TrackLine trackLine in trackLines)
            {
                //Splitting if there are long gaps between points
                TrackLineSplitter.SplitTrackLine(trackLine.m_vNavRecords, out var allPoints, out var allTimes, 150);


                for (int i = 0; i < allPoints.Count; i++)
                {
                    var points = allPoints[i];
                    var times = allTimes[i];

                    DateTime min = times.Min();
                    DateTime max = times.Max();
                    CurvedAxis ca = new CurvedAxis(points, times.Select((x) => (x - min).TotalSeconds).ToList());
                    helper.Add(new CurvedAccessHelper() { ca = ca, min = min, max = max });
                }
            }

            return helper;
        }

        /// <summary>
        /// Moves the event to where the track was at the given time while keeping its sideways
        /// offset. tmp2 is the piece that covers the time the track gives for the event's current
        /// position. tmp is the piece that covers the target time. The event is projected onto tmp2
        /// to get its offset and height, and those are placed on tmp at the target time measured in
        /// seconds from tmp.min.
        /// </summary>
        private static void RelocateAccordingToDateTime(ETrack track, Event ev, List<CurvedAccessHelper> cas, DateTime time)
        {
            EVector3D newPos = new EVector3D(0, 0, 0);
            DateTime eventTrackTime;
            TrackLine line;
            // The location is scaled by 100 for the track lookups, and the result is scaled back
            // by .01 below.
            eventTrackTime = track.getTimeForPosition(ev.Location_m * 100, out line, false);
            double s = double.NaN, tex = double.NaN, z_ = double.NaN;
            CurvedAccessHelper tmp = null;
            CurvedAccessHelper tmp2 = null;
            foreach (CurvedAccessHelper ch in cas)
            {
                if (eventTrackTime >= ch.min && eventTrackTime <= ch.max)
                {
                    tmp2 = ch;
                }

                if (time >= ch.min && time <= ch.max)
                {
                    tmp = ch;
                }


                // Stops at the first piece that completes both matches; if several pieces overlap
                // a time, an earlier match can be replaced before both are found.
                if (tmp != null && tmp2 != null) break;
            }

            // When no piece covers the event's current track time, s, tex and z_ stay NaN, and the
            // result then fails the NaN check below.
            tmp2?.ca.xyz2stz(ev.Location_m * 100, out s, out tex, out z_);

            newPos = tmp?.ca.stz2xyz(new EVector3D((time - tmp.min).TotalSeconds, tex, z_)) * .01;


            // A null result returns here only when no piece covered the target time.
            if (newPos == null || newPos.Equals(new EVector3D(0, 0, 0)))
            {
                if (tmp == null) return;
            }

            // The location is written only when the result exists and has no NaN component.
            if (newPos != null && EVector3D.ContainsNaN(newPos) == 0)
            {
                ev.Location_m = newPos;
            }
        }

        /// <summary>
        /// Single-event property relocation. Unlike the list version, the Time case returns after
        /// the first parse that succeeds, so the exact-format parse is tried only when the general
        /// parse fails.
        /// </summary>
        private static void LocationFromProperty(ref Event ev, PropertyType propertyType, string value)
        {
            bool defaultZSearch = true;

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            switch (propertyType)
            {
                case PropertyType.KP:

                    double num;
                    // Nothing moves when the value is not a number. Otherwise every runline is
                    // tried, and the last one that returns a point wins, as in the list version.
                    if (double.TryParse(value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                    {
                        foreach (Runline.NMRunline runline in GlobalSingleton.DataModel.getSelectables<Runline.NMRunline>())
                        {
                            PolylineCollectionParameters par = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, runline as ENMSelectable);
                            runline.getPolylineCollection(par);
                            List<EVector3D> points = par.getAllPoints();
                            List<double> relevantKps = points.Select(point => GlobalSingleton.DataModel.GetKp(point)).ToList();

                            CurvedAxis axis = new CurvedAxis(points, relevantKps);
                            double s, texKp, z;
                            axis.xyz2stz(ev.Location_m, out s, out texKp, out z);
                            EVector3D newEvP = axis.stz2xyz(new EVector3D(num, texKp, z));

                            if (newEvP != null)
                            {
                                ev.Location_m = newEvP;
                            }
                        }
                    }

                    break;

                case PropertyType.Time:
                    ETrack track = GlobalSingleton.DataModel.getTrack(null);

                    if (track == null)
                    {
                        GlobalSingleton.LogError("No Track found for Event Relocation based on time");
                        return;
                    }

                    // The track pieces are rebuilt on every single-event call.
                    List<CurvedAccessHelper> accessHelpers = CurvedAccessHelpers(track);

                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time))
                    {
                        RelocateAccordingToDateTime(track, ev, accessHelpers, time);
                        return;
                    }

                    if (DateTime.TryParseExact(value, "yyyy/MM/dd HH.mm.ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time2))
                    {
                        RelocateAccordingToDateTime(track, ev, accessHelpers, time2);
                        return;
                    }

                    break;
                case PropertyType.Location:
                    // Same split and parse as the list version: "100.5 200" gives x = 100.5 and y
                    // = 200, with z kept; "100.5;200;-30" also sets z to -30.
                    string[] parts = value.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Count() >= 2 && defaultZSearch && double.TryParse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                        double.TryParse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double y))
                    {
                        double z = ev.Location_m.z;
                        if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double locHeight))
                        {
                            z = locHeight;
                        }

                        ev.Location_m = new EVector3D(x, y, z);
                    }
                    break;
            }
        }



        /// <summary>
        /// List entry point. Unlike the single-event overload, it does not check the program
        /// feature and takes no dol. Change detection XORs the hash codes of all locations before
        /// and after, and a refresh is queued only when the two results differ.
        /// </summary>
        public static void RelocateEvent(List<Event> vEvents, BasedOn basedOn, PropertyType propertyType, string propertyName, bool refreshEvents = true)
        {
            // Aggregate without a seed throws on an empty sequence, so an empty list returns here
            // first.
            if (!vEvents.Any()) return;
            int old = vEvents.Select(x => x.Location_m.GetHashCode()).Aggregate((a, b) => a ^ b);

            switch (basedOn)
            {
                case BasedOn.Pipe:

                    var vPipes = GlobalSingleton.DataModel.getSelectables<EPipeLine>();
                    double offset = 0;

                    // The user is asked for a shift along the pipe. When the dialog does not
                    // succeed, the shift is 0.
                    if (!EUtil.GetUserValueUseXYUnit("Shift Events along pipe by " + GlobalUnitScheme.GetXYUnitShortName(), "Relocate Event Based On Pipe", ref offset, "xyOffsetPipeShift"))
                    {
                        // if not succesfull reset value
                        offset = 0;
                    }

                    // The offset is multiplied by .001 before it is added to the KP, so an entry
                    // of 500 moves each event 0.5 KP units along the pipe. The pipe list is
                    // fetched once and shared by all events.
                    vEvents.ForEach(x => { double kp = (double)x.GetDynamicData(DynamicEventData.DynamicEventTypes.KP); LocationFromPipe(ref x, kp, vPipes, null, offset * .001); });
                    break;
                case BasedOn.Track:
                    LocationFromTrack(vEvents);
                    break;
                case BasedOn.Runline:
                    vEvents.ForEach(x => { LocationFromRunline(ref x, (double)x.GetDynamicData(DynamicEventData.DynamicEventTypes.KP)); });
                    break;
                case BasedOn.DTM:
                    vEvents.ForEach(x => LocationFromDTM(ref x));
                    break;
                case BasedOn.DigitizedLine:
                    var vLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
                    vEvents.ForEach(x => { LocationFromDigitizedLine(ref x, (double)x.GetDynamicData(DynamicEventData.DynamicEventTypes.KP), vLines); });
                    break;
                case BasedOn.CameraTarget:
                    vEvents.ForEach(x => LocationFromCameraTarget(ref x));
                    break;
                case BasedOn.VideoCursor:
                    vEvents.ForEach(x => LocationFromVideoCursor(ref x));
                    break;
                case BasedOn.StaticProperty:
                    LocationFromStaticProperty(ref vEvents, propertyType, propertyName);
                    break;
                case BasedOn.Dynamicproperty:
                    LocationFromProperty(ref vEvents, propertyType, propertyName, false);
                    break;
            }
            int newOne = vEvents.Select(x => x.Location_m.GetHashCode()).Aggregate((a, b) => a ^ b);
            if (refreshEvents && old != newOne)
            {
                GlobalSingleton.MF_Invoke(delegate
                {
                    vEvents.ForEach(x => x.Refresh(x));
                });
            }
        }

        /// <summary>
        /// The source positions are multiplied by .01 before being stored in Location_m.
        /// </summary>
        private static void LocationFromCameraTarget(ref Event ev)
        {
            ev.Location_m = GlobalSingleton.glp.Camera.TargetENZ_cm * .01;
        }

        private static void LocationFromVideoCursor(ref Event ev)
        {
            ev.Location_m = GlobalSingleton.DataModel.GetCurrentVideoPosition_cm() * .01;
        }

        /// <summary>
        /// Uses the first digitized line whose KP range contains the event's KP. If none does, the
        /// location is left unchanged. The position and the optional normal are both interpolated
        /// by KP along the line's points.
        /// </summary>
        private static void LocationFromDigitizedLine(ref Event ev, double eventKp, List<EDigitizedLine> vLines = null, double? dol = null)
        {
            if (vLines == null) vLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
            EDigitizedLine l = vLines.FirstOrDefault(x => x.m_dMinKP <= eventKp && x.m_dMaxKP >= eventKp);
            if (l == null)
            {
                return;
            }
            int res = 0;
            double dummy = 0;
            EVector3D p = Alvetro.Common.MGeometry.Geometry.PointAlongLine(l.m_vPointList_cm, l.m_vKP, eventKp, ref res, ref dummy) * .01;
            ev.Location_m = p;

            if (dol.HasValue)
            {
                // The normal at that KP is found by interpolating the per-vertex normal list with
                // the same KP values, then scaled by dol.
                EVector3D normal = Alvetro.Common.MGeometry.Geometry.PointAlongLine(Alvetro.Common.MGeometry.Geometry.CalculateNormalList(l.m_vPointList_cm), l.m_vKP, eventKp);
                ev.Location_m += normal * dol.Value;
            }
        }

        /// <summary>
        /// Only the height changes: it is replaced with the survey's best Z at the event's x, y,
        /// and x and y stay as they are.
        /// </summary>
        private static void LocationFromDTM(ref Event ev)
        {
            // A ref parameter cannot be captured by a lambda, so the event is wrapped in an array.
            // Parallel.Invoke waits for its single action to finish, so the new height is in place
            // when this method returns.
            Event[] events = new Event[] { ev };

            // A result equal to int.MinValue becomes 0 before scaling, so the event is set to
            // height 0 instead of that value.
            Parallel.Invoke(() => { var survey = GlobalSingleton.DataModel.GetSurvey(); if (survey != null) { double bestZ = survey.GetBestZ(events[0].Location_m.x * 100, events[0].Location_m.y * 100, "Average", 100000); if (bestZ == -2147483648) { bestZ = 0; } events[0].Location_m.z = bestZ * .01; } });
        }

        /// <summary>
        /// Places the event on the first pipe whose KP range contains eventKp + offsetKp. If no
        /// pipe matches, the location is left unchanged.
        /// </summary>
        private static void LocationFromPipe(ref Event ev, double eventKp, List<EPipeLine> vPipes = null, double? dol = null, double offsetKp = 0)
        {
            EVector3D p = GetPipeLocationFromEvent(eventKp + offsetKp, vPipes, out EPipeLine closestPipe, out int ii);

            if (p != null)
            {
                // Lowers the point by half the pipe diameter at vertex ii. The diameter is scaled
                // by .01 like the position.
                p.z -= (closestPipe.getPipeDiameterAt_cm(ii) * .5) * .01;

                ev.Location_m = p;

                if (dol.HasValue)
                {
                    // The normal is taken at vertex ii, not interpolated between vertices.
                    EVector3D normal = closestPipe.getNormalAt(ii);
                    ev.Location_m += normal * dol.Value;
                }
            }
        }

        /// <summary>
        /// Returns the interpolated pipe point for a KP, scaled by .01, or null when no pipe covers
        /// it. ii is -1 in that case; otherwise it is the index that PointAlongLine reports for the
        /// segment used.
        /// </summary>
        public static EVector3D GetPipeLocationFromEvent(double eventKp, List<EPipeLine> vPipes, out EPipeLine closestPipe, out int ii)
        {
            ii = -1;
            if (vPipes == null) vPipes = GlobalSingleton.DataModel.getSelectables<EPipeLine>();
            closestPipe = vPipes.FirstOrDefault(x => x.minKP <= eventKp && x.maxKP >= eventKp);

            if (closestPipe == null)
            {
                return null;
            }

            ii = 0;
            double s = 0;

            return Alvetro.Common.MGeometry.Geometry.PointAlongLine(closestPipe.m_vPoints_cm, closestPipe.m_vKPList, eventKp, ref ii, ref s) * .01;
        }

        /// <summary>
        /// For each event, the KP is turned into a position, the position into a track time, and
        /// the time into a position on the active track. This snaps the event onto the track at its
        /// KP. vDol, when given, must have one entry per event, matched by index.
        /// </summary>
        private static void LocationFromTrack(List<Event> vEvents, List<double> vDol = null)
        {
            for (int i = 0; i < vEvents.Count; i++)
            {
                Event ev = vEvents[i];
                if (ev != null)
                {
                    double kp = (double)ev.GetDynamicData(DynamicEventData.DynamicEventTypes.KP);
                    var pos = GlobalSingleton.DataModel.KpToPosition(kp);

                    // The time lookup also returns the track line that is used for the normal
                    // below; when it is null, no sideways shift is applied.
                    var time = GlobalSingleton.DataModel.getTimeForPosition(pos * 100, out TrackLine track, false);
                    EVector3D pos2 = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(time);
                    ev.Location_m = pos2 * .01;
                    if (vDol != null)
                    {
                        double dol = vDol[i];
                        if (track != null)
                        {
                            var points = track.m_Polyline3D.m_vPoints;
                            var kps = points.Select(x => GlobalSingleton.DataModel.GetKp(x * .01));
                            // The track vertices are sorted by KP, so the normal can be
                            // interpolated by KP even if the recorded order differs.
                            var pointsAlongTrack = points.PairWith(kps).OrderBy(x => x.Item2);
                            EVector3D normalAlongTrack = Alvetro.Common.MGeometry.Geometry.PointAlongLine(Alvetro.Common.MGeometry.Geometry.CalculateNormalList(pointsAlongTrack.Select(x => x.Item1).ToList()), pointsAlongTrack.Select(x => x.Item2).ToList(), kp);
                            ev.Location_m += (normalAlongTrack * dol);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves events to the active-track position at the time held in a property. Only Time is
        /// handled. Any source other than the two property sources makes the method return before
        /// it changes anything. Only the general DateTime.TryParse is used, and an event is left in
        /// place when the parse fails or no position is found.
        /// </summary>
        public static void LocationOnTrackBasedOnTime(List<Event> vEvents, BasedOn basedOn, PropertyType propertyType, string propertyName)
        {
            if (propertyType != PropertyType.Time) return;

            foreach (Event ev in vEvents)
            {
                string value = "";

                if (basedOn == BasedOn.StaticProperty)
                {
                    value = ev.GetStaticValue(propertyName);
                    if (string.IsNullOrEmpty(value)) continue;
                }
                else if (basedOn == BasedOn.Dynamicproperty)
                {
                    value = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(propertyName), 3, "yyyy/MM/dd HH:mm:ss.fff");
                    if (string.IsNullOrEmpty(value)) continue;
                }
                else return;

                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime time))
                {
                    EVector3D p = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(time);
                    if (p != null) ev.Location_m = p * .01;
                }
            }
        }

        /// <summary>
        /// Wraps a single event and its optional dol so the list routine can handle both cases.
        /// </summary>
        private static void LocationFromTrack(ref Event ev, double? dol = null)
        {
            if (dol.HasValue)
            {
                LocationFromTrack(new List<Event>() { ev }, new List<double>() { dol.Value });
            }
            else
            {
                LocationFromTrack(new List<Event>() { ev }, null);
            }
        }

        /// <summary>
        /// Places the event at its KP on the current KP provider runline. If there is none, nothing
        /// changes.
        /// </summary>
        private static void LocationFromRunline(ref Event ev, double eventKp, double? dol = null)
        {
            Runline.NMRunline run = GlobalSingleton.DataModel.GetKpProvider();
            if (run == null) return;

            EVector3D p = run.KpToPosition(eventKp);

            // Moves location according to DTM if available
            var survey = GlobalSingleton.DataModel.GetSurvey();
            if (survey != null)
            {
                // The DTM height replaces the runline height unless the survey returns
                // int.MinValue, in which case the runline's own z is kept.
                double z = survey.GetDTMZ(p.x * 100, p.y * 100);
                if (z != -2147483648) { p.z = z * .01; }
            }

            ev.Location_m = p;

            if (dol.HasValue)
            {
                // The other kpToPosition overload is called only to get the normal at that KP; its
                // returned point is discarded.
                run.kpToPosition(eventKp, out EVector3D normal);
                ev.Location_m += normal * dol.Value;
            }
        }

        /// <summary>
        /// One time-parameterized piece of a track line. ca is parameterized by seconds since min,
        /// and min to max is the time range the piece covers, which RelocateAccordingToDateTime
        /// uses to pick a piece.
        /// </summary>
        private class CurvedAccessHelper
        {
            public CurvedAxis ca { get; set; }
            public DateTime min { get; set; }
            public DateTime max { get; set; }
        }
    }
}
