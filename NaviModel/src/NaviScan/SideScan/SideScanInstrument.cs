/*
 * Routes live side-scan packets into one waterfall child that is created on first use. AddScan
 * builds a WaterfallHeader from each packet, derives a texture key from the sensor sequence and
 * channel, and appends the samples to that channel's textures. The waterfall is held in a
 * reference field that GetTextureOrCreate fills and Serialize saves.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.NaviScan.Instruments;
using NaviModel.Waterfall;
using static NaviScanCommunication.NaviScanPackages;
using static NaviModel.Waterfall.Waterfall;

namespace NaviModel.NaviScan.SideScan
{
    public class SideScanInstrument : MountedInstrument
    {
        /// <summary>
        /// Empty until the first scan arrives; after that, every call reuses the same waterfall
        /// instead of adding another child.
        /// </summary>
        private readonly NMReference<Waterfall.Waterfall> _waterfallReference = new NMReference<Waterfall.Waterfall>();
        
        public void AddScan(SideScanWaterfallInstrumentData headerPacket, float[] scan)
        {
            RegisterPackageTick();

            var header = new WaterfallHeader(
                    new Alvetro.Common.MGeometry.EVector3D(headerPacket.cd.crp_easting, headerPacket.cd.crp_northing, headerPacket.cd.crp_depth),
                    headerPacket.cd.sensor_altitude,
                    headerPacket.sampleInterval_sec,
                    headerPacket.soundVelocity_m_sec, 
                    headerPacket.m_fishgyro,
                    scan.Length,
                    headerPacket.cd.rel_time);
            
            var channel = headerPacket.channel;
            // The key depends on both the sensor sequence and the channel, so it is recomputed for
            // every packet.
            uint textureId = ChannelCoder.Encode(headerPacket.cd.sensorSeq, channel);
            var channelWaterfall = GetTextureOrCreate(textureId, true);

            channelWaterfall.AddScan(header, scan);
        }

        public void AddDTMScan(CommonInstrumentData ssInsData, float[] scan)
        {
            return;
        }

        private ChannelTextures GetTextureOrCreate(uint channel, bool isLive)
        {
            if (_waterfallReference.Target == null)
            {
                var waterfall = new Waterfall.Waterfall();
                waterfall.EModel.Name = "Online Waterfall";
                
                // Added as a child before the reference is set, so the model hierarchy holds the
                // same waterfall the reference points to.
                AddChild(waterfall);
                _waterfallReference.Target = waterfall;
            }      

            return _waterfallReference.Target.GetChannelOrCreate(channel, isLive);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeReference(_waterfallReference, "waterfall");
        }
    }
}
