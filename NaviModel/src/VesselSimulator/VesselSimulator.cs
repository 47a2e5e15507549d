/*
 * Simulates a survey vessel that reports positions and simulated sonar scans to a simulated
 * NaviScan connection, so the rest of the application can be exercised without hardware. The
 * vessel's position comes from the runline at the current KP, from the global target, or from the
 * existing vehicle, depending on the chosen position type. OnTimer advances the KP and sends one
 * package per step. Each package is a CommonInstrumentData header followed by the serialized
 * beams, wrapped in TcpInstrumentDataScanV3, written as BSON and queued on the receiver.
 * PrepareSimulation must run before StartSimulation or the quick survey, and StopSimulation resets
 * the KP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.NaviScan.Instruments;
using NaviModel.OnlineConnection;
using NaviModel.Runline;
using NaviModel.Vehicles;
using NaviScanCommunication;
using NaviScanCommunication.Instruments;
using static NaviScanCommunication.NaviScanPackages;
using NaviSuiteCommunication;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace NaviModel.VesselSimulator;

public class VesselSimulator : ENMSelectable
{
    /// <summary>
    /// The connection that receives the BSON packages. AddReceiver finds or creates it under the
    /// name "simulatedNaviScan".
    /// </summary>
    public NMOnlineConnection Receiver => receiverRef.Target;
    /// <summary>
    /// Resolved lazily: OnTimer and AddReceiver look up the NaviScanVehicle with ObjectNo 0, or
    /// create one.
    /// </summary>
    public NaviScanVehicle    Vehicle  => vehicleRef.Target;
    private NMReference<NaviScanVehicle>                     vehicleRef  = new NMReference<NaviScanVehicle>();
    private NMReference<DTMReaderSensor>                     sensorRef   = new NMReference<DTMReaderSensor>();
    private NMReference<NMOnlineConnection>                  receiverRef = new NMReference<NMOnlineConnection>();
    private NMReference<EDigitizedLine>                      boundaryRef = new NMReference<EDigitizedLine>();
    /// <summary>
    /// Stays null until the first PrepareSimulation call, which builds it once and caches it for
    /// later calls.
    /// </summary>
    private NaviSuiteCommunication.HK2_SupervisorCoverageAssistSettings? settings = null;
    /// <summary>
    /// Distance along the runline that Runline mode uses for the position. It grows by 0.0001 times
    /// speed for each package sent, and SendToStartOfLine sets it back to 0.
    /// </summary>
    private double                                           kp;
    private double                                           depth = 0;
    /// <summary>
    /// Set to 1 by StartSimulation and OnStartQuickSurvey and to 0 by StopSimulation. The property
    /// grid exposes it as a slider.
    /// </summary>
    public  double                                           speed;

    private bool asFastAsPossible;
    /// <summary>
    /// Number of packages OnTimer sends per tick when the simulator is not running. The sign is
    /// ignored.
    /// </summary>
    private int  step               = 1;
    /// <summary>
    /// When false, SendToNaviScan sends nothing, so the KP does not advance either.
    /// </summary>
    private bool sendToNaviScan = true;


    private NMRunline Runline => Vehicle?.Runline;

    public static string s_GetTypeName()
    {
        return "VesselSimulator";
    }

    public override string GetTypeName()
    {
        return s_GetTypeName();
    }

    public override bool IsValidData()
    {
        return true;
    }

    private void AddSensor()
    {
        var dTMReaderSensor = new DTMReaderSensor();
        AddChild(dTMReaderSensor);
        this.sensorRef.Target = dTMReaderSensor;
    }

    private void AddReceiver()
    {
        var   onlineManager = GlobalSingleton.DataModel.GetOnlineManager(true);
        
        // Reuses an existing connection by name, so repeated calls never create a second one.
        // AttachSimulatedConnection runs only on a connection created here.
        var receiver        = onlineManager.getSelectables<NMOnlineConnection>().FirstOrDefault(o => o.EModel.Name == "simulatedNaviScan");
        if (receiver == null)
        {
            receiver = new NMOnlineConnection
            {
                EModel =
                {
                    Name = "simulatedNaviScan"
                }
            };
            onlineManager?.AddChild(receiver);
            receiver.AttachSimulatedConnection();
        }

        this.receiverRef.Target = receiver;
        // Sends an empty scan at the origin with heading 0. Outside Vehicle mode this queues only
        // a position message, because no scan message is sent for zero beams.
        this.SendPackageToNaviScan(new DTMReaderSensor.SimulatedScan[0], new EVector3D(0,0,0), 0);
        
        var vehicleManager = GlobalSingleton.DataModel.GetManager<VehicleManager>(true);
        vehicleRef.Target = vehicleManager.getSelectables<NaviScanVehicle>().FirstOrDefault(o=>o.ObjectNo == 0) ?? NaviScanVehicle.OnNaviScanVehicle(this.receiverRef.Target, 0);
        
    }

    public override bool OnTimer(int ticks)
    {
        if (Vehicle == null)
        {
            var vehicleManager = GlobalSingleton.DataModel.GetManager<VehicleManager>(true);
            vehicleRef.Target = vehicleManager.getSelectables<NaviScanVehicle>().FirstOrDefault(o=>o.ObjectNo == 0) ?? NaviScanVehicle.OnNaviScanVehicle(this.receiverRef.Target, 0);
        }
        
        // The dirty check is keyed on the runline GUID, or an empty string when there is no
        // runline. When it reports a change, the simulator jumps back to KP 0 on the new line.
        if (Alvetro.Common.Utils.DirtyCheck.begin(this, "fhgh").add(this.Runline?.GUID.ToString() ?? "").isDirty())
            SendToStartOfLine();
        
        // In Target mode with a speed of at least 1, one package per tick is sent from the target
        // position.
        if (this._positionType==PositionType.Target && speed>=1)
        {
            running = true;
            this.SendToNaviScan();
        }

        if (!running)
        {
            if (Runline==null)
                return base.OnTimer(ticks);
            
            if (this._positionType != PositionType.Vehicle)
            {
                if (asFastAsPossible)
                    RunThroughWholeRunline();
                else
                {
                    running = true;

                    // Example: speed 1 and step 3 give three packages per tick, so in Runline mode
                    // the KP moves by 0.0003 per tick.
                    for (int i = 0; i < Math.Abs(step); i++)
                        this.SendToNaviScan();
                
                    running = false;
                }
            }
        }
        
        return base.OnTimer(ticks);
    }

    private void SendToStartOfLine()
    {
        // In Vehicle mode the position belongs to the vehicle itself, so there is no KP to reset.
        if (_positionType == PositionType.Vehicle)
            return;
        
        this.running = false;
        this.kp      = 0;
        
        if (Runline == null)
            return;

        // In Runline mode this first increments the KP by 0.0001 times speed, so the package lands
        // at 0.0001 when speed is 1, and at exactly 0 when speed is 0.
        SendToNaviScan();
    }
    
    public void InitSensors()
    {
        // The receiver is created before the sensor. Creating it also queues an initial empty
        // package and resolves the vehicle.
        if (receiverRef?.Target == null)
            AddReceiver();
        if (this.sensorRef?.Target == null)
            AddSensor();
    }

    private void RunThroughWholeRunline()
    {
        // The whole runline is run inside a progress form on the main form, in one call, rather
        // than spread over timer ticks.
        Alvetro.Utils.EUtil.ProgressFormShow("Simulating Navigation", "", p =>
        {
            if (Runline == null)
            {
                running = false;
                return;
            }
            // This loops until the KP reaches the end of the runline. Each pass advances the KP by
            // 0.0001 times speed, so it only runs while the speed is above 0. OnStartQuickSurvey
            // sets the speed to 1 before this runs.
            while (kp < Runline?.EndKP && speed > 0)
            {
                running = true;
                SendToNaviScan();
                // Example: KP 50 on a runline that ends at 200 reports progress 0.25.
                var progress = kp / Runline.EndKP;
                p.onProgress(progress, "KP Progress");
            }

            running = false;
        }, true, null, GlobalSingleton.MF);
    }

    private void SendToNaviScan()
    {
        if (sensorRef?.Target==null)
            return;
        
        if (this.sendToNaviScan)
        {
            // The scan is taken at the vehicle's centre position in centimetres and at its gyro
            // heading, not at the simulated KP position.
            var beams = sensorRef?.Target
                ?.GetScan(Vehicle.GetCenterPositionENZ_cm(), Vehicle.Gyro)
                ?.ToArray();
            
            PackageAndSendNaviscanMessage(beams);
        }
    }

    private void saveAsDigitizedLine(DTMReaderSensor.SimulatedScan[] beams)
    {
        var points = new List<EVector3D>();
        foreach (var beam in beams)
        {
            // Each beam's x, y and z are multiplied by 0.001 and offset by
            // GetCenterPositionENZ_cm(). The points are then written as an xyz file with the
            // parameter 0.01.
            var p = new EVector3D(beam.x, beam.y, beam.z) * 0.001 + GetCenterPositionENZ_cm();
            points.Add(p);
        }

        EDigitizedLine.saveAs(points, 0.01, @"c:\temp\scan2.xyz");
    }

    private void PackageAndSendNaviscanMessage(DTMReaderSensor.SimulatedScan[] beams)
    {
        // Vehicle mode needs a vehicle to read its position and gyro from.
        if (_positionType == PositionType.Vehicle && Vehicle == null)
            return;
        
        var crpPosition_m      = new EVector3D(0,0,0);
        var meridianConvergence = 0.0;
        var crpHeading          = 0.0;
        var crpGyro             = 0.0;
        switch (_positionType)
        {
            case PositionType.Runline:
                if (Runline == null)
                    return;


                // The KP is advanced here rather than in the callers. Every Runline-mode package
                // therefore moves the vessel, including the one sent by SendToStartOfLine.
                kp += 0.0001*speed;
            
                crpPosition_m      = Runline.kpToPosition(kp, out var hv);
                // The heading comes from the normalized direction vector that kpToPosition returns
                // along with the position.
                crpHeading          = hv.hat().heading();
                meridianConvergence = GlobalSingleton.DataModel.GetGeodesy().MeridianConvergenceEN_deg(crpPosition_m);
                // The heading is converted to a gyro value by adding the meridian convergence and
                // wrapping. Example: heading 359.5 plus convergence 1.0 gives 360.5, which % 360
                // turns into 0.5.
                crpGyro             = (crpHeading+meridianConvergence)%360;
                break;
            case PositionType.Target:
                // In Target mode the heading stays 0, so the gyro equals the meridian convergence
                // at the target.
                crpPosition_m       = (GlobalSingleton.getTargetENZ_m(new EVector3D(0,0,0)));
                meridianConvergence = GlobalSingleton.DataModel.GetGeodesy().MeridianConvergenceEN_deg(crpPosition_m);
                crpGyro             = (crpHeading+meridianConvergence)%360;
                break;
            case PositionType.Vehicle:
                // The vehicle reports centimetres, and 0.01 converts them to metres. Its gyro is
                // used as it is, with no convergence added.
                crpPosition_m       = Vehicle.GetCenterPositionENZ_cm() * 0.01;
                crpGyro             = Vehicle.Gyro;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        SendPackageToNaviScan(beams,crpPosition_m, crpGyro);
    }
    private void SendPackageToNaviScan(DTMReaderSensor.SimulatedScan[] beams, EVector3D position_m, double heading)
    {
        var now = DateTime.Now;
        // Time since 1970 is taken from the local DateTime.Now. tv_sec truncates the seconds, and
        // tv_usec is the millisecond part times 1000. Example: 12.345 seconds past a whole second
        // gives tv_usec 345000.
        var t                  = now.Subtract(new DateTime(1970, 1, 1));
        var timeInSeconds      = t.TotalSeconds;

        var common = new CommonInstrumentData()
        {
            abs_time = new TIMEVAL
            {
                tv_sec  = (int)timeInSeconds,
                tv_usec = t.Milliseconds * 1000
            },
            crp_depth = (float) position_m.z,
            crp_easting = position_m.x,
            crp_northing = position_m.y,
            crp_gyro = (float)heading,
            numpoints  = (uint) beams.Length,
            sensorType = 9,
            mnt_heading = 0,
            mnt_pitch = 0,
            mnt_roll = 0,
            mnt_x = 0,
            mnt_y =0,
            mnt_z = 0,
            sensorSeq = 0
        };
        
        // The header bytes come first and the beam records follow in scan order. With no beams,
        // the payload is the header alone.
        var bytes = common.Serialize();
        

        if (beams.Length > 0)
        {
            var beamsAsBytes = beams.SelectMany(o => o.Serialize()).ToArray();
            bytes = bytes.Concat(beamsAsBytes).ToArray();
        }
        

        var e = new TcpInstrumentDataScanV3(bytes);
        
        MemoryStream ms = new MemoryStream();
        using (BsonDataWriter writer = new BsonDataWriter(ms))
        {
            JsonSerializer serializer = new JsonSerializer();
            // The whole TcpInstrumentDataScanV3 object is written as BSON with Json.NET, and those
            // bytes are the message payload.
            serializer.Serialize(writer, e);
        }

        // The same payload goes out as a position message, except in Vehicle mode. It goes out
        // again as a scan message whenever beams are present. In Vehicle mode with no beams,
        // nothing is queued.
        if(_positionType != PositionType.Vehicle)
            receiverRef?.Target?.addMessage(ms.ToArray(), PayloadType.TYPE_INSTRUMENT_POSITION);
        
        if (beams.Length > 0)
            receiverRef?.Target?.addMessage(ms.ToArray(), PayloadType.TYPE_INSTRUMENT_SCAN);
    }

    public static void s_onVesselSimulator(ENMSelectable.logWindowParams p)
    {
        // The log window parameters are ignored, and a new simulator is always created.
        OnVesselSimulation();
    }

    public override void Serialize(ESerializer ser)
    {
        base.Serialize(ser);
        // Only these three references are written here. The vehicle, KP, speed and cached settings
        // are not, and the vehicle is looked up again at run time.
        ser.SerializeReference<NMOnlineConnection>(receiverRef, "Receiver");
        ser.SerializeReference<DTMReaderSensor>(sensorRef, "Sensor");
        ser.SerializeReference<EDigitizedLine>(boundaryRef, "Boundary");
    }

    protected override void getPropertyFlags(PropertyFlags pf)
    {
        pf.hasVisible  = true;
        pf.hasName     = false;
        pf.saveChildren = true;
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
        // The order of these items must match the order of the decrements in OnContextMenuCommand.
        // The start and fast-run items are shown only when the receiver has a
        // PointCloudInstrument.
        items.Add("Send To Start Of Line");
        items.Add("Prepare Simulation");
        if (receiverRef?.Target?.getSelectable<PointCloudInstrument>()!=null)
        {
            items.Add("Start Simulation");
            items.Add("Run as fast as possible");
        }

        items.Add("Stop Simulation");
        items.Add(new ToolStripSeparator());
        base.GetContextMenuItems(items);
    }        
    
    public override int OnContextMenuCommand(int nIndex)
    {
        // Each own item takes one index and the remainder is passed to the base. Example: with no
        // PointCloudInstrument, index 2 reaches zero at the Stop check.
        if (nIndex-- == 0)
            SendToStartOfLine();
        if (nIndex-- == 0)
            PrepareSimulation();
        // This repeats the same instrument check as GetContextMenuItems, so the indexes line up
        // with the items that were shown.
        var echosounder = receiverRef?.Target?.getSelectable<PointCloudInstrument>();
        if (echosounder != null)
        {
            if (nIndex-- == 0)
                StartSimulation(echosounder);
            
            if (nIndex-- == 0)
                OnStartQuickSurvey();
        }
        
        if (nIndex-- == 0)
            StopSimulation();

        nIndex = base.OnContextMenuCommand(nIndex);

        return nIndex;
    }

    public void StartSimulation(PointCloudInstrument echosounder)
    {
        speed = 1;
        // The data model is set to follow this simulator while the simulation runs.
        GetDataModel().setFollowObject(this);
    }
                
    public void StopSimulation()
    {
        var echosounder = receiverRef?.Target?.getSelectable<PointCloudInstrument>();
        // Clearing the vehicle's runline makes Runline null. The SendToStartOfLine call at the end
        // therefore only resets running and the KP to 0 and sends nothing.
        this.Vehicle?.OnNewRunline(null, SurveyingState.Navigating, false);
        echosounder?.StopBuildingDTM();
        speed = 0;
        asFastAsPossible = false;
        CoverageAssist.StopCoverageAssist();
        SendToStartOfLine();
    }

    /// <summary>
    /// Selects where each package's position comes from: the KP on the runline, the global target,
    /// or the vehicle's own pose.
    /// </summary>
    enum PositionType
    {
        Runline,
        Target,
        Vehicle
    };

    private PositionType _positionType;
    /// <summary>
    /// Set while the simulator is stepping or running through a runline. While it is true, OnTimer
    /// skips its per-tick stepping.
    /// </summary>
    private bool running;
    
    public void PrepareSimulation()
    {
        // If no boundary is set, the user is asked to pick one. Without a boundary, preparation
        // stops after logging an error.
        if (this.boundaryRef.Target == null)
            this.boundaryRef.Target = GlobalSingleton.DataModel.GetDigitizedLineManager(false)?.getSelectableFromUser<EDigitizedLine>("Select Boundary", GlobalSingleton.MF);
        if (boundaryRef?.Target == null)
        {
            GlobalSingleton.LogError("Set a boundary on the simulator");
            return;
        }

        CoverageAssist.StartCoverageAssist(boundaryRef.Target);
        var assist = GlobalSingleton.DataModel.getSelectable<CoverageAssist>();
        if (sensorRef?.Target == null)
            AddSensor();
        if (settings == null)
        {
            // Built only once. The boundary GUID and smoothing values come from the assist's
            // current settings, the opening angle from the sensor and the Z offset from depth.
            // Because the result is cached, a later change of depth does not reach these settings.
            settings = CoverageAssist.SupervisorSupervisedMode.GetSettings(assist);

            var s = settings;
            s = new HK2_SupervisorCoverageAssistSettings
            {
                UpdateInterval    = 1,
                ExtendRunline_m   = 3,
                TurnRadius_m      = 5,
                K4_Overlap        = 1,
                SamplingDetail    = 1,
                K3_OpeningAngle   = (int)sensorRef.Target.openingAngle,
                BoundaryLineGuid  = settings.Value.BoundaryLineGuid,
                K1_smooth         = settings.Value.K1_smooth,
                K2_Smooth         = settings.Value.K2_Smooth,
                ZOffset_m         = depth,
            };
            var result_setting = CoverageAssist.SupervisorSupervisedMode.onSupervisorChangeCoverageAssistSettings(s.Value);
            settings = result_setting;
        }
        
        // The cached settings are applied to the coverage assist on every call, not only the
        // first.
        CoverageAssist.ApplySettings(assist, settings.Value);
        if (sensorRef?.Target?.Dtm == null)
        {
            if (sensorRef?.Target == null)
                AddSensor();
            this.sensorRef?.Target?.SetDtm();
            var s = sensorRef?.Target?.Dtm;
        }

        // The sensor DTM is made visible here and hidden again after the online DTM is started
        // further down.
        if (sensorRef?.Target?.Dtm != null)
            sensorRef.Target.Dtm.m_bVisible = true;
        
        if (receiverRef?.Target == null)
        {
            AddReceiver();
            if (receiverRef?.Target == null)
            {
                Alvetro.Utils.Log.message("No Receiver found");
                return;
            }
        }

        // If the vehicle has no runline, the user is asked to select one. Without one, preparation
        // stops before the KP reset and DTM setup.
        if (Runline == null)
        {
            Vehicle?.onUserSelectRunlineClick();
            if (Runline == null)
            {
                Alvetro.Utils.Log.message("No Runline found");
                return;
            }
        }

        
        // This resets the KP to 0 and sends the first package before the echo sounder starts
        // building its online DTM.
        SendToStartOfLine();
        var echosounder = receiverRef?.Target?.getSelectable<PointCloudInstrument>();
        if (echosounder == null)
            Alvetro.Utils.Log.message("Step 1: Build online dtm from Echo Sounder\nStep 2: Set Speed");
        echosounder?.BuildOnlineDTM("AutoSimulation " + DateTime.Now.ToStringFF(), 100);

        if (sensorRef?.Target?.Dtm != null)
            sensorRef.Target.Dtm.m_bVisible = false;
        
        Vehicle.SurveyingMode = SurveyingMode.Sequential;
    }

    private void OnStartQuickSurvey()
    {
        var echosounder = receiverRef?.Target?.getSelectable<PointCloudInstrument>();
        // The online DTM is started with 50 here, where PrepareSimulation uses 100. Setting
        // asFastAsPossible makes the next OnTimer run the whole runline, provided the simulator is
        // not running and is not in Vehicle mode.
        echosounder?.BuildOnlineDTM("AutoSimulation " + DateTime.Now.ToStringFF(),50);
        speed = 1;
        asFastAsPossible = true;
    }

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
        dgc.addCategory("Vessel Simulator Properties");
        // The string names below match the fields they edit, so renaming a field must be mirrored
        // here.
        dgc.addReference("Vehicle Object", vehicleRef, "", () => GlobalSingleton.DataModel.getSelectables<NaviScanVehicle>());
        dgc.addReference("NaviScan Object", receiverRef, "", () => GlobalSingleton.DataModel.GetOnlineManager(true).getSelectables<NMOnlineConnection>());
        dgc.addReference("Boundary", boundaryRef, "", () => GlobalSingleton.DataModel.getSelectables<EDigitizedLine>());
        dgc.addSlider("Speed", "speed", "", 1, -1, 1, "Steps to do per timer interval", false);
        dgc.addInt("Step", "step", "", 1, "How far to step, in multiples of 10cm");
        dgc.addDoubleWithZUnit("Depth", "depth", 1, "");
        dgc.addBool("Send Scans To NaviScan", "sendToNaviScan", "");
        dgc.addBool("Run as fast as possible", "asFastAsPossible", "");
        dgc.addEnum("Use Position", "_positionType","");
        base.GetDynamicGrid(dgc);
    }

    public static void OnStartSimulation()
    {
        // A NaviPac connection blocks the simulation. The user is warned and nothing else happens.
        if (GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>() != null)
        {
            Alvetro.Utils.EMessageBox.ShowWarning("Simulation does not work with navipac, please remove navipac connection and try again", "Simulator");
            return;
        }
        // An existing simulator is reused, or one is created. The simulation starts only when the
        // receiver has a PointCloudInstrument.
        var vesselSimulator = GlobalSingleton.DataModel.getSelectable<VesselSimulator>() ?? OnVesselSimulation();
        var echosounder     = vesselSimulator?.receiverRef?.Target?.getSelectable<PointCloudInstrument>();
        if (echosounder!=null)
            vesselSimulator?.StartSimulation(echosounder);
    }
    
    public static void OnStopSimulation()
    {

        // Stopping also creates a simulator if none exists yet, then resets it.
        var vesselSimulator = GlobalSingleton.DataModel.getSelectable<VesselSimulator>() ?? OnVesselSimulation();
        vesselSimulator.StopSimulation();

    }
    
    public static void OnPrepareSimulation()
    {
        if (GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>() != null)
        {
            Alvetro.Utils.EMessageBox.ShowWarning("Simulation does not work with navipac, please remove navipac connection and try again", "Simulator");
            return;
        }
        var vesselSimulator = GlobalSingleton.DataModel.getSelectable<VesselSimulator>() ?? OnVesselSimulation();
        vesselSimulator.PrepareSimulation();

    }

    public static VesselSimulator OnVesselSimulation()
    {
        
        var simulators = GlobalSingleton.DataModel.getSelectables<VesselSimulator>();
        // Always creates a new simulator under the project manager and sets up its receiver and
        // sensor straight away.
        var s = new VesselSimulator();
        GlobalSingleton.DataModel.GetManager<EProject>(true).AddChild(s);
        s.InitSensors();
        return s;
    }

    public override bool canBeDeleted()
    {
        return true;
    }
}
