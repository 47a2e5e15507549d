/*
 * Turns a custom vehicle frame described in XML into thruster objects, centre of mass and
 * buoyancy, a displayable flag and a frame name. Each parser exposes a static Parse that fills out
 * parameters from children of the document element, using GetDouble and AlarmAndThrow inherited
 * from FrameXMLParser. The thruster parser first picks one pose encoding for the whole document by
 * inspecting the first motor, then for each motor reads id, spin direction, pose, polarity and
 * type, and builds a T200, T400, T500 or generic BlueROVThruster. Unrecognised text values are
 * passed to AlarmAndThrow with the field name and the expected form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

using System.Globalization;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    class BlueROVCustomThrusterFrameParser : FrameXMLParser
    {
        /// <summary>
        /// One value is chosen per document by GetTag and then applied to every motor.
        /// </summary>
        private enum Tag { SE3, Vector, ConfigMatrix, Euler, Quaternion, None}

        /// <summary>
        /// Motors are read in document order, so the output list follows the order of the motor
        /// elements in the XML.
        /// </summary>
        public static void Parse(XmlDocument frameDoc, out List<BaseActuator> baseActuators)
        {
            baseActuators = new List<BaseActuator>();

            // Decided once from the first motor; a later motor written in another encoding is
            // still read with the first motor's encoding.
            Tag parsingTag = GetTag(frameDoc);

            foreach (XmlNode motorNode in frameDoc.DocumentElement.SelectNodes("motor"))
            {
                int uniqueId = GetUniqueId(motorNode);
                SpinDirection spinDirection = GetSpinDirection(motorNode);
                InstrumentPosition position = null;
                InstrumentAttitude attitude = null;

                switch (parsingTag)
                {
                    // SE3 gives a 4x4 homogeneous transform as text, converted to both position
                    // and Euler attitude in one call.
                    case Tag.SE3:
                        Utility.Convert.SE3ToEuler
                            (GetTFFromFile(motorNode, "SE3"), out position, out attitude);
                        break;
                    // The rotation vector's components are read from children named fore,
                    // starboard and heave_NED into the roll, pitch and yaw slots of an
                    // InstrumentAttitude, then converted to real Euler angles.
                    case Tag.Vector:
                        position = GetThrusterPosition(motorNode, "position");
                        attitude = GetThrusterAttitude(motorNode, "attitude_rotation_vector", "fore", "starboard", "heave_NED");
                        attitude = Utility.Convert.RotationVectorToEuler(attitude.Roll_deg, attitude.Pitch_deg, attitude.Yaw_deg);
                        break;
                    // Euler angles are read as-is from roll_deg, pitch_deg and yaw_deg.
                    case Tag.Euler:
                        position = GetThrusterPosition(motorNode, "position");
                        attitude = GetThrusterAttitude(motorNode, "attitude_euler_angles", "roll_deg", "pitch_deg", "yaw_deg");
                        break;
                    case Tag.Quaternion:
                        break;
                    // ConfigMatrix and None skip every motor with continue, so those documents
                    // produce an empty thruster list.
                    default:
                        continue;
                }

                // The polarity flag goes into the constructor's fifth argument, the slot the fixed
                // layouts fill with incorrectWiring.
                bool isMotorPolarityFlipped = GetMotorPolarity(motorNode);
                ThrusterType thrusterType = GetThrusterType(motorNode);

                // A missing, empty or "none" type yields the generic BlueROVThruster through the
                // final else.
                if (thrusterType == ThrusterType.T200)
                {
                    baseActuators.Add(new T200(uniqueId, spinDirection, position, attitude, isMotorPolarityFlipped));
                }
                else if (thrusterType == ThrusterType.T400)
                {
                    baseActuators.Add(new T400(uniqueId, spinDirection, position, attitude, isMotorPolarityFlipped));
                }
                else if (thrusterType == ThrusterType.T500)
                {
                    baseActuators.Add(new T500(uniqueId, spinDirection, position, attitude, isMotorPolarityFlipped));

                }
                else
                {
                    baseActuators.Add(new BlueROVThruster(uniqueId, spinDirection, position, attitude, isMotorPolarityFlipped));
                }
            }

            // The matrix is parsed from the document-level configuration_matrix element, so
            // malformed numbers there raise FormatException from double.Parse.
            if (parsingTag == Tag.ConfigMatrix)
            {
                EMatrix configurationMatrix = GetConfigMatrix(frameDoc, "configuration_matrix");
            }
        }

        /// <summary>
        /// Checks in fixed priority: a configuration_matrix element wins; otherwise the first
        /// motor's children are tested in the order SE3, rotation vector, Euler, quaternion, so a
        /// first motor carrying both SE3 and Euler is read as SE3.
        /// </summary>
        private static Tag GetTag(XmlDocument xmlDoc)
        {
            if (xmlDoc.DocumentElement.SelectSingleNode("configuration_matrix") != null)
            {
                return Tag.ConfigMatrix;
            }
            if (xmlDoc.DocumentElement.SelectSingleNode("motor").SelectSingleNode("SE3") != null)
            {
                return Tag.SE3;
            }
            if (xmlDoc.DocumentElement.SelectSingleNode("motor").SelectSingleNode("attitude_rotation_vector") != null)
            {
                return Tag.Vector;
            }
            if (xmlDoc.DocumentElement.SelectSingleNode("motor").SelectSingleNode("attitude_euler_angles") != null)
            {
                return Tag.Euler;
            }
            if (xmlDoc.DocumentElement.SelectSingleNode("motor").SelectSingleNode("attitude_quaternion") != null)
            {
                return Tag.Quaternion;
            }
            return Tag.None;

        }

        /// <summary>
        /// Any letter is rejected first, so "3a" alarms. Parsing then uses NumberStyles.Number
        /// under the invariant culture, which allows a sign, group separators and a decimal point:
        /// "1,000" gives 1000 and "12.0" gives 12, while "12.5" fails and alarms. -1 is returned
        /// only if AlarmAndThrow returns.
        /// </summary>
        private static int GetUniqueId(XmlNode motorNode)
        {
            string uniqueId = motorNode.SelectSingleNode("unique_id").InnerText;

            if ( uniqueId.Any(letter => char.IsLetter(letter)) )
            {
                AlarmAndThrow("unique id", uniqueId, "Integer number");
            }

            if (int.TryParse(uniqueId, NumberStyles.Number, CultureInfo.InvariantCulture, out int result))
            {
                return result;
            }
            else
            {
                AlarmAndThrow("unique id", uniqueId, "Integer number");
                return -1;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match without ToLower, so "CW" or text with surrounding spaces
        /// alarms.
        /// </summary>
        private static SpinDirection GetSpinDirection(XmlNode motorNode)
        {
            string spinDirection = motorNode.SelectSingleNode("direction").InnerText;

            switch (spinDirection)
            {
                case "cw": return SpinDirection.Clockwise;
                case "ccw": return SpinDirection.CounterClockwise;
                default:
                    AlarmAndThrow("direction", spinDirection, "cw/ccw");
                    return SpinDirection.Error;
            }
        }

        /// <summary>
        /// Uses document-level type elements if any exist, otherwise every motor/type; the first
        /// recognised name wins, and if none is recognised the generic thruster type is returned.
        /// </summary>
        private static ThrusterType GetThrustersType(XmlDocument xmlDoc)
        {
            string xmlDocString = "type";

            if (xmlDoc.DocumentElement.SelectNodes(xmlDocString).Count == 0)
            {
                xmlDocString = "motor/type";
            }
            if (xmlDoc.DocumentElement.SelectNodes(xmlDocString) != null)
            {
                foreach (XmlNode typeNode in xmlDoc.DocumentElement.SelectNodes(xmlDocString))
                {
                    switch (typeNode.InnerText.ToLower())
                    {
                        case "t200": return ThrusterType.T200;
                        case "t400": return ThrusterType.T400;
                        case "t500": return ThrusterType.T500;
                        case "": break;
                        case "none": break;
                        default:
                            break;
                    }
                }
                return ThrusterType.BlueROVThruster;
            }

            return ThrusterType.Error;
        }

        /// <summary>
        /// Lower-cased before matching, so "T400" gives T400; an absent element, empty text or
        /// "none" gives the generic thruster, and any other text alarms.
        /// </summary>
        private static ThrusterType GetThrusterType(XmlNode motorNode)
        {
            XmlNode typeNode = motorNode.SelectSingleNode("type");
            if (typeNode == null)
            {
                return ThrusterType.BlueROVThruster;
            }

            string thrusterType = motorNode.SelectSingleNode("type").InnerText.ToLower();

            switch (thrusterType)
            {
                case "t200": return ThrusterType.T200;
                case "t400": return ThrusterType.T400;
                case "t500": return ThrusterType.T500;
                case "": return ThrusterType.BlueROVThruster;
                case "none": return ThrusterType.BlueROVThruster;
                default:
                    AlarmAndThrow("type", thrusterType, "See valid types!");
                    return ThrusterType.Error;
            }
        }

        /// <summary>
        /// An absent element means not flipped; t, true, f, false and empty text are accepted in
        /// any letter case.
        /// </summary>
        private static bool GetMotorPolarity(XmlNode motorNode)
        {
            XmlNode polarityNode = motorNode.SelectSingleNode("flip_polarity");

            if (polarityNode == null)
            {
                return false;
            }

            string polarity = polarityNode.InnerText.ToLower();

            switch (polarity)
            {
                case "t": return true;
                case "": return false;
                case "true": return true;
                case "f": return false;
                case "false": return false;
                default:
                    AlarmAndThrow("flip_polarity", polarity, "t/f");
                    return false;
            }
        }

        /// <summary>
        /// Reads the fore, starboard and heave_NED children of the named element as metres through
        /// GetDouble.
        /// </summary>
        private static InstrumentPosition GetThrusterPosition(XmlNode motorNode, string nameOfInnerNode)
        {
            XmlNode positionNode = motorNode.SelectSingleNode(nameOfInnerNode);

            double fore_m = GetDouble(positionNode, "fore");
            double starboard_m = GetDouble(positionNode, "starboard");
            double heave_NED = GetDouble(positionNode, "heave_NED");

            return new InstrumentPosition(fore_m, starboard_m, heave_NED);
        }

        /// <summary>
        /// Child names are passed in so one reader serves both Euler angles and rotation vectors.
        /// </summary>
        private static InstrumentAttitude GetThrusterAttitude(XmlNode motorNode, string nameOfInnerNode, string nameOfChild1, string nameOfChild2, string nameOfChild3)
        {
            XmlNode attitudeNode = motorNode.SelectSingleNode(nameOfInnerNode);

            double roll = GetDouble(attitudeNode, nameOfChild1);
            double pitch = GetDouble(attitudeNode, nameOfChild2);
            double yaw = GetDouble(attitudeNode, nameOfChild3);

            return new InstrumentAttitude(roll, pitch, yaw);
        }

        /// <summary>
        /// Rows are split on ';' and values on ','; row i fills columns starting at index i*4 of a
        /// buffer sized four per row, which is then read as a 4x4 matrix, so four rows of four
        /// values are expected. Commas only separate values, so decimals must use '.';
        /// NumberStyles.Any also accepts forms such as "1e-3".
        /// </summary>
        private static TF GetTFFromFile(XmlNode motorNode, string nameOfInnerNode)
        {

            string[] lines = GetMatrixAsString(motorNode.SelectSingleNode(nameOfInnerNode).InnerText);

            double[] data = new double[lines.Length * 4];

            for (int i = 0; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split(',');
                for (int j = 0; j < tokens.Length; j++)
                {
                    double number = double.Parse(tokens[j], NumberStyles.Any, CultureInfo.InvariantCulture);
                    data[i * 4 + j] = number;
                }
            }

            return new TF(new Alvetro.Common.MGeometry.EMatrix(4, 4, data));
        }
        /// <summary>
        /// Row count comes from the ';' split and column count from the first row, and data is
        /// stored row-major: "[1,2;3,4]" gives rows 2, cols 2 and data {1,2,3,4}. A later row with
        /// fewer values than the first throws IndexOutOfRangeException.
        /// </summary>
        private static EMatrix GetConfigMatrix(XmlDocument frameDoc, string nameOfInnerNode)
        {

            string[] lines = GetMatrixAsString(frameDoc.DocumentElement.SelectSingleNode(nameOfInnerNode).InnerText);

            int rows = lines.Length;
            int cols = lines[0].Split(',').Length;

            double[] data = new double[rows * cols];

            for (int i = 0; i < rows; i++)
            {
                string[] tokens = lines[i].Split(',');
                for (int j = 0; j < cols; j++)
                {
                    double number = double.Parse(tokens[j], NumberStyles.Any, CultureInfo.InvariantCulture);
                    data[i * cols + j] = number;
                }
            }

            return new EMatrix(rows, cols, data);
        }

        /// <summary>
        /// Tabs, line breaks, spaces and brackets are stripped before splitting into rows, so "[1,
        /// 0;\n 0, 1]" becomes "1,0;0,1" and then {"1,0", "0,1"}; a trailing ';' leaves an empty
        /// last row.
        /// </summary>
        private static string[] GetMatrixAsString(string innerText)
        {
            return
                innerText.Replace("\t", string.Empty)
                .Replace("\r", String.Empty)
                .Replace("\n", string.Empty)
                .Replace(" ", string.Empty)
                .Replace("[", string.Empty)
                .Replace("]", string.Empty)
                .Split(';');
        }
    }

    class BlueROVCOMCOBParser : FrameXMLParser
    {
        /// <summary>
        /// Both centres are optional; a missing element yields a default-constructed object rather
        /// than null.
        /// </summary>
        public static void Parse(XmlDocument frameDoc, out CenterOfMass COM, out CenterOfBuoyancy COB)
        {
            XmlNode comNode = frameDoc.DocumentElement.SelectSingleNode("center_of_mass");
            XmlNode cobNode = frameDoc.DocumentElement.SelectSingleNode("center_of_buoyancy");

            if (comNode != null)
            {
                COM = GetCenterOfMass(comNode);
            }
            else
            {
                COM = new CenterOfMass();
            }
       
            if (cobNode != null)
            {
                COB = GetCenterOfBuoyancy(cobNode);
            }
            else
            {
                COB = new CenterOfBuoyancy();
            }
        }

        /// <summary>
        /// Reads fore, starboard and heave_NED through GetDouble, the same three children used for
        /// thruster positions.
        /// </summary>
        private static CenterOfMass GetCenterOfMass(XmlNode CoMNode)
        {
            double fore_m = GetDouble(CoMNode, "fore");
            double starboard_m = GetDouble(CoMNode, "starboard");
            double heave_NED = GetDouble(CoMNode, "heave_NED");

            return new CenterOfMass(fore_m, starboard_m, heave_NED);
        }

        /// <summary>
        /// Same three children as the centre of mass, read from the center_of_buoyancy node.
        /// </summary>
        private static CenterOfBuoyancy GetCenterOfBuoyancy(XmlNode CoMNode)
        {
            double fore_m = GetDouble(CoMNode, "fore");
            double starboard_m = GetDouble(CoMNode, "starboard");
            double heave_NED = GetDouble(CoMNode, "heave_NED");

            return new CenterOfBuoyancy(fore_m, starboard_m, heave_NED);
        }
    }

    class BlueROVDisplayabilityParser : FrameXMLParser
    {
        /// <summary>
        /// Defaults to false, which also stands when the element is missing or empty; t, true, f
        /// and false are accepted in any letter case, and any other text alarms.
        /// </summary>
        public static void Parse(XmlDocument frameDoc, out bool isDisplayable)
        {
            isDisplayable = false; // Default Value

            XmlNode displayabilityNode = frameDoc.DocumentElement.SelectSingleNode("displayable");

            if (displayabilityNode == null)
            {
                return;
            }

            string displayability = displayabilityNode.InnerText.ToLower();

            switch (displayability)
            {
                case "t": isDisplayable = true; return;
                case "": isDisplayable = false; return;
                case "true": isDisplayable = true; return;
                case "false": isDisplayable = false; return;
                case "f": isDisplayable = false; return;
                default:
                    AlarmAndThrow("displayable", displayability, "t/f");
                    return;
            }
        }
    }

    class BlueROVFrameNameParser : FrameXMLParser
    {
        public static void Parse(XmlDocument frameDoc, out string frameName)
        {
            // Takes the raw InnerText without trimming; if frame_name is absent, SelectSingleNode
            // returns null and reading InnerText throws NullReferenceException.
            frameName = frameDoc.DocumentElement.SelectSingleNode("frame_name").InnerText;
        }
    }
}
