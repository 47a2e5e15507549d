/*
 * Receives JPEG-encoded images from a topic and feeds them into a GStreamer pipeline that decodes
 * them into an intervideosink. The sink's channel is named after the topic, the same name handed
 * to the image form. Setup builds the form and pipeline, then starts both the subscription and the
 * pipeline. It runs from the topic constructor and again when a saved node is loaded through
 * Serialize. OnDataAvailable pushes each sample's bytes into the appsrc.
 */
using System;
using System.Windows.Forms;
using NaviModel.DDS.Forms;
using NaviModel.DDS.Utils;
using SelroNor;
using EMWCore.Interfaces;

using Gst.App;
using EGstreamer;
using Alvetro.Common.ESerializer;
using Alvetro.Gstreamer.Native;

using Gst;
using IDL.ALVETRO.Sensor.Camera;
using Debug = System.Diagnostics.Debug;

namespace NaviModel.DDS.Subscribers
{
    public class DDSImageSub : RenriNixDDSSubscriberNode<EncodedImage>
    {
        private AppSrcPipeline m_Pipeline;
        private AppSrc m_AppSrc;
        private ImageForm m_Form;

        public DDSImageSub() { }
        public DDSImageSub(IDDSNode node, string topicName) : base(node, topicName, "Image") {
            Setup();
        }

        private void Setup() {
            m_Form = new ImageForm(this);
            m_Form.SetPipeline(TopicName);
            Configuration.Initialize();
            Gst.Application.Init();

            // The appsrc declares image/jpeg, so the jpegdec element after it accepts the stream.
            m_AppSrc = new AppSrc("appsrc") {
                Caps = Caps.FromString("image/jpeg"),
                Format = Format.Time
            };
            Element decoder = ElementFactory.Make("jpegdec", "jpeg_decoder");
            Element queue = ElementFactory.Make("queue", "queue");
            Element intervideosink = ElementFactory.Make("intervideosink", "inter"+TopicName);
            intervideosink["channel"] = TopicName;

            m_Pipeline = new AppSrcPipeline(m_AppSrc, new Element[] { decoder, intervideosink});
            Start();
        }
        
        protected override void OnDataAvailable(EncodedImage data) {
            m_FreqCalc.RegisterPackageArrived();
            // The bytes are read into a Gst buffer before data.Dispose below, while the sample is
            // still valid.
            var buffer = new Gst.Buffer( data.data().ToArrayCopy());
            m_AppSrc.PushBuffer(buffer);

            data.Dispose();
        }

        public override void Start() {
            base.Start();
            m_Pipeline.StartPipeline();
        }

        public override void Stop() {
            base.Stop();
            m_Pipeline.StopPipeline();
        }

        public override EDockForm getForm() { return m_Form; }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            
            // On load the parameterless constructor has not built the pipeline. Setup therefore
            // runs here, after the base has restored the topic name and recreated the reader.
            if (ser.IsSaving())
            {}
            else
            {Setup();}
        }

    }
}
