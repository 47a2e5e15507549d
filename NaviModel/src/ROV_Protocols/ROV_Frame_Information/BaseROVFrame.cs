/*
 * Models an ROV frame as a center of mass, a center of buoyancy, an actuator frame and a payload,
 * and moves that model to and from XML. BaseROVFrame holds the shared state, builds transforms
 * between the center of mass and the origin, and wraps each actuator-frame change in a before
 * event and an after event. BlueROVFrame fills the state from one of two built-in presets, or from
 * a custom_frame.xml file in the install folder that BlueROVCustomFrameParser loads and hands to
 * dedicated parsers. BlueROVCustomFrameExporter works the other way, writing the same state into a
 * new XML file with one element per value. Constructing a frame with a name runs the subclass
 * Initialize before any caller can subscribe to the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Utils;
using System.Data.SqlTypes;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    /// <summary>
    /// Subclasses must assign ActuatorFrame and Payload, because Serialize dereferences both.
    /// BlueROVFrame assigns them in each of its constructors, either directly or through
    /// Initialize.
    /// </summary>
    abstract class BaseROVFrame : ESerializable
    {
        #region Public Members

        /// <summary>
        /// Center of Mass: COG of the complete ROV (all sensors included)
        /// </summary>
        public CenterOfMass CenterOfMass;
        /// <summary>
        /// Center of Buoyancy: COB of the ROV (only for the hull!!)
        /// </summary>
        public CenterOfBuoyancy CenterOfBuoyancy;

        /// <summary>
        /// Indicator for if a frame is displayable in Mobula
        /// </summary>
        protected bool isDisplayable;

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Called once, from the named constructor. It runs after the parameterless base
        /// constructor has created CenterOfMass and CenterOfBuoyancy, but before any subclass
        /// constructor body runs, so an override can rely only on base state.
        /// </summary>
        abstract protected void Initialize();
        abstract public string GetTypeName();

        #endregion

        #region Public Events

        /// <summary>
        /// The subclass raises this before it rebuilds the actuator frame, and raises
        /// OnActuatorFrameChanged afterwards. BlueROVFrame raises both around a custom load even
        /// when that load returns without changing anything.
        /// </summary>
        public event EventHandler OnChangingActuatorFrame;
        public event EventHandler OnActuatorFrameChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Only subclasses set this. Within BlueROVFrame it always holds a BlueROVActuatorFrame,
        /// and that class's casts depend on it.
        /// </summary>
        public BaseActuatorFrame ActuatorFrame { get; protected set; }
        public BasePayload Payload { get; protected set; }

        /// <summary>
        /// The relationship between the Center of Mass and Center of Origin
        /// </summary>
        public TF H_com_co
        {
            get
            {
                // The twist holds zeros in its first three entries and the center of mass Fore,
                // Starboard and Down in its last three, the same twist H_co_com builds. SE3.exp
                // turns it into a matrix and SE3.invH inverts that matrix, so this property is the
                // inverse of H_co_com. For a CoM of (0, 0, 0.012), both properties start from the
                // same twist and differ only by the inversion.
                Twist com_co_twist = new Twist { 0.0, 0.0, 0.0, CenterOfMass.Fore, CenterOfMass.Starboard, CenterOfMass.Down };
                EMatrix mat = (EMatrix)SE3.invH(SE3.exp(com_co_twist));
                return new TF(mat as EMatrix);
            }
        }

        /// <summary>
        /// The relationship between the Center of Origin and the Center of Mass
        /// </summary>
        public TF H_co_com
        {
            get
            {
                // Uses the same twist as H_com_co but skips the inversion. Each read builds a new
                // TF from the current CenterOfMass values, so nothing is cached.
                Twist co_com_twist = new Twist { 0.0, 0.0, 0.0, CenterOfMass.Fore, CenterOfMass.Starboard, CenterOfMass.Down };
                EMatrix mat = (EMatrix)SE3.exp(co_com_twist);
                return new TF(mat as EMatrix);
            }
        }

        /// <summary>
        /// An indicator for if the frame is a valid frame for Mobula to display
        /// </summary>
        public bool IsDisplayable
        {
            get { return isDisplayable; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The named constructor overwrites this. The default "ROV" matches the default Serialize
        /// passes for the ROVFrameName key.
        /// </summary>
        public string Name = "ROV";
        /// <summary>
        /// Creates an instance of this frame. 
        /// </summary>
        /// <param name="name">name of the ROV. "ROV" by default</param>
        public BaseROVFrame(string name) : this()
        {
            // The name is stored before Initialize runs, so an override of Initialize can already
            // read it.
            Name = name;
            Initialize();
        }

        /// <summary>
        /// Only creates a zeroed CenterOfBuoyancy and CenterOfMass. It does not call Initialize, so
        /// a subclass that uses this constructor must set ActuatorFrame and Payload itself.
        /// </summary>
        public BaseROVFrame() : base()
        {
            CenterOfBuoyancy = new CenterOfBuoyancy();
            CenterOfMass = new CenterOfMass();
        }
        #endregion

        #region Protected InvokeMethods

        /// <summary>
        /// Subclasses raise the events through these helpers because a C# event can only be invoked
        /// from the class that declares it. With no subscribers, as during construction, the
        /// null-conditional call does nothing.
        /// </summary>
        protected void InvokeOnChangingActuatorFrame(object sender, EventArgs e)
        {
            OnChangingActuatorFrame?.Invoke(sender, e);
        }

        protected void InvokeOnActuatorFrameChanged(object sender, EventArgs e)
        {
            OnActuatorFrameChanged?.Invoke(sender, e);
        }

        #endregion

        #region Serialization Methods

        /// <summary>
        /// Serialize relies on ActuatorFrame and Payload having been assigned by the subclass; the
        /// order of entries here fixes the serialized layout.
        /// </summary>
        /// <summary>
        /// No list members to serialize.
        /// </summary>
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Name is passed by ref under the key ROVFrameName with default "ROV". Each child object
        /// then handles its own entries through the same serializer.
        /// </summary>
        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref Name, "ROVFrameName", "ROV");
            ActuatorFrame.Serialize(ser);
            Payload.Serialize(ser);
            CenterOfBuoyancy.Serialize(ser);
            CenterOfMass.Serialize(ser);
        }

        #endregion
    }

    /// <summary>
    /// Writes a BlueROVFrame to an XML file. Each helper creates one element, appends it to its
    /// parent and sets its text, so the call order in Export is the element order in the file.
    /// </summary>
    static class BlueROVCustomFrameExporter
    {
        /// <summary>
        /// Any exception, from a null actuator list to a failing save, is caught here. It is logged
        /// only when ROV.DebugMode is on, so outside debug mode a failed export produces no
        /// message.
        /// </summary>
        public static void Export(string path, BlueROVFrame frame)
        {
            try
            {
                // A null frame returns without creating a file or logging anything.
                if (frame == null) return;

                XmlDocument doc = new XmlDocument();
                // The declaration has to be the first node of the document, so it is appended
                // before the root element.
                AddDeclaration(doc);

                XmlNode frameNode = CreateFrameNode(doc);

                AddFrameName(doc, frameNode, frame);

                AddDisplayable(doc, frameNode, frame);

                // Each actuator becomes one motor element. Comments explaining the fields are
                // written only inside the first motor.
                AddMotors(doc, frameNode, frame.ActuatorFrame.Actuators);

                AddCenterOfMass(doc, frameNode, frame.CenterOfMass);

                AddCenterOfBuoyancy(doc, frameNode, frame.CenterOfBuoyancy);

                // Saving is the last step, so nothing is written to disk if any earlier step
                // throws.
                Save(path, doc, frame);
            }
            catch (Exception e)
            {
                if (ROV.DebugMode) GlobalSingleton.LogError("[" + nameof(BlueROVCustomFrameExporter)
                    + "-" + nameof(Export) + "] " + "Exception encountered: " + e);
            }
        }

        private static void AddDeclaration(XmlDocument doc)
        {

            XmlNode declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(declaration);
        }

        private static XmlNode CreateFrameNode(XmlDocument doc)
        {

            XmlNode root = doc.CreateElement("frame");
            doc.AppendChild(root);
            return root;
        }

        //Adding the Frame Name to the Custom Frame xml file
        private static void AddFrameName(XmlDocument doc, XmlNode frameNode, BlueROVFrame frame)
        {

            XmlNode frameNameNode = doc.CreateElement("frame_name");
            frameNode.AppendChild(frameNameNode);
            // A null frame name is written as an empty element instead of failing.
            frameNameNode.InnerText = frame.Name ?? "";
        }

        private static void AddDisplayable(XmlDocument doc, XmlNode frameNode, BlueROVFrame frame)
        {

            //Add Displayable
            XmlNode displayable = doc.CreateElement("displayable");
            // The comment node is appended before the element, so it sits directly above it in the
            // file.
            XmlComment displayableComment = doc.CreateComment("Frame is displayable in Mobula (t,f)");

            frameNode.AppendChild(displayableComment);
            frameNode.AppendChild(displayable);
            // Booleans are written as the single letters t and f, the same form flip_polarity
            // uses.
            displayable.InnerText = frame.IsDisplayable ? "t" : "f";
        }

        private static void AddMotors(XmlDocument doc, XmlNode frameNode, List<Thruster_Frame_Information.BaseActuator> actuators)
        {

            // The index i only marks the first motor for comments. The channel number comes from
            // each actuator's ZeroBasedIndex, not from i.
            for (int i = 0; i < actuators.Count; i++)
            {
                var actuator = actuators[i];
                var motor = CreateMotorNode(doc, frameNode);

                AddUniqueId(doc, motor, actuator, i == 0);
                // Direction and polarity need BaseThruster members, so every actuator is cast to
                // BaseThruster. Any other actuator type throws InvalidCastException, which the
                // catch in Export absorbs.
                AddDirection(doc, motor, (Thruster_Frame_Information.Thruster_Information.BaseThruster)actuator, i == 0);
                AddType(doc, motor, actuator, i == 0);
                AddFlipPolarity(doc, motor, (Thruster_Frame_Information.Thruster_Information.BaseThruster)actuator, i == 0);
                // Position and attitude are written without comments, the same way for every
                // motor.
                AddPosition(doc, motor, actuator.Geometry.Position);
                AddAttitudeEulerAngles(doc, motor, actuator.Geometry.Attitude);
            }

        }

        private static XmlNode CreateMotorNode(XmlDocument doc, XmlNode frameNode)
        {

            XmlNode motor = doc.CreateElement("motor");
            frameNode.AppendChild(motor);
            return motor;
        }

        private static void AddUniqueId(
            XmlDocument doc,
            XmlNode motorNode,
            Thruster_Frame_Information.BaseActuator actuator,
            bool isCommentRequired)
        {

            //Add Unique Id
            XmlNode uniqueId = doc.CreateElement("unique_id");
            if (isCommentRequired)
            {
                XmlComment uniqueIdComment = doc.CreateComment("Channel motor is connected to in Pixhawk/Navigator. First channel is 1");
                motorNode.AppendChild(uniqueIdComment);
            }
            motorNode.AppendChild(uniqueId);
            // Converts to one-based channel numbers: a ZeroBasedIndex of 0 is written as 1, and 5
            // as 6.
            uniqueId.InnerText = $"{actuator.ZeroBasedIndex + 1}";
        }

        private static void AddDirection(XmlDocument doc, XmlNode motorNode, Thruster_Frame_Information.Thruster_Information.BaseThruster thruster, bool isCommentRequired)
        {

            //Add Thruster Type
            XmlNode thrusterBaseProp = doc.CreateElement("direction");
            if (isCommentRequired)
            {
                XmlComment thrusterBasePropComment = doc.CreateComment("Propeller type: cw or ccw");
                motorNode.AppendChild(thrusterBasePropComment);
            }
            motorNode.AppendChild(thrusterBaseProp);
            // Only SpinDirection.Clockwise gives "cw"; every other value is written as "ccw".
            thrusterBaseProp.InnerText = thruster.SpinDirection == Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise ? "cw" : "ccw";
        }

        private static void AddType(XmlDocument doc, XmlNode motorNode, Thruster_Frame_Information.BaseActuator actuator, bool isCommentRequired)
        {

            //Add Thruster Type
            XmlNode thrusterType = doc.CreateElement("type");
            if (isCommentRequired)
            {
                XmlComment thrusterTypeComment = doc.CreateComment("Type of the motor (T200, T500, None)");
                motorNode.AppendChild(thrusterTypeComment);
            }
            motorNode.AppendChild(thrusterType);
            // Only actuators of type T200 get a name. Any other type is written as a single space,
            // not as an empty element.
            thrusterType.InnerText = actuator is Thruster_Frame_Information.Thruster_Information.T200 ? "T200" : " ";
        }

        private static void AddFlipPolarity(XmlDocument doc, XmlNode motorNode, Thruster_Frame_Information.Thruster_Information.BaseThruster thruster, bool isCommentRequired)
        {

            //Add Polarity Flip
            XmlNode polarityFlip = doc.CreateElement("flip_polarity");
            if (isCommentRequired)
            {
                XmlComment polarityFlipComment = doc.CreateComment("Motor polarity is flipped (t/f)");
                motorNode.AppendChild(polarityFlipComment);
            }
            motorNode.AppendChild(polarityFlip);
            // IncorrectWiring true is written as "t", and false as "f".
            polarityFlip.InnerText = thruster.IncorrectWiring ? "t" : "f";
        }

        private static void AddPosition(XmlDocument doc, XmlNode motorNode, Instrument_Information.Instrument_Geometry.InstrumentPosition position)
        {

            //Add Position
            XmlNode motorPosition = CreatePosition(doc, motorNode);
            // Fore, starboard and heave_NED are appended in this fixed order under a single
            // position element.
            AddFore(doc, motorPosition, position);
            AddStarboard(doc, motorPosition, position);
            AddHeaveNED(doc, motorPosition, position);
        }

        private static XmlNode CreatePosition(XmlDocument doc, XmlNode motorNode)
        {

            XmlNode motorPosition = doc.CreateElement("position");
            motorNode.AppendChild(motorPosition);
            return motorPosition;
        }

        private static void AddFore(XmlDocument doc, XmlNode positionNode, Instrument_Information.Instrument_Geometry.InstrumentPosition position)
        {

            XmlNode posFore = doc.CreateElement("fore");
            positionNode.AppendChild(posFore);
            // InvariantCulture keeps '.' as the decimal separator on every machine, so 0.25 is
            // written as "0.25" even under a locale that would write "0,25". The other numeric
            // helpers below use it for the same reason.
            posFore.InnerText = position.Fore.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddStarboard(XmlDocument doc, XmlNode positionNode, Instrument_Information.Instrument_Geometry.InstrumentPosition position)
        {

            XmlNode posStarboard = doc.CreateElement("starboard");
            positionNode.AppendChild(posStarboard);
            posStarboard.InnerText = position.Starboard.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddHeaveNED(XmlDocument doc, XmlNode positionNode, Instrument_Information.Instrument_Geometry.InstrumentPosition position)
        {

            XmlNode posHeave = doc.CreateElement("heave_NED");
            positionNode.AppendChild(posHeave);
            posHeave.InnerText = position.Heave_NED.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddAttitudeEulerAngles(XmlDocument doc, XmlNode motorNode, Instrument_Information.Instrument_Geometry.InstrumentAttitude attitude)
        {

            //Add Attitude
            XmlNode attitudeEuler = CreateAttitudeNode(doc, motorNode);
            // Angles are written in degrees as stored, in the order roll, pitch, yaw.
            AddRollDeg(doc, attitudeEuler, attitude);
            AddPitchDeg(doc, attitudeEuler, attitude);
            AddYawDeg(doc, attitudeEuler, attitude);
        }

        private static XmlNode CreateAttitudeNode(XmlDocument doc, XmlNode motorNode)

        {
            XmlNode attitudeEuler = doc.CreateElement("attitude_euler_angles");
            motorNode.AppendChild(attitudeEuler);
            return attitudeEuler;
        }

        private static void AddRollDeg(XmlDocument doc, XmlNode attitudeNode, Instrument_Information.Instrument_Geometry.InstrumentAttitude attitude)
        {

            XmlNode attitudeRoll = doc.CreateElement("roll_deg");
            attitudeNode.AppendChild(attitudeRoll);
            attitudeRoll.InnerText = attitude.Roll_deg.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddPitchDeg(XmlDocument doc, XmlNode attitudeNode, Instrument_Information.Instrument_Geometry.InstrumentAttitude attitude)
        {

            XmlNode attitudePitch = doc.CreateElement("pitch_deg");
            attitudeNode.AppendChild(attitudePitch);
            attitudePitch.InnerText = attitude.Pitch_deg.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddYawDeg(XmlDocument doc, XmlNode attitudeNode, Instrument_Information.Instrument_Geometry.InstrumentAttitude attitude)
        {

            XmlNode attitudeYaw = doc.CreateElement("yaw_deg");
            attitudeNode.AppendChild(attitudeYaw);
            attitudeYaw.InnerText = attitude.Yaw_deg.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCenterOfMass(XmlDocument doc, XmlNode frameNode, CenterOfMass centerOfMass)
        {

            // The center of mass block reuses the motor position tags fore, starboard and
            // heave_NED, with heave_NED holding the Down property.
            XmlNode comNode = CreateCenterOfMass(doc, frameNode);
            AddCoMFore(doc, comNode, centerOfMass);
            AddCoMStarboard(doc, comNode, centerOfMass);
            AddCoMHeaveNED(doc, comNode, centerOfMass);
        }

        private static XmlNode CreateCenterOfMass(XmlDocument doc, XmlNode frameNode)
        {

            XmlNode comNode = doc.CreateElement("center_of_mass");
            frameNode.AppendChild(comNode);
            return comNode;
        }

        private static void AddCoMFore(XmlDocument doc, XmlNode centerOfMassNode, CenterOfMass centerOfMass)
        {

            XmlNode comFore = doc.CreateElement("fore");
            centerOfMassNode.AppendChild(comFore);
            comFore.InnerText = centerOfMass.Fore.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCoMStarboard(XmlDocument doc, XmlNode centerOfMassNode, CenterOfMass centerOfMass)
        {

            XmlNode comStarboard = doc.CreateElement("starboard");
            centerOfMassNode.AppendChild(comStarboard);
            comStarboard.InnerText = centerOfMass.Starboard.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCoMHeaveNED(XmlDocument doc, XmlNode centerOfMassNode, CenterOfMass centerOfMass)
        {

            XmlNode comHeave = doc.CreateElement("heave_NED");
            centerOfMassNode.AppendChild(comHeave);
            comHeave.InnerText = centerOfMass.Down.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCenterOfBuoyancy(XmlDocument doc, XmlNode frameNode, CenterOfBuoyancy centerOfBuoyancy)
        {

            //Center of Buoyance
            XmlNode cobNode = CreateCenterOfBuoyancy(doc, frameNode);
            // Built the same way as the center of mass block, from the CenterOfBuoyancy Fore,
            // Starboard and Down values.
            AddCoBFore(doc, cobNode, centerOfBuoyancy);
            AddCoBStarboard(doc, cobNode, centerOfBuoyancy);
            AddCoBHeaveNED(doc, cobNode, centerOfBuoyancy);
        }

        private static XmlNode CreateCenterOfBuoyancy(XmlDocument doc, XmlNode frameNode)
        {

            XmlNode cobNode = doc.CreateElement("center_of_buoyancy");
            frameNode.AppendChild(cobNode);
            return cobNode;
        }

        private static void AddCoBFore(XmlDocument doc, XmlNode centerOfBuoyancyNode, CenterOfBuoyancy centerOfBuoyancy)
        {

            XmlNode cobFore = doc.CreateElement("fore");
            centerOfBuoyancyNode.AppendChild(cobFore);
            cobFore.InnerText = centerOfBuoyancy.Fore.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCoBStarboard(XmlDocument doc, XmlNode centerOfBuoyancyNode, CenterOfBuoyancy centerOfBuoyancy)
        {

            XmlNode cobStarboard = doc.CreateElement("starboard");
            centerOfBuoyancyNode.AppendChild(cobStarboard);
            cobStarboard.InnerText = centerOfBuoyancy.Starboard.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void AddCoBHeaveNED(XmlDocument doc, XmlNode centerOfBuoyancyNode, CenterOfBuoyancy centerOfBuoyancy)
        {

            XmlNode cobHeave = doc.CreateElement("heave_NED");
            centerOfBuoyancyNode.AppendChild(cobHeave);
            cobHeave.InnerText = centerOfBuoyancy.Down.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
        }

        private static void Save(string path, XmlDocument doc, BlueROVFrame frame)
        {

            // The file is named after the frame: a frame named Custom1 in folder path is saved as
            // path/Custom1.xml.
            string filePath = System.IO.Path.Combine(path, frame.Name + ".xml");

            // A non-null result from EFile.Exists counts as an existing file. That file is kept,
            // and the new file gets a timestamp suffix from DateTime.Now.ToISO8601File.
            if (EFile.Exists(filePath, false) != null) //if there is a file with the exact same name, we need to bild another one
            {
                filePath = System.IO.Path.Combine(path, frame.Name + "_" + DateTime.Now.ToISO8601File() + ".xml");
            }

            // XmlDocument.Save overwrites any file already at filePath.
            doc.Save(filePath);
        }
    }

    /// <summary>
    /// Entry point for reading a custom frame. LoadDocument gets the XmlDocument, and each Parse
    /// method hands it to a dedicated parser that returns its result through out parameters.
    /// </summary>
    static class BlueROVCustomFrameParser
    {
        /// <summary>
        /// Parses the name of the Frame
        /// </summary>
        /// <param name="frameDoc">File containing the frame data for the ROV</param>
        /// <param name="frameName">Name of the frame</param>
        /// <exception cref="System.Exception">Throws an exception if the file is not parsed properly</exception>
        public static void ParseFrameName(XmlDocument frameDoc, out string frameName)
        {
            BlueROVFrameNameParser.Parse(frameDoc, out frameName);
        }

        /// <summary>
        /// Parses the displayability of the Frame (only TRUE the Frame is from Rov Support)
        /// </summary>
        /// <param name="frameDoc">File containing the frame data for the ROV</param>
        /// <param name="isDisplayable">Displayability of the frame</param>
        /// <exception cref="System.Exception">Throws an exception if the file is not parsed properly</exception>
        public static void ParseFrameDisplayability(XmlDocument frameDoc, out bool isDisplayable)
        {
            BlueROVDisplayabilityParser.Parse(frameDoc, out isDisplayable);
        }

        /// <summary>
        /// Parses a list of Thrusters from the Frame file
        /// </summary>
        /// <param name="frameDoc">File containing the frame data for the ROV</param>
        /// <param name="baseActuators">The identified Thrusters</param>
        /// <exception cref="System.Exception">Throws an exception if the file is not parsed properly</exception>
        public static void ParseThrusterFrame(XmlDocument frameDoc, out List<Thruster_Frame_Information.BaseActuator> baseActuators)
        {
            BlueROVCustomThrusterFrameParser.Parse(frameDoc, out baseActuators);
        }

        /// <summary>
        /// Parses the Center Of Mass and Center Of Buoyance
        /// </summary>
        /// <param name="frameDoc">File containing the frame data for the ROV</param>
        /// <param name="COM">Center of Mass</param>
        /// <param name="COB">Center of Buoyancy</param>
        /// <exception cref="System.Exception">Throws an exception if the file is not parsed properly</exception>
        public static void ParseFrame(XmlDocument frameDoc, out CenterOfMass COM, out CenterOfBuoyancy COB)
        {
            BlueROVCOMCOBParser.Parse (frameDoc, out COM, out COB);
        }

       /// <summary>
       /// Gets the chosen custom frame files and loads the file as a Document
       /// </summary>
        public static XmlDocument LoadDocument()
        {
            // The custom frame always comes from a file named custom_frame.xml in the install
            // folder.
            string filePath = System.IO.Path.Combine(EUtil.GetInstallFolder(),"custom_frame.xml");
            // filePath becomes null when no file is found, which the next line checks.
            filePath = EFile.Exists(filePath, true);
            // The missing-file message appears only in debug mode. Loading still goes ahead, and
            // loading a null path throws into the catch below.
            if (filePath == null && ROV.DebugMode) GlobalSingleton.LogError("[BRCTFP]\tNo custom frame file chosen.");

            // The document is created outside the try so both paths can return it. On failure it
            // stays empty, and its null DocumentElement is what LoadCustomFrame checks.
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(filePath);
                return doc;
            }
            catch (Exception e)
            {
                // Unlike the missing-file message, this error is always logged; debug mode only
                // adds the exception text.
                var exceptionMsg = ROV.DebugMode ?  $"[BRCTFP]\tFailed to load frame: {e}. Frame was not changed" : "[BRCTFP]\tFailed to load frame. Frame was not changed";
                GlobalSingleton.LogError(exceptionMsg);

                return doc;
            }

        }
    }

    /// <summary>
    /// This is the MOBULA specific implementation of the BaseROVFrame class.
    /// </summary>
    class BlueROVFrame : BaseROVFrame
    {
        #region Constructors

        /// <summary>
        /// This constructor does not run the parameterless BlueROVFrame constructor. Instead,
        /// base(name) calls Initialize, which builds the heavy preset and a named payload.
        /// </summary>
        public BlueROVFrame(string name) : base(name) { }

        /// <summary>
        /// Creates default actuator frame and payload objects without loading a preset.
        /// CenterOfMass stays at zero and the frame is not displayable.
        /// </summary>
        public BlueROVFrame() : base()
        {
            ActuatorFrame = new BlueROVActuatorFrame();
            Payload = new BlueROVPayload();
        }

        #endregion

        public override string GetTypeName()
        {
            return "BlueROVFrame";
        }

        #region Initialization Methods

        /// <summary>
        /// Runs during base construction. The new actuator frame must exist before InitializeFrame,
        /// because the Load methods cast it and call into it.
        /// </summary>
        protected override void Initialize()
        {
            ActuatorFrame = new BlueROVActuatorFrame();
            InitializeFrame(FrameType.Heavy);
            InitializePayload();
        }

        #endregion

        #region Frame and Actuator Methods

        /// <summary>
        /// A direct cast, so it throws InvalidCastException if ActuatorFrame holds another type.
        /// The as casts in the Load methods would give null in that case and fail on the following
        /// call.
        /// </summary>
        public BlueROVActuatorFrame GetSpecificActuatorFrame()
        {
            return (BlueROVActuatorFrame)ActuatorFrame;
        }

        /// <summary>
        /// FrameType.None returns before either event is raised. Any other value raises
        /// OnChangingActuatorFrame, loads the frame, then raises OnActuatorFrameChanged; a value
        /// with no matching case raises both events and changes nothing.
        /// </summary>
        public void InitializeFrame(FrameType type)
        {
            if (type == FrameType.None) return;
            InvokeOnChangingActuatorFrame(this, null);
            switch (type)
            {
                case FrameType.Standard:
                    LoadStandardFrame();
                    break;
                case FrameType.Heavy:
                    LoadHeavyFrame();
                    break;
                case FrameType.Custom:
                    LoadCustomFrame();
                    break;
            }
            // Raised even when LoadCustomFrame returned early or caught an error, so it does not
            // prove that the frame changed.
            InvokeOnActuatorFrameChanged(this, null);
        }

        /// <summary>
        /// Standard preset: sets the actuator frame to Standard, replaces CenterOfMass with fixed
        /// offsets, resets CenterOfBuoyancy to all zeros and marks the frame as not displayable.
        /// </summary>
        private void LoadStandardFrame()
        {
            (ActuatorFrame as BlueROVActuatorFrame).InitializeFrame(FrameType.Standard);
            // A new object replaces the old one, so handlers attached to the previous
            // CenterOfMass.OnChanged are not notified. The property sets inside the constructor
            // raise OnChanged before anyone can subscribe.
            CenterOfMass = new CenterOfMass(0.0, 0.0, -0.018);
            CenterOfBuoyancy = new CenterOfBuoyancy();
            isDisplayable = false;
        }

        /// <summary>
        /// Heavy preset: the same steps as the standard preset, with a different Down value for the
        /// center of mass.
        /// </summary>
        private void LoadHeavyFrame()
        {
            (ActuatorFrame as BlueROVActuatorFrame).InitializeFrame(FrameType.Heavy);
            CenterOfMass = new CenterOfMass(0.0, 0.0, 0.012);
            CenterOfBuoyancy = new CenterOfBuoyancy();
            isDisplayable = false;
        }

        /// <summary>
        /// Reads the whole custom file before touching any state. A missing or unreadable file, a
        /// parser exception or an empty actuator list therefore leaves the current frame as it was.
        /// </summary>
        private void LoadCustomFrame()
        {
            XmlDocument doc = BlueROVCustomFrameParser.LoadDocument();
            // An empty document is what LoadDocument returns on failure, and that failure has
            // already been logged there.
            if (doc.DocumentElement == null) return;

            try
            {
                // All four parsers run first, and their results are applied only after the last
                // one succeeds.
                BlueROVCustomFrameParser.ParseFrameName(doc, out var frameName);
                BlueROVCustomFrameParser.ParseFrameDisplayability(doc, out var frameDisplayability);
                BlueROVCustomFrameParser.ParseFrame(doc, out var com, out var cob);
                BlueROVCustomFrameParser.ParseThrusterFrame(doc, out var actuators);

                //change the Frame if the custom frame is valid
                if (!actuators.Any()) return;

                // The parsed name goes to the actuator frame's InitializeFrame, not to this
                // object's Name.
                CenterOfMass = com;
                CenterOfBuoyancy = cob;
                (ActuatorFrame as BlueROVActuatorFrame).InitializeFrame(FrameType.Custom, frameName, actuators);
                // Displayability is read from the file only for custom frames; both presets set it
                // to false.
                isDisplayable = frameDisplayability;

            }
            catch (Exception e)
            {
                // Uses the same message format as LoadDocument, with the exception text added only
                // in debug mode.
                var exceptionMsg = ROV.DebugMode ? $"[BRCTFP]\tFailed to load frame: {e}. Frame was not changed" : "[BRCTFP]\tFailed to load frame. Frame was not changed";
                GlobalSingleton.LogError(exceptionMsg);

                return;
            }

        }

        /// <summary>
        /// Unlike InitializeFrame, this only swaps the actuator frame. CenterOfMass,
        /// CenterOfBuoyancy and isDisplayable keep their values, FrameType.None is not filtered
        /// out, and the new frame is built with its type constructor and Initialize rather than
        /// InitializeFrame.
        /// </summary>
        public void InitializeActuatorFrame(FrameType type)
        {
            InvokeOnChangingActuatorFrame(this, null);
            ActuatorFrame = new BlueROVActuatorFrame(type);
            ActuatorFrame.Initialize();
            InvokeOnActuatorFrameChanged(this, null);
        }

        #endregion

        #region Payload Methods

        /// <summary>
        /// Called only from Initialize. It replaces any existing Payload with one named "BlueROV
        /// Payload" and then initializes that payload.
        /// </summary>
        void InitializePayload()
        {
            Payload = new BlueROVPayload("BlueROV Payload");

            // Initialize BlueROVPayload attributes
            Payload.Initialize();
        }

        #endregion
    }
}
