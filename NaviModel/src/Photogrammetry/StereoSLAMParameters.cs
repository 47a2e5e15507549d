/*
 * Holds the settings of a stereo visual SLAM run as a tree of public fields with defaults, and
 * turns that tree into YAML text or a file and back. The Publisher string is a semicolon-separated
 * list of endpoints. The GRPC helpers read and rewrite that list with one shared pattern, which
 * passes over entries prefixed with Diff. The Input field is polymorphic, so serializing and
 * loading both register the same two YAML tags for its derived stream classes. SetINSOffset copies
 * a sensor mounting offset into the INS transform, converting axes and angle units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;
using static NaviModel.ROV_Protocols.Utility;
using Convert = NaviModel.ROV_Protocols.Utility.Convert;
using NaviModel.Photogrammetry.NavDataProvider;

namespace NaviModel.Photogrammetry
{
    public partial class StereoSLAMParameters : IYAMLWriter
    {
        public string SlamMode = "DenseVSLAM";

        public InputStream Input;
        public OutputParam Output = new OutputParam();
        /// <summary>
        /// Semicolon-terminated endpoint list; GRPC entries carry a port as GRPC:dddd, which the
        /// methods below parse and replace.
        /// </summary>
        public string Publisher = "DDS;";
        public RobotParam Robot = new RobotParam();
        public MapParam Map = new MapParam();

        /// <summary>
        /// Appends an endpoint only if its name does not already occur as a case-sensitive
        /// substring. Example: "DDS" plus "GRPC" gives "DDS;GRPC;", and an empty list plus "GRPC"
        /// gives "GRPC;".
        /// </summary>
        public void SetPublisherType(string publisherName)
        {
            if (Publisher.Contains(publisherName))
            {
                return;
            }
            if (Publisher.Length == 0)
            {
                Publisher = publisherName + ";";
            }
            else
            {
                string separator = String.Empty;
                if (Publisher.Last() != ';')
                {
                    separator = ";";
                }
                Publisher += separator + publisherName + ";";
            }
        }

        public List<int> GetGRPCPorts()
        {
            // Matches GRPC only when it is not preceded by Diff and is followed by a colon and
            // four digits. It captures those four digits as port and consumes an optional trailing
            // ';'. Example: "DDS;GRPC:5000;DiffGRPC:6000;" yields [5000].
            Regex portRegex = new Regex(@"(?:(?<!Diff)(GRPC(?=:\d{4})))(?::(?<port>\d{4}))?;?", RegexOptions.IgnoreCase);

            var outPorts = new List<int>();
            foreach (Match match in portRegex.Matches(Publisher))
            {
                string portString = match.Groups["port"].Value;
                // The lookahead puts four digits in the port group of every match, so the parse
                // always has digits to read.
                outPorts.Add(int.Parse(portString));
            }

            return outPorts;
        }

        public void SetGRPCPorts(List<int> ports)
        {
            // Strips each GRPC:dddd entry with its trailing ';', then appends one ';GRPC:port' per
            // port. Example: "DDS;GRPC:5000;" with [5001, 5002] becomes
            // "DDS;;GRPC:5001;GRPC:5002". An empty list only removes the entries.
            string removeGRPCPortRegexString = @"(?:(?<!Diff)(GRPC(?=:\d{4})))(?::(?<port>\d{4}))?;?";
            // Remove port(s) from regex string. Do not use regex options ignore case in case individual endpoints have different case. 
            Publisher = Regex.Replace(Publisher, removeGRPCPortRegexString, "");
            foreach (int port in ports)
            {
                Publisher += $";GRPC:{port}";
            }
        }

        public void SetGRPCPort(int port)
        {
            // Same removal as SetGRPCPorts, followed by a single appended entry, so the listed
            // GRPC ports are replaced by this one.
            string removeGRPCPortRegexString = @"(?:(?<!Diff)(GRPC(?=:\d{4})))(?::(?<port>\d{4}))?;?";
            // Remove port(s) from regex string. Do not use regex options ignore case in case individual endpoints have different case. 
            Publisher = Regex.Replace(Publisher, removeGRPCPortRegexString, "");

            Publisher += $";GRPC:{port}";
        }



        public class OutputParam
        {
            public bool SaveInputData = true;
            public bool LogImuData = true;
            public string SaveDirectory = string.Empty;
        }

        public class RobotParam
        {
            public ImageDecoderParam ImageDecoder = new ImageDecoderParam();
            public StereoDepthEstimatorParam StereoDepthEstimator = new StereoDepthEstimatorParam();
            public FeatureExtractorParam FeatureExtractor = new FeatureExtractorParam();
            public FeatureMatcherParam FeatureMatcher = new FeatureMatcherParam();
            public INSParam INS = new INSParam();
            public StartPoseParam StartPose = new StartPoseParam();
            public LocalTrackerParam LocalTracker = new LocalTrackerParam();
            public KeyframeSelectorParam KeyframeSelector = new KeyframeSelectorParam();

            public class ImageDecoderParam
            {
                public double resizeScaleFactor = 0.25;
            }

            public class StereoDepthEstimatorParam
            {
                public double minAcceptedAreaRatio = 0.025;
            }
            public class FeatureExtractorParam
            {
                public double DownsamplingFactor = 0;
            }
            public class FeatureMatcherParam
            {
                public double minMatchPercentage = 5;
            }
            public class INSParam
            {
                public H_sensor_bodyparam H_sensor_body = new H_sensor_bodyparam();

                public class H_sensor_bodyparam
                {
                    public string Type = "TaitBryanZYX_radians";
                    public double x = 0;
                    public double y = 0;
                    public double z = 0;
                    public double rx = 0;
                    public double ry = 0;
                    public double rz = 0;
                }
            }
            public class StartPoseParam
            {
                public double x;
                public double y;
                public double z;
                public string Type = "TaitBryanZYX_radians";
                /// <summary>
                /// About pi/2 radians, a 90-degree start rotation about x in the TaitBryanZYX
                /// convention named by Type.
                /// </summary>
                public double rx = 1.570796;
                public double ry = 0;
                public double rz = 0;
            }
            public class LocalTrackerParam
            {
                public int maxFramesToTrack = 4;
                public int maxKeyframesToTrack = 1;
                public double priorScaleFactor = 1;
            }
            public class KeyframeSelectorParam
            {
                public double matchInlierPercentage = 13;
            }
        }

        public class MapParam
        {
            /// <summary>
            /// A separate type from RobotParam.FeatureMatcherParam, so the map and robot match
            /// thresholds are set independently.
            /// </summary>
            public FeatureMatcherParam FeatureMatcher = new FeatureMatcherParam();
            public SurfelMapParam SurfelMap = new SurfelMapParam();
            public VoxelMapParam SLAMQC = new VoxelMapParam();

            public class FeatureMatcherParam
            {
                public double minMatchPercentage = 5;
            }
            public class SurfelMapParam
            {
                public int SPsize = 4;
                public int localMapMaxFrames = 3;
            }
            public class VoxelMapParam
            {
                public double LCThreshold = 100;
            }
        }

        /// <summary>The engine's image source; the YAML tag of the derived class names its kind.</summary>
        public abstract class InputStream
        {
        }

        public class FakeStereoStream : InputStream
        {
            public int BufferSize = 5;
            public int FramesPerSec = 5;
            public double ExpectedCameraFPS = 5d;
            public string InputFolder;
            public bool PreComputedDepths;
            public bool Rectified = false;
            public int SkipFrames;
        }

        public class BradanexStream : InputStream
        {
            public string SerialNumber;
        }

        public string serializeYML()
        {
            var serBuilder = new SerializerBuilder();
            // The tags let the abstract Input field be written with its concrete type; for
            // example, a FakeStereoStream is emitted under !FakeStereoStream. With no naming
            // convention set, keys keep the member names as written.
            serBuilder.WithTagMapping("!FakeStereoStream", typeof(FakeStereoStream));
            serBuilder.WithTagMapping("!BradanexStream", typeof(BradanexStream));
            
            var ser = serBuilder.Build();
            string yaml = ser.Serialize(this);
            return yaml;
        }

        public void serializeYML(string filename)
        {
            // A StreamWriter opened on a path replaces any existing content of the file.
            using (StreamWriter writer = new StreamWriter(filename))
            {
                writer.Write(serializeYML());
            }
        }

        public static StereoSLAMParameters fromFile(string testFile)
        {
            var DeserializerBuilder = new DeserializerBuilder();
            // These must be the same tags as in serializeYML so that a saved file reloads with the
            // right Input subclass. Keys with no matching member are skipped rather than failing
            // the load.
            DeserializerBuilder.WithTagMapping("!FakeStereoStream", typeof(FakeStereoStream));
            DeserializerBuilder.WithTagMapping("!BradanexStream", typeof(BradanexStream));
            IDeserializer deserializer = DeserializerBuilder
                .IgnoreUnmatchedProperties()
                .Build();
            using (var sr = File.OpenText(testFile))
            {
                StereoSLAMParameters obj = deserializer.Deserialize<StereoSLAMParameters>(sr);
                return obj;
            }
        }

        /// <summary>
        /// Maps the mounting offset into the sensor-to-body transform. The first two axes are
        /// swapped, the vertical axis is negated, and roll, pitch and yaw go from degrees to
        /// radians. Example: X 0.2, Y 1.0, Z 0.5 and Yaw 90 give x 1.0, y 0.2, z -0.5 and rz about
        /// 1.5708.
        /// </summary>
        public void SetINSOffset(INSOffsetENU offsetsENU)
        {
            Robot.INS.H_sensor_body.x = offsetsENU.Y;  // Offset is forward
            Robot.INS.H_sensor_body.y = offsetsENU.X;  // Offset is to starboard
            Robot.INS.H_sensor_body.z = -offsetsENU.Z;
            Robot.INS.H_sensor_body.rx = Convert.DegToRad(offsetsENU.Roll);
            Robot.INS.H_sensor_body.ry = Convert.DegToRad(offsetsENU.Pitch);
            Robot.INS.H_sensor_body.rz = Convert.DegToRad(offsetsENU.Yaw);
        }
    }
}
