/*
 * Holds the data for each mission manoeuvre: a base model with the instrument list, event list,
 * template flag and speed, and one subclass per manoeuvre that adds its own settings. Most
 * subclasses offer an empty constructor and a copy constructor that takes a more general model. A
 * copy call runs up the chain to MissionBehaviorModel, which copies the id and action state. Each
 * level below then copies what it knows: direct subclasses copy the shared lists and flag, and the
 * path and inspection subclasses also copy their parent's settings. Settings a level does not copy
 * keep their default values.
 */
using Alvetro.Common.MGeometry;
using Newtonsoft.Json;
using System.Collections.Generic;
using NaviModel.MissionPlan;
using NaviModel.RovMission;

namespace NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior
{
    /// <summary>
    /// Base model for all manoeuvres. The subclass copy constructors pass baseModel on and then
    /// share its Instruments and event lists by reference, so changing a list on the copy changes
    /// it on the source too.
    /// </summary>
    public class MissionBehaviorModel : MissionControlItemModel
    {

        /// <summary>
        /// Public field with no initializer, so it is null on any model built with an empty
        /// constructor until a caller assigns it. Copy constructors pass the source's value on,
        /// null included.
        /// </summary>
        public List<RovInstrument> Instruments;

        /// <summary>
        /// Like Instruments, this starts null and is handed on by reference, not rebuilt, by every
        /// copy constructor in this file.
        /// </summary>
        public List<BehaviourEvent> sabertoothEvents;

        /// <summary>
        /// Used for new gui for defining test templates/qualification requirements
        /// Should not be used for missions
        /// Will be used for template checker
        /// </summary>
        public bool IsTemplateBehavior { get; set; }

        /// <summary>
        /// Declared here, but the base copy constructor does not set it. Only the path and
        /// inspection copy constructors copy it, each with its own line.
        /// </summary>
        public double speed_mps { get; set; }

        /// <summary>
        /// Copies the id and action state from baseModel after the base constructor runs, so the
        /// new model keeps the same identity as the one it replaces.
        /// </summary>
        public MissionBehaviorModel(MissionControlItemModel baseModel) : base(baseModel)
        {
            // These run after base(baseModel) has finished, so they overwrite whatever the base
            // constructor left in these two members.
            MCI_id = baseModel.MCI_id;
            _currentActionState = baseModel._currentActionState;
        }
        /// <summary>
        /// The subclasses' empty constructors chain here, so a new model starts with null lists,
        /// false template flag and zero speed.
        /// </summary>
        public MissionBehaviorModel()
        {

        }
    }
    /// <summary>
    /// A box given by three extents and a rotation. RovInspectModel extends it with face flags.
    /// </summary>
    public class RovBoxModel : MissionBehaviorModel
    {
        public double dx_m { get; set; }
        public double dy_m { get; set; }
        public double dz_m { get; set; }
        public double rotation_deg { get; set; }

        public RovBoxModel() { }

        /// <summary>
        /// Each subclass copy constructor below copies only the common lists and flag; its own
        /// fields start at their defaults.
        /// </summary>
        public RovBoxModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            // A plain reference assignment, so a null Instruments or event list on the source
            // stays null here and no new list is made.
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;

        }
    }

    /// <summary>
    /// Adds only a recording state, which the copy constructor leaves at the enum's default.
    /// </summary>
    public class RovCameraModel : MissionBehaviorModel
    {
        public RecordingState Recording { get; set; }

        public RovCameraModel() { }

        public RovCameraModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    /// <summary>
    /// Holds a relative distance, an optional centre vector, separate x, y and z values and a list
    /// of points, all independent properties with no checks between them.
    /// </summary>
    public class RovCardinalModel : MissionBehaviorModel
    {

        public bool abs { get; set; }

        public double distance_m { get; set; }

        public EVector3D center_m { get; set; }

        /// <summary>
        /// A free string, not an enum, so any text is accepted here. Several models declare their
        /// own zmode rather than inheriting one.
        /// </summary>
        public string zmode { get; set; }

        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public bool useAttitudeControl { get; set; }

        public Directions direction { get; set; }

        /// <summary>
        /// Null until assigned, both on an empty model and after a copy, since the copy constructor
        /// does not touch it.
        /// </summary>
        public List<CardinalPoint> cardinalPoints { get; set; }

        public RovCardinalModel() { }

        public RovCardinalModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    public class RovCoverageAssistModel : MissionBehaviorModel
    {
        public RovCoverageAssistModel() { }

        public RovCoverageAssistModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    /// <summary>
    /// Depth or height setting plus its mode string; both keep their defaults after a copy from a
    /// general behavior.
    /// </summary>
    public class RovDiveModel : MissionBehaviorModel
    {
        public string zmode { get; set; }

        public double z_m { get; set; }

        public RovDiveModel() { }

        public RovDiveModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    /// <summary>
    /// Derives straight from MissionBehaviorModel, and no class in this file derives from it.
    /// </summary>
    public class RovDiveSurfaceBaseModel : MissionBehaviorModel
    {
        public double depth { get; set; }

        public diveSurfaceStyles mode { get; set; }

        public int rudHl { get; set; }

        public int rudHr { get; set; }

        public int rudV { get; set; }

        public int timeout { get; set; }

        public RovDiveSurfaceBaseModel() { }

        public RovDiveSurfaceBaseModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovDockBlueLogicModel : MissionBehaviorModel
    {
        /// <summary>
        /// The target position is held as three separate doubles, as in the other absolute-position
        /// models here, rather than as an EVector3D.
        /// </summary>
        public double _x { get; set; }

        public double _y { get; set; }

        public double _z { get; set; }

        public string zmode { get; set; }

        public int HomingAltitude { get; set; }

        public double HeadingDeg { get; set; }

        public int pitch { get; set; }

        public int roll { get; set; }

        public bool obstacleAvoidance { get; set; }

        public double minDepthOrAltitude { get; set; }

        public RovDockBlueLogicModel() { }

        public RovDockBlueLogicModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    /// <summary>
    /// Carries a single flag of its own; a copy from another behavior leaves it false.
    /// </summary>
    public class RovDockingModel : MissionBehaviorModel
    {
        public bool _useSPD { get; set; }

        public RovDockingModel() { }

        public RovDockingModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovGlobalInspectionModel : RovInspectionModel
    {
        public double _x { get; set; }

        public double _y { get; set; }

        public RovGlobalInspectionModel() { }

        /// <summary>
        /// Copies every inspection field except the global position, which the caller sets.
        /// </summary>
        public RovGlobalInspectionModel(RovInspectionModel baseModel) : base(baseModel)
        {
            // The parameter is typed RovInspectionModel, so base(baseModel) goes through
            // RovInspectionModel(MissionBehaviorModel), which already hands on Instruments, events
            // and the template flag. These lines add the inspection settings on top of that.
            this._z = baseModel._z;
            this.zmode = baseModel.zmode;
            // Needed here because neither parent copy constructor copies speed_mps; dropping this
            // line would leave the converted model at the new object's default speed.
            this.speed_mps = baseModel.speed_mps;
            this.obstacleAvoidance = baseModel.obstacleAvoidance;
            this.finalDepthOrAltitude = baseModel.finalDepthOrAltitude;
            this.minAltitudeOrMaxDepth = baseModel.minAltitudeOrMaxDepth;
            this.headingToCentrePointDeg = baseModel.headingToCentrePointDeg;
            this.distanceThreshold = baseModel.distanceThreshold;
            this.portDirection = baseModel.portDirection;
            this.numberOfRotations = baseModel.numberOfRotations;
        }

    }

    public class RovGoToStanceModel : RovPathModel
    {
        /// <summary>
        /// These three stance settings are not copied from the source path model, so they start at
        /// zero after conversion.
        /// </summary>
        public double minSegmentDistance_m { get; set; }

        public double turnRadius_m { get; set; }

        public double offsetFromExclusionZone_m { get; set; }

        public RovGoToStanceModel() { }

        /// <summary>
        /// Copies the shared path settings. AvoidanceRadius_m, VerticalValue_m and
        /// SluggishnessPercent are not copied and start at zero.
        /// </summary>
        public RovGoToStanceModel(RovPathModel baseModel) : base(baseModel)
        {
            // base(baseModel) runs RovPathModel(MissionBehaviorModel) first, which only hands on
            // the lists and flag. The path settings are then copied here one by one, so a new path
            // property must be added to this list as well or it will be lost on conversion.
            this.zmode = baseModel.zmode;
            this.z_m = baseModel.z_m;
            this.speed_mps = baseModel.speed_mps;
            this.finalHeading_deg = baseModel.finalHeading_deg;
            this.obstacleAvoidance = baseModel.obstacleAvoidance;
            this.verticalLimit_m = baseModel.verticalLimit_m;
            this.horProxRadius_m = baseModel.horProxRadius_m;
            this.verProxDistance_m = baseModel.verProxDistance_m;
            this.followTrack = baseModel.followTrack;
            // Shares the same list object with the source, so editing the used instruments on
            // either model shows on both.
            this.UsedInstruments = baseModel.UsedInstruments;
        }

    }

    /// <summary>
    /// Target position, heading and several search and hover settings; each flag and its value are
    /// separate properties, so a value is kept even while its flag is false.
    /// </summary>
    public class RovGoToStructureModel : MissionBehaviorModel
    {
        public double _x { get; set; }

        public double _y { get; set; }

        public double _z { get; set; }

        public int heading { get; set; }

        public string zmode { get; set; }

        public bool obstacleAvoidance { get; set; }

        public double AvoidanceRadius_m { get; set; }

        public bool UseHeading { get; set; }

        public double SearchAreaRadius { get; set; }

        public double DistanceThreshold { get; set; }

        public bool UseHoverTime { get; set; }

        /// <summary>
        /// An int with no unit stated in this code; it is stored whether or not UseHoverTime is
        /// set.
        /// </summary>
        public int HoverTime { get; set; }

        public double minDepthorAltitude { get; set; }

        public RovGoToStructureModel() { }

        public RovGoToStructureModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }


    }

    /// <summary>
    /// A survey pattern described by heading, leg length, step width and leg count, plus avoidance
    /// settings. None of them is checked for range here, so zero or negative values are accepted.
    /// </summary>
    public class RovGridModel : MissionBehaviorModel
    {

        public bool obstacleAvoidance { get; set; }

        public double AvoidanceRadius_m { get; set; }

        public int SluggishnessPercent { get; set; }

        public string zmode { get; set; }

        public double Heading_deg { get; set; }

        public double SurveyedLegLength { get; set; }

        public double StepWidth { get; set; }

        public int NoOfLegs { get; set; }

        public bool portDirection { get; set; }

        public double depth { get; set; }

        public double minDepthorAltitude { get; set; }

        public RovGridModel() { }

        public RovGridModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovHomingModel : MissionBehaviorModel
    {

        public double Ha { get; set; }
        public double Hb { get; set; }
        public double Hc { get; set; }
        public double Hd { get; set; }
        public double maxDis { get; set; }
        public double offset { get; set; }
        public int Vc { get; set; }

        public RovHomingModel() { }

        public RovHomingModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    /// <summary>
    /// Adds a speed range next to the inherited speed_mps. Nothing here keeps speed_min at or below
    /// speed_max.
    /// </summary>
    public class RovInspectAlongPibeModel : MissionBehaviorModel
    {
        public double speed_min { get; set; }

        public double speed_max { get; set; }

        public double distance_m { get; set; }

        public bool withRobotArm { get; set; }

        public double altitude { get; set; }

        public RovInspectAlongPibeModel() { }

        public RovInspectAlongPibeModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    /// <summary>
    /// Parent of the global and local inspection models. Its own copy constructor only hands on the
    /// lists and flag; the subclasses copy the inspection settings themselves.
    /// </summary>
    public class RovInspectionModel : MissionBehaviorModel
    {
        public double _z { get; set; }

        public string zmode { get; set; }

        public bool obstacleAvoidance { get; set; }

        public double finalDepthOrAltitude { get; set; }

        public double minAltitudeOrMaxDepth { get; set; }

        public double headingToCentrePointDeg { get; set; }

        public double distanceThreshold { get; set; }

        public bool portDirection { get; set; }

        /// <summary>
        /// An int, so only whole rotations can be stored.
        /// </summary>
        public int numberOfRotations { get; set; }

        public RovInspectionModel() { }

        public RovInspectionModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    /// <summary>
    /// Six independent face flags on top of the box; any mix, including none, can be set.
    /// </summary>
    public class RovInspectModel : RovBoxModel
    {
        public bool top { get; set; }
        public bool bottom { get; set; }
        public bool left { get; set; }
        public bool right { get; set; }
        public bool front { get; set; }
        public bool back { get; set; }

        public RovInspectModel() { }
        /// <summary>
        /// Keeps the box size and rotation from baseModel; the face flags start false.
        /// </summary>
        public RovInspectModel(RovBoxModel baseModel) : base(baseModel)
        {
            // base(baseModel) goes to RovBoxModel(MissionBehaviorModel), which does not copy the
            // box, so these four lines are what carry the size and rotation across.
            dx_m = baseModel.dx_m;
            dy_m = baseModel.dy_m;
            dz_m = baseModel.dz_m;
            rotation_deg = baseModel.rotation_deg;
        }
    }

    /// <summary>
    /// Adds no settings of its own; a conversion changes only the type, keeping the path settings
    /// copied below.
    /// </summary>
    public class RovLocalGlobalModel : RovPathModel
    {

        public RovLocalGlobalModel() { }

        /// <summary>
        /// Converts a path model while keeping its path settings, with the same uncopied fields as
        /// the stance model.
        /// </summary>
        public RovLocalGlobalModel(RovPathModel baseModel) : base(baseModel)
        {
            this.zmode = baseModel.zmode;
            this.z_m = baseModel.z_m;
            this.speed_mps = baseModel.speed_mps;
            this.finalHeading_deg = baseModel.finalHeading_deg;
            this.obstacleAvoidance = baseModel.obstacleAvoidance;
            this.verticalLimit_m = baseModel.verticalLimit_m;
            this.horProxRadius_m = baseModel.horProxRadius_m;
            this.verProxDistance_m = baseModel.verProxDistance_m;
            this.followTrack = baseModel.followTrack;
            // Assigns the source's list object, so both models then share the same used
            // instruments.
            this.UsedInstruments = baseModel.UsedInstruments;
        }

    }

    public class RovLocalInspectionModel : RovInspectionModel
    {
        /// <summary>
        /// The two offsets are not taken from the source, so a converted model starts at zero for
        /// both.
        /// </summary>
        public double forward { get; set; }
        public double port { get; set; }

        public RovLocalInspectionModel() { }

        /// <summary>
        /// Copies every inspection field; the forward and port offsets start at zero.
        /// </summary>
        public RovLocalInspectionModel(RovInspectionModel baseModel) : base(baseModel)
        {
            this._z = baseModel._z;
            this.zmode = baseModel.zmode;
            this.speed_mps = baseModel.speed_mps;
            this.obstacleAvoidance = baseModel.obstacleAvoidance;
            this.finalDepthOrAltitude = baseModel.finalDepthOrAltitude;
            this.minAltitudeOrMaxDepth = baseModel.minAltitudeOrMaxDepth;
            this.headingToCentrePointDeg = baseModel.headingToCentrePointDeg;
            this.distanceThreshold = baseModel.distanceThreshold;
            this.portDirection = baseModel.portDirection;
            this.numberOfRotations = baseModel.numberOfRotations;
        }

    }

    public class RovLoiterModel : MissionBehaviorModel
    {
        public string zmode { get; set; }

        public bool obstacleAvoidance { get; set; }

        public double AvoidanceRadius_m { get; set; }

        public bool portDirection { get; set; }

        /// <summary>
        /// A double, so fractional lap counts can be stored; radius and depth likewise carry no
        /// range check here.
        /// </summary>
        public double laps { get; set; }

        public double radius { get; set; }

        public double depth { get; set; }

        public double minDepthorAltitude { get; set; }

        public RovLoiterModel() { }

        public RovLoiterModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovMoveAbsModel : MissionBehaviorModel
    {

        /// <summary>
        /// Absolute target coordinates; the four-argument constructor below sets them directly, the
        /// plain copy leaves them at zero.
        /// </summary>
        public double _x { get; set; }
        public double _y { get; set; }
        public double _z { get; set; }

        public bool useAttitudeControl { get; set; }

        public int heading { get; set; }

        public string zmode { get; set; }

        public RovMoveAbsModel() { }
        public RovMoveAbsModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

        /// <summary>
        /// Same as the copy constructor, but also sets the target position in one step.
        /// </summary>
        public RovMoveAbsModel(MissionBehaviorModel baseModel, double x, double y, double z) : base(baseModel)
        {
            // Repeats the copy constructor's three lines instead of chaining to it, so a change to
            // what a copy hands on must be made in both constructors.
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
            this._x = x;
            this._y = y;
            this._z = z;
        }

    }

    public class RovMoveModel : MissionBehaviorModel
    {
        public bool useAttitudeControl { get; set; }

        /// <summary>
        /// An int offset, unlike the absolute heading of RovMoveAbsModel; x, y and z are likewise
        /// relative values next to it.
        /// </summary>
        public int relativeHeading { get; set; }

        public string zmode { get; set; }

        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public RovMoveModel() { }

        public RovMoveModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovMoveRudderAbsModel : MissionBehaviorModel
    {

        /// <summary>
        /// Absolute coordinates stored as in RovMoveAbsModel, but this type has no constructor that
        /// sets them.
        /// </summary>
        public double _x { get; set; }
        public double _y { get; set; }
        public double _z { get; set; }
        public double rs { get; set; }
        public double rRs { get; set; }
        public double rDis { get; set; }

        public RovMoveRudderAbsModel() { }
        public RovMoveRudderAbsModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.Instruments = baseModel.Instruments;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }


    /// <summary>
    /// Shared parent of the stance, local-global and vector models. Its copy from a general
    /// behavior hands on only the lists and flag; the derived copy constructors copy the path
    /// settings below.
    /// </summary>
    public class RovPathModel : MissionBehaviorModel
    {
        public string zmode { get; set; }

        public double z_m { get; set; }

        public double finalHeading_deg { get; set; }

        public bool obstacleAvoidance { get; set; }

        public double AvoidanceRadius_m { get; set; }

        public double verticalLimit_m { get; set; }
        /// <summary>
        /// Separate from verticalLimit_m; the derived copy constructors copy the limit but not this
        /// value.
        /// </summary>
        public double VerticalValue_m { get; set; }

        public double horProxRadius_m { get; set; }

        public double verProxDistance_m { get; set; }

        public bool followTrack { get; set; }

        /// <summary>
        /// An int with no range check here, so values outside 0 to 100 are stored as given.
        /// </summary>
        public int SluggishnessPercent { get; set; }

        /// <summary>
        /// List of instruments that should be used for path/road creation
        /// </summary>
        public List<RovInstrument> UsedInstruments { get; set; }

        public RovPathModel() { }

        public RovPathModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.Instruments = baseModel.Instruments;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovPipeSearchModel : MissionBehaviorModel
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        /// <summary>
        /// Two bool settings with no further meaning given in this code; a copy leaves both false.
        /// </summary>
        public bool mode { get; set; }
        public bool dir { get; set; }

        public RovPipeSearchModel() { }
        public RovPipeSearchModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.Instruments = baseModel.Instruments;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovRelaxReclineAndLingerModel : MissionBehaviorModel
    {
        /// <summary>
        /// An int with no unit stated here; a copy from another behavior leaves it at zero.
        /// </summary>
        public int time { get; set; }

        public RovRelaxReclineAndLingerModel() { }

        public RovRelaxReclineAndLingerModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }

    }

    public class RovSimpleSurfaceModel : MissionBehaviorModel
    {
        public double z_m { get; set; }

        public bool obstacleAvoidance { get; set; }

        public int SluggishnessPercent { get; set; }

        /// <summary>
        /// UseHeading and Heading_deg, and useHoverTime and HoverTime, are independent pairs, so a
        /// value is kept even while its flag is false.
        /// </summary>
        public bool UseHeading { get; set; }

        public bool useHoverTime { get; set; }

        public double Heading_deg { get; set; }

        public int HoverTime { get; set; }

        public RovSimpleSurfaceModel() { }

        public RovSimpleSurfaceModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    public class RovSurveyModel : MissionBehaviorModel
    {

        public double linespacing_m { get; set; }

        public double surveyDirection_deg { get; set; }

        /// <summary>
        /// The control and starting points are held in centimetres, unlike the metre fields
        /// elsewhere.
        /// </summary>
        public List<EVector3D> controlPoints_cm { get; set; }
        /// <summary>
        /// Null on an empty model if EVector3D is a class; controlPoints_cm also stays null until
        /// assigned, and neither is set by the copy constructor.
        /// </summary>
        public EVector3D startingPoint_cm { get; set; }

        public string zmode { get; set; }

        /// <summary>
        /// Unlike the point fields above, this depth value is in metres, so mixing the two needs a
        /// factor of 100, e.g. 2.5 m matches 250 cm.
        /// </summary>
        public double z_m { get; set; }

        public RovSurveyModel() { }

        public RovSurveyModel(MissionBehaviorModel baseModel) : base(baseModel)
        {
            this.Instruments = baseModel.Instruments;
            this.sabertoothEvents = baseModel.sabertoothEvents;
            this.IsTemplateBehavior = baseModel.IsTemplateBehavior;
        }
    }

    public class RovVectorModel : RovPathModel
    {
        /// <summary>
        /// Plain string identifiers; nothing in this class checks them against any sensor or object
        /// list.
        /// </summary>
        public string SensorId { get; set; }

        public string ObjectId { get; set; }

        public bool UseFocusPointLeverArm { get; set; }

        /// <summary>
        /// Held as text next to its use flag, so it is kept, unparsed, even when
        /// UseFocusPointLeverArm is false.
        /// </summary>
        public string FocusPointLeverArm { get; set; }

        /// <summary>
        /// This type has only a copy constructor, so it cannot be created without a source path
        /// model.
        /// </summary>
        public RovVectorModel(RovPathModel baseModel) : base(baseModel)
        {
            // As with the other path conversions, base(baseModel) hands on only the lists and
            // flag, and these lines copy the path settings. The four vector settings above start
            // null or false.
            this.zmode = baseModel.zmode;
            this.z_m = baseModel.z_m;
            this.speed_mps = baseModel.speed_mps;
            this.finalHeading_deg = baseModel.finalHeading_deg;
            this.obstacleAvoidance = baseModel.obstacleAvoidance;
            this.verticalLimit_m = baseModel.verticalLimit_m;
            this.horProxRadius_m = baseModel.horProxRadius_m;
            this.verProxDistance_m = baseModel.verProxDistance_m;
            this.followTrack = baseModel.followTrack;
            this.UsedInstruments = baseModel.UsedInstruments;
        }

    }
}
