/*
 * Represents one NaviPac-tracked object and turns its position and data-acquisition packets into
 * model state, live-data items and position-fix records; the object number decides its live-data
 * group and how it is treated. PositionMessage is the main path: it maps the packet's validity to
 * PositionQualityStatus, drops bad or untimed packets, stores the packet in _LastData, fills the
 * viewable data through SetValues, publishes live data, updates the views and finally records a
 * fix sample. OnTimer lowers the status to NP_NOGOOD when packets stop and removes free objects
 * that are not all-OK, and GetTextColor and canBeDeleted read that same status. The context menu
 * adds tug commands and auto-zoom items only while the NaviSuite connection is in a rig-move mode.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.NaviPac
{

    public class NaviPacConnectionObject : Vessel
    {

        /// <summary>
        /// Quality of the last position. PositionMessage discards data while it is NP_NOGOOD or
        /// NP_UNKNOWN, GetTextColor draws NP_WATCHOUT in orange and other non-OK values in red, and
        /// canBeDeleted refuses only while it is NP_ALLOK.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(@"Microsoft.Design", @"CA1034:NestedTypesShouldNotBeVisible")]
        public enum NP_Status
        {
            NP_UNKNOWN = 0,
            NP_ALLOK = 1,
            NP_WATCHOUT = 2,
            NP_NOGOOD = 3
        }

        /// <summary>
        /// Most recent accepted position packet. It stays null until a packet passes
        /// PositionMessage's checks, and rejected packets leave the previous one in place;
        /// AddPositionalDataRecord and GetDynamicGrid read it.
        /// </summary>
        public NaviSuiteCommunication.HK2_POS_DATA? _LastData = null;

        /// <summary>
        /// Objects built this way start in automatic surveying mode and get no GUID derived from an
        /// object number.
        /// </summary>
        public NaviPacConnectionObject()
        {
            Init();
            SurveyingMode = SurveyingMode.Automatic; // NaviPac Vessels are automatic by default.
        }

        /// <summary>
        /// ObjectNo is set before SetNaviPacGuid because the GUID is derived from it.
        /// </summary>
        public NaviPacConnectionObject(NaviSuiteCommunication.HK2_OBJINF value)
        {
            this.ObjectNo = value.objectNo;
            this.EModel.Name = value.objName;
            Init();
            SetNaviPacGuid();
        }

        /// <summary>
        /// Names the object after the anchor in the rig-move data, and derives the GUID from
        /// objectNo as the other constructors do.
        /// </summary>
        public NaviPacConnectionObject(NaviSuiteCommunication.HK2_RIGMOVE_DATA value)
        {
            this.ObjectNo = value.objectNo;
            this.EModel.Name = value.anchorName;
            SetNaviPacGuid();
        }



        public NaviPacConnectionObject(string name, short objectNumber)
        {
            EModel.Name = name;
            this.ObjectNo = objectNumber;
            Init();
            SetNaviPacGuid();
        }

        public void SetNaviPacGuid()
        {
            CreateGuidFromObjectNo();
        }

        /// <summary>
        /// Derives a GUID from ObjectNo. The number is zero-padded to 31 decimal digits and
        /// prefixed with '1' to fill the 32 digits of the "N" format. For example, object 12
        /// becomes 1, then 29 zeros, then 12, so equal object numbers always give equal GUIDs.
        /// </summary>
        protected virtual void CreateGuidFromObjectNo()
        {
            string id = ObjectNo.ToString("D31");
            id = 1.ToString() + id;
            System.Guid guid = System.Guid.ParseExact(id, "N");
            SetGUID(guid);
        }

        public static string s_GetTypeName()
        {
            return "NaviPacConnectionObject";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// The order of steps matters: SetValues, SendToLiveData and AddPositionalDataRecord all
        /// read _LastData, and the fix record is added last, after pos_m's z has been switched from
        /// height to depth.
        /// </summary>
        public void PositionMessage(NaviSuiteCommunication.HK2_POS_DATA value, NaviPacUnits nps)
        {
            // _lastSeen is stamped even for packets rejected below, so OnTimer's timeout counts
            // from the last packet of any quality.
            _lastSeen = System.DateTime.Now;
            PositionQualityStatus = NaviPacConnectionNode.GetNPStatus(value.valid);
            if (PositionQualityStatus == NP_Status.NP_NOGOOD || PositionQualityStatus == NP_Status.NP_UNKNOWN)
                return;
            long secs = value.tv.tv32.tv_sec;
            long usecs = value.tv.tv32.tv_usec;
            // A zero timestamp makes the packet unusable, except for AIS objects, whose timestamp
            // is replaced by the local clock further down. isAISVehicle here still sees the
            // ObjectNo held before SetValues copies this packet's number.
            if (secs == 0 && !isAISVehicle())
            {
                PositionQualityStatus = NP_Status.NP_NOGOOD;
                return;
            }

            // One-shot: the first accepted packet passes onMoveTo to GlobalSingleton.invoke and
            // clears the flag.
            if (hack_follow_vessel_on_first_message)
            {
                GlobalSingleton.invoke(onMoveTo);
                hack_follow_vessel_on_first_message = false;
            }

            _LastData = value;

            // The timestamp counts seconds and microseconds from the Unix epoch in UTC.
            // Microseconds become milliseconds through the 0.001 factor, so tv_usec 250000 adds
            // 250 ms, and the result is converted to local time.
            System.DateTime GPSepoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            System.DateTime time = GPSepoch.AddSeconds(secs);
            time = time.AddMilliseconds(usecs * 0.001);
            System.DateTime timestamp = time.ToLocalTime();

            if (isAISVehicle())
            {
                timestamp = System.DateTime.Now;
            }

            SetValues(_LastData.Value, nps);

            // Packet coordinates are in NaviPac units, and m_per_u_xy and m_per_u_z scale them to
            // metres; for example, easting 123456 at 0.01 m per unit is 1234.56 m.
            double easting_m = ((double)value.easting * nps.m_per_u_xy);
            double northing_m = ((double)value.northing * nps.m_per_u_xy);
            double height_m = ((double)value.height * nps.m_per_u_z);

            // In the 2D display with the NAVIPACOBJECTS_DEPTH_AT_0 workspace setting, the real
            // height is published separately as "Height 3D" and then zeroed, so the position sent
            // on and the depth taken from it are both 0.
            if (GlobalSingleton.glp?.Camera?.Display2D == true)
            {
                if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NAVIPACOBJECTS_DEPTH_AT_0", false))
                {
                    GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(this, height_m, "Height 3D", "Position Data", timestamp);
                    height_m = 0;
                }
            }

            // Depth is taken from the possibly zeroed height. pos_m carries height into live data
            // and is switched to depth only after the views are updated.
            double depth_m = -height_m;
            var pos_m = new EVector3D(easting_m, northing_m, height_m);
            SendToLiveData(this, _LastData.Value, pos_m, timestamp, nps);

            CalculateAndTransmitLiveData(_LastData.Value.heading, timestamp);

            GlobalSingleton.updateAllViews();

            pos_m.z = depth_m;
            AddPositionalDataRecord(pos_m, nps);
        }
        /// <summary>
        /// Samples of this object's positions for the position fixes being recorded on it.
        /// </summary>
        internal readonly NaviModel.NaviPac.PositionFix.BusinessLogic.PositionalFixRecorder PositionalFixRecorder = new NaviModel.NaviPac.PositionFix.BusinessLogic.PositionalFixRecorder();

        /// <summary>
        /// Hands one position (metres, z as depth) to the position fixes being sampled, with its
        /// grid and true heading and, when the object follows a runline, its KP and DCC. With no
        /// fix sampling the record is dropped.
        /// </summary>
        private void AddPositionalDataRecord(EVector3D pos_m, NaviPacUnits nps)
        {
            // Relies on _LastData being set, which PositionMessage does before calling this.
            var value = _LastData.Value;
            var record = new NaviModel.NaviPac.PositionFix.Model.PositionalFixData
            {
                position_m = pos_m,
                npu = nps,
                GridHeading = value.heading,
                TrueHeading = GetGyro(value.heading, value.meridConv),
                TimeStamp = System.DateTime.Now
            };
            // KP is the return value of the runline's positionToEverything and DCC is its dcc
            // output; direction and dal are computed but not stored.
            if (Runline != null)
            {
                EVector3D direction = null;
                double dcc = 0, dal = 0;
                record.KP = Runline.positionToEverything(pos_m, ref direction, ref dcc, ref dal);
                record.DCC = dcc;
            }
            PositionalFixRecorder.AddPositionalDataRecord(record);
        }

        /// <summary>
        /// Publishes a packet's values under a live-data group chosen from the object number, after
        /// passing position, gyro, roll, pitch, heave and lat/lon to Vessel.SendToLiveData. Senders
        /// that are not a NaviPacConnectionObject keep the "Position Data" group.
        /// </summary>
        protected static void SendToLiveData(ENMSelectable sender, NaviSuiteCommunication.HK2_POS_DATA value, EVector3D pos_m,
           System.DateTime timestamp, NaviPacUnits nps)
        {
            string group = @"Position Data";
            NaviPacConnectionObject npco = sender as NaviPacConnectionObject;
            if (npco != null)
            {
                short objectNr = npco.ObjectNo;
                // Number ranges pick the group: 0 and 10 are Vessel; other numbers below 800
                // (negatives included) are Dynamic Autonomous Object; 800–849 Offset; 850–899
                // Fairlead; 900–1219 MLB; 20000 and up AIS Vehicle. Numbers from 1220 to 19999
                // stay "Position Data", and 860, for example, gives Fairlead.
                if (objectNr == 0 || objectNr == 10)
                {
                    group = "Vessel";
                }
                else if (objectNr < 800)
                {
                    group = "Dynamic Autonomous Object";
                }
                if (objectNr >= 800 && objectNr < 850)
                {
                    group = "Offset";
                }
                if (objectNr >= 850 && objectNr < 900)
                {
                    group = "Fairlead";
                }
                if (objectNr >= 900 && objectNr < 1220)
                {
                    group = "MLB";
                }
                if (objectNr >= 20000) // 20000 - 20019 are in AIS Tab
                {
                    group = "AIS Vehicle";
                }
            }

            double height_m = pos_m.z;
            // Gyro is the grid heading plus meridian convergence, wrapped into 0–360.
            double gyro = GetGyro(value.heading, value.meridConv);

            // SMG and stddev are scaled to metres. Latitude and longitude arrive in radians, and
            // the EVector2D takes longitude first.
            double smg = (value.smg * nps.m_per_u_xy);
            double latitude_deg = value.latitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
            double longitude_deg = value.longitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG;

            Vessel.SendToLiveData(sender, pos_m, gyro, value.roll, value.pitch, value.heave, new EVector2D(longitude_deg, latitude_deg), timestamp, nps);
            double stddev = (value.stdDev * nps.m_per_u_xy);

            GlobalSingleton.LiveDataHandler.AddData(sender, value.valid.FriendlyName(), "Valid", group, timestamp);
            GlobalSingleton.LiveDataHandler.AddData(sender, value.no, "Object ID", group, "", timestamp);
            GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(sender, height_m, "Height", group, timestamp);
            GlobalSingleton.LiveDataHandler.AddData(sender, value.meridConv, "Merid.conv", group, "°", timestamp);
            GlobalSingleton.LiveDataHandler.AddData(sender, value.heading, "Heading", group, "°", timestamp);
            GlobalSingleton.LiveDataHandler.AddData(sender, value.cmg, "CMG", group, "°", timestamp);
            GlobalSingleton.LiveDataHandler.AddDataWithSpeedUnit(sender, smg, "SMG", group, timestamp);
            GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(sender, stddev, "Stddev", group, timestamp);
            // Transponder items are published only when tpNo is positive, and the number is put in
            // the item name, e.g. "dX 3" for transponder 3.
            if (value.tpNo > 0)
            {
                GlobalSingleton.LiveDataHandler.AddData(sender, value.tpNo, "TP No", group, "", timestamp);
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(sender, value.dx, "dX " + value.tpNo.ToString(), group, timestamp);
                GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(sender, value.dy, "dY " + value.tpNo.ToString(), group, timestamp);
                GlobalSingleton.LiveDataHandler.AddDoubleWithZUnit(sender, value.dz, "dZ " + value.tpNo.ToString(), group, timestamp);
            }
        }

        /// <summary>
        /// Adds 360 before the modulo so sums down to -360 stay positive; heading 5 with
        /// convergence -10 gives 355.
        /// </summary>
        static double GetGyro(double heading, double meridConv)
        {
            return (heading + meridConv + 360) % 360.0;
        }

        /// <summary>
        /// Copies a packet into ObjectNo, Cmg, Smg, MeridianConvergence and viewablePositionalData,
        /// then raises OnCurrentPositionalViewDataChanged once every field is set. Values that the
        /// interface marks undefined become 0 through getValidValue.
        /// </summary>
        void SetValues(NaviSuiteCommunication.HK2_POS_DATA value, NaviPacUnits nps)
        {
            this.ObjectNo = (short)value.no;
            Cmg = getValidValue(value.cmg);
            Smg = getValidValue(value.smg) * nps.m_per_u_xy;
            MeridianConvergence = value.meridConv % 360.0;

            double xy_scale = nps.m_per_u_xy;
            double z_scale = nps.m_per_u_z;

            // Displayed values combine the unit-to-metre factor with the global unit scheme's XY
            // or Z scale, so they are in display units rather than metres.
            xy_scale = nps.m_per_u_xy * Alvetro.Utils.GlobalUnitScheme.GetXYUnitScale();
            z_scale = nps.m_per_u_z * Alvetro.Utils.GlobalUnitScheme.GetZUnitScale();

            this.viewablePositionalData.ObNo = ObjectNo;
            this.viewablePositionalData.TimeComp = value.tComp;
            this.viewablePositionalData.Easting = value.easting * xy_scale;
            this.viewablePositionalData.Northing = value.northing * xy_scale;
            this.viewablePositionalData.Height = value.height * z_scale;
            this.viewablePositionalData.Smg = Smg;
            this.viewablePositionalData.Heave = getValidValue(value.heave) * xy_scale;
            this.viewablePositionalData.Stddev = value.stdDev * xy_scale;
            this.viewablePositionalData.Depth = -viewablePositionalData.Height;
            this.viewablePositionalData.Gyro = (value.heading + value.meridConv) % 360.0;
            this.viewablePositionalData.Lat_deg = value.latitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
            this.viewablePositionalData.Lon_deg = value.longitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
            // Latitude and longitude are also formatted as degrees:minutes:seconds strings, with
            // two-digit degrees and minutes and seconds to three decimals, e.g. 05:30:00.000.
            int latitudeDeg, latituteMin;
            double latituteSec;
            Alvetro.Common.MGeometry.Geometry.getDegreesMinutesSeconds(
                value.latitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG,
                out latitudeDeg, out latituteMin, out latituteSec);
            int longitudeDeg, longitudeMin;
            double longitudeSec;
            Alvetro.Common.MGeometry.Geometry.getDegreesMinutesSeconds(
                value.longitude * Alvetro.Common.MGeometry.Geometry.RAD2DEG,
                out longitudeDeg, out longitudeMin, out longitudeSec);

            string latitude_nmea_format = string.Format(@"{0:00}:{1:00}:{2:00.000}", latitudeDeg, latituteMin, latituteSec);
            string longitude_nmea_format = string.Format(@"{0:00}:{1:00}:{2:00.000}", longitudeDeg, longitudeMin, longitudeSec);

            this.viewablePositionalData.Lat = latitude_nmea_format;
            this.viewablePositionalData.Lon = longitude_nmea_format;
            this.viewablePositionalData.Cmg = Cmg;
            this.viewablePositionalData.Roll = getValidValue(value.roll);
            this.viewablePositionalData.Pitch = getValidValue(value.pitch);
            this.viewablePositionalData.MeridianConvergence = MeridianConvergence;
            this.viewablePositionalData.Heading = value.heading;
            // TpNo, Dx, Dy and Dz change only when the packet has a transponder number; otherwise
            // they keep their previous values.
            if (value.tpNo > 0)
            {
                this.viewablePositionalData.TpNo = value.tpNo;
                this.viewablePositionalData.Dx = getValidValue(value.dx) * xy_scale;
                this.viewablePositionalData.Dy = getValidValue(value.dy) * xy_scale;
                this.viewablePositionalData.Dz = getValidValue(value.dz) * z_scale;
            }
            this.viewablePositionalData.Valid = value.valid.ToString();
            OnCurrentPositionalViewDataChanged?.Invoke();
        }

        /// <summary>
        /// Maps the interface's undefined marker to 0 so it never reaches displayed values.
        /// </summary>
        double getValidValue(double hkInterfValue)
        {
            if (NaviSuiteCommunication.HKInterf.isDefined(hkInterfValue)) return hkInterfValue;
            else
                return 0d;
        }
        /// <summary>
        /// Gives the sum of two interface values, or 0 if either one is undefined.
        /// </summary>
        double getValidSum(double hkA, double hkB)
        {
            if (!NaviSuiteCommunication.HKInterf.isDefined(hkA)) return 0d;
            if (!NaviSuiteCommunication.HKInterf.isDefined(hkB)) return 0d;
            return hkA + hkB;
        }

        /// <summary>
        /// Publishes each data-acquisition parameter under "Data Acquisition", named after the
        /// parameter and the packet id, e.g. "Temp (3)". A zero seconds field leaves the time null,
        /// so those items get no timestamp.
        /// </summary>
        public void DataAcqMessage(NaviSuiteCommunication.HK2_DAQ daq)
        {
            long secs = daq.tv.tv32.tv_sec;
            long usecs = daq.tv.tv32.tv_usec;
            System.DateTime GPSepoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            System.DateTime? time = GPSepoch.AddSeconds(secs);
            time = time.GetValueOrDefault().AddMilliseconds(usecs * 0.001);
            time = time.GetValueOrDefault().ToLocalTime();
            if (secs == 0)
            {
                time = default(System.DateTime?);
            }

            // Stops at the smaller of noparms and the array length, and does nothing when data is
            // null.
            for (int ii = 0; ii < daq.noparms && daq.data != null && ii < daq.data.Length; ii++)
            {
                string unit = daq.data[ii].unit;
                string name = daq.data[ii].name + " (" + daq.id.ToString() + ")";
                float val = daq.data[ii].val;

                unit = streamlineHandWrittenUnits(unit);
                GlobalSingleton.LiveDataHandler.AddData(this, val, /* data id */ name, "Data Acquisition", unit, time);
            }
        }

        /// <summary>
        /// Normalises hand-typed units: "m", "meter" and "metre" in any letter case become "m", and
        /// "-" becomes empty. Anything else, null included, is returned unchanged.
        /// </summary>
        public static string streamlineHandWrittenUnits(string unit)
        {
            string test = unit?.ToLower();
            if (test == @"m" || test == @"meter" || test == @"metre")
            {
                return "m";
            }
            else if (test == "-")
            {
                return "";
            }
            return unit;
        }

        /// <summary>
        /// Free objects are those numbered 4000–4999. OnTimer removes them once their status is not
        /// all-OK, and GetTextColor draws them in the base colour whatever their status.
        /// </summary>
        bool FreeObject()
        {
            return ObjectNo >= 4000 && ObjectNo < 5000;
        }

        /// <summary>
        /// Object numbers from 20000 up are AIS targets, which matches the "AIS Vehicle" live-data
        /// group.
        /// </summary>
        public bool isAISVehicle()
        {
            return ObjectNo >= 20000;
        }

        /// <summary>
        /// Deletion is refused only while the status is NP_ALLOK; every other status allows it.
        /// </summary>
        public override bool canBeDeleted()
        {
            if (PositionQualityStatus == NP_Status.NP_ALLOK)
                return false;
            if (PositionQualityStatus == NP_Status.NP_ALLOK)
                return false;
            if (FreeObject())
                return true;
            return true;
        }



        /// <summary>
        /// An object never seen is gray, and an all-OK or free object uses the base colour.
        /// NP_WATCHOUT is orange and any other status is red.
        /// </summary>
        public override System.Drawing.Color GetTextColor()
        {
            if (_lastSeen == System.DateTime.MinValue)
                return System.Drawing.Color.Gray;
            if (PositionQualityStatus == NP_Status.NP_ALLOK || FreeObject())
                return base.GetTextColor();
            if (PositionQualityStatus == NP_Status.NP_WATCHOUT)
                return System.Drawing.Color.Orange;
            return System.Drawing.Color.Red;
        }

        /// <summary>
        /// The tail buoy towed by this object, made and added when create is set and there is none.
        /// </summary>
        public NaviModel.TailBuoy GetTailBuoy(bool create)
        {
            var tailBuoy = getChild<NaviModel.TailBuoy>();
            if (tailBuoy == null && create)
            {
                tailBuoy = new NaviModel.TailBuoy();
                AddChild(tailBuoy);
            }
            return tailBuoy;
        }

        /// <summary>
        /// Birds are drawn only if a tail buoy already exists, because GetTailBuoy(false) never
        /// creates one.
        /// </summary>
        public override void DrawGL(global::CaltaTec.GLParameters glp)
        {
            base.DrawGL(glp);
            NaviModel.TailBuoy tmp = GetTailBuoy(false);
            tmp?.DrawBirds(glp);

            DrawAISVehicle(glp);
        }

        /// <summary>
        /// Empty hook for subclasses that draw AIS targets.
        /// </summary>
        protected virtual void DrawAISVehicle(global::CaltaTec.GLParameters glp)
        {
        }



        /// <summary>
        /// On each tick: apply the status timeout, remove qualifying objects that are not all-OK,
        /// and refresh if the status changed, all before the base timer runs.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (ObjectNo < 20000 && _lastSeen > System.DateTime.MinValue)
            {
                // Silence longer than validTimeout seconds drops the status to NP_NOGOOD; with a 5
                // s timeout, a packet last seen 6 s ago trips it.
                if ((System.DateTime.Now - _lastSeen).TotalSeconds > GlobalSingleton.NaviModelOptions.GetGeneralSettings().validTimeout * (isAISVehicle()?10:1))
                {
                    PositionQualityStatus = NaviPacConnectionObject.NP_Status.NP_NOGOOD;
                }
            }
            if (PositionQualityStatus != NP_Status.NP_ALLOK)
            {
                // Free objects and objects with ObjectNo -1 are detached from their parent on the
                // first tick their status is not all-OK.
                if (FreeObject() || ObjectNo == -1)
                    m_Parent?.RemoveChild(this, SelroNor.ESelectable.RemoveEvents.none);
            }
            // Refresh runs when DirtyCheck reports the status value under this object's
            // "validCheck" key as changed.
            if (global::Alvetro.Common.Utils.DirtyCheck.begin(this, "validCheck").add((int)PositionQualityStatus).isDirty())
                Refresh(this);
            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Lists the last packet's public fields by reflection on the packet struct, read-only.
        /// Only primitive-typed values are shown, so strings and nested structs are left out.
        /// </summary>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            if (!_LastData.HasValue)
                return;
            dgc.addCategory("Fields");
            var values = _LastData.GetType();
            var pubProps = from field in values.GetFields()
                           where field.IsPublic == true
                           select field;
            foreach (var fld in pubProps)
            {
                object value = fld.GetValue(_LastData);
                if (value.GetType().IsPrimitive)
                    dgc.add(fld.Name, value.ToString()).setReadOnly(true);
            }
        }

        /// <summary>
        /// Tug commands appear only in the actual or proposed rig-move modes.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            NaviSuiteConnectionNode node = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if ((node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_ACTUAL_MODE)
                || (node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_PROP_MODE))
            {
                items.Add("Refresh Tug", null, RefreshTug);
                items.Add("Show Tug View", null, OnClickStartTugView);
            }
        }

        /// <summary>
        /// The two decrements match the two tug items added in the same rig-move modes, so the
        /// index handed back counts past them.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            AddAutoZoomContextMenuItems();
            NaviSuiteConnectionNode node = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if (node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_ACTUAL_MODE
                || node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_PROP_MODE)
            {
                nIndex--;
                nIndex--;
            }
            return nIndex;
        }

        /// <summary>
        /// The proposed-anchor zoom item is added only in proposed rig-move mode and only for
        /// object 0; the custom zoom item is always added.
        /// </summary>
        protected override System.Windows.Forms.ToolStripMenuItem AddAutoZoomContextMenuItems()
        {
            System.Windows.Forms.ToolStripMenuItem miAutoZoom = new System.Windows.Forms.ToolStripMenuItem("Auto Zoom");
            NaviSuiteConnectionNode node = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if (node != null)
                if (node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_PROP_MODE)
                    if (ObjectNo == 0)
                    {
                        Anchor anchor = node.getSelectables<Anchor>().FirstOrDefault(o => o.ObjectNo == ObjectNo);
                        miAutoZoom.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Auto Zoom - Proposed Anchor Position", null, AutZoomToProposedPosition));
                    }
            miAutoZoom.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem("Auto Zoom - Custom", null, AutoZoom));
            return miAutoZoom;
        }

        /// <summary>
        /// Zooms to this object and to the proposed position of the anchor sharing its object
        /// number. If no anchor matches, the list's second entry is null.
        /// </summary>
        private void AutZoomToProposedPosition(object sender, System.EventArgs e)
        {
            NaviSuiteConnectionNode node = GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
            if (node == null)
                return;

            if (node?.CurrentNaviPacNaviPacMode == NaviSuiteCommunication.HK_NAVIPAC_MODE.RIG_MOVE_PROP_MODE)
                if (ObjectNo == 0)
                {
                    Anchor aa = node.getSelectables<Anchor>().FirstOrDefault(o => o.ObjectNo == ObjectNo);
                    GlobalSingleton.DataModel.setAutoZoomObjects(new List<E3DLink>() { this, aa?.ProposedAnchorPosition });
                    return;
                }
        }

        /// <summary>
        /// Requests a tug refresh for this object; the rig-move payload carries only the object
        /// number.
        /// </summary>
        public void SendTugRefreshMessage()
        {
            NaviSuiteCommunication.HK2_RIGMOVE_DATA rigMoveData = new NaviSuiteCommunication.HK2_RIGMOVE_DATA { objectNo = this.ObjectNo };

            NaviSuiteCommunication.HK2_PACKET packetToSend;
            packetToSend = new NaviSuiteCommunication.HK2_PACKET();
            {
                packetToSend.data.rm = rigMoveData;

                GlobalSingleton.DataModel.SendMessage(ref packetToSend, NaviSuiteCommunication.HK_CMD.CMD_RM_REFRESH_TUG, rigMoveData.GetType(), true);
            }
        }

        private void OnClickStartTugView(object sender, System.EventArgs e)
        {
            StartTugView();
        }

        /// <summary>
        /// Each call adds a new tug view model for this object to the data model's views.
        /// </summary>
        public void StartTugView()
        {
            GetDataModel().GetViews().AddChild(new global::NaviModel.NaviPac.RigMove.TugViewModel(this));
        }

        private void RefreshTug(object sender, System.EventArgs e)
        {
            SendTugRefreshMessage();
        }

    }
}
