/*
 * Incoming lidar packets are decoded by OnData: it reads an instrument header, applies any mount
 * overrides and buffers the 8-byte polar records until the scan comes back to a reference bearing.
 * It then starts Process on a worker task, which turns the records into rotated Cartesian points
 * and splits them with the RoI box. Process runs the GMM detector on the points inside the box,
 * screens the result with optional guards, and publishes cable angles and end points as live data.
 * PrepareDrawLidarPoints turns the split point lists into centimetre coordinate and colour arrays
 * that DrawGL renders along with the cable line. The point lists, the draw buffers and the
 * detector are shared between the worker task and the grid and render calls, and OnData drops
 * packets while a run is still in progress.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Newtonsoft.Json.Linq;
using NaviModel.Dashboard;
using static NaviScanCommunication.NaviScanPackages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static NaviModel.Dashboard.DataViewViewNode;
using CaltaTec;

namespace NaviModel.Lidar
{
    /// <summary>
    /// Monitors a cable in lidar scans: filters points to a region of interest, detects the cable cluster
    /// and publishes the cable position and angles as live data.
    /// </summary>
    public partial class LidarCableMonitor : ENMSelectable
    {
        /// <summary>
        /// Position_m sets where the drawn points and the gate box sit, through
        /// GetCenterPositionENZ_cm. Yaw_deg, Pitch_deg, Roll_deg and Position_m are the values
        /// OnTimer's dirty check watches.
        /// </summary>
        public LinkedPosition Position_m = new LinkedPosition();
        public LinkedDouble Yaw_deg = new LinkedDouble();
        public LinkedDouble Pitch_deg = new LinkedDouble();
        public LinkedDouble Roll_deg = new LinkedDouble();
        /// <summary>
        /// The local angles build the rotation whose inverse PublishLiveData applies to the cable
        /// direction before it turns that direction into yaw and pitch. They do not affect the
        /// points or the RoI filter.
        /// </summary>
        public LinkedDouble LocalYaw_deg = new LinkedDouble();
        public LinkedDouble LocalPitch_deg = new LinkedDouble();
        public LinkedDouble LocalRoll_deg = new LinkedDouble();


        /// <summary>
        /// Its token is passed to Task.Run for each detection run and is cancelled in OnDelete and
        /// Dispose. Process never checks the token, so cancelling only keeps a run that has not yet
        /// started from starting.
        /// </summary>
        CancellationTokenSource _cts;

        /// <summary>
        /// Byte length of the instrument header at the start of each packet; the 8-byte point
        /// records begin at this offset.
        /// </summary>
        private readonly int commonInstrumentDataSize = Marshal.SizeOf(typeof(CommonInstrumentData));

        private LidarGMMDetection _gmmDetector;
 
        /// <summary>
        /// Controls whether Process runs detection, whether DrawGL draws the cable line and which
        /// grid entries appear. When it is false, Process still splits and draws the points, with
        /// no cluster labels.
        /// </summary>
        private bool _detectionEnabled = false;

        private bool _guardsEnabled = false;

        /// <summary>
        /// Latest coordinates, three floats per point in centimetres, and colours, four floats per
        /// point from 0 to 255, where an alpha of 0 means hidden. They are handed from the worker
        /// task to DrawLidarPoints.
        /// </summary>
        private float[] drawBufferAllPointsCoordinates = new float[0];
        private float[] drawBufferAllPointsColors = new float[4];
        /// <summary>
        /// Raw 8-byte polar records gathered across packets until OnData decides a full round has
        /// arrived; Process parses them and then clears the list.
        /// </summary>
        private List<byte[]> _polarDataBytes = new List<byte[]>();

        /// <summary>
        /// Points outside and inside the RoI box for the current round; both lists are emptied once
        /// PrepareDrawLidarPoints has copied them.
        /// </summary>
        private List<LidarReturn> _lidarReturnsRest = new List<LidarReturn>();
        private List<LidarReturn> _lidarReturnsFiltered = new List<LidarReturn>();

        /// <summary>
        /// Bearing of the latest record OnData checked; float.MaxValue means none yet.
        /// </summary>
        private float _tempBearing = float.MaxValue;
        private int _packageChunkSize;

        private bool _showClusterColors = false;

        private EVector3D _cableDirection;
        private EVector3D _cableCentroid;
        private EVector3D _cableStart;
        private EVector3D _cableEnd;

        /// <summary>
        /// -1 means automatic selection. Otherwise it is the cluster index passed to the detector
        /// and coloured as cable, and each accepted detection overwrites it with the cluster it
        /// chose.
        /// </summary>
        private int _followThisCluster = -1;
        private string _followThisClusterStr = "Automatic";

        private Task _detectionTask;
        private bool _showCablePoints = true;
        private bool _showPoints = true;

        private Color _cableColor = AlvetroGraphColors.LightGreen;
        private Color _backgroundColor = Color.Red;

        Color _cableLineColor = Color.White;
        private bool _drawLine = true;

        NaviScanCommunication.NaviScanPackages.CommonInstrumentData _instrument;

        // RoI - Region of interest filter
        public double roiFilterXmin_m = -10;
        public double roiFilterXmax_m = 10;
        public double roiFilterYmin_m = -10;
        public double roiFilterYmax_m = 10;
        public double roiFilterZmin_m = -10;
        public double roiFilterZmax_m = 10;
        private bool _showFilter = true;

        /// <summary>
        /// Outer limit, in metres, of the RoI sliders, and the smallest gap the sliders leave
        /// between a minimum and its maximum.
        /// </summary>
        private static readonly double limitDistance_m = 50;
        private static readonly double minimalRoI_m = 0.1;
        /// <summary>
        /// Bearing at which the current round started; float.MaxValue means the next record's
        /// bearing becomes the new reference.
        /// </summary>
        private float _refBearing = float.MaxValue;

        private int _nClusters = 5;

        #region Guards
        /// <summary>
        /// Thresholds used by CheckGuards: the minimum start-to-end distance, the maximum centroid
        /// shift between accepted detections and the minimum cosine similarity of successive
        /// directions.
        /// </summary>
        private double _guardMinCableLength_m = 0.5;
        private double _guardMaxMovement_m = 0.5;
        private double _guardCosineSimilarity = 0.8;

        /// <summary>
        /// Centroid and direction of the last accepted detection. Both stay null until the first
        /// acceptance, so the first detection skips the movement and direction checks.
        /// </summary>
        private EVector3D _guardMaxMovement_prev = null;
        private EVector3D _guardCosineVec_prev = null;

        #endregion

        /// <summary>
        /// Maps the names shown in the cluster drop-down to detector indices; it is rebuilt
        /// whenever the cluster count changes.
        /// </summary>
        private Dictionary<string, int> _clustersDictionary;
        private readonly int _maxClusters = 15;
        private List<Color> _palette;

        private DataViewViewNode _dataView;

        private string _oneRoundToPcPath = string.Empty;

        /// <summary>
        /// Values that replace the instrument's mount heading, pitch and roll in OnData when the
        /// matching flag is set.
        /// </summary>
        private float _headingOverride;
        private float _pitchOverride;
        private float _rollOverride;

        private bool _headingUseOverride;
        private bool _pitchUseOverride;
        private bool _rollUseOverride;

        /// <summary>
        /// Creates a detector for the configured cluster count and a palette of _maxClusters random
        /// opaque colours. Each channel lies between 50 and 254, so no colour is near black, and
        /// the palette differs each time a monitor is constructed.
        /// </summary>
        public LidarCableMonitor()
        {
            _cts = new CancellationTokenSource();
            _gmmDetector = new LidarGMMDetection(_nClusters);

            CreateClusterDictionary();

            Random rand = new Random();
            _palette = new List<Color>();
            for (int i = 0; i < _maxClusters; i++)
            {
                Color col = Color.FromArgb(255, rand.Next(50, 255), rand.Next(50, 255), rand.Next(50, 255));
                _palette.Add(col);
            }
        }

        /// <summary>
        /// Example with _nClusters at 3: "Automatic" maps to -1, and "Cluster 1", "Cluster 2" and
        /// "Cluster 3" map to 0, 1 and 2.
        /// </summary>
        private void CreateClusterDictionary()
        {
            _clustersDictionary = new Dictionary<string, int>(_nClusters + 1);
            _clustersDictionary.Add("Automatic", -1);
            for (int i = 0; i < _nClusters; i++)
            {
                _clustersDictionary.Add(string.Format("Cluster {0}", i + 1), i);
            }
        }

        private List<string> GetClusterStrings()
        {
            return _clustersDictionary.Keys.ToList();
        }

        /// <summary>
        /// Reuses a view named "Lidar View" if the data model already holds one. Otherwise it
        /// creates that view with the eight cable series PublishLiveData writes, adds it to the
        /// views and selects this monitor.
        /// </summary>
        private void PrepareLiveData()
        {
            _dataView = GlobalSingleton.DataModel.getSelectables<DataViewViewNode>().FirstOrDefault(x => x.EModel.Name == "Lidar View");
            if (_dataView == null)
            {
                _dataView = new DataViewViewNode();
                _dataView.EModel.Name = "Lidar View";
                List<TimeSeriesKey> keys = new List<TimeSeriesKey>();
                // The keys are requested for the first LidarCableMonitor the data model returns,
                // which need not be this instance.
                LidarCableMonitor monitor = GlobalSingleton.DataModel.getSelectable<LidarCableMonitor>();

                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dYaw"));
                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dPitch"));

                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dX2"));
                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dY2"));
                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dZ2"));

                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dX1"));
                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dY1"));
                keys.Add(GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(monitor, "Cable dZ1"));

                _dataView.AddLiveData(keys);
                GetDataModel().GetViews().AddChild(_dataView);
                Select(this);
            }
        }

        /// <summary>
        /// Collects one packet's records and starts Process when a round is complete. Within a
        /// packet, _tempBearing follows each record's bearing until one equals _refBearing exactly,
        /// and then stays there. After a reset, the first record that arrives becomes the new
        /// reference.
        /// </summary>
        public void OnData(byte[] data)
        {
            // While a detection run has not run to completion, every incoming packet is dropped,
            // which keeps _polarDataBytes from growing while Process reads it.
            if (_detectionTask != null && !_detectionTask.Status.Equals(TaskStatus.RanToCompletion))
            {
                return;
            }

            if (_packageChunkSize == 0)
            {
                // Set from the first packet only, on the assumption that the payload after the
                // header is made of whole 8-byte records.
                _packageChunkSize = (data.Length - commonInstrumentDataSize) / 8;
            }

            _instrument = (CommonInstrumentData)NaviScanCommunication.NSOnlineReader.ReadDataPackage(data, typeof(CommonInstrumentData));

            // The overrides replace the decoded mount angles before Process builds its rotation
            // from _instrument.
            if (_headingUseOverride) _instrument.mnt_heading = _headingOverride;
            if (_pitchUseOverride) _instrument.mnt_pitch = _pitchOverride;
            if (_rollUseOverride) _instrument.mnt_roll = _rollOverride;

            bool first = true;

            for (int i = commonInstrumentDataSize; i < data.Length; i += 8)
            {
                // Copy of one 8-byte record: the first 32-bit word holds bearing and tilt, and the
                // second holds range and intensity, as ParseLidarScanPolarData decodes them.
                byte[] bearingBytes = new byte[8] { data[i], data[i + 1], data[i + 2], data[i + 3], data[i + 4], data[i + 5], data[i + 6], data[i + 7] };
                if (first) _tempBearing = GetBearing(bearingBytes);

                if (_refBearing == float.MaxValue) _refBearing = _tempBearing;

                _polarDataBytes.Add(bearingBytes);

                // Once the reference bearing is matched, first turns false and the later records
                // in this packet stop updating _tempBearing.
                if (_tempBearing == _refBearing && first) first = false;
            }

            // Detection process should take place here
            if (_refBearing != float.MaxValue && _polarDataBytes.Count > data.Length && _tempBearing == _refBearing)
            {
                // A run needs the reference bearing to be seen again after more records are
                // buffered than one packet has bytes. Example: a 40-byte header with 800 records
                // gives 6440-byte packets, so nine packets (7200 records) must be buffered first.
                // Resetting _refBearing makes the next packet's first record start a new round.
                _detectionTask = Task.Run(Process, _cts.Token);
                _refBearing = float.MaxValue;
            }
        }

        /// <summary>
        /// Runs on a worker task. It converts the buffered records to rotated points, splits them
        /// by the RoI box, runs detection, screens the result and prepares the draw buffers.
        /// </summary>
        private void Process()
        {
            List<EVector3D> allPoints; 
            lock (_polarDataBytes)
            {

                // The product is roll times the matrix built from mnt_pitch times the matrix built
                // from mnt_heading. The heading matrix therefore acts on each point first and roll
                // acts last, and reordering the factors changes the resulting frame.
                EMatrix3D Rpitch = EMatrix3D.rotationMatrixDEG(0,0, _instrument.mnt_heading);
                EMatrix3D Rroll = EMatrix3D.rotationMatrixDEG(_instrument.mnt_roll, 0, 0);
                EMatrix3D Ryaw = EMatrix3D.rotationMatrixDEG(0, _instrument.mnt_pitch, 0);

                EMatrix3D R = Rroll * Ryaw * Rpitch;

                foreach (var pointData in _polarDataBytes)
                {
                    var lidarReturn = ParseLidarScanPolarData(pointData, R);
                    if (RoIFilter(lidarReturn))
                    {
                        _lidarReturnsFiltered.Add(lidarReturn);
                    }
                    else
                    {
                        _lidarReturnsRest.Add(lidarReturn);
                    }
                }

                // These records are now consumed, so anything OnData buffers later belongs to the
                // next round.
                _polarDataBytes.Clear();
            }

            // Minimum of 3 times nClusters points required to execute cable detection
            allPoints = new List<EVector3D>();

            // Only points inside the RoI box go to the detector, in the same order as
            // _lidarReturnsFiltered; PrepareDrawLidarPoints pairs the returned labels with these
            // points by position.
            allPoints.AddRange(_lidarReturnsFiltered.Select(lidarReturn => new EVector3D(lidarReturn.x_m, lidarReturn.y_m, lidarReturn.z_m)));

            CableDetectionDto result = null;
            // Needs more than three points per cluster: with 5 clusters that is at least 16
            // filtered points. With fewer points, result stays null.
            if (allPoints.Count > _nClusters * 3 && _detectionEnabled)
            {
                lock (_gmmDetector)
                {
                    // Cable detection
                    result = _gmmDetector.DetectCable(allPoints, _followThisCluster);
                }
            }

            // When detection is on but gives no result, from too few points or a null return, all
            // point lists and the buffer are emptied and a fresh detector replaces the old one,
            // and the draw buffers keep the previous round. When detection is off, execution falls
            // through and the points are drawn without labels.
            if (result == null && _detectionEnabled)
            {
                lock (_polarDataBytes)
                {
                    _lidarReturnsFiltered.Clear();
                    _lidarReturnsRest.Clear();
                    _polarDataBytes.Clear();

                    // Clear cluster backlog
                    _gmmDetector = new LidarGMMDetection(_nClusters);
                }
                return;
            }

            // Guards
            if (result != null)
            {
                // A result with no cable cluster ends the run before drawing. The point lists are
                // not emptied on this path, so their points are still there when the next run adds
                // to them.
                if (result.CableCluster == -1) return;

                bool saveData = true;
                // With guards off, every non-null result is kept. With guards on, a rejected
                // result is neither stored nor published, but its points are still drawn.
                if (_guardsEnabled) saveData = CheckGuards(result);
                
                if (saveData)
                {
                    _cableDirection = result.CableDirection;
                    _cableCentroid = result.CableCentroid;
                    _cableStart = result.CableStart;
                    _cableEnd = result.CableEnd;

                    // Following the detected cluster makes later runs and the colouring use that
                    // cluster index instead of automatic selection.
                    _followThisCluster = result.CableCluster;

                    PublishLiveData();
                }
            }

            PrepareDrawLidarPoints(result);
        }

        /// <summary>
        /// True if accepted.
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private bool CheckGuards(CableDetectionDto res)
        {
            // The checks run in the order movement, length, direction, and the first failure
            // rejects the detection. Example with the 0.5 m default: a previous centroid at
            // (0,0,0) and a new one at (0.3,0.4,0) is a move of exactly 0.5, which passes because
            // only larger shifts fail.
            if (_guardMaxMovement_prev != null)
            {
                if(Math.Abs((res.CableCentroid - _guardMaxMovement_prev).len()) > _guardMaxMovement_m)
                    return false;

                // The movement reference is updated here, before the length and direction checks.
                // A detection those checks later reject still becomes the reference for the next
                // movement check.
                _guardMaxMovement_prev = res.CableCentroid;
            }

            double d = (res.CableStart - res.CableEnd).len();
            if(_guardMinCableLength_m > d)
                return false;

            // Compares the new direction with the last accepted one; this check is skipped until a
            // direction has been accepted.
            if (_guardCosineVec_prev != null && _guardCosineVec_prev.CosineSimilarity(res.CableDirection) < _guardCosineSimilarity)
                return false;

            _guardMaxMovement_prev = res.CableCentroid;
            _guardCosineVec_prev = res.CableDirection;

            return true;
        }

        /// <summary>
        /// The arithmetic shift keeps the upper 18 bits of the first word as a signed value, and
        /// the result is scaled by the same constant ParseLidarScanPolarData uses for bearing_deg.
        /// </summary>
        private float GetBearing(byte[] package)
        {
            // Decode package to get the bearing
            int firstByte = (BitConverter.ToInt32(package, 0));
            return (firstByte >> 14) / 728.1778F;
        }

        /// <summary>
        /// Shifting the first word left by 18 and then arithmetically right by 18 sign-extends its
        /// low 14 bits into the tilt value. The second word is unsigned, so range takes its top 20
        /// bits with no sign and intensity takes its low 12 bits. Example: a second word of (5000
        /// &lt;&lt; 12) | 100 gives a range of 5.0 m and an intensity of 100.
        /// </summary>
        private LidarReturn ParseLidarScanPolarData(byte[] data, EMatrix3D r)
        {
            LidarReturn lidarReturn = new LidarReturn();
            int firstByte = (BitConverter.ToInt32(data, 0));
            uint secondByte = (BitConverter.ToUInt32(data, 4));

            lidarReturn.bearing_deg = (firstByte >> 14) / 728.1778f;
            int tilt_deg_temp = (firstByte << 18);
            lidarReturn.tilt_deg = (tilt_deg_temp >> 18) / 91.022224f;
            uint range_mm = secondByte >> 12;
            lidarReturn.range_m = range_mm / 1000f;
            int masker = 4095;
            lidarReturn.intensity = (ushort)(secondByte & masker);

            double lidarReturnRange_m = (double)range_mm / 1000;
            // y comes from the tilt, while x and z split the horizontal part by bearing. Example:
            // bearing 90, tilt 0 and range 2 m give (2, 0, 0) before rotation.
            double range_XY_m = lidarReturnRange_m * Math.Cos((Math.PI / 180) * lidarReturn.tilt_deg);

            EVector3D point = new EVector3D()
            {
                x = (float)(range_XY_m * Math.Sin((Math.PI / 180) * lidarReturn.bearing_deg)),
                y = (float)(lidarReturnRange_m * Math.Sin((Math.PI / 180) * lidarReturn.tilt_deg)),
                z = (float)(range_XY_m * Math.Cos((Math.PI / 180) * lidarReturn.bearing_deg))
            };

            // The mount rotation turns the sensor-frame point into the frame the RoI filter and
            // the detector use. Coordinates stay relative to the monitor, without Position_m.
            EVector3D rotate_point = r * point;

            lidarReturn.x_m = (float)rotate_point.x;
            lidarReturn.y_m = (float)rotate_point.y;
            lidarReturn.z_m = (float)rotate_point.z;

            return lidarReturn;
        }

        /// <summary>
        /// Places two points half the direction vector on either side of the centroid and calls the
        /// one with the smaller y the lower one. It publishes angles rounded to 0.1 degree and both
        /// points in metres. The points stay in the detection frame; only the angles use the
        /// inverse local rotation.
        /// </summary>
        private void PublishLiveData()
        {
            EMatrix3D R = EMatrix3D.rotationMatrixDEG(LocalRoll_deg.val, LocalPitch_deg.val, LocalYaw_deg.val).Inverse();
            EVector3D p = _cableCentroid - (_cableDirection) * 0.5;
            EVector3D p2 = _cableCentroid + (_cableDirection) * 0.5;

            EVector3D upper, lower;
            // When the two y values are equal, p2 becomes the lower point.
            if (p.y < p2.y)
            {
                lower = p;
                upper = p2;
            }
            else
            {
                lower = p2;
                upper = p;
            }

            (double yaw, double pitch) = Direction2Angles(_cableDirection, R);

            // If the point with the lowest y coordinate also has the lower z coordinate, the pitch is shifted by -90 degrees
            if (lower.z < upper.z)
            {
                pitch -= 90.0;
            }

            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, Math.Round(yaw, 1), "Cable dYaw", GetTypeName());
            GlobalSingleton.LiveDataHandler.AddDataWithDegreeUnit(this, Math.Round(pitch, 1), "Cable dPitch", GetTypeName());

            GlobalSingleton.LiveDataHandler.AddData(this, upper.X, "Cable dX2", GetTypeName(), "m");
            GlobalSingleton.LiveDataHandler.AddData(this, upper.Y, "Cable dY2", GetTypeName(), "m");
            GlobalSingleton.LiveDataHandler.AddData(this, upper.Z, "Cable dZ2", GetTypeName(), "m");

            GlobalSingleton.LiveDataHandler.AddData(this, lower.X, "Cable dX1", GetTypeName(), "m");
            GlobalSingleton.LiveDataHandler.AddData(this, lower.Y, "Cable dY1", GetTypeName(), "m");
            GlobalSingleton.LiveDataHandler.AddData(this, lower.Z, "Cable dZ1", GetTypeName(), "m");

            // The view is created lazily on the first publication after it goes missing, for
            // example after detection was switched off and on again. The call goes through
            // GlobalSingleton.MF_Invoke.
            if (_dataView == null)
                GlobalSingleton.MF_Invoke(PrepareLiveData);
            
        }

        /// <summary>
        /// Builds the coordinate and colour arrays in the same point order: filtered points first,
        /// then the points outside the box when _showFilter is false. Example: 2 filtered and 3
        /// outside with _showFilter false give nPoints 5, 20 colour floats and 15 coordinate
        /// floats.
        /// </summary>
        private void PrepareDrawLidarPoints(CableDetectionDto res)
        {
            float[] allPointsCoordinates = new float[0];

            int nPoints = 0;
            if (_lidarReturnsFiltered != null && _lidarReturnsFiltered.Count > 0) nPoints += _lidarReturnsFiltered.Count;
            if (!_showFilter && _lidarReturnsRest != null && _lidarReturnsRest.Count > 0) nPoints += _lidarReturnsRest.Count;

            // Four colour components per point
            float[] allPointsColors = new float[nPoints * 4];

            int cableCluster;
            List<int> labels;
            if (res != null)
            {
                cableCluster = res.CableCluster;
                labels = res.Labels;
            }
            else
            {
                cableCluster = 0; // Is ignored
                // Without a result, every filtered point gets label -1, which never equals
                // cableCluster 0, so all of them take the background colour.
                labels = Enumerable.Repeat(-1, _lidarReturnsFiltered.Count).ToList();
            }

            // A followed cluster overrides the detected cable index for colouring.
            if (_followThisCluster > -1) cableCluster = _followThisCluster;

            int k = 0;
            // Expects one label per filtered point; the colour index k then matches the coordinate
            // order built further down.
            foreach (int cluster_id in labels)
            {
                if (cluster_id == cableCluster)
                {
                    if (_showCablePoints)
                    {
                        allPointsColors[4 * k] = _cableColor.R;
                        allPointsColors[4 * k + 1] = _cableColor.G;
                        allPointsColors[4 * k + 2] = _cableColor.B;
                        allPointsColors[4 * k + 3] = 255;
                    }
                    else
                    {
                        // Hidden cable points keep an alpha of 0, which DrawLidarPoints skips.
                        allPointsColors[4 * k + 3] = 0;
                    }

                }
                else
                {
                    // Palette colours apply only while a specific cluster is followed. In
                    // automatic mode, non-cable points use the background colour even with cluster
                    // colours on. The palette is indexed by cluster id, which stays below 15 while
                    // the grid clamps the cluster count.
                    if (_followThisCluster > -1 && _showClusterColors && cluster_id != -1)
                    {
                        allPointsColors[4 * k] = _palette[cluster_id].R;
                        allPointsColors[4 * k + 1] = _palette[cluster_id].G;
                        allPointsColors[4 * k + 2] = _palette[cluster_id].B;
                        allPointsColors[4 * k + 3] = 255;
                    }
                    else
                    {
                        allPointsColors[4 * k] = _backgroundColor.R;
                        allPointsColors[4 * k + 1] = _backgroundColor.G;
                        allPointsColors[4 * k + 2] = _backgroundColor.B;
                        allPointsColors[4 * k + 3] = 255;
                    }
                }

                k++;
            }

            // Add filtered out points with same color as the background
            if (!_showFilter && _lidarReturnsRest != null && _lidarReturnsRest.Count > 0)
            {
                foreach (var unused in _lidarReturnsRest)
                {
                    allPointsColors[4 * k] = _backgroundColor.R;
                    allPointsColors[4 * k + 1] = _backgroundColor.G;
                    allPointsColors[4 * k + 2] = _backgroundColor.B;
                    allPointsColors[4 * k + 3] = 255;

                    k++;
                }
            }

            // Coordinates are scaled from metres to centimetres to match the centimetre
            // translation in DrawGL.
            List<float> allPointsList = new List<float>();
            // Add coordinates from all points
            if (_lidarReturnsFiltered != null && _lidarReturnsFiltered.Count > 0)
            {
                // To centimeters       
                allPointsList.AddRange(_lidarReturnsFiltered.SelectMany(p => new[] {p.x_m * 100, p.y_m * 100, p.z_m * 100}));
            }

            if (!_showFilter && _lidarReturnsRest != null && _lidarReturnsRest.Count > 0)
            {
                // To centimeters     
                allPointsList.AddRange(_lidarReturnsRest.SelectMany(p => new[] {p.x_m * 100, p.y_m*100, p.z_m*100}));
            }

            allPointsCoordinates = allPointsList.ToArray();

            // Emptying the lists here makes each round in Process start from empty lists.
            _lidarReturnsFiltered?.Clear();
            _lidarReturnsRest?.Clear();

            // Both arrays are replaced together inside the lock that DrawLidarPoints also takes on
            // the coordinate buffer before it reads them.
            lock (drawBufferAllPointsCoordinates)
            {
                drawBufferAllPointsCoordinates = allPointsCoordinates;
                drawBufferAllPointsColors = allPointsColors;
            }
        }

        /// <summary>
        /// The corners are the monitor centre in centimetres plus the RoI bounds scaled to
        /// centimetres. The same box serves as this node's bounding box.
        /// </summary>
        private EBoundingBox GetCartesianGateFilterBox()
        {
            EBoundingBox gateBox = new EBoundingBox();
            gateBox.Add(GetCenterPositionENZ_cm() + new EVector3D(roiFilterXmin_m, roiFilterYmin_m, roiFilterZmin_m) * 100);
            gateBox.Add(GetCenterPositionENZ_cm() + new EVector3D(roiFilterXmax_m, roiFilterYmax_m, roiFilterZmax_m) * 100);

            return gateBox;
        }

        private void DrawCartesianGateFilterBox(GLParameters Glp)
        {
            // Saves the current colour and enable state, draws the box in white with 2-pixel lines
            // and restores that state.
            CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.CurrentBit, CaltaTec.eGl.AttributeMask.EnableBit);

            CaltaTec.eGl.LineWidth(2);
            CaltaTec.eGl.glColor(Color.White.R, Color.White.G, Color.White.B);

            Glp.DrawLineBox(GetCartesianGateFilterBox());

            CaltaTec.eGl.PopAttributes();
        }

        private bool RoIFilter(LidarReturn point)
        {
            // The bounds are inclusive: with roiFilterXmax_m at 10, a point at x 10.0 passes and
            // one at 10.01 does not. Coordinates are in the rotated frame relative to the monitor.
            if (roiFilterXmin_m > point.x_m || point.x_m > roiFilterXmax_m)
            {
                return false;
            }

            if (roiFilterYmin_m > point.y_m || point.y_m > roiFilterYmax_m)
            {
                return false;
            }

            if (roiFilterZmin_m > point.z_m || point.z_m > roiFilterZmax_m)
            {
                return false;
            }

            return true;
        }

        private (double yaw, double pitch) Direction2Angles(EVector3D direction, EMatrix3D rotationToCoordinateSystem)
        {
            // Example: a rotated direction of (1, 1, 0) normalises to (0.707, 0.707, 0), which
            // gives a yaw of atan(1) = 45 degrees. A z of 0 under a nonzero planar length makes
            // the pitch quotient infinite, so pitch is 90. Yaw lies between -90 and 90, with a y
            // of 0 giving ±90, and pitch is an absolute value from 0 to 90.
            EVector3D d = rotationToCoordinateSystem * direction;
            d = d.normalize();

            double dyaw = System.Math.Atan(d.x / d.y) * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
            
            double planarvec_len = d.lenXY();
            double Z_value = d.z;
            
            double dpitch = System.Math.Abs(System.Math.Atan(planarvec_len / Z_value) * Alvetro.Common.MGeometry.Geometry.RAD2DEG);

            return (dyaw, dpitch);
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            // Translating to the monitor centre relative to the camera target puts the
            // monitor-relative centimetre points and the cable line in place in the scene.
            base.DrawGL(Glp);
            CaltaTec.eGl.PushMatrix();
            CaltaTec.eGl.glTranslate(GetCenterPositionENZ_cm() - Glp.Camera.TargetENZ_cm);

            if (_showPoints)
                DrawLidarPoints(5);

            if (_drawLine && _detectionEnabled)
                DrawLine();

            CaltaTec.eGl.PopMatrix();
        }

        /// <summary>
        /// Draws the points PrepareDrawLidarPoints left (centimetres about the monitor, colours 0-255), points with
        /// alpha 0 left out.
        /// </summary>
        private void DrawLidarPoints(float pointSize_px)
        {
            float[] coordinates, colors;
            lock (drawBufferAllPointsCoordinates)
            {
                coordinates = drawBufferAllPointsCoordinates;
                colors = drawBufferAllPointsColors;
            }
            CaltaTec.eGl.PointSize(pointSize_px);
            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Points);
            // The loop stops at whichever array runs out first.
            for (int i = 0; i < coordinates.Length / 3 && 4 * i + 3 < colors.Length; i++)
            {
                if (colors[4 * i + 3] == 0)
                    continue;
                OpenTK.Graphics.OpenGL.GL.Color3(colors[4 * i] / 255f, colors[4 * i + 1] / 255f, colors[4 * i + 2] / 255f);
                OpenTK.Graphics.OpenGL.GL.Vertex3(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
            }
            OpenTK.Graphics.OpenGL.GL.End();
        }

        private void DrawLine()
        {
            // The line runs through the centroid along the direction, scaled by the start-to-end
            // distance and converted to centimetres. Example: centroid (1,0,2), unit direction
            // (0,1,0) and 3 m between the ends give endpoints (100,-150,200) and (100,150,200) cm.
            if (_cableDirection == null || _cableCentroid == null) return;

            CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.EnableBit, CaltaTec.eGl.AttributeMask.CurrentBit);

            CaltaTec.eGl.glColor(_cableLineColor.R, _cableLineColor.G, _cableLineColor.B);
            CaltaTec.eGl.LineWidth(5);
            CaltaTec.eGl.BeginLines();
            CaltaTec.eGl.glVertex(_cableCentroid * 100 - _cableDirection * 0.5 * _cableStart.Distance(_cableEnd) * 100);
            CaltaTec.eGl.glVertex(_cableCentroid * 100 + _cableDirection * 0.5 * _cableStart.Distance(_cableEnd) * 100);
            CaltaTec.eGl.End();

            CaltaTec.eGl.PopAttributes();
        }

        public override void DrawTransparentGL(CaltaTec.GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);

            CaltaTec.eGl.PushMatrix();
            CaltaTec.eGl.glTranslate(GetCenterPositionENZ_cm() - Glp.Camera.TargetENZ_cm);
            CaltaTec.eGl.Rotate(Roll_deg.val, 0, 1, 0);
            CaltaTec.eGl.Rotate(Pitch_deg.val, 1, 0, 0);
            CaltaTec.eGl.Rotate(Yaw_deg.val, 0, 0, 1);
            CaltaTec.eGl.PopMatrix();
        }

        public override void Serialize(ESerializer ser)
        {
            // The RoI bounds are stored under the gateXMin_m to gateZMax_m keys and the detection
            // flag under detectionenabled. Stored settings are read back by these key strings, not
            // by the field names.
            base.Serialize(ser);

            ser.SerializeInt(ref _nClusters, "nClusters", 5);
            ser.SerializeBool(ref _guardsEnabled, "guardsEnabled");
            ser.SerializeDouble(ref _guardMinCableLength_m, "guardMinCableLength_m", 0.5);
            ser.SerializeDouble(ref _guardMaxMovement_m, "guardMaxMovement_m", 0.5);
            ser.SerializeDouble(ref _guardCosineSimilarity, "guardCosineSimilarity", 0.8);

            ser.SerializeBool(ref _showPoints, "showPoints", true);
            ser.SerializeColor(ref _backgroundColor, "backgroundColor", Color.Red);

            ser.SerializeBool(ref _showCablePoints, "showCablePoints", true);
            ser.SerializeColor(ref _cableColor, "cableColor", AlvetroGraphColors.LightGreen);

            ser.SerializeBool(ref _drawLine, "drawLine", true);
            ser.SerializeColor(ref _cableLineColor, "cableLineColor", Color.White);
            ser.SerializeBool(ref _showClusterColors, "showClusterColors");
            
            ser.SerializeBool(ref _showFilter, "showFilter", true);

            ser.SerializeDouble(ref roiFilterXmin_m, "gateXMin_m", -10);
            ser.SerializeDouble(ref roiFilterXmax_m, "gateXMax_m", 10);
            ser.SerializeDouble(ref roiFilterYmin_m, "gateYMin_m", -10);
            ser.SerializeDouble(ref roiFilterYmax_m, "gateYMax_m", 10);
            ser.SerializeDouble(ref roiFilterZmin_m, "gateZMin_m", -5);
            ser.SerializeDouble(ref roiFilterZmax_m, "gateZMax_m", 5);

            ser.LinkedPosition(Position_m, "Position_m", new EVector3D(0, 0, 0));
            ser.LinkedDouble(Roll_deg, "Roll_deg");
            ser.LinkedDouble(Pitch_deg, "Pitch_deg");
            ser.LinkedDouble(Yaw_deg, "Yaw_deg");

            ser.LinkedDouble(LocalRoll_deg, "LocalRoll_deg");
            ser.LinkedDouble(LocalPitch_deg, "LocalPitch_deg");
            ser.LinkedDouble(LocalYaw_deg, "LocalYaw_deg");

            ser.SerializeBool(ref _detectionEnabled, "detectionenabled");
        }

        public override void SerializeList(String sListName, List<ESerializable> v, bool bSaving)
        {
            // Children are neither written nor read for this node; every other list goes to the
            // base.
            if (sListName == "CHILDREN")
            {
                return;
            }

            base.SerializeList(sListName, v, bSaving);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Which entries appear depends on the current detection, guard and point flags, as
            // they stand when the grid is built.
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Cable detection");
            dynamicEntry enable = (dynamicEntry)dgc.addBool("Enable", "_detectionEnabled", "Specifies whether detection is enabled.");
            enable.onChanged += () => 
            {
                // Switching detection off removes the live data view; PublishLiveData creates it
                // again on its next publication.
                if (!_detectionEnabled)
                {
                    GetDataModel().GetViews().RemoveChild(_dataView);
                    _dataView = null;
                }
                return; 
            };
           
            if (_detectionEnabled)
            {
                dynamicEntry follow = dgc.addList("- Cable cluster", "_followThisClusterStr", GetClusterStrings(), "Select which cluster to follow.");
                follow.onChanged += () =>
                {
                    // Choosing an entry sets the followed index at once; "Automatic" sets -1.
                    _followThisCluster = _clustersDictionary[_followThisClusterStr];
                };

                dynamicEntry clusters = (dynamicEntry)dgc.addInt("- Number of clusters", "_nClusters", "clusters", 1, "Algorithm parameter which determines how many clusters should be fitted to the data. The more clusters, the slower computation. Less clusters results in less finegrained clusters and might add noise to the cable direction calculations.");
                clusters.onChanged += () =>
                {
                    // The count is clamped to 2 through 15 so the palette, sized _maxClusters,
                    // covers every cluster index. The detector, the dictionary and the followed
                    // cluster are then reset, because labels from the old count no longer apply.
                    if (_nClusters < 2)
                        _nClusters = 2;

                    if (_nClusters > _maxClusters)
                        _nClusters = _maxClusters;

                    lock (_gmmDetector)
                    {
                        _lidarReturnsFiltered.Clear();
                        _lidarReturnsRest.Clear();

                        _gmmDetector = new LidarGMMDetection(_nClusters);

                        CreateClusterDictionary();

                        _followThisClusterStr = "Automatic";
                        _followThisCluster = _clustersDictionary[_followThisClusterStr];
                    }
                };

                dgc.addBool("- Cluster colours", "_showClusterColors", "Display all cluster colours in Map View.");
            }

            dgc.addCategory("Guards");
            dgc.addBool("Enable guards", "_guardsEnabled", "Enables guards.");

            if (_guardsEnabled)
            {
                dgc.addSliderWithXYUnit("- Min. cable length", "_guardMinCableLength_m", 0, 100, "Min. cable length of detected cable between each processed scan.");
                dgc.addSliderWithXYUnit("- Max. movement", "_guardMaxMovement_m", 0, 100, "Max. movement of cable centroid between each processed scan.");
                dgc.addSlider("- Cosine similiarity", "_guardCosineSimilarity", "", 1, -1, 1, "Define cosine similarity between detected cable scans. Used to rejected oscillating detections by determining their orientation. 1 means identical cable orientation should be estimated, -1 means completely different orientations");
            }

            dgc.addCategory("Map View");
            dgc.addBool("Points", "_showPoints", "Display lidar points.");

            if (_showPoints)
            {
                dgc.addColor("- Points colour", "_backgroundColor", "Defines background colour. If show cluster colour is enabled, this value is ignored.");

                if (_detectionEnabled)
                {
                    dgc.addBool("- Cable points", "_showCablePoints", "Display cable points.");

                    dgc.addColor("- Cable points colour", "_cableColor", "Defines cable points colour.");

                    dgc.addBool("- Cable", "_drawLine", "Display detected cable line estimation.");
                    dgc.addColor("- Cable colour", "_cableLineColor", "Defines estimated cable line colour");
                }
            }

            dgc.addBool("Filter", "_showFilter", "Display only filtered points.");

            dgc.addCategory("RoI (Region of Interest) filter");
            // Each minimum slider tops out 0.1 m below the current maximum, and each maximum
            // starts 0.1 m above the current minimum, all within ±50 m. Example: with max X at 10,
            // the min X slider spans -50 to 9.9.
            dgc.addSliderWithXYUnit("RoI min X", "roiFilterXmin_m", -limitDistance_m, roiFilterXmax_m - minimalRoI_m, "Only process points with relative x-coordinate within span defined by 'RoI center X' and 'RoI width X'.");
            dgc.addSliderWithXYUnit("RoI max X", "roiFilterXmax_m", roiFilterXmin_m + minimalRoI_m, limitDistance_m, "Only process points with relative x-coordinate within span defined by 'RoI center X' and 'RoI width X'.");

            dgc.addSliderWithXYUnit("RoI min Y", "roiFilterYmin_m", -limitDistance_m, roiFilterYmax_m - minimalRoI_m, "Only process points with relative y-coordinate within span defined by 'RoI center Y' and 'RoI width Y'.");
            dgc.addSliderWithXYUnit("RoI max Y", "roiFilterYmax_m", roiFilterYmin_m + minimalRoI_m, limitDistance_m, "Only process points with relative y-coordinate within span defined by 'RoI center Y' and 'RoI width Y'.");

            dgc.addSliderWithXYUnit("RoI min Z", "roiFilterZmin_m", -limitDistance_m, roiFilterZmax_m - minimalRoI_m, "Only process points with relative z-coordinate within span defined by 'RoI center Z' and 'RoI width Z'.");
            dgc.addSliderWithXYUnit("RoI max Z", "roiFilterZmax_m", roiFilterZmin_m + minimalRoI_m, limitDistance_m, "Only process points with relative z-coordinate within span defined by 'RoI center Z' and 'RoI width Z'.");

            dgc.addCategory("Mount overrides");
            dgc.addBool("Use heading override", "_headingUseOverride");
            // OnData reads the overrides when the next packet arrives.
            dgc.addFloat("Heading", "_headingOverride", "deg");

            dgc.addBool("Use pitch override", "_pitchUseOverride");
            dgc.addFloat("Pitch", "_pitchOverride", "deg");

            dgc.addBool("Use roll override", "_rollUseOverride");
            dgc.addFloat("Roll", "_rollOverride", "deg");
        }

        public override EVector3D GetCenterPositionENZ_cm()
        {
            // A missing position counts as the origin, and metres are converted to centimetres.
            return (Position_m.val == null ? new EVector3D(0, 0, 0) : Position_m.val) * 100;
        }

        public override EBoundingBox GetBoundingBox()
        {
            return GetCartesianGateFilterBox();
        }

        public override bool OnTimer(int ticks)
        {
            // The node counts as changed when the base reports a change or DirtyCheck flags a
            // change in yaw, pitch, roll or position.
            return base.OnTimer(ticks) || 
                    DirtyCheck.begin(this, "Something")
                              .add(Yaw_deg.val)
                              .add(Pitch_deg.val)
                              .add(Roll_deg.val)
                              .add(Position_m.val)
                              .isDirty();
        }

        public override string GetTypeName()
        {
            return "LidarCableMonitor";
        }

        public override void OnDelete(Object sender, EventArgs e)
        {
            // Cancels any run not yet started and removes the live data view before the base
            // deletion; Dispose does the same before its base call.
            _cts.Cancel();

            // Detach data view monitoring live data
            if (_dataView != null)
            {
                GetDataModel().GetViews().RemoveChild(_dataView);
            }
            base.OnDelete(sender, e);
        }

        public override void Dispose()
        {
            _cts.Cancel();

            // Detach data view monitoring live data
            if (_dataView != null)
            {
                GetDataModel().GetViews().RemoveChild(_dataView);
            }

            base.Dispose();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.status_bulps.Add(_detectionEnabled, "Detection enabled", "Detection disabled");
        }

        private void OnToPointCloud()
        {
            // Stores the chosen .xyz path in _oneRoundToPcPath.
            string filterstring = @"(*.xyz)|*.xyz";
            _oneRoundToPcPath = EFile.saveFileDialog(filterstring, null, null, null);
        }

        private void SaveOneRoundToPointCloud(string path, float[] pts)
        {
            // Takes centimetre triples as PrepareDrawLidarPoints builds them and writes one line
            // per point in metres, with six decimals and the invariant culture. Example: 123.4 cm
            // becomes 1.234000. The array length must be a multiple of three, or the last partial
            // triple reads past the end.
            using (StreamWriter outputFile = new StreamWriter(path))
            {
                // Every set of 3 represents xyz coordinates
                for (int i = 0; i < pts.Length; i += 3)
                {
                    double x = (double) pts[i] * 0.01;
                    double y = (double) pts[i + 1] * 0.01;
                    double z = (double) pts[i + 2] * 0.01;

                    // Required by .xyz format 
                    string point = x.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture)
                                    + " "
                                    + y.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture)
                                    + " "
                                    + z.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);

                    outputFile.WriteLine(point);
                }
            }
        }
    }

}
