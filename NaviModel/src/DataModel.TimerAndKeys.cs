/*
 * Central document model for the application. It gathers selectables by type on the UI thread and
 * draws the message and legend text over a GL view. It converts between camera target positions,
 * track times and clipboard text, and routes key presses, selection, refresh and view updates to
 * the forms and helpers it owns. OnTimer is the periodic driver: it runs queued timer tasks,
 * records tick intervals for getTimerStep_sec, refreshes views, retitles the main form from a
 * background task, shows queued message boxes and triggers saves. Positions pass between these
 * methods in centimetres, while display and clipboard values are in metres or the project's unit
 * scheme, so several methods scale by 100 or 0.01.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Runtime.InteropServices;
using Alvetro.MGeodesy;
using System.Drawing;
using System.Threading.Tasks;
using System.Management;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Returns the selectables matching sTypeName, always building the list on the UI thread.
        /// </summary>
        public List<ENMSelectable> GetSelectables(string sTypeName)
        {
            List<ENMSelectable> lRet = new List<ENMSelectable>();
            // Off the UI thread the method calls itself through MF_Invoke. That inner call sees
            // InvokeRequired as false and builds the list, and its result replaces lRet before
            // lRet is returned.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(new vdel(() =>
                {
                    lRet = GetSelectables(sTypeName);
                }
                ));
                return lRet;
            }
            // BuildSelectableList fills lRet in place; the loop that follows only reports null
            // entries and does not remove them.
            BuildSelectableList(lRet, sTypeName);
            // all list members should be alive, but, they're not... crash analytics.
            foreach (ENMSelectable sel in lRet)
            {
                // log an assert, deadling with the sLogAssert on a per item basis
                if (sel == null)
                {
                    // The condition is false whenever this line is reached, so one assert is
                    // logged for each null entry rather than one for the whole list.
                    Alvetro.Utils.ECrashLog.sLogAssert(sel != null, 0x5F5AFFF);
                }
            }
            return lRet;
        }
        #region preseve my changes
        /// <summary>
        /// Draws the per-view overlay text. Names of raw point files that were drawn are queued via
        /// AddMessage. Then, between OrthoBeg and OrthoEnd with depth testing off, it draws the
        /// tool/position block and, if enabled, the legend at one of nine anchor points.
        /// </summary>
        void DrawMessage(GLParameters Glp)
        {
            if (Glp.StaticPar.m_bDrawRawPoints)
            {
                List<GLParameters.RawFileRecord> RawPointsUsed = new List<GLParameters.RawFileRecord>();
                // The shared record list is locked only while records with a positive draw count
                // are copied out; sorting and message building then work on the copy outside the
                // lock.
                lock (Glp.m_vRawFileRecords)
                {
                    foreach (GLParameters.RawFileRecord R in Glp.m_vRawFileRecords)
                    {
                        if (R.m_nNumDrawn > 0)
                            RawPointsUsed.Add(R);
                    }
                }

                RawPointsUsed.Sort(new GLParameters.RawFileRecord.SortNumDrawn());

                foreach (GLParameters.RawFileRecord R in RawPointsUsed)
                {
                    // Each drawn file gets one message: its name plus a [%BOX ...%] tag carrying
                    // its colour reinterpreted as uint.
                    Glp.AddMessage(R.m_sName + " [%BOX " + ((uint)R.m_nColor).ToString() + "%]");
                }
            }

            Glp.OrthoBeg();
            // Starts empty; the tool name and each position line are appended with a leading
            // newline, and the line count later depends on these newlines.
            string sBRMessage = "";
            if (Glp.StaticPar.m_bDrawToolMessage && m_CurrentTool != null)
            {
                sBRMessage += "\n" + m_CurrentTool.ToString() + "\n";
            }

            if (Glp.StaticPar.DrawTargetLocation && !m_bDisableLocationInfo)
            {
                // Append location here
                appendPositionMessage(Glp, ref sBRMessage, "[%NUMERICSFIXED%]");
            }

            eGl.DisableDepthTest();

            int Border = 5;

            // The alignment indices pick entries from the three-element X and Y lists below, so
            // they are clamped to 0..2 to keep the lookup in range.
            if (Glp.m_nMessageLiftPosAlignmentX < 0)
                Glp.m_nMessageLiftPosAlignmentX = 0;
            if (Glp.m_nMessageLiftPosAlignmentX > 2)
                Glp.m_nMessageLiftPosAlignmentX = 2;
            if (Glp.m_nMessageLiftPosAlignmentY < 0)
                Glp.m_nMessageLiftPosAlignmentY = 0;
            if (Glp.m_nMessageLiftPosAlignmentY > 2)
                Glp.m_nMessageLiftPosAlignmentY = 2;

            int messageLift = getMessageLift(Glp);
            int nBorderTopBottom = 8;

            // Three anchors per axis: near edge, centre and far edge. For a window 1000 px wide
            // and 600 px high, X = 5, 497, 995 and Y = 8, 296, 592 (integer division).
            List<int> X = new List<int>() { Border, (Glp.Camera.m_nWindowSizeX_px - Border) / 2, Glp.Camera.m_nWindowSizeX_px - Border };
            List<int> Y = new List<int>() { nBorderTopBottom, (Glp.Camera.m_nWindowSizeY_px - nBorderTopBottom) / 2, Glp.Camera.m_nWindowSizeY_px - nBorderTopBottom };

            // The chosen anchor's Y is shifted by the lift that the matching 3D view node reports.
            EVector2D p1 = new EVector2D((double)X[Glp.m_nMessageLiftPosAlignmentX], (double)(Y[Glp.m_nMessageLiftPosAlignmentY] - messageLift));
            Glp.DrawString(p1, sBRMessage, Glp.m_nMessageLiftTextAlignmentX, Glp.m_nMessageLiftTextAlignmentY, false, MGLFont.size.MEDIUM);

            if (Glp.StaticPar.DrawLegend)
            {
                // The replacement is stored back into Glp.m_sMessage, so the legend text itself
                // keeps " degrees" after this call.
                Glp.m_sMessage = Glp.m_sMessage.Replace("°", " degrees");
                if (Glp.m_nMessageLegendPosAlignmentX < 0)
                    Glp.m_nMessageLegendPosAlignmentX = 0;
                if (Glp.m_nMessageLegendPosAlignmentX > 2)
                    Glp.m_nMessageLegendPosAlignmentX = 2;
                if (Glp.m_nMessageLegendPosAlignmentY < 0)
                    Glp.m_nMessageLegendPosAlignmentY = 0;
                if (Glp.m_nMessageLegendPosAlignmentY > 2)
                    Glp.m_nMessageLegendPosAlignmentY = 2;

                EVector2D p = new EVector2D((double)X[Glp.m_nMessageLegendPosAlignmentX], (double)Y[Glp.m_nMessageLegendPosAlignmentY]);
                // If the legend shares the lift block's anchor cell, it is moved by one font line
                // height per line of sBRMessage to avoid overlap. For example, "\nTool\n" splits
                // into 3 parts, so it moves 3 × lineh.
                if (Glp.m_nMessageLiftPosAlignmentX == Glp.m_nMessageLegendPosAlignmentX && Glp.m_nMessageLiftPosAlignmentY == Glp.m_nMessageLegendPosAlignmentY)
                {
                    int nLines = sBRMessage.Split('\n').Length;
                    // A fresh font instance is created only to read its line height.
                    MGLFont font = new MGLFont();
                    int lift = font.lineh * nLines;
                    p.y -= lift;
                }
                Glp.DrawString(p, Glp.m_sMessage, Glp.m_nMessageLegendTextAlignmentX, Glp.m_nMessageLegendTextAlignmentY, false, MGLFont.size.MEDIUM);
            }

            // Re-enables the depth test turned off above, before leaving ortho mode.
            CaltaTec.eGl.EnableDepthTest();
            Glp.OrthoEnd();
        }

        /// <summary>
        /// Looks up the 3D view node whose GL parameters share glp's id and returns that node's
        /// message lift. It returns 0 when there are no views, no match, or any exception occurs.
        /// </summary>
        int getMessageLift(GLParameters glp)
        {
            try
            {
                Views views = GetViews();
                if (views != null)
                {
                    foreach (object obj in views.m_Children)
                    {
                        NM3DViewNode node = obj as NM3DViewNode;
                        if (node != null)
                        {
                            if (node.glp.id != glp.id)
                                continue;
                            return node.getMessageLift();
                        }
                    }
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Appends position lines for the camera target, each prefixed with fixedtag: kilometrage,
        /// DCC, E, N, Z, and optionally latitude/longitude and frame time. The target is held in cm
        /// and scaled to metres for every lookup. For example, (12345, 67890, 250) cm becomes E
        /// 123.45, N 678.90, Z 2.50 m before unit formatting.
        /// </summary>
        private void appendPositionMessage(GLParameters Glp, ref string sBRMessage, string fixedtag)
        {
            EVector3D sEndPos_m = Glp.Camera.TargetENZ_cm;
            // Add Kilometrage position
            double kp_m = GetKp(sEndPos_m * (1 / 100.0));
            // GetKp returning 1e300 is treated as "no kilometrage", and the line is left out.
            if (kp_m != 1e300)
            {
                sBRMessage += "\n" + fixedtag + EUtil.FormatWithKPUnit(kp_m, 3);
            }
            var sat = GetKpProvider(null);
            if (sat != null)
            {
                // DCC is only added when a kilometrage provider exists; it is computed from the
                // horizontal part of the target in metres.
                double dcc = sat.PositionToDol(new EVector2D(sEndPos_m * .01));
                sBRMessage += "\n" + fixedtag + "DCC " + EUtil.FormatWithXYUnit(dcc);
            }
            sBRMessage += "\n" + fixedtag + EUtil.FormatWithXYUnit(sEndPos_m.x * .01);
            sBRMessage += "\n" + fixedtag + EUtil.FormatWithXYUnit(sEndPos_m.y * .01);
            sBRMessage += "\n" + fixedtag + EUtil.FormatWithZUnit(sEndPos_m.z * .01);
            if (Glp.StaticPar.GeodesyInTitle)
            {
                SimpleGeodesy geoid = this.GetGeodesy();
                if (geoid != null)
                {
                    EVector3D V2 = geoid.EN2LonLat_deg(sEndPos_m * .01);
                    sBRMessage += "\n" + fixedtag + "Lat " + ((double)V2.y).FormatWithLatUnit();
                    sBRMessage += "\n" + fixedtag + "Lon " + ((double)V2.x).FormatWithLonUnit();
                }
            }
            // DateTime.MinValue marks "no frame time", so the time line is skipped.
            if (Glp.frametime != DateTime.MinValue)
            {
                sBRMessage += "\n" + fixedtag + Glp.frametime.ToStringAA();
            }
        }

        /// <summary>
        /// Maps the global camera target (cm) to a time on the active track; DateTime.MinValue if
        /// there is no track or no match.
        /// </summary>
        public DateTime getCameraTargetTime()
        {
            EVector3D ENA_m = GlobalSingleton.getTargetENZ_cm(null);
            return getTimeForPosition(ENA_m);
        }

        /// <summary>
        /// with extrapolate active allows extrapolating in time beyond the bounds of available time records in case the time given is outside the available range (returning None/[0,0,0] if extrapolation is not allowed).
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public EVector3D GetPositionForTimeOnActiveTrack(DateTime time, bool extrapolate = true)
        {
            // Returns null when there is no active track, before the extrapolate flag is ever
            // used.
            var ac = this.getTrack(null);
            if (ac == null)
                return null;
            // The extrapolate argument is forwarded to the track lookup.
            return ac.GetPositionForTime(time, extrapolate);
        }


        /// <summary>
        /// with extrapolate active allows extrapolating in time beyond the bounds of available
        /// time records in case the time given is outside the available range (returning None/null
        /// if extrapolation is not allowed).
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public TrackRecord GetAnyTrackPositionForTime(DateTime time, bool extrapolate = false)
        {
            // Searches every ETrack from getSelectablesLazyBreadth rather than only the active
            // track; extrapolation defaults to off here, unlike GetPositionForTimeOnActiveTrack.
            IEnumerable<ETrack> tracks = this.getSelectablesLazyBreadth<ETrack>();
            return ETrack.GetAnyPositionForTime(time, tracks, extrapolate);
        }

        /// <summary>
        /// with extrapolate active allows extrapolating in time beyond the bounds of available
        /// time records in case the time given is outside the available range (returning None/null
        /// if extrapolation is not allowed).
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public TrackRecord GetAnyTrackRecordForTime(DateTime time, bool extrapolate = false)
        {
            // Same search as GetAnyTrackPositionForTime, except that DateTime.MinValue (the "no
            // time" marker used elsewhere in this class) returns null at once.
            if (time == DateTime.MinValue)
                return null;
            IEnumerable<ETrack> tracks = this.getSelectablesLazyBreadth<ETrack>();
            return ETrack.GetAnyPositionForTime(time, tracks, extrapolate);
        }

        /// <summary>
        /// Returns DateTime.MinValue if the position is not on an active track/line
        /// </summary>
        /// <param name="position_cm">Position is in cm</param>
        /// <returns></returns>
        public DateTime getTimeForPosition(EVector3D position_cm, bool is3D = false)
        {
            // A null position gives DateTime.MinValue without looking at tracks; otherwise the
            // found track line is discarded.
            if (position_cm == null)
                return DateTime.MinValue;
            else
                return this.getTimeForPosition(position_cm, out var _, is3D);
        }

        /// <summary>
        /// Returns DateTime.MinValue if the position is not on an active track/line
        /// </summary>
        /// <param name="position_cm"></param>
        /// <param name="trackLine"></param>
        /// <returns></returns>
        public DateTime getTimeForPosition(EVector3D position_cm, out TrackLine trackLine, bool is3D = false)
        {
            // trackLine is assigned before the early return so the out parameter is set on every
            // path.
            trackLine = null;
            ETrack t = getTrack(null);
            if (t == null)
                return DateTime.MinValue;
            return t.getTimeForPosition(position_cm, out trackLine, is3D);
        }


        /// <summary>
        /// Finds an event's time. With no cached track line, it looks up the event location (metres
        /// ×100 to cm) through the global DataModel and caches the resulting line on the event.
        /// With a cached line, it queries that line's parent ETrack, or returns MinValue if the
        /// parent is not an ETrack.
        /// </summary>
        public DateTime getTimeForPosition(Event.Event ev)
        {
            if (ev.trackline == null)
            {
                EVector3D EN_cm = ev.Location_m * 100.0;
                TrackLine tmp;
                DateTime t = GlobalSingleton.DataModel.getTimeForPosition(EN_cm, out tmp);
                // The line is cached even when null; a non-null cache sends later calls down the
                // else branch.
                ev.SetTrackLine(tmp);
                return t;
            }
            else
            {
                TrackLine tmp;
                return (ev.trackline?.m_Parent as ETrack)?.getTimeForPosition(ev.Location_m * 100.0, out tmp) ?? DateTime.MinValue;
            }
        }

        #endregion

        #region ENMSelectable implementation

        /// <summary>
        /// The root of the tree always shows this fixed label.
        /// </summary>
        public override string GetLabel()
        {
            return "Repository";
        }

        /// <summary>
        /// Selection goes through the selector with this model as origin; OnSelect does the same
        /// with the caller as origin.
        /// </summary>
        public override void Select(ESelectable selectable)
        {
            selector.Select(this, selectable);
        }

        public void OnSelect(object sender, ESelectable selectable)
        {
            selector.Select(sender, selectable);
        }

        /// <summary>
        /// Refreshes go through the refresher with this model as origin; OnRefresh uses the given
        /// sender instead.
        /// </summary>
        public override void Refresh(ESelectable selectable)
        {
            refresher.Refresh(this, selectable);
        }

        public void OnRefresh(object sender, ESelectable selectable)
        {
            refresher.Refresh(sender, selectable);
        }

        /// <summary>
        /// Forwards to OnUpdate, which passes the object to every open dock form.
        /// </summary>
        public override void Update(ESelectable selectedObject)
        {
            OnUpdate(this, selectedObject);
        }

        /// <summary>Updates the views for the selected item.</summary>
        public void Update()
        {
            // Re-runs the update for the currently selected item.
            Update(_selectedItem);
        }
        #endregion
        #region data

        /// <summary>
        /// Messages are only queued here; showMessages displays them from the timer.
        /// </summary>
        private void showMessageBox(String s)
        {
            messageList.Add(s);
        }

        void showMessages()
        {
            // Each message is removed before it is shown, so it is displayed once, in the order it
            // was queued.
            while (messageList.Count > 0)
            {
                string message = messageList[0];
                messageList.RemoveAt(0);
                Alvetro.Utils.EMessageBox.Show(message);
            }
        }

        #endregion
        #region misc

        /// <summary>
        /// Reads a position from the clipboard and returns it in cm, or null. Accepted inputs are
        /// "E=.. N=.. Z=.." tokens in metres, a string starting with E and containing " N", or
        /// loose numbers in display units. For example, "E=100.5 N=200 Z=3" returns (10050, 20000,
        /// 300); any exception returns null.
        /// </summary>
        public EVector3D getClipboardVector()
        {
            try
            {
                string s = Clipboard.GetText();
                if (s == null)
                    return null;

                // double.MaxValue marks "key not seen". A key whose value fails TryParse gets 0
                // instead and counts as present.
                double E = double.MaxValue;
                double N = double.MaxValue;
                double Z = double.MaxValue;
                // Tokens are split on single spaces. Tokens without exactly one '=' are ignored,
                // and a repeated key keeps its last value.
                foreach (var v in s.Split(' '))
                {
                    string[] data = v.Split('=');
                    if (data.Length == 2)
                    {
                        if (data[0] == "E")
                        {
                            double.TryParse(data[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out E);
                        }

                        if (data[0] == "N")
                        {
                            double.TryParse(data[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out N);
                        }

                        if (data[0] == "Z")
                        {
                            double.TryParse(data[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Z);
                        }
                    }
                }

                if (E != double.MaxValue && N != double.MaxValue && Z != double.MaxValue)
                {
                    // The key=value form is taken as metres and scaled straight to cm, without the
                    // unit scheme.
                    E *= 100.0;
                    N *= 100.0;
                    Z *= 100.0;
                    return new EVector3D(E, N, Z);
                }

                // Prefixed form: lowercased, e and n blanked, commas turned into points. For
                // example, "E 100,5 N 200,25" becomes "  100.5   200.25" for the number parser.
                if (s.StartsWith("E") && s.Contains(" N"))
                {
                    s = s.ToLower().Replace("e", " ").Replace("n", " ").Replace(",", ".");
                }

                //allow multi-lines
                s = s.Replace("\r\n", " ");

                // Needs at least two numbers; these are in the current display units and are
                // converted to metres below.
                List<double> v3 = Geometry.parseLine(s, 1.0);
                if (v3.Count >= 2)
                {
                    EVector3D xLastTarget = GlobalSingleton.getTargetENZ_m(null);
                    double E_m = GlobalUnitScheme.GetXYValueInMeter(v3[0]);
                    double N_m = GlobalUnitScheme.GetXYValueInMeter(v3[1]);
                    // Z falls back to the last target's height, or 0 with no target.
                    double Z_m = xLastTarget == null ? 0.0 : xLastTarget.z; //default to last target z... if no last target, then to 0
                    // Only exactly three numbers supply Z directly; two, or more than three, take
                    // the DTM lookup instead.
                    if (v3.Count == 3)
                    {
                        Z_m = GlobalUnitScheme.GetZValueInMeter(v3[2]);
                    }
                    else
                    {
                        BaseSurvey s0 = GetSurvey();
                        if (s0 != null)//not Z information... get it from the dtm
                        {
                            // The survey returns the DTM height in cm; int.MinValue as a double
                            // means no height, which keeps the fallback Z.
                            double Z_cm = s0.GetDTMZ(v3[0], v3[1]);
                            if (Z_cm != -2147483648.0)
                            {
                                Z_m = Z_cm * 0.01;
                            }
                        }
                    }

                    EVector3D xTmpTarget = new EVector3D(E_m, N_m, Z_m);
                    // Built in metres, then scaled to cm like the key=value branch.
                    return xTmpTarget * 100.0;
                }
            }
            catch (Exception e)
            { }
            return null;
        }

        /// <summary>
        /// Writes a metre vector as three display-unit numbers with three decimals, in invariant
        /// culture and separated by spaces. This is the shape the number-list branch of
        /// getClipboardVector reads back, including Z. For example, display values 12.3456, 7, 0.5
        /// give "12.346 7.000 0.500". Clipboard exceptions are ignored.
        /// </summary>
        public void copyVectorToClipboard(EVector3D V_m)
        {
            double dE, dN, dZ;
            dE = GlobalUnitScheme.GetXYValue(V_m.x);
            dN = GlobalUnitScheme.GetXYValue(V_m.y);
            dZ = GlobalUnitScheme.GetZValue(V_m.z);

            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            string s = $"{dE.ToString("F3", c)} {dN.ToString("F3", c)} {dZ.ToString("F3", c)}";
            try
            {
                Clipboard.SetText(s);
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Flags every 3D view's camera that the current key press was consumed; OnKeyDown calls
        /// this only when a handler acted.
        /// </summary>
        private void notifyCamerasKeyWasTaken()
        {
            IEnumerable<NM3DViewNode> nodes = GetViews().getSelectables<NM3DViewNode>();
            foreach (var n in nodes)
            {
                n.glp.Camera.keytaken = true;
            }
        }

        #endregion

        #region unit handling
        /// <summary>
        /// These static handlers change the unit settings of the global DataModel's project, not of
        /// a given instance.
        /// </summary>
        public static void s_onSetMetric()
        {
            GlobalSingleton.DataModel.projectSettings.unitSettings.SetMetric();
        }
        public static void s_onSetUSFeet()
        {
            GlobalSingleton.DataModel.projectSettings.unitSettings.SetUSFeet();
        }


        public static void s_onSetImperial()
        {
            GlobalSingleton.DataModel.projectSettings.unitSettings.SetFeet();
        }

        public static void onToggleMetersVsFeetProjectSettings()
        {
            // An XY scale of exactly 1.0 is taken as metres and switches to US feet; any other
            // scale switches back to metric.
            if (GlobalUnitScheme.GetXYUnitScale() == 1.0)
            {
                GlobalSingleton.DataModel.projectSettings.unitSettings.SetUSFeet();
            }
            else
            {
                GlobalSingleton.DataModel.projectSettings.unitSettings.SetMetric();
            }
        }//method
        #endregion

        #region viewupdateing
        /// <summary>
        /// Broadcasts the code to every open dock form, with this model as sender.
        /// </summary>
        public void NotifyViews(EDockForm.NotifyCode nCode)
        {
            foreach (EDockForm df in getOpenForms())
            {
                df.Notify(nCode, this);
            }
        }

        /// <summary>
        /// Gives a view this document. Dock forms also get a Disposed hook so all views redraw
        /// after one closes.
        /// </summary>
        public void Attach(IView view)
        {
            if (view == null)
                return;

            if (view is EDockForm)
            {
                EDockForm df = (EDockForm)view;
                df.Disposed += new EventHandler(df_Disposed);
            }
            view.SetDocument(this);
        }
        #endregion

        #region keyhandling
        /// <summary>
        /// Handlers run in a fixed order (actions, Escape, specials) and the first one that
        /// succeeds stops the chain. The method always returns true, so every key counts as used,
        /// but cameras and views are only notified when a handler acted.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            bool status = false;
            //pass the keyboard event to others or do one yourself...
            if (!status)
                status = tryKeyDownActions(e);
            if (!status)
                status = tryKeyDownEscape(e);
            if (!status)
                status = tryKeyDownSpecials(e);

            if (status)
            {
                notifyCamerasKeyWasTaken();
                GlobalSingleton.updateAllViews();
            }
            return true; //all key events are used...!
        }

        /// <summary>
        /// Priority chain: input listener, manipulator, selected item, shortcut settings, command
        /// bar, then numpad +/- zoom. The selected item is skipped when it is this model, because
        /// this model's OnKeyDown would recurse back into this method.
        /// </summary>
        private bool tryKeyDownActions(KeyEventArgs e)
        {
            if (m_InputListener != null)
            {
                if (m_InputListener.OnKeyDown(e))
                {
                    return true;
                }
            }

            if (_manipulator != null)
            {
                if (_manipulator.OnKeyDown(e))
                {
                    return true;
                }
            }

            ENMSelectable selected = GetSelectedItem();
            if (selected != null && selected != this)
            {
                if (selected.OnKeyDown(e))
                    return true;
            }

            var options = GlobalSingleton.NaviModelOptions?.GetShortcutSettings();
            if (options != null)
            {
                if (options.ExecuteAction(e))
                {
                    return true;
                }
            }

            if (commandbar.execute(e))
            {
                return true;
            }

            if (e.KeyCode == Keys.Add)
            {
                onZoomIn();
                return true;
            }
            if (e.KeyCode == Keys.Subtract)
            {
                onZoomOut();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each Escape undoes one level only: first the input listener, then the selection, then
        /// shown raw points, then follow mode.
        /// </summary>
        private bool tryKeyDownEscape(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                if (m_InputListener != null)
                {
                    SetInputListenerToNothing();
                    return true;
                }
                if (GetSelectedItem() != null)
                {
                    Select(null);
                    return true;
                }

                // Uses the global GL parameters, so raw points are toggled off only when they are
                // currently drawn there.
                var cfg = GlobalSingleton.glp?.StaticPar;
                if (cfg != null && cfg.m_bDrawRawPoints)
                {
                    onTogglePoints();
                    return true;
                }

                if (isFollowEnabled())
                {
                    onToggleFollow();
                    return true;
                }
            }
            return false;
        }

        private bool tryKeyDownSpecials(KeyEventArgs e)
        {
            // Numpad 8/2/5 drive camera up, down and next clipping only when a selectable of this
            // library type exists; otherwise those keys fall through.
            var cynetec = getSelectable<Cynetec.CynetecLibrary>();
            if (cynetec != null)
            {
                if (e.KeyCode == Keys.NumPad8)
                {
                    cynetec.onCameraUp();
                    return true;
                }
                if (e.KeyCode == Keys.NumPad2)
                {
                    cynetec.onCameraDown();
                    return true;
                }

                if (e.KeyCode == Keys.NumPad5)
                {
                    cynetec.onNextClipping();
                    return true;
                }
            }

            if (e.Control)
            {
                // Ctrl plus any of these three OEM keys toggles between metre and feet units.
                if (e.KeyCode == Keys.OemPipe ||
                    e.KeyCode == Keys.Oemtilde ||
                    e.KeyCode == Keys.Oem8)
                {
                    onToggleMetersVsFeetProjectSettings();
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Redraws all views after an attached dock form is disposed.
        /// </summary>
        private void df_Disposed(object sender, EventArgs e)
        {
            GlobalSingleton.updateAllViews();
        }

        #region IView methods
        /// <summary>
        /// Passes the update to every open dock form.
        /// </summary>
        public void OnUpdate(object sender, object param)
        {
            foreach (EDockForm df in getOpenForms())
            {
                df.OnUpdate(sender, param);
            }
        }
        #endregion

        #region extensions

        /// <summary>
        /// The root object hides its visible and name properties in the property grid.
        /// </summary>
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }
        #endregion

        #region Context Menu Extension
        /// <summary>
        /// Test menu items are added only when IsTestVersion is true.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            //do not show for normal users users - only for testversion!!!
            if (IsTestVersion())
                addTestItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base handler runs first and its returned index goes to handleTestItemClick only
            // in test versions; the final value is returned.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (IsTestVersion())
                nIndex = handleTestItemClick(nIndex);
            return nIndex;
        }


        #endregion

        /// <summary>
        /// Each call opens a new modeless recording form owned by the main form.
        /// </summary>
        public void onNewFeatureRecording()
        {
            RecordingForm recording = new RecordingForm();
            recording.Show(GlobalSingleton.MF);
        }

        #region Open form stuff...

        /// <summary>
        /// Opens a graph window with one symbol-and-line plot per series, named by its key. Colours
        /// are assigned by position in the dictionary's enumeration order, and x values are shown
        /// as date/times relative to offset.
        /// </summary>
        public static void ShowGraph(string caption, DateTime offset, Dictionary<string, List<EVector2D>> series)
        {
            EGraphWindow graphWindow = new EGraphWindow(caption); //we are not using names from series

            //These colors do not guarantee luminiscence so the result varies
            List<Color> colors = EUtil.getRandomColorList(series.Count, new List<Color>() { Color.Black }); //start with black and no distinct of opposite colors for some reason
            int i = 0;
            foreach (var vp in series)//the name, the line
            {
                Alvetro.Utils.GraphPainter.GraphLine l1 = new Alvetro.Utils.GraphPainter.GraphLine(vp.Value);
                l1.Name = vp.Key;
                l1.drawType = Alvetro.Utils.GraphPainter.GraphLine.DrawType.SYMBOLS_LINE;
                // The colour list has series.Count entries, one for each line added here.
                l1.color = colors[i++];
                graphWindow.painter.addLine(l1);
            }
            graphWindow.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.dateTimeNumberFormatter(offset, "yyyy-MM-dd HH:mm:ss");
            graphWindow.Show(GlobalSingleton.MF);
        }

        #endregion

        /// <summary>
        /// Project children cannot be removed from the root; everything else can.
        /// </summary>
        public override bool CanRemoveChild(ESelectable sel)
        {
            if (sel is EProject)
            {
                return false;
            }
            return true;
        }

        #region Light Setup Form
        public void onLightSettings()
        {
            // Opens the light setup for the global GL parameters.
            LightSetupForm.OpenInstance(GlobalSingleton.glp);
        }
        #endregion

        public SimpleGeodesy GetGeodesy()
        {
            // Asserts that the caller is on the main thread before handing out the geodesy object.
            Alvetro.Utils.EUtil.assertmain();
            return _geodesy;
        }

        /// <summary>
        /// Handles property grid edits. The edited ENMSelectable is found directly or through a
        /// dynamicGridContent wrapper. For such objects the change is logged, recorded as a script
        /// line and the project is marked dirty; edits to other objects are ignored.
        /// </summary>
        public void OnPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (s != null && s is PropertyGrid)
            {
                PropertyGrid propertyGrid = (PropertyGrid)s;
                ENMSelectable cl = null;
                if (propertyGrid.SelectedObject is ENMSelectable)
                {
                    cl = (ENMSelectable)propertyGrid.SelectedObject;
                }
                if (propertyGrid.SelectedObject is dynamicGridContent)
                {
                    dynamicGridContent dObject = (dynamicGridContent)propertyGrid.SelectedObject;
                    if (dObject.currentClientObject is ENMSelectable)
                    {
                        cl = (ENMSelectable)dObject.currentClientObject;
                    }
                }
                if (cl != null)
                {
                    GlobalSingleton.LogMessage("PROPERTY CHANGED" + " TYPENAME=[" + cl.GetTypeName() + "]" + " LABEL=[" + cl.GetLabel() + "]" + " PROPERTY=[" + e.ChangedItem.Label + "]" + " VALUE=[" + e.ChangedItem.Value + "]");
                    // For a label "Track1", property "Color" and value "Red", this records:
                    // Tree.Track1.Color.setValue("Red");
                    ScriptRecorder.RecordLine("Tree." + cl.GetLabel() + "." + e.ChangedItem.Label + ".setValue(\"" + e.ChangedItem.Value + "\");");
                    ProjectDirty = true;
                }

            }

        }

        /// <summary>
        /// Applies the resource cursor to every map form's 3D view, and to free-draw forms only
        /// when their owner is a stack paint view node. A missing resource gives a null cursor,
        /// which is applied as well.
        /// </summary>
        public void SetCursor(string sResourceName)
        {
            Cursor cursor = getCursorFromResources(sResourceName);
            foreach (EDockForm df in getOpenForms<EDockForm>())
            {
                {
                    MapForm mf = df as MapForm;
                    if (mf != null)
                        mf.Map3D.Cursor = cursor;
                }
                {
                    FreeDrawGraphicsForm fgf = df as FreeDrawGraphicsForm;
                    //currently only used for the stack video editing form
                    if (fgf != null && fgf.getOwner() is NaviModel.VideoImaging.StackPaintViewNode)
                        df.Cursor = cursor;
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sResourceName">A resource with file extension.</param>
        /// <returns></returns>
        public static Cursor getCursorFromResources(string sResourceName)
        {
            // The name is looked up under the "NaviModel.Resources." prefix, so "cross.cur" reads
            // "NaviModel.Resources.cross.cur"; a null name or a missing resource returns null.
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            Cursor cursor = null;
            if (sResourceName != null)
            {
                if (executingAssembly != null)
                {
                    var stream = executingAssembly.GetManifestResourceStream("NaviModel.Resources." + sResourceName);
                    if (stream != null)
                    {
                        cursor = new Cursor(stream);
                    }
                }
            }
            return cursor;
        }

        #region OnTimer

        /// <summary>
        /// Typical tick length in seconds. The recorded intervals are copied and sorted, and the
        /// element at Count/2 is taken, which is the upper median for an even count. For example,
        /// {40, 20, 60, 30} sorts to {20, 30, 40, 60}, and index 2 gives 40 ms, or 0.04 s. Copying
        /// leaves the ring buffer's order untouched.
        /// </summary>
        internal double getTimerStep_sec()
        {
            List<int> v = new List<int>(timerIntervals);
            v.Sort();
            return v[v.Count / 2] / 1000.0;
        }

        private void maintainTimerInterval()
        {
            // TickCount differences stay correct across its wrap-around because int subtraction is
            // unchecked by default.
            int now = System.Environment.TickCount;
            int dt = now - lastTimerTick;
            // Ring buffer: the slot at timercnt is overwritten and the index wraps to 0 at the
            // end, so only the most recent intervals are kept.
            timerIntervals[timercnt++] = dt;
            if (timercnt == timerIntervals.Length)
                timercnt = 0;
            lastTimerTick = now;
        }

        /// <summary>
        /// Tasks added here are run once per tick by timerTasks.execute in OnTimer.
        /// </summary>
        public void addTimerTask(TimerTask t)
        {
            timerTasks.Add(t);
        }

        public override bool OnTimer(int ticks)
        {
            // Mouse-stop detection runs first, so it also happens on ticks that return early.
            if (mouseMovement.IsMouseStoppedMoving())
                MouseStoppedMoving();

            // While the property form reports it is stuck in a loop, the whole tick is skipped and
            // false is returned.
            if (GlobalSingleton.MF._PropForm != null && GlobalSingleton.MF._PropForm.IsStuckInLoop())
            {
                return false;
            }

            // Start time for the diagnostics and the OnTimer histogram below.
            double tstart = Alvetro.Utils.HiPerfTimer.GetTime_ms();
            slist.update(this);
            timerTasks.execute();
            cleanupOpenForms();

            logDbErrors();

            if (runExitCodeOnNextTimer)
            {
                // The flag is cleared before onExit so the exit code runs only once.
                runExitCodeOnNextTimer = false;
                GlobalSingleton.MF.onExit();
                return false;
            }

            if (MainForm.exited)
                return false;

            // Intervals are recorded only for ticks that get past the early returns above, so
            // getTimerStep_sec measures those ticks.
            maintainTimerInterval();

            NotifyViews(EDockForm.NotifyCode.TIMER_UPDATE);
            refresher.onTimer();
            selector.onTimer(this);

            // Without GL parameters, or while a project loads, the tick ends after the notify,
            // refresh and select passes.
            GLParameters Glp = GlobalSingleton.glp;
            if (Glp == null)
                return false;

            if (loadingProject)
            {
                return false;
            }

            //Update Titlebar: Handle 'doUpdateTitle' here...            
            Alvetro.Common.Utils.DirtyCheck dt = Alvetro.Common.Utils.DirtyCheck.begin(this, "title");
            // The title is rebuilt when any of these four values differs from the previous tick's
            // check under the "title" key, or when doUpdateTitle was set.
            dt.add(Glp.StaticPar.GeodesyInTitle);
            dt.add(MyNaviSuitConnectionNode?.GetConnectionHost());
            dt.add(SyncRoot.HmdStatus.ToString());
            dt.add(SyncRoot.IsStandAlone);

            //AppStatus
            if (dt.isDirty() || doUpdateTitle)
            {
                doUpdateTitle = false;
                var geo = GetGeodesy();
                var ip = MyNaviSuitConnectionNode?.GetConnectionHost() ?? "";
                // Geodesy and host are read on the UI thread. GetTitle runs on a worker, and the
                // continuation sets the caption back on the UI synchronization context.
                Task<string> tt = Task.Factory.StartNew(() => { return GetTitle(MyNaviSuitConnectionNode, ip, geo); });
                tt.ContinueWith((title) =>
                {
                    if (GlobalSingleton.MF != null)
                    {
                        //mainform could have closed while busy doing this
                        GlobalSingleton.MF.Text = title.Result;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // Message boxes queued by showMessageBox are shown here, once per tick.
            showMessages();

            // bRet is set if the base class, the data manager, the geodesy check, or a frame count
            // below 1 says so.
            bool bRet = base.OnTimer(ticks);
            bRet |= Alvetro.Utils.EDataManager.OnTimer();
            bRet |= Glp.DynamicPar.m_nFrameCount < 1;
            Alvetro.Utils.ECrashLog.sCheckAssert();

            updateGui(Glp);

            GlobalSingleton.MF.updateStatusOnUI();
            notifyProjectFinished();

            bRet |= checkGeodesyDirty();
            notifyTimerListeners();

            // When m_bViewUpdate is set, every map form updates; otherwise only those whose GL id
            // was popped. Long profile windows update whenever this block runs.
            List<int> viewsToUpdate = popViewsToUpdate();
            if (m_bViewUpdate || viewsToUpdate.Count > 0)
            {
                foreach (EDockForm df in getOpenForms())
                {
                    MapForm mf = df as MapForm;
                    if (mf != null)
                        if (m_bViewUpdate || viewsToUpdate.Contains(mf.Map3D.GlParam.id))
                            mf.OnUpdate(null);
                    LongProfileWindow lpf = df as LongProfileWindow;
                    if (lpf != null)
                        lpf.OnUpdate(null);
                }
                m_bViewUpdate = false;
            }

            // The end time is taken before the saves and sync below, so the diagnostics and
            // histogram leave them out.
            double tend = Alvetro.Utils.HiPerfTimer.GetTime_ms();

            NaviModel.Live_Data_Diagnostics.DebugDiagnostics.AddDebugDiagnosticsToLiveData(_Project, tstart, tend, ticks);
            NaviModel.Live_Data_Diagnostics.SystemDiagnostics.AddSystemDiagnosticsToLiveData(_Project);

            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NAVIPACCONNECTION", false))
            {
                NaviModel.Live_Data_Diagnostics.NavipacDiagnostics.AddNavipacDiagnosticsToLiveData(_Project);
            }


            if (timingHistograms)
            {
                // Elapsed milliseconds are truncated to int for the histogram.
                int elapsed = (int)(tend - tstart);
                Glp.getDrawHistogram("OnTimer() [ms]").Add(elapsed);
            }

            // A revision-triggered save is checked on every 100th tick (0, 100, 200, ...). It runs
            // only for master, remote or supervisor roles, clears its flag first, and keeps the
            // RefManager in Temp only for the length of the save.
            if ((ticks % 100 == 0) && Alvetro.Common.Utils.Temp.getBool("SaveProjectDueToRevisionNumberIncrement", false))
            {
                if (SyncRoot.IsMaster() || SyncRoot.IsRemote() || SyncRoot.IsSupervisor())
                {
                    // Resetting the autosave clock here makes the timed autosave below restart its
                    // interval.
                    autoSaveLastSave = DateTime.Now;
                    Alvetro.Common.Utils.Temp.setBool("SaveProjectDueToRevisionNumberIncrement", false);

                    var refManager = new ENMSelectable.RefManager(); //This resets the selected indexes for selectables without the 'no reset' flag
                    Alvetro.Common.Utils.Temp.set("refmanager", refManager);
                    onSaveProject();
                    Alvetro.Common.Utils.Temp.remove("refmanager");
                }
            }

            // Offset by one tick (99, 199, ...), so removing dead providers never lands on the
            // same tick as the revision save check.
            if ((ticks + 1) % 100 == 0)
            {
                LiveDataHandler.removeDeadProviders();
            }

            if (autoSaveTime != null)
            {
                // A timed save runs when more minutes than autoSaveTime have passed since the last
                // save; the timestamp is reset before saving.
                if ((DateTime.Now - autoSaveLastSave).TotalMinutes > autoSaveTime.Value)
                {
                    autoSaveLastSave = DateTime.Now;
                    onSaveProject();
                }
            }

            dtSyncHandler.onTimer();

            //2D => no north lock
            if (!Glp.Camera.Display2D)
            {
                // The north-up lock is cleared on every tick outside 2D, so it stays off after
                // returning to 2D until it is set again.
                Glp.StaticPar.LockNorthUpin2D = false;
            }

            return bRet;
        }

        private void logDbErrors()
        {
            // Each error from the error log raises an alert and is written to the log with its id.
            foreach (var error in Alvetro.Common.Utils.ErrorLog.getErrors())
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error(error.id, error.message);
                GlobalSingleton.LogMessage("!!!!!!! Error (" + error.id + ") " + error.message);
            }
        }
        #endregion

        #region selectables to search for
        internal VideoCursor getVideoCursor()
        {
            // Returns the VideoCursor selectable found by getSelectable.
            return getSelectable<VideoCursor>();
        }
        #endregion


        public void markDirty(ENMSelectable sel)
        {
            // Null is ignored. The list is locked while it is checked and extended, so each object
            // is listed at most once.
            if (sel == null)
                return;
            lock (dirtyObjects)
            {
                if (!dirtyObjects.Contains(sel))
                    dirtyObjects.Add(sel);
            }
        }
    }//class
}//namespace
