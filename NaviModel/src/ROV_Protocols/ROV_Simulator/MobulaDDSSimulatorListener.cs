/*
 * Subscribes to the ROVCameraFeed DDS topic, re-encodes each received image as JPEG and pushes the
 * bytes into a SimulatorPipeline. Initialize must run first, because it creates the pipeline and
 * the subscriber and starts listening. Each sample then arrives through DataAvailable. Dispose,
 * which the finalizer also calls, stops and releases the subscriber and disposes the pipeline.
 */
using EMWCore.Enums;
using EMWCore.Interfaces;
using EMWCore.Models;
using System;
using System.Drawing.Imaging;
using System.IO;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    public class MobulaDDSSimulatorListener : IListener
    {
        private const string DDSTopicName = "ROVCameraFeed";

        public IDL.ALVETRO.Sensor.Camera.EncodedImage LatestData;

        private IDDSSubscriber<IDL.ALVETRO.Sensor.Camera.EncodedImage> subscriber;

        private SimulatorPipeline pipeline;

        ~MobulaDDSSimulatorListener()
        {
            Dispose();
        }

        public void Initialize(int localPort)
        {
            pipeline = new SimulatorPipeline();
            IDDSNode node = EDDS.DDSParticipantSingleton.Instance;

            subscriber = node.CreateSubscriber<IDL.ALVETRO.Sensor.Camera.EncodedImage>(DDSTopicName, EMW.DDS.DataReaderQosDefault());

            EQosSettings qos = EMW.DDS.DataReaderQosDefault();
            // Reliable delivery with keep-last depth 1 holds only the newest frame, and volatile
            // durability gives a late subscriber no earlier samples.
            qos.Reliability.Kind = EReliabilityKind.Reliable;
            qos.Durability.Kind = EDurabilityKind.Volatile;
            qos.History.Kind = EHistoryKind.KeepLast;
            qos.History.Depth = 1;
            qos.DataRepresentation.Kind = EDataRepresentationKind.XCDR;
            subscriber = node.CreateSubscriber<IDL.ALVETRO.Sensor.Camera.EncodedImage>(DDSTopicName, qos);
            subscriber.DataAvailable += DataAvailable;
            subscriber.RequestedIncompatibleQos += Subscriber_RequestedIncompatibleQos;
            subscriber.StartListening();
        }

        private void Subscriber_RequestedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            GlobalSingleton.LogError($"Listener incompatible qos id: {status.LastPolicyId}");
        }

        private void DataAvailable(IDL.ALVETRO.Sensor.Camera.EncodedImage data)
        {
            // Stored before decoding, so LatestData holds the sample even when the conversion
            // below fails.
            LatestData = data;

            var jpegEncoder = GetEncoderInfo(ImageFormat.Jpeg);

            try
            {
                // The bitmap reads from this stream, so the stream must outlive the bitmap, which
                // the nested using blocks ensure.
                using (var inStream = new MemoryStream(data.data().ToArrayCopy()))
                {
                    using (var image = new System.Drawing.Bitmap(inStream))
                    {
                        using (var outStream = new MemoryStream())
                        {
                            image.Save(outStream, jpegEncoder, null);
                            byte[] imageBytes = outStream.ToArray();
                            // Pipeline is null until Initialize runs, so early frames are
                            // converted but dropped here.
                            pipeline?.PushBuffer(imageBytes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any decode or encode error drops only this frame, and listening continues with
                // the next sample.
                Console.WriteLine("Error saving image: " + ex.Message);
            }
        }

        private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(System.Drawing.Imaging.ImageFormat format)
        {
            // Returns the first codec whose FormatID equals the format's Guid, or null when none
            // matches.
            var codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }

            return null;
        }

        public void Dispose()
        {
            subscriber?.StopListening();
            subscriber?.Dispose();
            // Clearing the field makes IsReceivingData false and makes a repeated Dispose skip the
            // subscriber.
            subscriber = null;
            pipeline?.Dispose();
        }

        /// <summary>
        /// True once a subscriber exists, whether or not any sample has arrived yet.
        /// </summary>
        public bool IsReceivingData => subscriber != null;
    }
}
