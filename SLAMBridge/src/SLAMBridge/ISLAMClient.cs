/*
 * Defines what a SLAM connection exposes: provider objects that each raise one event per received
 * message kind (map updates, live data, live maps, loop updates, geo transforms), plus image
 * subscription and pause, record and stop controls. Consumers attach handlers to the providers'
 * events, and the client is disposable.
 */
using IDL.ALVETRO.VSLAM;
using System;

namespace SLAMBridge
{
    public interface ISLAMClient: IDisposable
    {
        IMapUpdateProvider MapUpdateProvider { get;  }
        ILiveDataProvider LiveDataProvider { get; }
        /// <summary>
        /// Distance and velocity reuse the live-data provider type, so their handlers also receive
        /// LiveData messages.
        /// </summary>
        ILiveDataProvider DistanceProvider { get; }
        ILiveDataProvider VelocityProvider { get; }
        ILiveMapProvider LiveMapProvider { get; }
        ILoopMapProvider LoopMapProvider { get; }
        IGeoTransformProvider GeoTransformProvider { get; }

        /// <summary>
        /// Images reach handlers added through this pair of calls as raw byte arrays, not through a
        /// provider event.
        /// </summary>
        void SubscribeImageReceived(Action<byte[]> handler);
        void UnsubscribeImageReceived(Action<byte[]> handler);
        bool IsConnected { get; }
        void Stop();
        void Pause(bool pause);
        void Record(bool record);
        string GetYMLPublisherName();
    }

    public interface IMapUpdateProvider
    {
        event MapUpdateEventHandler OnMapUpdateReceived;
    }
    public delegate void MapUpdateEventHandler(MapUpdate mapUpdate);

    public interface ILiveDataProvider
    {
        event LiveDataEventHandler OnLiveDataReceived;
    }
    public delegate void LiveDataEventHandler(LiveData liveData);

    public interface ILiveMapProvider
    {
        event LiveMapEventHandler OnLiveMapReceived;
    }
    public delegate void LiveMapEventHandler(LiveMap liveMap);

    public interface ILoopMapProvider
    {
        event LoopUpdateEventHandler OnLoopUpdateReceived;
    }
    public delegate void LoopUpdateEventHandler(LoopUpdate loopUpdate);

    public interface IGeoTransformProvider
    {
        event IGeoTransformUpdateEventHandler GeoTransformUpdate;
    }
    public delegate void IGeoTransformUpdateEventHandler(GeoTransform geoTransform);

    public delegate void ImageEventHandler(byte[] imageBytes);

}
