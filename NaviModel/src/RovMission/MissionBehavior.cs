/*
 * Represents one step of a vehicle mission plan, holding a MissionBehaviorModel with instruments,
 * events, speed and an action state. The state setters track progress from None or Local through
 * Accepted and Current to Completed; that state decides editing and activation. Instruments come
 * from the parent Mission's predefined list, are re-synced on the timer, are edited in the
 * settings tabs and are exported as a comma-separated key line or as lists of XML elements.
 * Positions chain through the sibling list: a behaviour's start is taken from the previous
 * behaviour's last point, which gives the dashed transit drawn on the map and the transit time.
 */
using ArmadaProtocol;
using static NaviModel.DataModel;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NaviModel.RovMission
{
    public abstract partial class MissionBehavior : MissionControlItem, IMissionItem, IBehaviorAction
    {
        public abstract bool isvalid();

        /// <summary>
        /// Reads and writes the shared base model slot, cast to MissionBehaviorModel; the
        /// constructor puts a MissionBehaviorModel there, so the cast holds as long as nothing else
        /// replaces it.
        /// </summary>
        public MissionBehaviorModel EModel
        {
            get => (MissionBehaviorModel)base.EModel;
            set => base.EModel = value;
        }

        /// <summary>
        /// Two points in centimetres, the previous behaviour's last point and this behaviour's
        /// first point, each scaled from metres by 100; either entry can be null, and
        /// DrawTransitTrack checks for that.
        /// </summary>
        private List<EVector3D> TransitTrack
        {
            get
            {
                //Transit is defined as the Last mission behaviors position to this mission behaviors first position. We should use the trasit as the last position of the last behaviour to the first position of this behaviour
                return new List<EVector3D>
                {
                    LastMissionBehaviourPosition() * 100,
                    GetPoints_m()?.FirstOrDefault() * 100
                };
            }
        }

        /// <summary>
        /// When false, the export methods return "" or null and the instrument tab hides everything
        /// but its own checkbox.
        /// </summary>
        protected bool _exportInstruments = true;

        /// <summary>
        /// Wraps the base model in a MissionBehaviorModel and keeps its action state; for a type
        /// name such as "MobulaHoverBehavior" the name becomes "Hover" once both words are removed
        /// and ToSentence is applied.
        /// </summary>
        public MissionBehavior()
        {
            EModel = new MissionBehaviorModel(base.EModel)
                {
                    Name = ToSentence(GetTypeName()?.Replace("Behavior", "").Replace("Mobula", "")),
                    _currentActionState = base.EModel._currentActionState,
                    Instruments = new List<RovInstrument>(),
                    sabertoothEvents = new List<BehaviourEvent>(),
                    speed_mps = 1,
                    IsTemplateBehavior = false
                };
        }

        /// <summary>
        /// Puts a space before each upper-case letter after the first, e.g. "ServiceWaypoint" gives
        /// "Service Waypoint" and "ABC" gives "A B C".
        /// </summary>
        public static string ToSentence(string Input)
        {
            return new string(Input.SelectMany((c, i) => i > 0 && char.IsUpper(c) ? new[] { ' ', c } : new[] { c })
                .ToArray());
        }

        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);
            // Instruments are compared with the mission's predefined list only on every 100th
            // tick, for a behaviour in a mission (one loaded from an .m3 file sits in the older
            // RovMission_Not_Used). The method always returns false.
            if (ticks % 100 == 0 && getParent<Mission>() != null)
            {
                // The parent is looked up again here; the check above has already made sure it is
                // not null.
                List<RovInstrument> predefinedInstruments = getParent<Mission>().PredefinedInstruments;
                bool instrumentsNeedUpdate = RovInstrumentService.InstrumentsNeedUpdate(EModel.Instruments, predefinedInstruments);
                if (instrumentsNeedUpdate)
                {
                    EModel.Instruments = RovInstrumentService.updateInstruments(EModel.Instruments, predefinedInstruments);
                    this.Refresh();
                }
            }
            return false;
        }

        /// <summary>
        /// Moving is limited to places inside a parent of the same type.
        /// </summary>
        public override moveToOptions ableToMoveTo()
        {
            return ENMSelectable.moveToOptions.withinMyParentType;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Behavior");
            dgc.addString("ID", "Id", "");
        }

        /// <summary>
        /// Calls the base first, then reads or writes the behaviour's own fields under fixed tag
        /// names, so the tags and their order must stay matched between saving and loading.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // "ID" is only read, never written; a value of 0 leaves MCI_id as it was.
            if (ser.IsLoading())
            {
                int num = 0;
                ser.SerializeInt(ref num, "ID");
                if (num != 0)
                    EModel.MCI_id = num.ToString();
            }

            ser.SerializeList<RovInstrument>(ref EModel.Instruments, "MissionInstruments");
            ser.SerializeList<BehaviourEvent>(ref EModel.sabertoothEvents, "Events");
            // Speed and the template flag pass defaults of 1 and false.
            ser.SerializeDouble(() => EModel.speed_mps, s => EModel.speed_mps = s, "Speed", 1);
            ser.SerializeBool(() => EModel.IsTemplateBehavior, (value) => EModel.IsTemplateBehavior = value,
                "IsTemplateBehavior", false);
        }

        public override Color GetTextColor()
        {
            // Invalid behaviours are shown in red; the abstract isvalid decides that.
            return isvalid() ? base.GetTextColor() : Color.Red;
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            // Each menu entry builds the insert menus from two separate addbefore/addafter objects
            // on the same ActionCollection.
            ac.Add("Insert before", () => { new addbefore(this).getMenu(ac); new addbefore(this).GetSpiceMenu(ac); });
            ac.Add("Insert after", () => { new addafter(this).getMenu(ac); new addafter(this).GetSpiceMenu(ac); });
            ac.Add("Behavior Settings", () => OnSettings());
        }

        /// <summary>
        /// A completed behaviour is never moved back to Current by this call.
        /// </summary>
        public virtual void SetCurrent()
        {
            if (EModel._currentActionState != ActionState.Completed)
            {
                EModel._currentActionState = ActionState.Current;
            }
        }

        public virtual void SetCompleted()
        {
            EModel._currentActionState = ActionState.Completed;
        }

        /// <summary>
        /// Only behaviours that are neither running nor finished can be edited.
        /// </summary>
        public virtual bool CanBeEdited()
        {
            return EModel._currentActionState != ActionState.Completed && EModel._currentActionState != ActionState.Current;
        }

        public virtual void SetAccepted()
        {
            EModel._currentActionState = ActionState.Accepted;
        }

        public virtual void SetNone()
        {
            EModel._currentActionState = ActionState.None;
        }

        public virtual void SetLocal()
        {
            EModel._currentActionState = ActionState.Local;
        }

        public virtual void ResetCompletionStatus()
        {
            SetNone();
        }

        /// <summary>
        /// The base reports no progress and no time; derived behaviours override these.
        /// </summary>
        public virtual double GetCompletionProgress()
        {
            return 0;
        }

        /// <summary>
        /// No USV actions by default, and fromId is left unchanged.
        /// </summary>
        public override List<UsvAction> GetUSVActions(ref string fromId)
        {
            return new List<UsvAction>();
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
        }

        /// <summary>
        /// Copies the mission's predefined instruments first, then lets RovInstrumentService carry
        /// over settings from the sibling behaviours, so the clones exist before settings are
        /// reused.
        /// </summary>
        public override void Initialize()
        {
            List<RovInstrument> predefined = getParent<Mission>()?.PredefinedInstruments;
            InitializeInstruments(predefined);

            RovInstrumentService.ReuseInstrumentSettings(getParent<Mission>()?.getSelectables<MissionBehavior>(), this);
        }

        /// <summary>
        /// Appends clones without clearing the list, so each call adds one more copy of every
        /// predefined instrument; a null or empty list adds nothing.
        /// </summary>
        public void InitializeInstruments(List<RovInstrument> predefinedInstruments)
        {
            if (predefinedInstruments != null && predefinedInstruments.Any())
            {
                foreach (RovInstrument ri in predefinedInstruments)
                {
                    EModel.Instruments.Add(ri.Clone());
                }
            }
        }

        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);

            List<string> tabs = WhichTabsShouldBeShown();
            showTabsAndContent(tabs, v);
        }

        /// <summary>
        /// Types are compared exactly, so a subclass of a listed mission type gets only "Settings".
        /// Example: a non-template behaviour in a SaberTooth mission gets Settings, Events and
        /// Instruments, while in a FlatFish mission it gets Settings and Instruments.
        /// </summary>
        private List<string> WhichTabsShouldBeShown()
        {
            List<string> tabs = new List<string> { "Settings" };
            var parent = getParent<Mission>();

            if (parent.GetType() == typeof(SaberTooth) ||
                parent.GetType() == typeof(OceanBottomNodeMission) ||
                parent.GetType() == typeof(OceanBottomNodeDeployMission) ||
                parent.GetType() == typeof(OceanBottomNodeRecoverMission))
            {
                // Templates and MissionWaypoint items never get the Events tab.
                if (!EModel.IsTemplateBehavior && GetType() != typeof(NaviModel.MissionPlan.MissionItems.MissionWaypoint))
                    tabs.Add("Events");
            }

            if (parent.GetType() == typeof(FlatFish) ||
                parent.GetType() == typeof(SaberTooth) ||
                parent.GetType() == typeof(Spice) ||
                parent.GetType() == typeof(OceanBottomNodeMission) ||
                parent.GetType() == typeof(OceanBottomNodeDeployMission) ||
                parent.GetType() == typeof(OceanBottomNodeRecoverMission))
            {
                tabs.Add("Instruments");
            }

            return tabs;
        }

        /// <summary>
        /// The field tab indexes into the list just built; the radio row only appears when there is
        /// more than one tab, so with only "Settings" tab is left as it was.
        /// </summary>
        private void showTabsAndContent(List<string> tabs, Handler v)
        {
            if (tabs.Count > 1)
                v.KRow("tabs").radio(ref this.tab, tabs);

            if (tabs[tab] == "Settings")
                getLocalSettings(v);

            if (tabs[tab] == "Events")
                tabEvents(v);

            if (tabs[tab] == "Instruments")
                tabInstruments(v);
        }

        public override void ExposeGui(Handler v)
        {
            OnSettings(v);
        }

        protected override void OnOkClicked(Host h)
        {
            // Clicking OK resets the selection, so the next opening starts on the first tab,
            // "Settings".
            tab = 0;
        }

        /// <summary>
        /// Derived behaviours add their own fields here; the base shows nothing.
        /// </summary>
        protected virtual void getLocalSettings(Handler v)
        {
        }

        protected void tabEvents(Handler v)
        {
            v.Button("Edit Events", AddOrRemoveSaberToothEvents);
            foreach (BehaviourEvent be in EModel.sabertoothEvents)
            {
                // A null event still gets a section headed with an empty name.
                v.Section(be?.Name ?? "", false);
                be?.OnSettings(v);
            }
        }

        protected void tabInstruments(Handler v)
        {
            v.Check2("Export Instruments", ref _exportInstruments);

            if (_exportInstruments)
            {
                foreach (RovInstrument ri in EModel.Instruments)
                {
                    ri?.OnSettings(v);
                }

                v.Button("Select All", () => onSelectAllInstrument(true));
                v.Button("Select None", () => onSelectAllInstrument(false));

                // The mission-wide update button is shown only when a parent Mission exists, and
                // the children button only when this item has children.
                Mission m = getParent<Mission>();
                if (m != null)
                {
                    v.Button("Update instruments", m.SetInstruments);
                }

                if (GetChildren<ENMSelectable>().Any())
                {
                    v.Button("Update Children Instruments", UpdateChildrenInstruments);
                }
            }
        }

        /// <summary>
        /// Replaces each child's instruments by position with clones of this behaviour's, so each
        /// child needs at least as many entries and the same order.
        /// </summary>
        private void UpdateChildrenInstruments()
        {
            IEnumerable<MissionBehavior> children = GetChildren<MissionBehavior>();
            foreach (MissionBehavior child in children)
            {
                for (int i = 0; i < EModel.Instruments.Count; i++)
                {
                    RovInstrument serviceInstrument = EModel.Instruments[i];
                    child.EModel.Instruments[i] = serviceInstrument.Clone();
                }
            }
        }

        /// <summary>
        /// Toggles the Enabled flag on every instrument, which the exports below read.
        /// </summary>
        private void onSelectAllInstrument(bool on)
        {
            foreach (RovInstrument ri in EModel.Instruments)
            {
                ri.Model.Enabled = on;
            }
        }

        public void AddInstrument(RovInstrument ri)
        {
            EModel.Instruments.Add(ri);
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes by callers reach the model.
        /// </summary>
        public List<RovInstrument> GetInstruments()
        {
            return EModel.Instruments;
        }

        /// <summary>
        /// Writes one key per instrument, the on id when enabled and the off id otherwise, in
        /// invariant culture. Example: ids 11/10, 21/20, 31/30 with the middle one disabled give
        /// "11,20,31\n". No keys give "" rather than "\n".
        /// </summary>
        public string GetInstrumentsExportString()
        {
            if (!_exportInstruments)
            {
                return "";
            }

            var sb = new StringBuilder();

            for (int i = 0; i < EModel.Instruments.Count; i++)
            {
                RovInstrument ri = EModel.Instruments[i];

                if (ri != null)
                {
                    string onKey = ri.GetOnId().ToString(CultureInfo.InvariantCulture);
                    string offKey = ri.GetOffId().ToString(CultureInfo.InvariantCulture);

                    string keyUsed = ri.Model.Enabled ? onKey : offKey;
                    sb.Append($"{keyUsed}{(i < EModel.Instruments.Count - 1 ? "," : "")}");
                }
            }


            var instrumentCommand = new StringBuilder();

            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                instrumentCommand.Append($"{sb}\n");
            }

            return instrumentCommand.ToString();
        }

        /// <summary>
        /// The XML exports return null when exporting is switched off and a possibly empty list
        /// otherwise; disabled instruments are skipped, and a non-null name list keeps only
        /// instruments whose m_sName is in it.
        /// </summary>
        public List<XElement> GetInstrumentsExportStringSaberToothPowerChannels(List<string> InstrumentsToInclude = null)
        {
            if (!_exportInstruments)
            {
                return null;
            }

            List<XElement> sb = new List<XElement>();

            foreach (var ri in EModel.Instruments)
            {
                if (!ri.Model.Enabled)
                {
                    continue;
                }

                if (InstrumentsToInclude != null && !(InstrumentsToInclude.Contains(ri.Model.m_sName)))
                {
                    continue;
                }

                // Instruments that produce no power-channel element add nothing.
                XElement instrumentEvents = ri?.GetInstrumentPowerChannel();

                if (instrumentEvents != null)
                {
                    sb.Add(instrumentEvents);
                }
            }

            return sb;
        }

        public List<XElement> GetInstrumentsSettingsExportSaberTooth(List<string> InstrumentsToInclude = null)
        {
            if (!_exportInstruments)
            {
                return null;
            }

            var sb = new List<XElement>();

            foreach (var ri in EModel.Instruments)
            {
                if (!ri.Model.Enabled)
                {
                    continue;
                }

                if (InstrumentsToInclude != null && !(InstrumentsToInclude.Contains(ri.Model.m_sName)))
                {
                    continue;
                }

                XElement instrumentSettings = ri?.GetInstrumentSettings();
                if (instrumentSettings != null)
                    sb.Add(instrumentSettings);
            }

            return sb;
        }

        public List<XElement> GetInstrumentsFinishedEventsExportSaberTooth(List<string> InstrumentsToInclude = null)
        {
            if (!_exportInstruments)
            {
                return null;
            }

            var sb = new List<XElement>();

            foreach (var ri in EModel.Instruments)
            {
                if (!ri.Model.Enabled)
                {
                    continue;
                }

                if (InstrumentsToInclude != null && !(InstrumentsToInclude.Contains(ri.Model.m_sName)))
                {
                    continue;
                }

                XElement instrumentSettings = ri?.GetInstrumentFinishedEventSettings();
                if (instrumentSettings != null)
                    sb.Add(instrumentSettings);
            }

            return sb;
        }

        /// <summary>
        /// Unlike the three methods above, this one has no name filter, so every enabled instrument
        /// is asked for its element.
        /// </summary>
        public List<XElement> GetInstrumentsPowerChannelFinishedEventsExportSaberTooth()
        {
            if (!_exportInstruments)
            {
                return null;
            }

            var sb = new List<XElement>();

            foreach (var ri in EModel.Instruments)
            {
                if (!ri.Model.Enabled)
                {
                    continue;
                }

                XElement instrumentSettings = ri?.GetInstrumentFinishedPowerChannelEvent();
                if (instrumentSettings != null)
                    sb.Add(instrumentSettings);
            }

            return sb;
        }

        /// <summary>
        /// Hands the current event list to the mission's events object, shows it in a dialog and,
        /// only when the dialog returns 0, takes the list back and rebuilds the form; with no
        /// parent Mission or no events object nothing happens.
        /// </summary>
        public void AddOrRemoveSaberToothEvents()
        {
            BehaviourEvents se = getParent<Mission>()?.GetBehaviorEvents();
            if (se == null) return;

            se.StEvents = EModel.sabertoothEvents;

            if (new AutoForm(se, "Events : " + EModel.Name, 300, false, null, null, 600).ShowDialog("OK", GlobalSingleton.MF) == 0)
            {
                EModel.sabertoothEvents = se.StEvents;
                _af.renewGui();
            }
        }

        /// <summary>
        /// One exported element per event, in list order; the list is never null here.
        /// </summary>
        public List<XElement> GetSaberToothEvents()
        {
            var sb = new List<XElement>();
            foreach (var se in EModel.sabertoothEvents)
            {
                sb.Add(se.GetExport());
            }

            return sb;
        }
        /// <summary>
        /// Activation and settings actions appear only under an OceanBottomNodeMission.
        /// </summary>
        protected virtual bool IsActionVisible => getParent<OceanBottomNodeMission>() != null;
        /// <summary>
        /// A new ActionItem is built on each read, so the enabled state is recomputed every time.
        /// </summary>
        public ActionItem BehaviorAction => new ActionItem("Activate", programFeatures.General, OnBehaviorActionClicked)
           .SetVisible(IsActionVisible)
           .SetEnabled(canActivateBehavior());
        /// <summary>
        /// Activation needs a loaded mission, execution control allowed, and either an internet
        /// connection or an active acoustic link.
        /// </summary>
        private bool canActivateBehavior()
        {
            var obn = getParent<OceanBottomNodeMissionManager>()?.OceanBottomNodeRov;

            if (obn == null) return false;

            return obn.MissionsLoadedIDS.Count > 0
                && obn.MissionExecutionControlAllowed
                && (obn.internetConnection || obn.AcousticState == AcousticState.Active);
        }
        /// <summary>
        /// Starts the parent mission, sends the start command naming this behaviour, then marks it
        /// Accepted through StartTask, in that order.
        /// </summary>
        public virtual void OnBehaviorActionClicked()
        {
            OceanBottomNodeMission obNodeMission = getParent<OceanBottomNodeMission>();
            obNodeMission.StartMission();
            obNodeMission.getParent<MissionPlan.OceanBottomNode>().sendStartMissionCommand(this);

            StartTask();
        }

        public virtual void StartTask()
        {
            this.EModel._currentActionState = ActionState.Accepted;
        }

        public ActionItem BehaviorSettingsAction => new ActionItem("Settings", programFeatures.General, OnSettingsClicked, "Armada_settings_icon")
                                                    .SetEnabled(true)
                                                    .SetVisible(IsActionVisible);

        public bool ShowLabelWithImage()
        {
            return true;
        }
        protected virtual void OnSettingsClicked()
        {
            OnSettings();
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            // If the vessel's current waypoint is this behaviour, its task is cleared with empty
            // values before the base removal runs.
            Vessel vessel = getParent<Mission>().MissionCoordinator as Vessel;
            if (vessel?.GetMissionSettings().GetCurrentWaypointID() == Id && vessel != null)
            {
                vessel.OnNewMissionBehaviorTaskBehaviorTask("", "", "", 0, null);
            }

            base.OnRemoved(mode);
        }

        /// <summary>
        /// The label drawn on the map at the first point, here the name followed by "Start" on a
        /// second line.
        /// </summary>
        protected virtual string GetMapViewString()
        {
            return GetName() + "\nStart";
        }

        /// <summary>
        /// Returns the points of the mission behaviour in meters
        /// </summary>
        public virtual List<EVector3D> GetPoints_m()
        {
            return new List<EVector3D> { LastMissionBehaviourPosition() };
        }

        public virtual double GetTime()
        {
            return 0;
        }

        /// <summary>
        /// Returns the last point of the previous sibling, or the origin when there is no parent,
        /// this item is first, or it is not in the list. Since the default GetPoints_m calls this
        /// method, a run of behaviours that do not override it all resolve to the last real point
        /// before them.
        /// </summary>
        protected EVector3D LastMissionBehaviourPosition()
        {
            List<MissionBehavior> allMissionBehaviors = m_Parent?.getSelectables<MissionBehavior>();
            if (allMissionBehaviors != null)
            {
                int thisMissionBehaviorIndex = allMissionBehaviors.IndexOf(this);
                if (thisMissionBehaviorIndex - 1 >= 0 && thisMissionBehaviorIndex - 1 < allMissionBehaviors.Count)
                {
                    return allMissionBehaviors[thisMissionBehaviorIndex - 1].GetPoints_m().Last();
                }
            }
            return new EVector3D(0, 0, 0);
        }

        /// <summary>
        /// Zero speed returns 0 and does not divide. Otherwise the track length is divided by
        /// speed_mps. Because the points are scaled by 100, the length is divided by 100 first.
        /// </summary>
        public double GetTranstTime
        {
            get
            {
                if (EModel.speed_mps == 0)
                {
                    return 0;
                }

                // Example: previous end (0,0,0) m and this start (30,40,0) m give 5000 cm, so 50
                // m, and at 1 m/s that is 50 s.
                return TransitTrack.calculateLength() / 100 / EModel.speed_mps;
            }
        }

        protected virtual bool ShowMapViewString()
        {
            // Labels appear only when the MissionVehicle ancestor has ShowAnnotation set.
            return getParent<MissionVehicle>()?.ShowAnnotation ?? false;
        }

        /// <summary>
        /// Draws the transit, the previous behaviour's last point to this one's first (TransitTrack,
        /// in cm), as a thin dashed line.
        /// </summary>
        private void DrawTransitTrack(GLParameters glp)
        {
            List<EVector3D> track = TransitTrack;
            if (track.Any(p => (object)p == null))
                return;

            // Vertices are placed relative to the camera target, so each point has the target
            // subtracted.
            EVector3D tr = glp.Camera.TargetENZ_cm;
            // The attributes pushed here are restored by PopAttributes after drawing, so the
            // stipple and width do not carry over to later drawing.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.EnableBit);
            eGl.glColor(1.0, 1.0, 1.0);
            eGl.LineStripple(2, 0xAAAA);
            eGl.LineWidth(1.0f);
            eGl.BeginLineStrip();
            foreach (EVector3D p in track)
            {
                eGl.glVertex(p - tr);
            }
            eGl.End();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Base drawing always runs; the label and transit are drawn only when annotations are on
        /// and the label is not empty.
        /// </summary>
        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);

            var mapViewString = GetMapViewString();

            if (!ShowMapViewString() || string.IsNullOrEmpty(mapViewString))
            {
                return;
            }

            // Any exception while drawing the label or transit is caught and ignored, so the rest
            // of the frame still draws.
            try
            {
                EVector3D p = GetPoints_m()?.FirstOrDefault() * 100;

                if (p != null)
                {
                    // The label is passed as a delegate, so its text is read again whenever the
                    // cluster draws it.
                    glp.DrawStringClustered(p, GetMapViewString, () => (Color.White), () => AlvetroWebColors.BgBlueDark, 2);
                }

                DrawTransitTrack(glp);
            }
            catch { }
        }
    }
}
