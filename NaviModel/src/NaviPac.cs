/*
 * Defines the scene objects for tracked vessels and the container that groups them.
 * NaviPacConnectionType watches its children each timer tick and, under a remote service, flags
 * that details should be requested again whenever the set of children or their revisions change.
 * NaviPacObject takes position, attitude and extra values through its SetOnline methods and stores
 * them as live-data series. It then draws itself as a scaled hull outline, fades out after ten
 * minutes without an update and flashes while its position is overdue. AISAttribute keeps the
 * fields of one AIS message for read-only display.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.EModels;
using CaltaTec;
using static NaviModel.EProfile;
using NaviModel.Runline;
using NaviSuiteCommunication;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NM=NaviModel;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.OnlineConnection;

namespace NaviModel
{
    [ESerializeable]
    public class NaviPacConnectionType : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "NaviPacConnectionType";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NaviPacConnectionType() { }

        public NaviPacConnectionType(string name)
        {
            EModel.Name = name;
        }

        /// <summary>
        /// Children are saved with the container, so vessels it holds persist with the model; the
        /// container shows no name field but can be toggled visible.
        /// </summary>
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasName = false;
            pf.hasVisible = true;
            pf.saveChildren = true;
        }

        /// <summary>
        /// The hash combines the child count with every child's revision number, so adding,
        /// removing or changing any child alters it. The returned value is only the base result; a
        /// hash change sets the temp flag but does not by itself mark this object dirty.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool dirty = base.OnTimer(ticks);

            Hash hash = new Hash();
            var children = getSelectables<ENMSelectable>();
            hash.add(children.Count);
            foreach (var child in children)
            {
                hash.add(child.RevisionNumber);
            }
            // DirtyCheck keyed "VehicleCheck" reports dirty only when the hash differs from the
            // previous tick's, so the request flag is raised once per change rather than on every
            // tick.
            if (SyncRoot.UsesRemoteService() && DirtyCheck.begin(this, "VehicleCheck").add(hash.val).isDirty())
            {
                //We only do the make the Localserver query the db for details, if the hash changes.
                //It can only change, if we view existing objects within the viewbox.
                Temp.setBool("RequestDetailsFromMaster", true);
            }

            return dirty;
        }
    }

    public class NaviPacUnits
    {
        //unit factors
        public double m_per_u_xy = 1.0;
        public double m_per_u_z = 1.0;

        public NaviPacUnits()
        {
        }
    }

    /// <summary>
    /// Holds values copied from one AIS message at construction; nothing here changes them
    /// afterwards, and the grid shows them all read-only.
    /// </summary>
    [ESerializeable]
    public class AISAttribute : ECAttribute
    {
        private string Country = null;
        private string Destination = null;
        private string CallSign = "";
        private int AISId = -1;

        private double dx;

        public double DX { get { return dx; } }

        private double dy;

        public double DY { get { return dy; } }

        private double dz;

        public double DZ { get { return dz; } }

        public AISAttribute() { }

        public AISAttribute(HK2_AIS_DATA message)
        {
            Name = "AIS Attribute";
            CallSign = message.call_sign;
            AISId = message.AISId;
            Country = message.country;
            Destination = message.destination;
            dx = message.dx;
            dy = message.dy;
            dz = message.dz;
        }

        #region E3DObject
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory(Name);
            // The second argument of each grid entry matches a field name here (CallSign, Country,
            // Destination, AISId), so renaming a field requires changing its string too.
            dgc.addString("Call Sign", "CallSign", "").setReadOnly(true);
            dgc.addString("Country", "Country", "").setReadOnly(true);
            dgc.addString("Destination", "Destination", "").setReadOnly(true);
            dgc.addInt("AIS Id", "AISId").setReadOnly(true);
            dgc.addDoubleWithXYUnit("dx", "dx", 1).setReadOnly(true);
            dgc.addDoubleWithXYUnit("dy", "dy", 1).setReadOnly(true);
            dgc.addDoubleWithZUnit("dz", "dz", 1).setReadOnly(true);
        }
        #endregion E3DObject

        #region ENMSelectable
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "AISAttribute";
        }

        public override string GetMenuName()
        {
            return s_GetMenuName();
        }

        public static string s_GetMenuName()
        {
            return "AIS Attribute";
        }
        #endregion ENMSelectable

        public int GetAISId { get { return AISId; } }
    }

    [ESerializeable]
    public class NaviPacObject : E3DLink
    {
        public string m_sObj;
        /// <summary>
        /// 1e300 marks a size as unknown; the grid, hull drawing and shadow all test for it.
        /// m_dSizeZ_m has no such default and starts at 0.
        /// </summary>
        public double m_dSizeX_m = 1e300;
        public double m_dSizeY_m = 1e300;

        public double m_dSizeZ_m;
        public string m_sC;
        public string m_sH;
        public string m_sP;
        public string m_sD;
        public string m_sA;
        public DateTime m_TimeLastSeen;

        /// <summary>
        /// Latest value per key from AddOrUpdateDynamicDoubleValue, listed under "MISC" in the
        /// property grid.
        /// </summary>
        private Dictionary<string, double> DynamicDoubleValues = new Dictionary<string, double>();

        #region ENMSelectable

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_sObj, "NAVIPAC_OBJECT_ID");
            // The track length is copied through a local so it can be passed by ref, then written
            // back after loading or saving; 5 is passed as the default.
            int nTemp = m_nTrackLength_min;
            ser.SerializeInt(ref nTemp, "TrackLengthInMin", 5);
            m_nTrackLength_min = nTemp;
            // A loaded object is marked as just seen, so DrawGL, which hides objects unseen for
            // over ten minutes, shows it after load.
            if (ser.IsLoading())
                m_TimeLastSeen = DateTime.Now;
        }

        override public void Notify(ENMSelectable.NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "DYNAMICOBJECT";
        }
        #endregion ENMSelectable

        #region E3DObject

        override public void Dispose()
        {
            base.Dispose();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Dimensions");
            if (m_dSizeX_m != 1e300)
                dgc.addDoubleWithXYUnitReadOnly("Width", m_dSizeX_m);
            if (m_dSizeY_m != 1e300)
                dgc.addDoubleWithXYUnitReadOnly("Length", m_dSizeY_m);
            if (m_dSizeZ_m != 1e300)
                dgc.addDoubleWithZUnitReadOnly("Depth", m_dSizeZ_m);

            dgc.addCategory("General");
            dgc.addStringReadOnly("ID", m_sObj).setDescription("ID of this object, from NaviPac");
            if (m_sC != null) dgc.addString("Category", "m_sC", " ");
            if (m_sH != null) dgc.addString("Country", "m_sH", " ");
            if (m_sP != null) dgc.addString("Callsign", "m_sP", " ");
            if (m_sD != null) dgc.addString("Destination", "m_sD", " ");
            if (m_sA != null) dgc.addString("ETA", "m_sA", " ");

            if (DynamicDoubleValues.Any())
            {
                dgc.addCategory("MISC");

                foreach (var kvp in DynamicDoubleValues)
                {
                    dgc.addDoubleReadOnly(kvp.Key, kvp.Value);
                }
            }

            dgc.addCategory("Statistics");

            // Year 1 is DateTime's default value, so the row is shown only once m_TimeLastSeen has
            // been set.
            if (m_TimeLastSeen.Year!=1)
                dgc.addDateTime("Last Seen", "m_TimeLastSeen").setReadOnly(true);
        }
        #endregion E3DObject

        public NaviPacObject()
        {
        }

        public NaviPacObject(string sObj): base(sObj)
        {
            m_sObj = sObj;
        }

        override protected void DrawLineModel(GLParameters Glp, EVector3D p)
        {
            // Without both width and length there is nothing to scale a hull from, so the base
            // model is drawn instead.
            if (m_dSizeX_m == 1e300 || m_dSizeY_m == 1e300)
            {
                base.DrawLineModel(Glp, p);
                return;
            }
            int linewidth = 1;
            if (IsSelected(this)) linewidth++;
            if (isMouseTouched(this)) linewidth++;

            eGl.PushMatrix();
            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit });
            eGl.Rotate(Gyro, 0, 0, -1);//Clockwise, but xy is flipped
            eGl.LineWidth(linewidth);

            // Sizes are converted from metres to the centimetre units used elsewhere (compare
            // GetShadow). When the hull length would project under 5 pixels, a direction indicator
            // replaces the outline so distant vessels stay visible.
            if (Glp.Camera.ScreenSize_px(m_dSizeY_m * 100, p) < 5)
            {
                drawFarAwayDirectionIndicator(Glp, p);
            }
            else
            {
                var rx = 100 * m_dSizeX_m;
                var ry = 100 * m_dSizeY_m;
                var rz = 100 * m_dSizeZ_m;

                drawDefaultShipHull(rx, ry, rz);
            }

            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Inputs are full width, length and depth. Halving x and dividing y into sixths puts the
        /// sides at ±rx and the hull from -3ry to 2ry, with the bow tip at 3ry. The deck outline is
        /// at z 0, the bottom at -rz, and the ridge at +rz.
        /// </summary>
        private static void drawDefaultShipHull(double rx, double ry, double rz)
        {
            rx /= 2.0;
            ry /= 6.0;
            rz /= 1.0;

            // Deck outline at z 0: bow tip, port shoulder, port stern, starboard stern, starboard
            // shoulder. Example: width 20 m and length 60 m give rx 1000 and ry 1000 cm, so the
            // sides sit at ±1000 cm and the hull runs from -3000 to 3000 cm, which is 60 m.
            eGl.glColor((byte)80, (byte)100, (byte)220);
            eGl.BeginLineLoop();
            eGl.glVertex(0 * rx, 3 * ry, 0 * rz);
            eGl.glVertex(-1 * rx, 2 * ry, 0 * rz);
            eGl.glVertex(-1 * rx, -3 * ry, 0 * rz);
            eGl.glVertex(1 * rx, -3 * ry, 0 * rz);
            eGl.glVertex(1 * rx, 2 * ry, 0 * rz);
            eGl.End();
            // Same outline repeated at the bottom, z -rz.
            eGl.BeginLineLoop();
            eGl.glVertex(0 * rx, 3 * ry, -1 * rz);
            eGl.glVertex(-1 * rx, 2 * ry, -1 * rz);
            eGl.glVertex(-1 * rx, -3 * ry, -1 * rz);
            eGl.glVertex(1 * rx, -3 * ry, -1 * rz);
            eGl.glVertex(1 * rx, 2 * ry, -1 * rz);
            eGl.End();
            // Cross-section at the shoulder: up the port side, to the ridge at +rz on the
            // centreline, down the starboard side.
            eGl.BeginLineStrip();
            eGl.glVertex(-1 * rx, 2 * ry, -1 * rz);
            eGl.glVertex(-1 * rx, 2 * ry, 0 * rz);
            eGl.glVertex(0 * rx, 2 * ry, 1 * rz);
            eGl.glVertex(1 * rx, 2 * ry, 0 * rz);
            eGl.glVertex(1 * rx, 2 * ry, -1 * rz);
            eGl.End();
            // Matching cross-section at the stern.
            eGl.BeginLineStrip();
            eGl.glVertex(-1 * rx, -3 * ry, -1 * rz);
            eGl.glVertex(-1 * rx, -3 * ry, 0 * rz);
            eGl.glVertex(0 * rx, -3 * ry, 1 * rz);
            eGl.glVertex(1 * rx, -3 * ry, 0 * rz);
            eGl.glVertex(1 * rx, -3 * ry, -1 * rz);
            eGl.End();
            // Centreline ridge from stern to shoulder, down to the deck at the bow tip, then to
            // the bottom of the bow.
            eGl.BeginLineStrip();
            eGl.glVertex(0 * rx, -3 * ry, 1 * rz);
            eGl.glVertex(0 * rx, 2 * ry, 1 * rz);
            eGl.glVertex(0 * rx, 3 * ry, 0 * rz);
            eGl.glVertex(0 * rx, 3 * ry, -1 * rz);
            eGl.End();
        }

        override protected string GetTextInformation(GLParameters Glp)
        {
            string str = base.GetTextInformation(Glp);

            // Age is the time since the timestamp of the last stored Position record, rounded to
            // whole seconds. A record 12.6 s old shows "AGE 13".
            if (m_bDrawAge && GlobalSingleton.LiveDataHandler.numRecordsInTimeSeries(this, "Position") > 0)
            {
                Record<EVector3D> last = GlobalSingleton.LiveDataHandler.Last<EVector3D>(this, "Position");
                TimeSpan age = DateTime.Now - last.TimeStamp;
                str += "\nAGE " + Math.Round(age.TotalSeconds).ToString();
            }

            return str;
        }
        override public void drawProfile(GraphicsWrapper g, profileDefinition profile)
        {
            base.drawProfile(g, profile);
            // Every stored position is drawn as a yellow point on the profile.
            List<Record<EVector3D>> ltrack = GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(this, "Position");
            foreach (var record in ltrack)
            {
                profile.drawPoint(g, record.Data, null, profileDefinition.PointSymbol.Point, 2, Color.Yellow, true);
            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            // Objects not updated for more than ten minutes are not drawn at all. Tracks are drawn
            // before the flash test, so they stay visible while the body blinks.
            if ((DateTime.Now - m_TimeLastSeen).TotalMinutes > 10) return;

            if (m_bDrawTracks)
                DrawTrack(Glp);

            if (inPositionWarning() && flashHide())
                return;

            base.DrawGL(Glp);
        }

        /// <summary>
        /// Without an NMOnlineConnection parent there is no threshold, so no warning. Otherwise the
        /// warning holds once the last update is older than the connection's
        /// m_nConnectionWarning_sec.
        /// </summary>
        private bool inPositionWarning()
        {
            var onlineConnection = getParent<NMOnlineConnection>();
            if (onlineConnection == null) return false;
            return (DateTime.Now - m_TimeLastSeen).TotalSeconds >onlineConnection.m_nConnectionWarning_sec;
        }

        private bool flashHide()
        {
            // TickCount masked with 1023 runs 0..1023. Values above 511 hide the body, so it
            // blinks on a cycle of about one second. For example, 1500 gives 476, which is
            // visible, and 2000 gives 976, which is hidden.
            int flashmask = 1023;
            int flash = Environment.TickCount&flashmask;
            return flash > flashmask/2;
        }

        public override bool OnTimer(int ticks)
        {
            bool dirty = base.OnTimer(ticks);

            // During a warning the flash phase is tracked by DirtyCheck, so a redraw is requested
            // each time the phase flips. Without this the blink would only change when something
            // else triggered a repaint.
            if (inPositionWarning())
            {
                DirtyCheck dc = DirtyCheck.begin(this, "POSWARNING");
                dc.add(flashHide());
                if (dc.isDirty()) return true;
            }

            return dirty;
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            if ((DateTime.Now - m_TimeLastSeen).TotalMinutes > 10) return;

            if (m_bVisible == false) return;

            base.DrawTransparentGL(Glp);
        }

        public override string GetLabel()
        {
            return EModel.Name;
        }

        /// <summary>
        /// Each argument left at 1e300 is skipped, so callers pass only the channels they have.
        /// </summary>
        public void SetOnlinePositionGRPS(double g_deg = 1e300, double r_deg = 1e300,
            double p_deg = 1e300, double speed = 1e300, DateTime? timeStamp = null)
        {
            if (g_deg != 1e300)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, g_deg, "Gyro", LiveDataName, "°", timeStamp);
            }

            if (r_deg != 1e300)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, r_deg, "Roll", LiveDataName, "°", timeStamp);
            }

            if (p_deg != 1e300)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, p_deg, "Pitch", LiveDataName, "°", timeStamp);
            }

            if (speed != 1e300)
            {
                GlobalSingleton.LiveDataHandler.AddData(this, speed, "Speed", LiveDataName, "", timeStamp);
            }
        }

        public void SetOnlinePositionEND_m(double e_m, double n_m, double d_m, DateTime? timeStamp = null)
        {
            // Marks the object as seen first, which clears the ten-minute hiding and the position
            // warning.
            m_TimeLastSeen = DateTime.Now;

            EVector3D pos = new EVector3D(e_m, n_m, d_m);
            GlobalSingleton.LiveDataHandler.AddPosition(this, pos, "Position", "NaviPac Object", timeStamp);

            // KP and DCC are recorded only when the current KP provider is an NMRunline; other
            // providers add nothing. The position's KP is the return value of
            // positionToEverything, and dKp is not used afterwards.
            var runline = GlobalSingleton.DataModel.GetKpProvider() as NMRunline;

            if (runline != null)
            {
                double dKp = 0;
                double dDCC = 0;
                EVector3D pKp = null;
                double dKpPosition = runline.positionToEverything(pos, ref pKp, ref dDCC, ref dKp);

                GlobalSingleton.LiveDataHandler.AddData(this, dDCC, "DCC", "NaviPac Object", "m", timeStamp);
                GlobalSingleton.LiveDataHandler.AddData(this, dKpPosition, "KP", "NaviPac Object", string.Empty, timeStamp);
            }

            BaseSurvey model = GetDataModel().GetSurvey();
            if (model != null)
            {
                // DOB is the centre height minus the DTM height, converted from centimetres to
                // metres. Example: a centre z of -1500 and a DTM z of -2000 give (500)*0.01 = 5 m.
                // A result of int.MinValue from GetDTMZ skips it.
                double dtmZAtPosition = model.GetDTMZ(GetCenterPositionENZ_cm().x, GetCenterPositionENZ_cm().y);
                if (dtmZAtPosition != int.MinValue)
                {
                    double dDOB = (GetCenterPositionENZ_cm().z - dtmZAtPosition) * 0.01;
                    GlobalSingleton.LiveDataHandler.AddData(this, dDOB, "DOB", "NaviPac Object", "m", timeStamp);
                }
            }
        }

        override public bool GetShadow(EShadow s)
        {
            // A shadow from the base class takes precedence. Otherwise a footprint is produced
            // only when width and length are both known, with Easting and Northing converted from
            // metres to centimetres.
            if (base.GetShadow(s))
                return true;

            bool bXDefined = (m_dSizeX_m != 1e300);
            bool bYDefined = (m_dSizeY_m != 1e300);

            if (bXDefined && bYDefined)
            {
                s.dE_cm = Easting * 100.0;
                s.dN_cm = Northing * 100.0;
                s.dHeading_cm = Gyro;
                s.dSizex_cm = m_dSizeX_m * 100.0;
                s.dSizey_cm = m_dSizeY_m * 100.0;
                return true;
            }

            return false;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // The search item is added only when both the name and the object id exist. The id is
            // appended only when it differs from the name.
            if (EModel.Name != null && m_sObj != null)
            {
                string str = "Search Google for " + EModel.Name;
                if (m_sObj.ToString() != EModel.Name)
                    str += " " + m_sObj;
                items.Add(str).Image = EUtil.getIconImage("browser");
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base class consumes its own indices and returns the remainder, so index 0 here
            // is the search item. The decrement hands later indices on to any further handler.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (EModel.Name != null)
            {
                if (nIndex >= 0)
                {
                    if (nIndex == 0)
                        EUtil.startProcess("http://www.google.dk/images?hl=da&q=" + Uri.EscapeDataString(EModel.Name + " " + m_sObj));
                    nIndex--;
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Keeps the latest value for grid display and also appends it to the live-data series
        /// under the same key.
        /// </summary>
        public void AddOrUpdateDynamicDoubleValue(string key, double value)
        {
            if (!DynamicDoubleValues.ContainsKey(key))
                DynamicDoubleValues.Add(key, value);
            else
                DynamicDoubleValues[key] = value;

            GlobalSingleton.LiveDataHandler.AddData(this, value, key, NAVIPAC_PROVIDER_NAME);
        }

        private const string NAVIPAC_PROVIDER_NAME = "NaviPac Object";
    }

}
