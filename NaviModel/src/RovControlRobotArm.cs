/*
 * Defines a mission behavior that issues one robot-arm command, chosen by a control type kept on
 * the behavior. The command either switches the arm on or off, moves its three joints to given
 * integer values, or starts or stops pipeline following. The settings form and the export both
 * switch on the same control type, so the form shows only the fields the chosen command uses,
 * while the serializer stores all of them. The export gives a single command line, preceded by a
 * SIGNAL line when instruments are set.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;
using System;
using System.Globalization;
using static Alvetro.Utils.Extensions;


namespace NaviModel
{
    using CaltaTec;

    class RovControlRobotArm : MissionBehavior, ISpiceBehavior
    {
        #region Class Members

        /// <summary>
        /// The model that represents the Data of this behavior
        /// </summary>
        public RovControlRobotArmModel EModel { get { return (RovControlRobotArmModel)base.EModel; } set { base.EModel = value; } }

        /// <summary>
        /// Selects which command the behavior produces; the labels are shown in the "Control Type"
        /// radio group.
        /// </summary>
        private enum ControlType
        {
            [FriendlyName("On/Off")]
            OnOff,
            [FriendlyName("Move")]
            Move,
            [FriendlyName("Follow Pipeline")]
            FollowPipe,
        }

        /// <summary>
        /// Held on the behavior, not in EModel. It starts as OnOff, the first member, and is saved
        /// under "ControlType".
        /// </summary>
        private ControlType controlType;

        public RovControlRobotArm() 
        {        
            // Model defaults: joints at 0, arm On and pipeline following Start.
            EModel = new RovControlRobotArmModel(this.EModel)     
            {           
               x = 0,
               y = 0,
               z = 0,
               onOffControl = OnOffControl.On,
               startStopControl = StartStopControl.Start,
            };
        }
        #endregion

        #region Accessors
        public new static string s_GetTypeName() { return "ControlRobotArmBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        #endregion

        #region Methods

        public override bool isvalid() 
        {
            return true;
        }

        public override void GetHeaderActions(NaviModel.ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new NaviModel.ActionItems.ActionItem("Settings", DataModel.programFeatures.General, new Action(OnSettings), "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        /// <summary>
        /// Shows the control-type choice first, then only the fields of the chosen type; x, y and z
        /// appear as joints Jt1 to Jt3. A control type outside the three members throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected override void getLocalSettings(Handler v)
        {
            v.RadioEnum<ControlType>("Control Type", ref controlType);

            switch (controlType)
            {
                case ControlType.OnOff:
                    v.RadioEnum<OnOffControl>("On/Off", () => { return EModel.onOffControl; }, (OnOffControl newValue) => { EModel.onOffControl = newValue; });          
                    break;

                case ControlType.Move:
                    v.Int("Jt1", () => { return EModel.x; }, (int newValue) => { EModel.x = newValue; });
                    v.Int("Jt2", () => { return EModel.y; }, (int newValue) => { EModel.y = newValue; });
                    v.Int("Jt3", () => { return EModel.z; }, (int newValue) => { EModel.z = newValue; });
                    break;

                case ControlType.FollowPipe:
                    v.RadioEnum<StartStopControl>("Start/Stop", () => { return EModel.startStopControl; }, (StartStopControl newValue) => { EModel.startStopControl = newValue; });
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes every field regardless of control type, so switching type keeps the other values.
        /// The joint keys Jt1 to Jt3 map to x, y and z.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEnum(ref controlType, "ControlType", ControlType.OnOff);
            ser.SerializeEnum(() => { return EModel.onOffControl; }, (OnOffControl newValue) => { EModel.onOffControl = newValue; }, "OnOffControl", OnOffControl.On);
            ser.SerializeEnum(() => { return EModel.startStopControl; }, (StartStopControl newValue) => { EModel.startStopControl = newValue; }, "StartStopControl", StartStopControl.Start);
            ser.SerializeInt(() => { return EModel.x; }, (int newValue) => { EModel.x = newValue; }, "Jt1", 0);
            ser.SerializeInt(() => { return EModel.y; }, (int newValue) => { EModel.y = newValue; }, "Jt2", 0);
            ser.SerializeInt(() => { return EModel.z; }, (int newValue) => { EModel.z = newValue; }, "Jt3", 0);
        }

        /// <summary>
        /// Builds the command for the current control type from upper-cased enum member names. For
        /// example, OnOff with On gives "AM_CTRL ON", Move with joints 10, 20, 30 gives "AM_JMOVE [
        /// 10, 20, 30]", and FollowPipe with Start gives "AM_COMP START". Joint integers use
        /// invariant culture.
        /// </summary>
        public string GetSpiceExportString() 
        {
            string commandString = "";
            switch (controlType)
            {
                case ControlType.OnOff:
                    commandString = $"AM_CTRL {EModel.onOffControl.ToString().ToUpper()}";
                    break; 
                case ControlType.Move:
                    commandString = $"AM_JMOVE [ {EModel.x.ToString(CultureInfo.InvariantCulture)}, {EModel.y.ToString(CultureInfo.InvariantCulture)}, {EModel.z.ToString(CultureInfo.InvariantCulture)}]";
                    break;             
                case ControlType.FollowPipe:
                    commandString = $"AM_COMP {EModel.startStopControl.ToString().ToUpper()}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var instruments = GetInstrumentsExportString();
            // When instruments are set, they go on a SIGNAL line above the command.
            if (!string.IsNullOrEmpty(instruments))
            {
                commandString = "SIGNAL " + instruments + "\n" + commandString;
            }

            return commandString;
        }

        /// <summary>
        /// Returns the name of this behavior as it will be presented to the user on the navi GUI
        /// </summary>
        public static string GetMenuName() { return "Control Robot Arm"; }

        private OnOffControl GetOnOffControl() { return EModel.onOffControl; }
        private void SetOnOffControl(OnOffControl newValue) { EModel.onOffControl = newValue; }
        private StartStopControl GetStartStopControl() { return EModel.startStopControl; }
        private void SetStartStopControl(StartStopControl newValue) { EModel.startStopControl = newValue; }
        private int GetJoint1() { return EModel.x; }
        private void SetJoint1(int newValue) { EModel.x = newValue; }
        private int GetJoint2() { return EModel.y; }
        private void SetJoint2(int newValue) { EModel.y = newValue; }
        private int GetJoint3() { return EModel.z; }
        private void SetJoint3(int newValue) { EModel.z = newValue; }

        #endregion
    }
}
