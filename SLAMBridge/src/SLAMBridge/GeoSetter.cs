/*
 * Publishes a fixed initial geo transform. The publisher for a per-machine topic is created once,
 * when the class is first used, and SetGeo fills a GeoTransform with constant values and sends it.
 */
using EDDS;
using EMW;
using EMWCore.Extensions.IDL;
using EMWCore.Interfaces;
using System;

namespace SLAMBridge
{
    public static class GeoSetter
    {
        private static IDDSPublisher<IDL.ALVETRO.VSLAM.GeoTransform> CreatePublisher()
        {
            // The topic is prefixed with the machine name, so a machine named RIG1 publishes on
            // RIG1/VSLAM/InitGeoTransform.
            var topic = Environment.MachineName + $"/VSLAM/InitGeoTransform";
            var node = DDSParticipantSingleton.Instance;
            var qos = EMW.DDS.DataReaderQosDefault();
            qos.ResourceLimits.AllocatedSamples = 1;
            qos.DataRepresentation.Kind = EMWCore.Enums.EDataRepresentationKind.XCDR;
            return node.CreatePublisher<IDL.ALVETRO.VSLAM.GeoTransform>(topic, qos);
        }

        static IDDSPublisher<IDL.ALVETRO.VSLAM.GeoTransform> geoTransformSubscriber = CreatePublisher();
        public static void SetGeo()
        {
            IDL.ALVETRO.VSLAM.GeoTransform gt = new IDL.ALVETRO.VSLAM.GeoTransform();
            gt.longitude(9);
            gt.latitude(56);
            gt.depth(1);
            var tmp = Alvetro.Common.MGeometry.SE3.TF.H_waypoint_world(0, 0, 0, 1, 2, 3).toArray();
            gt.H_kf_init(new IDL.double_16_array(tmp));
            // Only a 3x3 block of this transform is kept, matching the 9-element array the
            // rotation field takes; the other two fields take all 16 values.
            tmp = Alvetro.Common.MGeometry.SE3.TF.H_waypoint_world( 0, 0,45,0 ,0, 0).block(3,3).toArray();
            gt.R_sensor_world(new IDL.double_9_array(tmp));
            tmp = Alvetro.Common.MGeometry.SE3.TF.H_waypoint_world(0, 0, 0, 0, 0, 0).toArray();
            gt.H_sensor_body(new IDL.double_16_array(tmp));
            geoTransformSubscriber?.Publish(ref gt);
        }
    }
}
