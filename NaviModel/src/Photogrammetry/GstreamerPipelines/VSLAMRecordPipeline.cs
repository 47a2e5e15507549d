/*
 * Builds recording pipelines for three kinds of source. The first is the RTP/H.264 stream on local
 * UDP port 5009. The second is raw video from a named inter-video channel, encoded again with
 * x264. The third is a pair of inter-audio and inter-video channels muxed into AVI. The manager
 * wraps each graph as a RecordPipeline with the file extension it produces; only the third sets a
 * file location here.
 */
using EGstreamer;
using EGstreamer.Pipelines;
using Gst;

namespace NaviModel.Photogrammetry.GstreamerPipelines
{
    public static class VSLAMRecordPipeline
    {
        public static RecordPipeline GetUDPH264RecordPipeline()
        {
            Gst.Pipeline pipeline = GStreamerManager.CreatePipeline();
            Gst.Element udpSource = GStreamerManager.CreateElement("udpsrc");
            // udpsrc needs explicit RTP caps because UDP packets carry no type information, and
            // the depayloader relies on the H264 encoding name.
            udpSource["caps"] = Caps.FromString("application/x-rtp, media=(string)video, encoding-name=(string)H264");
            // This matches the port that BradanexApiVideoPipeline sends to.
            udpSource["port"] = 5009;
            Gst.Element rtpDepay = GStreamerManager.CreateElement("rtph264depay");
            Gst.Element h264Parse = GStreamerManager.CreateElement("h264parse");
            Gst.Element mp4Mux = GStreamerManager.CreateElement("mp4mux");
            Gst.Element fileSink = GStreamerManager.CreateElement("filesink");
            pipeline.Add(udpSource, rtpDepay, h264Parse, mp4Mux, fileSink);
            // The stream is only depayloaded and parsed, never re-encoded, so the file keeps the
            // camera's own H.264 data.
            udpSource.Link(rtpDepay);
            rtpDepay.Link(h264Parse);
            h264Parse.Link(mp4Mux);
            mp4Mux.Link(fileSink);

            return GStreamerManager.CreateRecordPipeline(pipeline, "mp4");
        }

        /// <summary>
        /// Encodes the channel's raw video with x264 and muxes it to MP4.
        /// </summary>
        public static RecordPipeline GetInterH264RecordPipeline(string channel)
        {
            Gst.Pipeline pipeline = GStreamerManager.CreatePipeline();
            Gst.Element interSrc = GStreamerManager.CreateElement("intervideosrc");
            interSrc["channel"] = channel;
            // videoconvert changes the channel's raw format into one that x264enc accepts.
            Gst.Element videoConvert = GStreamerManager.CreateElement("videoconvert");
            Gst.Element x264Enc = GStreamerManager.CreateElement("x264enc");
            Gst.Element h264Parse = GStreamerManager.CreateElement("h264parse");
            Gst.Element mp4Mux = GStreamerManager.CreateElement("mp4mux");
            Gst.Element fileSink = GStreamerManager.CreateElement("filesink");
            pipeline.Add(interSrc, videoConvert, x264Enc, h264Parse, mp4Mux, fileSink);
            interSrc.Link(videoConvert);
            videoConvert.Link(x264Enc);
            x264Enc.Link(h264Parse);
            h264Parse.Link(mp4Mux);
            mp4Mux.Link(fileSink);

            return GStreamerManager.CreateRecordPipeline(pipeline, "mp4");
        }

        public static RecordPipeline GetRecordPipeline(string channel, string path)
        {
            // The audio branch names its muxer m, and the video branch links into "m." to share
            // that AVI muxer; both sources read the same channel name.
            return GStreamerManager.CreateRecordPipeline(GStreamerManager.CreatePipeline("interaudiosrc channel=\"" + channel + "\" ! audioconvert ! voaacenc ! avimux name=m ! queue ! filesink location=\"" + path + "\" sync=false intervideosrc channel=\"" + channel + "\" ! video/x-raw ! videoconvert ! x264enc ! m. "), "avi");
        }
    }
}
