/*
 * Converts SLAM map messages into local Keyframe and Landmark types, flipping the z axis on the
 * way. It also collects a server stream of map replies into a list.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace SLAMBridge
{
    public class Keyframe
    {
        public EMatrix H_kf_0;  //!<Pose of Keyframe kf_i.
        public string text;     //!<Text description of keyframe location.
        public int heat_level;
        public DateTime timeStamp;
        public ulong id;
    }
    public class Landmark
    {
        public EMatrix p_0;  //!<3D location of landmark in global riser frame (so R_sensor_world must be accounted for).
        public byte R;      //!<Red (0-255).
        public byte G;      //!<Green (0-255).
        public byte B;      //!<Blue (0-255).
        public byte projection_size;  //!<Number ranging from [0, 100] indicating quality of the triangulated projection.
        public int heat_level;
        public ulong id;   //!<Unique identifier.
    }
    public class Line
    {
        public Landmark p1_0;       //!<Landmark one.
        public Landmark p2_0;       //!<Landmark two.
        public string text;  //!<Text description of line.
        public int heat_level;
        public ulong id;    //!<Unique identifier.
    }

    public class SLAMUtility
    {
        public static Keyframe Convert(NaviModelSLAMrpc.KeyframeType kft)
        {
            Keyframe result = new Keyframe();
            result.text = kft.Text;
            result.H_kf_0 = new EMatrix(4, 4);
            foreach (var item in kft.HKf0)
                result.H_kf_0.Add(item);

            // Multiplying by diag(1,1,-1,1) on both sides negates every entry where exactly one
            // index is z, including the z translation. This is the same z flip that Landmark
            // applies with -lmt.Z.
            EMatrix HX = new EMatrix.InitDiag(4) { 1, 1, -1, 1 };
            result.H_kf_0 = HX * result.H_kf_0 * HX;
            result.id = kft.Id;
            result.heat_level = 0;
            // TimeStamp is read as 100 ns ticks after the Unix epoch: for example, 25,000,000
            // ticks times 1e-7 gives 2.5 seconds past the epoch.
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            result.timeStamp = date.AddSeconds(kft.TimeStamp * 1e-7);
            return result;
        }
        public static Landmark Convert(NaviModelSLAMrpc.LandmarkType lmt)
        {
            Landmark result = new Landmark();
            // Z is negated to match the frame that the Keyframe poses are mapped into.
            result.p_0 = new EMatrix(3, 1) { lmt.X, lmt.Y, -lmt.Z };
            result.R = (byte)lmt.R;
            result.G = (byte)lmt.G;
            result.B = (byte)lmt.B;
            result.projection_size = (byte)lmt.ProjectionSize;
            result.id = lmt.Id;
            result.heat_level = 0;
            return result;
        }
        public static List<NaviModelSLAMrpc.MapReply> ToList(Grpc.Core.AsyncServerStreamingCall<NaviModelSLAMrpc.MapReply> inputs)
        {
            List<NaviModelSLAMrpc.MapReply> returnVal = new List<NaviModelSLAMrpc.MapReply>();

            // Each MoveNext blocks until a reply arrives, and the loop ends only when the server
            // ends the stream, so the whole reply set is held in memory before returning; an empty
            // stream gives an empty list.
            while (inputs.ResponseStream.MoveNext().Result) { returnVal.Add(inputs.ResponseStream.Current); }
            return returnVal;
        }
    }
}
