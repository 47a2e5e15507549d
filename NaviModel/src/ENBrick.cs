/*
 * Lets a user set one 3D position (easting, northing, depth) from one of several sources: typed
 * coordinates or latitude/longitude, a runline with DAL and DCC values, a time on a track, a
 * waypoint, or the current target. The constructor uses a bit mask to choose which sources are
 * offered and which is the default. ExposeGui draws the controls for the chosen source each time
 * it runs. Each source handler writes e and n (sometimes z) and then calls computePositions, which
 * converts between easting/northing, project-datum longitude/latitude and WGS84 longitude/latitude
 * and rebuilds the display strings for all three angle formats. Selection changes are found by
 * comparing each combo pointer with its last applied value at the start of the next ExposeGui
 * pass.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using NaviModel;
using NaviModel.Runline;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    public class ENBrick : Host
    {

        //coordinates
        double e;
        double n;
        double z;


        //lon lat
        double lon;
        double lat;
        double WGS84_lon;
        double WGS84_lat;

        //strings
        string s1lon;
        /// <summary>
        /// Text shown for the project-datum pair (s…) and the WGS84 pair (wgs…). Suffixes 1, 2 and
        /// 3 hold format index 0, 1 and 2 of formats; f1, f2 and f3 write them in
        /// updateDisplayStrings and llchanged parses them back.
        /// </summary>
        string s1lat;
        string wgs1lon;
        string wgs1lat;

        string s2lon;
        string s2lat;
        string wgs2lon;
        string wgs2lat;

        string s3lon;
        string s3lat;
        string wgs3lon;
        string wgs3lat;


        //runline
        NMRunline selectedRunline;
        /// <summary>
        /// Names shown in the Runline combo. Adding runlineOffsetToSelectable to runlinePointer
        /// gives the index in the data model's selectables; the offset is 0 because no leading
        /// entry is requested.
        /// </summary>
        List<string> runlineList;
        int runlinePointer;
        int runlineOffsetToSelectable;
        /// <summary>
        /// Inputs for the Runline source; kpdccchanged turns them into easting and northing on
        /// selectedRunline.
        /// </summary>
        double kp;
        double dcc;

        //track
        TrackLine selectedTrack;
        /// <summary>
        /// The track list starts with an extra "Search all tracks" entry, so
        /// trackOffsetToSelectable is -1: pointer 0 means all tracks, and pointer 3 maps to
        /// selectable index 2. time holds the track time as text.
        /// </summary>
        List<string> trackList;
        int trackPointer;
        int trackOffsetToSelectable;
        string time;

        //waypoint
        Waypoint selectedWaypoint;
        List<string> waypointList;
        int waypointPointer;
        int waypointOffsetToSelectable;


        //global settings
        int selectionPointer;
        /// <summary>
        /// These record the last pointer values that were applied; ExposeGui compares them with the
        /// live pointers to run the matching change handler. The -1 starting values make the first
        /// pass apply the initial runline, track and waypoint. currentSelectionPointer starts at 0,
        /// so a default source other than index 0 is also applied on the first pass.
        /// </summary>
        int currentSelectionPointer;
        int currentRunlinePointer = -1;
        int currentTrackPointer = -1;
        int currentWaypointPointer = -1;
        /// <summary>
        /// Index into formats; any value other than 0, 1 or 2 shows no latitude/longitude rows.
        /// </summary>
        int gformat;
        /// <summary>
        /// Read once in the constructor; when true, the WGS84 rows are shown under Coordinates.
        /// </summary>
        bool datumshift_defined;

        /// <summary>
        /// Parallel to typeList: the same index gives the source kind and its combo label. getmodes
        /// fills both lists, and selectionPointer indexes them.
        /// </summary>
        List<CoordinateSelection> availableTypes;
        List<string> typeList;
        List<string> formats;

        /// <summary>
        /// A new vector is built from the current e, n and z on every read.
        /// </summary>
        public EVector3D p => new EVector3D(e, n, z);


        /// <summary>
        /// One formatter per entry of formats, used for both the project-datum and the WGS84
        /// strings.
        /// </summary>
        DecimalFormater f1 = new DecimalFormater();
        DecimalMinutesFormater f2 = new DecimalMinutesFormater();
        DDMMSSFormater f3 = new DDMMSSFormater();
        /// <summary>
        /// inSelectFrom is a bit mask of sources (see getmodes). The default -1 has every bit set,
        /// so it requests all sources, subject to the data being present.
        /// </summary>
        public ENBrick(double e, double n, double z, int inSelectFrom = -1)
        {
            this.e = e;
            this.n = n;
            this.z = z;
            time = "";//to not null

            // An empty mask would offer nothing, so it becomes 1, which means Coordinates only.
            if (inSelectFrom == 0)
            {
                inSelectFrom = 1;
            }

            //determine available methods
            typeList = getmodes(inSelectFrom);

            //Get default or previous selection pointer
            selectionPointer = availableTypes.IndexOf(CoordinateSelection.Target);
            // The default source is Target if it is offered, else Waypoint, else the first offered
            // entry.
            if (selectionPointer == -1)
            {
                selectionPointer = availableTypes.IndexOf(CoordinateSelection.Waypoints);
            }
            if (selectionPointer == -1)
            {
                selectionPointer = 0;
            }


            //Runline
            if (availableTypes.IndexOf(CoordinateSelection.Runlines) != -1)
            {
                // The runline list has no leading entry, so the model index of the KP provider
                // serves directly as the combo pointer.
                runlineList = getSelection<NMRunline>();
                selectedRunline = GlobalSingleton.DataModel.GetKpProvider();
                runlinePointer = GlobalSingleton.DataModel.getIndexOfSelectableItem<NMRunline>(selectedRunline);
            }

            //Track
            if (availableTypes.IndexOf(CoordinateSelection.Tracks) != -1)
            {
                trackList = getSelection<TrackLine>(true, "Search all tracks");
                trackPointer = 0;
                // When Tracks is the default source, the time and position are set here. At index
                // 0 the first ExposeGui would see no difference from currentSelectionPointer and
                // would not set them.
                if (availableTypes.IndexOf(CoordinateSelection.Tracks) == selectionPointer)
                {
                    setDefaultTimeForTrack();
                }
            }

            //Waypoints
            if (availableTypes.IndexOf(CoordinateSelection.Waypoints) != -1)
            {
                // A blank first option adds no leading entry, so waypointOffsetToSelectable is 0.
                waypointList = getSelection<Waypoint>(true, "");
                waypointPointer = 0;
            }

            //Others
            formats = getformats();
            // The computePositions(0) call that follows derives longitude/latitude, WGS84 and all
            // display strings from the given easting and northing.
            datumshift_defined = GlobalSingleton.DataModel.GetGeodesy().DatumShiftDefined;

            //Refresh positions
            computePositions(0);
        }


        /// <summary>
        /// Takes x as easting, y as northing and z as depth.
        /// </summary>
        public ENBrick(EVector3D p, int selectFrom = -1) : this(p.x, p.y, p.z, selectFrom)
        {
        }
        /// <summary>
        /// Returns the enum value of the current source, not its index, so the value can be passed
        /// back to SetSource even when a different set of sources is offered.
        /// </summary>
        public int GetSource()
        {
            return (int)availableTypes[selectionPointer];
        }
        /// <summary>
        /// Maps an enum value to its index among the offered sources, falling back to
        /// defaultSetting and then to index 0. currentSelectionPointer is left unchanged, so if the
        /// index changes, the next ExposeGui applies the new source through
        /// selectionPointerChanged.
        /// </summary>
        public void SetSource(int setting, int defaultSetting)
        {
            if (availableTypes.IndexOf((CoordinateSelection)setting) != -1)
            {
                selectionPointer = availableTypes.IndexOf((CoordinateSelection)setting);
            }
            else if (availableTypes.IndexOf((CoordinateSelection)defaultSetting) != -1)
            {
                selectionPointer = availableTypes.IndexOf((CoordinateSelection)defaultSetting);
            }
            else
            {
                selectionPointer = 0;
            }
        }
        /// <summary>
        /// No range check is made; gformat indexes formats and chooses which string rows ExposeGui
        /// shows.
        /// </summary>
        public void SetFormat(int i)
        {
            gformat = i;
        }
        public int GetFormat()
        {
            return gformat;
        }

        /// <summary>
        /// dataSource 0 starts from easting/northing, 1 from project-datum longitude/latitude and 2
        /// from WGS84 longitude/latitude; the other representations are derived from the chosen
        /// one. Any other value changes no number and only rebuilds the strings.
        /// </summary>
        private void computePositions(int dataSource)//forewards or backwards transformation, depending on original setting
        {
            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            var ret = new EVector2D();
            var pp = new EVector2D();
            switch (dataSource)
            {
                case 0://coordinates changed
                    // Project longitude/latitude comes from easting/northing; ret keeps it for the
                    // WGS84 step below.
                    ret = geodesy.EN2LonLat_deg(new EVector2D(e, n));
                    lon = Math.Round(ret.x, 10);//map precision needed (4 decimals for degress ensures 1 meters resolution)
                    lat = Math.Round(ret.y, 10);
                    break;
                case 1://Project Coordinate Changed
                    // ret holds the project longitude/latitude just entered; it is used for
                    // easting/northing here and for WGS84 below.
                    ret = new EVector2D(lon, lat);
                    pp = geodesy.LonLat2EN_m(ret);
                    e = pp.x;
                    n = pp.y;
                    break;
            }

            if (dataSource == 0 || dataSource == 1)
            {
                // Project to WGS84 uses the forward transformation when IsNADCONTransformation is
                // set and the reverse one otherwise. The dataSource 2 branch uses the opposite
                // pair to go from WGS84 to project.
                var WGS84coord = geodesy.IsNADCONTransformation ? geodesy.ForwardTransformation_deg(ret) : geodesy.ReverseTransformation_deg(ret);
                WGS84_lon = WGS84coord.x;
                WGS84_lat = WGS84coord.y;
            }



            if (dataSource == 2)
            {
                // WGS84 is the input here, so it stays unchanged; project longitude/latitude is
                // derived from it first and then easting/northing.
                ret = geodesy.IsNADCONTransformation ? geodesy.ReverseTransformation_deg(new EVector2D(WGS84_lon, WGS84_lat)) : geodesy.ForwardTransformation_deg(new EVector2D(WGS84_lon, WGS84_lat));
                lon = Math.Round(ret.x, 10);//map precision needed (4 decimals for degress ensures 1 meters resolution)
                lat = Math.Round(ret.y, 10);
                pp = geodesy.LonLat2EN_m(new EVector2D(lon, lat));
                e = pp.x;
                n = pp.y;
            }
            // Runs for every dataSource, so the text fields always match the numbers, including
            // after input that failed to parse.
            updateDisplayStrings();
        }

        /// <summary>
        /// Builds the controls for the current source on each call. Each pointer bound to a combo
        /// is first compared with its last applied value, and the matching handler recomputes the
        /// position before the controls are drawn.
        /// </summary>
        public void ExposeGui(Handler v)
        {
            if (typeList.Count > 1)
            {
                // The Type combo is shown, and a source change detected, only when more than one
                // source is offered.
                if (currentSelectionPointer != selectionPointer)
                {
                    selectionPointerChanged();
                }
                v.Combo("Type", ref selectionPointer, typeList);

            }

            switch (availableTypes[selectionPointer])
            {
                case CoordinateSelection.Runlines:
                    if (currentRunlinePointer != runlinePointer)
                    {
                        runlineSelectionChanged();
                    }
                    v.Combo("Runline", ref runlinePointer, runlineList);
                    // Both the DAL and the DCC field recompute the position through kpdccchanged
                    // when they change.
                    v.DoubleWithKPUnit("DAL", ref kp);
                    v.setChangeHandler(kpdccchanged);
                    v.DoubleWithXYUnit("DCC", ref dcc);
                    v.setChangeHandler(kpdccchanged);

                    // Depth is bound straight to z with no handler, since only easting and
                    // northing feed the conversions.
                    v.DoubleWithZUnit("Depth", ref z);
                    break;
                case CoordinateSelection.Tracks:
                    if (currentTrackPointer != trackPointer)
                    {
                        trackSelectionChanged();
                    }
                    v.Combo("Track", ref trackPointer, trackList);
                    // getTimeError supplies the message shown next to the time text, or null when
                    // the time resolves to a position.
                    v.String("Time", ref time, getTimeError());
                    v.setChangeHandler(timeChanged);
                    break;

                case CoordinateSelection.Waypoints:
                    if (currentWaypointPointer != waypointPointer)
                    {
                        waypointSelectionChanged();
                    }
                    v.Combo("Waypoint", ref waypointPointer, waypointList);
                    // Picking a waypoint runs waypointSelectionChanged at once, in addition to the
                    // pointer check above.
                    v.setChangeHandler(waypointSelectionChanged);
                    break;

                case CoordinateSelection.Target:
                    // No control is shown. The target is read on every pass, so the position
                    // follows the target while this source is selected.
                    targetChanged();
                    break;

                case CoordinateSelection.Coordinates:
                default:
                    v.DoubleWithXYUnit("Easting", ref e, 1, null, true, 2);
                    v.setChangeHandler(onenchanged);
                    v.DoubleWithXYUnit("Northing", ref n, 1, null, true, 2);
                    v.setChangeHandler(onenchanged);

                    v.DoubleWithZUnit("Depth", ref z);



                    // Only the latitude/longitude pair for the chosen format is shown. Each pair's
                    // handler parses it back with a source number that tells computePositions
                    // which datum the text belongs to.
                    v.Combo("Format", ref gformat, formats);
                    if (gformat == 0)
                    {
                        v.String("Latitude", ref s1lat);
                        v.setChangeHandler(project_s1_changed);

                        v.String("Longitude", ref s1lon);
                        v.setChangeHandler(project_s1_changed);
                    }
                    if (gformat == 1)
                    {
                        v.String("Latitude", ref s2lat);
                        v.setChangeHandler(project_s2_changed);

                        v.String("Longitude", ref s2lon);
                        v.setChangeHandler(project_s2_changed);
                    }
                    if (gformat == 2)
                    {
                        v.String("Latitude", ref s3lat);
                        v.setChangeHandler(project_s3_changed);

                        v.String("Longitude", ref s3lon);
                        v.setChangeHandler(project_s3_changed);
                    }

                    // The WGS84 rows are offered only when the geodesy defines a datum shift.
                    if (datumshift_defined)
                    {
                        v.Separator("");
                        if (gformat == 0)
                        {
                            v.String("Latitude (WGS84)", ref wgs1lat);
                            v.setChangeHandler(wgs84_s1_changed);

                            v.String("Longitude (WGS84)", ref wgs1lon);
                            v.setChangeHandler(wgs84_s1_changed);
                        }
                        if (gformat == 1)
                        {
                            v.String("Latitude (WGS84)", ref wgs2lat);
                            v.setChangeHandler(wgs84_s2_changed);

                            v.String("Longitude (WGS84)", ref wgs2lon);
                            v.setChangeHandler(wgs84_s2_changed);
                        }
                        if (gformat == 2)
                        {
                            v.String("Latitude (WGS84)", ref wgs3lat);
                            v.setChangeHandler(wgs84_s3_changed);

                            v.String("Longitude (WGS84)", ref wgs3lon);
                            v.setChangeHandler(wgs84_s3_changed);
                        }
                    }

                    break;

            }


        }

        /// <summary>
        /// Applies a newly chosen source by recomputing the position from that source's current
        /// inputs. Coordinates and Target need nothing here; Target is read in ExposeGui on every
        /// pass.
        /// </summary>
        private void selectionPointerChanged()
        {
            switch (availableTypes[selectionPointer])
            {
                case CoordinateSelection.Runlines:
                    kpdccchanged();
                    break;
                case CoordinateSelection.Tracks:
                    setDefaultTimeForTrack();
                    break;
                case CoordinateSelection.Waypoints:
                    waypointSelectionChanged();
                    break;
            }
            // Recorded last so that the same change is not applied again on the next pass.
            currentSelectionPointer = selectionPointer;
        }

        private void runlineSelectionChanged()
        {
            // A model index below zero keeps the previous runline. In either case the stored DAL
            // and DCC are evaluated again on the current runline.
            if (runlinePointer + runlineOffsetToSelectable >= 0)
            {
                selectedRunline = GlobalSingleton.DataModel.getSelectableAtIndex<NMRunline>(runlinePointer + runlineOffsetToSelectable);
            }
            currentRunlinePointer = runlinePointer;
            kpdccchanged();
        }
        /// <summary>
        /// With the -1 offset, pointer 0 (all tracks) gives index -1 and leaves selectedTrack as it
        /// was. setDefaultTimeForTrack then takes the all-tracks branch because trackPointer is 0.
        /// </summary>
        private void trackSelectionChanged()
        {
            if (trackPointer + trackOffsetToSelectable >= 0)
            {
                selectedTrack = GlobalSingleton.DataModel.getSelectableAtIndex<TrackLine>(trackPointer + trackOffsetToSelectable);
            }
            currentTrackPointer = trackPointer;
            setDefaultTimeForTrack();
        }
        private void waypointSelectionChanged()
        {
            if (waypointPointer + waypointOffsetToSelectable >= 0)
            {
                selectedWaypoint = GlobalSingleton.DataModel.getSelectableAtIndex<Waypoint>(waypointPointer + waypointOffsetToSelectable);
            }

            // Returns early when there is no waypoint or the position already equals it.
            // currentWaypointPointer is not updated on this path, so the check in ExposeGui calls
            // this method again on later passes.
            if (selectedWaypoint == null || (selectedWaypoint.Easting == e && selectedWaypoint.Northing == n && selectedWaypoint.Depth == z))
            {
                return;
            }
            // Unlike the runline and target sources, a waypoint also sets depth.
            e = selectedWaypoint.Easting;
            n = selectedWaypoint.Northing;
            z = selectedWaypoint.Depth;

            currentWaypointPointer = waypointPointer;
            onenchanged();
        }

        /// <summary>
        /// Time text that does not parse or matches no position leaves both the position and the
        /// text unchanged; getTimeError then reports the problem.
        /// </summary>
        private void timeChanged()
        {
            var p = getPosFromTime(time);
            if (p != null)
            {
                // Track positions are scaled by 0.01 on every axis before use; for example, x =
                // 123456 gives easting 1234.56.
                e = p.x * 0.01d;
                n = p.y * 0.01d;
                z = p.z * 0.01d;
                // After a successful lookup, the entered text is rewritten in the form produced by
                // ToStringAA.
                var t = time.parseTimeForgiving();
                time = t.ToStringAA();
                onenchanged();
            }

        }

        /// <summary>
        /// Returns null when the text does not parse, which parseTimeForgiving signals with
        /// DateTime.MinValue.
        /// </summary>
        private EVector3D getPosFromTime(string time)
        {
            var t = time.parseTimeForgiving();
            if (t == DateTime.MinValue)
            {
                return null;
            }
            // Pointer 0 is the "Search all tracks" entry, so any track can supply the position for
            // this time.
            if (trackPointer == 0)
            {

                return GlobalSingleton.DataModel.GetAnyTrackPositionForTime(t);

            }

            double ignored;
            return selectedTrack.GetPositionForTime(t, false, out ignored);
        }

        /// <summary>
        /// Returns null when there is no error. The position check always searches all tracks,
        /// whichever track is selected.
        /// </summary>
        private string getTimeError()
        {
            var t = time.parseTimeForgiving();
            if (t == DateTime.MinValue)
            {
                return "Please enter year, month, day, hour, minute, seconds. Delimiter does not matter. E.g. 2023/03/28 12:30:24";

            }
            if (GlobalSingleton.DataModel.GetAnyTrackPositionForTime(t) == null)
            {
                return "Couldn't find position at this time.";
            }
            return null;
        }
        /// <summary>
        /// Sets the time text to the start of the relevant track's time range and then moves the
        /// position there. With no selected track, the text becomes empty.
        /// </summary>
        private void setDefaultTimeForTrack()
        {
            if (trackPointer == 0)
            {
                time = getValidTimeForAllTracks();
            }
            else
            {
                time = (selectedTrack == null) ? "" : getValidTimeForTrack(selectedTrack);
            }
            timeChanged();
        }

        /// <summary>
        /// Uses the start time of the first selectable track only; with no tracks it returns an
        /// empty string.
        /// </summary>
        private string getValidTimeForAllTracks()
        {
            var tracks = GlobalSingleton.DataModel.getSelectables<TrackLine>();
            foreach (var track in tracks)
            {
                return getValidTimeForTrack(track);// starting time for first track
            }
            return "";
        }
        private string getValidTimeForTrack(TrackLine track)
        {
            var tr = track;
            DateTime min = DateTime.MinValue;
            DateTime max = DateTime.MinValue;
            // getTimeRange fills min and max by reference; only min, the earliest time, is
            // returned as text.
            tr.getTimeRange(ref min, ref max);
            return min.ToStringAA();
        }

        /// <summary>
        /// Without a runline the position is left unchanged. Only easting and northing come from
        /// the runline; z stays as entered.
        /// </summary>
        private void kpdccchanged()
        {
            if (selectedRunline == null)
            {
                return;
            }

            var p = selectedRunline.KpDolToPosition(kp, dcc);
            e = p.x;
            n = p.y;

            onenchanged();
        }

        /// <summary>
        /// Called on every ExposeGui pass while Target is selected, so the early return skips the
        /// recompute when the target has not moved in easting or northing. Depth is never taken
        /// from the target.
        /// </summary>
        private void targetChanged()
        {
            var p = GlobalSingleton.getTargetENZ_m();
            if (e == p.x && n == p.y)
            {
                return;
            }
            e = p.x;
            n = p.y;
            onenchanged();
        }

        /// <summary>
        /// Each format's field pair goes to llchanged with source 1 for project-datum text or 2 for
        /// WGS84 text; all three formats use the same parser.
        /// </summary>
        private void project_s1_changed() => llchanged(1, s1lon, s1lat);
        private void project_s2_changed() => llchanged(1, s2lon, s2lat);
        private void project_s3_changed() => llchanged(1, s3lon, s3lat);
        private void wgs84_s1_changed() => llchanged(2, wgs1lon, wgs1lat);
        private void wgs84_s2_changed() => llchanged(2, wgs2lon, wgs2lat);
        private void wgs84_s3_changed() => llchanged(2, wgs3lon, wgs3lat);

        /// <summary>
        /// Parses both texts to degrees and stores them only when both parse. computePositions runs
        /// either way, so after a failed parse the strings are rebuilt from the unchanged values
        /// and the bad text is replaced.
        /// </summary>
        private void llchanged(int source, string slon, string slat)
        {
            var v0 = LocalGeometry.parseDegreesMinutesSeconds_deg(slon);
            var v1 = LocalGeometry.parseDegreesMinutesSeconds_deg(slat);
            if (!double.IsNaN(v0) && !double.IsNaN(v1))
            {
                if (source == 1)
                {
                    lon = v0;
                    lat = v1;
                }
                else
                {
                    WGS84_lon = v0;
                    WGS84_lat = v1;
                }
            }

            computePositions(source);
        }



        /// <summary>
        /// Rebuilds all twelve strings from the four angle values, so switching format shows the
        /// current position without another conversion.
        /// </summary>
        private void updateDisplayStrings()
        {
            s1lon = f1.formatlon(lon);
            s1lat = f1.formatlat(lat);

            s2lon = f2.formatlon(lon);
            s2lat = f2.formatlat(lat);

            s3lon = f3.formatlon(lon);
            s3lat = f3.formatlat(lat);

            wgs1lon = f1.formatlon(WGS84_lon);
            wgs1lat = f1.formatlat(WGS84_lat);

            wgs2lon = f2.formatlon(WGS84_lon);
            wgs2lat = f2.formatlat(WGS84_lat);

            wgs3lon = f3.formatlon(WGS84_lon);
            wgs3lat = f3.formatlat(WGS84_lat);
        }



        /// <summary>
        /// Every source that sets easting/northing passes through here, which makes
        /// easting/northing the master value for the other representations.
        /// </summary>
        private void onenchanged()
        {
            computePositions(0);
        }


        /// <summary>
        /// Builds the offered sources from the bit mask: 1 Coordinates, 2 Target, 4 Runline (only
        /// with a KP provider), 8 Track (only when the model has a track) and 16 Waypoint (only
        /// with a non-null waypoint list). The order of adding sets the combo order. With -1 and
        /// all data present the list is Coordinates, Runline, Track, Target, Waypoint, and the
        /// constructor picks index 3, Target.
        /// </summary>
        private List<string> getmodes(int selectFrom)
        {
            var ret = new List<string>();
            availableTypes = new List<CoordinateSelection>();
            if ((selectFrom & 1) == 1)
            {
                ret.Add("Coordinates");
                availableTypes.Add(CoordinateSelection.Coordinates);
            }
            if (((selectFrom & 4) == 4) && (GlobalSingleton.DataModel.GetKpProvider() != null)) //has non-null runlines
            {
                ret.Add("Runline");
                availableTypes.Add(CoordinateSelection.Runlines);
            }
            if (((selectFrom & 8) == 8) && (GlobalSingleton.DataModel.getTrack() != null))
            {
                ret.Add("Track");
                availableTypes.Add(CoordinateSelection.Tracks);
            }
            if ((selectFrom & 2) == 2)
            {
                ret.Add("Target");
                availableTypes.Add(CoordinateSelection.Target);
            }
            if (((selectFrom & 16) == 16) && (getSelection<Waypoint>(true, "") != null))
            {
                ret.Add("Waypoint");
                availableTypes.Add(CoordinateSelection.Waypoints);
            }
            return ret;
        }

        /// <summary>
        /// Returns the combo names for one selectable type and, as a side effect, records that
        /// type's pointer-to-model offset. A non-blank firstOption adds a leading entry, so the
        /// offset is -1; a blank or null one gives 0. Any other type returns an empty list and sets
        /// no offset.
        /// </summary>
        private List<string> getSelection<T>(bool onlyVisible = false, string firstOption = "")
        {
            int offset = ((firstOption == null) || (firstOption.Trim().Length == 0)) ? 0 : -1;

            if (typeof(T).Equals(typeof(TrackLine)))
            {
                trackOffsetToSelectable = offset;
                return GlobalSingleton.DataModel.getListOfSelectables<TrackLine>(onlyVisible, firstOption);
            }
            if (typeof(T).Equals(typeof(NMRunline)))
            {
                runlineOffsetToSelectable = offset;
                return GlobalSingleton.DataModel.getListOfSelectables<NMRunline>(onlyVisible, firstOption);
            }
            if (typeof(T).Equals(typeof(Waypoint)))
            {
                waypointOffsetToSelectable = offset;
                return GlobalSingleton.DataModel.getListOfSelectables<Waypoint>(onlyVisible, firstOption);
            }

            return new List<string>();

        }
        /// <summary>
        /// Indices 0 to 2 match gformat, the formatters f1 to f3 and the string suffixes 1 to 3.
        /// </summary>
        private List<string> getformats()
        {
            return new List<string>() {
                "Degrees",
                "Degrees Minutes",
                "Degrees Minutes Seconds" };
        }
    }
}
