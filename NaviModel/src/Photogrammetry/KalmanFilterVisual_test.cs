/*
 * Runs a closed-loop simulation of a Kalman-filter pose tracker. It feeds measurements synthesised
 * from a recorded track into the filter and shows the truth, the estimate and the uncertainty in
 * the 3D view. SystemToTrack and SystemToTrackSE23 each wrap a filter together with a table of
 * named sensors: four camera-observed LED points and one USBL point. The filter is seeded from a
 * USBL measurement, then driven by PredictMotion followed by Update. KalmanFilterVisual_test owns
 * a SystemToTrackSE23 and advances a simulated clock on every timer tick. On each tick it measures
 * the true pose through AUVGeometry, logs the measurements and residuals to the live-data handler,
 * filters, and redraws 100 random poses drawn from the filter covariance.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.KalmanSE23;
using SelroNor;
using Alvetro.Utils.LiveData;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static NaviModel.DataModel;
using static NaviModel.ENMSelectable;
using NaviModel.Photogrammetry;
using KalmanFilter = Alvetro.Common.MGeometry.KalmanFilter;
using KalmanSE23 = Alvetro.Common.MGeometry.KalmanSE23;
using Alvetro.Common.MGeometry.KalmanFilter;

namespace NaviModel.Photogrammetry
{
    // constant speed, linear

    internal class SystemToTrack
    {
        /// <summary>
        /// Linear constant-speed filter; every Update and MeasurementError call reads or changes
        /// its shared state.
        /// </summary>
        public KalmanFilter.KalmanFilterLinearSpeed positionFilter;
        
        /// <summary>
        /// The four LED points sit at the corners of a 0.2 by 0.2 square in the z = 0 plane of the
        /// AUV frame.
        /// </summary>
        EMatrix led1_auv = new EMatrix(3, 1) { 0.1, 0.1, 0 };
        EMatrix led2_auv = new EMatrix(3, 1) { 0.1, -0.1, 0 };
        EMatrix led3_auv = new EMatrix(3, 1) { -0.1, 0.1, 0 };
        EMatrix led4_auv = new EMatrix(3, 1) { -0.1, -0.1, 0 };

        /// <summary>
        /// The USBL point lies 1 unit along negative z from the AUV origin.
        /// </summary>
        EMatrix usbl_auv = new EMatrix(3, 1) { 0, 0, -1 };


        /// <summary>
        /// Maps names to sensor models; names passed to Update or MeasurementError must be keys
        /// here, or the lookup throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, KalmanFilter.Sensor> sensors = new Dictionary<string, KalmanFilter.Sensor>();

        public SystemToTrack(EMatrix H_camera_world, EMatrix usb_measurement)
        {
            positionFilter = new KalmanFilter.KalmanFilterLinearSpeed();

            // Zero noise on the camera-world pose and its rate keeps those two blocks fixed during
            // prediction, while the AUV pose and rate blocks get 10 on each diagonal entry.
            var Qcov_h_world = EMatrix.Eye(3) * 0.0;
            var Qcov_h_world_dot = EMatrix.Eye(3) * 0.0;
            var Qcov_auv = EMatrix.Eye(3) * 10.0;
            var Qcov_auv_dot = EMatrix.Eye(3) * 10.0;

            // The four 3x3 blocks give a 12x12 process noise, in the order camera-world pose, its
            // rate, AUV pose, AUV rate.
            positionFilter.SetProcessNoise(EMatrix.BlkDiag(new List<EMatrix>() { Qcov_h_world, Qcov_h_world_dot, Qcov_auv, Qcov_auv_dot }));

            // Each measurement model is wrapped in PositionDynamicAddapter before being passed to
            // the linear-speed filter.
            sensors["led1"] = new KalmanFilter.PositionDynamicAddapter(new KalmanFilter.CameraPoint(H_camera_world, led1_auv));
            sensors["led2"] = new KalmanFilter.PositionDynamicAddapter(new KalmanFilter.CameraPoint(H_camera_world, led2_auv));
            sensors["led3"] = new KalmanFilter.PositionDynamicAddapter(new KalmanFilter.CameraPoint(H_camera_world, led3_auv));
            sensors["led4"] = new KalmanFilter.PositionDynamicAddapter(new KalmanFilter.CameraPoint(H_camera_world, led4_auv));
            sensors["usbl"] = new KalmanFilter.PositionDynamicAddapter(new KalmanFilter.USBLPoint(usbl_auv));


            // The initial state comes from the USBL reading alone, so this constructor needs a
            // valid usb_measurement before any update can run.
            positionFilter.Init(usb_measurement, sensors["usbl"]);
        }

        public void PredictMotion(double dt) 
        {
            positionFilter.PredictMotion(dt);
        }

        public void Update(EMatrix measurement, string sensorName)
        {
            positionFilter.Update(measurement, sensors[sensorName]);
        }
        /// <summary>
        /// The i-th measurement must belong to the i-th name, because StackY concatenates the
        /// measurements vertically in list order and the composite sensor stacks its models in that
        /// same order.
        /// </summary>
        public void Update(List<EMatrix>measurement, List<string>sensorNames)
        {
            var sensors_this = new List<KalmanFilter.Sensor>();
            foreach(var name in sensorNames)
            {
                sensors_this.Add(sensors[name]);
            }
            var c_sensor = new KalmanFilter.CompositeSensor(sensors_this);
            positionFilter.Update(EMatrix.StackY(measurement), c_sensor);

        }

        /// <summary>
        /// For a Dictionary, Values and Keys enumerate in the same order, so each measurement stays
        /// paired with its sensor name.
        /// </summary>
        public void Update(Dictionary<string, EMatrix> measurements)
        {
            Update(measurements.Values.ToList(), measurements.Keys.ToList()); 
        }

        public EMatrix H_auv_world()
        {
            // The filter holds the cage-to-AUV transform, and the AUV-to-world pose is its SE3
            // inverse.
            return SE3.invH(positionFilter.H_cage_auv());
        }

        public EMatrix MeasurementError(EMatrix measurement, string name)
        {
            // The residual is evaluated against the filter's current state, so its value depends
            // on whether it is called before or after the last Update.
            return sensors[name].MeasurementError(measurement, positionFilter.x_state);
        }

    }

    // constant speed, quadratic

    class SystemToTrackSE23
    {
        private KalmanSE23.Camera camera;
        /// <summary>
        /// SE23 filter; its pose H_world_auv and covariance are read directly by
        /// KalmanFilterVisual_test.
        /// </summary>
        public Filter positionFilter;

        EMatrix led1_auv = new EMatrix(3, 1) { 0.1, 0.1, 0 };
        EMatrix led2_auv = new EMatrix(3, 1) { 0.1, -0.1, 0 };
        EMatrix led3_auv = new EMatrix(3, 1) { -0.1, 0.1, 0 };
        EMatrix led4_auv = new EMatrix(3, 1) { -0.1, -0.1, 0 };

        EMatrix usbl_auv = new EMatrix(3, 1) { 0, 0, -1 };


        /// <summary>
        /// Public so the test can call CalculateJacobian on a sensor; the same name-key rule
        /// applies as in SystemToTrack.
        /// </summary>
        public Dictionary<string, KalmanSE23.Sensor> sensors = new Dictionary<string, KalmanSE23.Sensor>();

        public SystemToTrackSE23(EMatrix H_camera_world, EMatrix usb_measurement, KalmanSE23.Camera camera)
        {
        
            positionFilter = new Filter();

            // A 6x6 identity process noise, with no separate blocks for a fixed camera pose.
            var Qcov_auv = EMatrix.Eye(6) * 1.0;
        

            positionFilter.SetProcessNoise(Qcov_auv);
            this.camera = camera;
            sensors["led1"] = new KalmanSE23.CameraPoint(H_camera_world, led1_auv, camera);
            sensors["led2"] = new KalmanSE23.CameraPoint(H_camera_world, led2_auv, camera);
            sensors["led3"] = new KalmanSE23.CameraPoint(H_camera_world, led3_auv, camera);
            sensors["led4"] = new KalmanSE23.CameraPoint(H_camera_world, led4_auv, camera);
            // Sensors are passed to the SE23 filter directly, without the adapter wrapper used by
            // the linear filter.
            sensors["usbl"] = new KalmanSE23.USBLPoint(usbl_auv);


            positionFilter.Init(usb_measurement, sensors["usbl"]);
        }

        public void PredictMotion(double dt)
        {
            positionFilter.PredictMotion(dt);
        }

        public void Update(EMatrix measurement, string sensorName) // for testing
        {
            // Processes one sensor with UpdateSingle instead of building a composite sensor.
            positionFilter.UpdateSingle(measurement, sensors[sensorName]);
        }
        public void Update(List<EMatrix> measurement, List<string> sensorNames)
        {
            var sensors_this = new List<KalmanSE23.Sensor>();
            foreach (var name in sensorNames)
            {
                sensors_this.Add(sensors[name]);
            }
            var c_sensor = new KalmanSE23.CompositeSensor(sensors_this);
            // Stacked measurements and the composite sensor must keep the same order, as in the
            // linear version.
            positionFilter.Update(EMatrix.StackY(measurement), c_sensor);

        }

        public void Update(Dictionary<string, EMatrix> measurements)
        {
            Update(measurements.Values.ToList(), measurements.Keys.ToList());
        }

        public EMatrix H_auv_world()
        {
            return SE3.invH(positionFilter.H_cage_auv());
        }

        public EMatrix MeasurementError(EMatrix measurement, string name)
        {
            // The residual is taken against the filter's current H_world_auv.
            return sensors[name].MeasurementError(measurement, positionFilter.H_world_auv);
        }

    }

    /// <summary>
    /// Plugs into the project tree and the live-data system; the timer drives the simulation and
    /// DrawGL renders the last computed state.
    /// </summary>
    internal class KalmanFilterVisual_test : ENMSelectable, ILiveDataProvider
    {
        private EMatrix H_camera_world; // fixed camera
        /// <summary>
        /// Simulated clock moving through the track; it wraps back to the start when it passes the
        /// end.
        /// </summary>
        private DateTime simTime;
        private ETrack track;
        private AUVGeometry geometry;
        private SystemToTrackSE23 systemToTrack;

        public override string GetLabel()
        {
            return "KalmanFilterTest";
        }

        public override bool IsAlive()
        {
            return true;
        }

        public override bool IsValidData()
        {
            return true;
        }

         public new static string s_GetTypeName()
        {
            return "KalmanFilterVisual_test";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Replaced on every DrawGL call with a single point at the true pose origin;
        /// GetBoundingBox returns whatever DrawGL built last.
        /// </summary>
        EBoundingBox bb = new EBoundingBox();


        public double focalLengthX = 3115.481;
        public double focalLengthY = 3115.481;
        public double fovHorizontal = 32.80;
        public double fovVertical = 23.80;
        /// <summary>
        /// Integer division gives exactly 256, and 384 / 2 gives 192, so the principal point is at
        /// (256, 192).
        /// </summary>
        public double ppx = 512 / 2;
        public double ppy = 384 / 2; // center of the image


        // for test sampling
        List<EMatrix> samples = new List<EMatrix>();
        /// <summary>
        /// One shared generator feeds all Gaussian sampling calls.
        /// </summary>
        Random rand = new Random();


        public KalmanFilterVisual_test(ETrack track, EMatrix H_camera_world)
        {
            this.track = track;
            this.H_camera_world = H_camera_world;
            // The simulation starts at the first timestamp of the track.
            simTime = track.getTrackStartTime();

            var camera = new KalmanSE23.Camera(focalLengthX, focalLengthY, ppx, ppy);
            geometry = new AUVGeometry(H_camera_world, camera);

            // Reads the track pose at the starting time to produce the USBL reading that seeds the
            // filter.
            var H_cage_auv_test = track.GetPositionForTime(simTime).H_pose_world();
            // Divides the value at block(3,1)[0,3] by 100 and writes it back through the same
            // accessor; DrawGL multiplies the estimate by 100 before drawing.
            H_cage_auv_test.block(3, 1)[0, 3] = H_cage_auv_test.block(3, 1)[0, 3] / 100.0;
            // Synthesised with the same AUVGeometry later used on every tick, so initialisation
            // and updates share one measurement model.
            var usb_measurement = geometry.Measure(H_cage_auv_test, "usbl"); // ros

            systemToTrack = new SystemToTrackSE23(H_camera_world, usb_measurement, camera); 
        }

        public override EBoundingBox GetBoundingBox()
        {
            return bb;
        }

        public static void s_ontestKalmanFilter(logWindowParams parameters)
        {
            ETrack track = GlobalSingleton.DataModel.getTrack();
            NaviModel.ProjectTree.WaypointManager pathManager = GlobalSingleton.DataModel.GetWaypointManager(false);

            // I have to put the camera somewhere, arbitrarily
            // Following the convention, H_pose_cage, a good assumption is that it's in front
            // of the cage 
            EMatrix H_a2b = SE3.exp(new EMatrix(6, 1) { 0, 0, 0, 0, 0, 10 });
            // The camera-world transform is the inverse of an SE3 exponential of a fixed 6-vector.
            EMatrix H_camera_world = SE3.invH(H_a2b);

            // The constructor needs the track to have positions at its start time.
            var kft = new KalmanFilterVisual_test(track, H_camera_world);

            EProject proj = GlobalSingleton.DataModel.getSelectable<EProject>();
            // Adding the object to the project is what exposes it to the timer and drawing calls.
            proj.AddChild(kft);
            proj.Refresh(kft);
        }

        public override bool OnTimer(int ticks)
        {
            bool ret = base.OnTimer(ticks);
            // Each tick advances the simulated clock by 0.01 s.
            simTime += TimeSpan.FromSeconds(0.01);
            if(simTime > track.getTrackEndTime())
            {
                simTime = track.getTrackStartTime();
            }

            // Ground-truth pose for this tick, scaled below in the same way as in the constructor.
            var H_cage_auv = track.GetPositionForTime(simTime).H_pose_world();

            H_cage_auv.block(3, 1)[0, 3] = H_cage_auv.block(3, 1)[0, 3] / 100.0;

            // simulates the measurements that AUV would get
            // cage frame AUV

            var led1_measurement = geometry.Measure(H_cage_auv, "led1");
            var led2_measurement = geometry.Measure(H_cage_auv, "led2");
            var led3_measurement = geometry.Measure(H_cage_auv, "led3");
            var led4_measurement = geometry.Measure(H_cage_auv, "led4");


            // The USBL reading is produced and logged every tick.
            var usb_measurement = geometry.Measure(H_cage_auv, "usbl"); // ros

            GlobalSingleton.LiveDataHandler.AddData(this, led1_measurement, "led1", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, led2_measurement, "led2", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, led3_measurement, "led3", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, led4_measurement, "led4", "KF_test");

            GlobalSingleton.LiveDataHandler.AddData(this, usb_measurement, "usbl", "KF_test");

            // add meas error to live data handler for now 
            GlobalSingleton.LiveDataHandler.AddData(this, systemToTrack.MeasurementError(led1_measurement, "led1"), "err_led1", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, systemToTrack.MeasurementError(led2_measurement, "led2"), "err_led2", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, systemToTrack.MeasurementError(led3_measurement, "led3"), "err_led3", "KF_test");
            GlobalSingleton.LiveDataHandler.AddData(this, systemToTrack.MeasurementError(led4_measurement, "led4"), "err_led4", "KF_test");
          
            systemToTrack.MeasurementError(led1_measurement, "led1").l2norm();
            GlobalSingleton.LiveDataHandler.AddData(this, systemToTrack.MeasurementError(usb_measurement, "usbl"), "err_usbl", "KF_test");

            // filtering
            var measurement_dict = new Dictionary<string, EMatrix>();
            // Only led1 to led3 enter the update; led4 and usbl are logged but not used in the
            // update.
            measurement_dict["led1"] = led1_measurement;
            measurement_dict["led2"] = led2_measurement;
            measurement_dict["led3"] = led3_measurement;


            // Prediction must come before Update so the measurements correct the propagated pose;
            // each call moves the filter forward by 0.1.
            systemToTrack.PredictMotion(0.1);
            var H_jac_test = systemToTrack.sensors["led1"].CalculateJacobian(systemToTrack.positionFilter.H_world_auv);
            var test_mult = H_jac_test * systemToTrack.positionFilter.cov_auv_auv_hauv() * (H_jac_test.t());

            systemToTrack.Update(measurement_dict);
            var l = new List<EMatrix>();

            var H_auv_world = systemToTrack.H_auv_world();
            // The lower Cholesky factor L satisfies L·Lᵀ = P, so L times a vector of standard
            // normals has covariance P.
            var LL = EMatrix.llt(systemToTrack.positionFilter.cov_auv_auv_hauv()); // choleski decomposition
            for (int i = 0; i < 100; i++)
            {
                // The 9x1 tangent perturbation goes through SE23.exp and SE23.invH, keeps only the
                // se3 part, and then left-multiplies the mean pose. The result is one random pose
                // around the estimate.
                var test_2 = (new SE23.TF(SE23.invH(SE23.exp(LL * NextGaussian(9, 1)))).se3) * H_auv_world;
                // Translation is scaled by 100 so the samples use the same scale as the drawn
                // estimate.
                test_2.block(3, 1)[0, 3] = test_2.block(3, 1)[0, 3] * 100.0;
                l.Add(test_2);
            }

            // Each tick replaces the previous 100 samples, which DrawGL reads.
            samples = l;
            var H_jac_test_2 = systemToTrack.sensors["led1"].CalculateJacobian(systemToTrack.positionFilter.H_world_auv);
            var test_mult_2 = H_jac_test_2 * systemToTrack.positionFilter.cov_auv_auv_hauv() * (H_jac_test_2.t());
            // Forces a redraw so DrawGL shows this tick's truth, estimate and samples.
            GlobalSingleton.updateAllViews();

            return ret;

        }

        /// <summary>
        /// Draws Y·X independent standard normals and relies on EMatrix.Add filling the matrix in
        /// sequence.
        /// </summary>
        public EMatrix NextGaussian(int Y, int X)
        {
            EMatrix gauss_m = new EMatrix(Y, X);
            for (int i = 0; i < X*Y; i++)
            {
                
                gauss_m.Add(NextGaussian(rand, 0, 1));
            }

            return gauss_m;
        }

        public double NextGaussian(Random rand, double mean, double stdDev)
        {
            
            // NextDouble returns a value in [0,1), so 1 minus it lies in (0,1], which keeps
            // Math.Log(u1) finite.
            double u1 = 1.0 - rand.NextDouble(); //uniform(0,1] random doubles
            double u2 = 1.0 - rand.NextDouble();
            // Box–Muller transform: for example, u1 = e^-2 gives sqrt(4) = 2, and u2 = 0.25 gives
            // sin(π/2) = 1, so the standard normal is 2.
            double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) *
                         Math.Sin(2.0 * Math.PI * u2); //random normal(0,1)
            return mean + stdDev * randStdNormal; //random normal(mean,stdDev^2)
        }

        public override void DrawGL(GLParameters Glp)
        {
            
            // The true pose is read unscaled here, unlike in OnTimer.
            EMatrix H_cage_auv = track.GetPositionForTime(simTime).H_pose_world();
            bb = new EBoundingBox();
            // Transforms the origin by the inverse pose and de-homogenises it, so the bounding box
            // holds exactly one point.
            bb.Add((EVector3D)((((EMatrix)SE3.invH(H_cage_auv) * EMatrix.Zeros(3, 1).homogeneous())).hnormalized()));

            var target = Glp.Camera.TargetENZ_cm;
            // PushMatrix and the translation by minus the view target are undone by the PopMatrix
            // at the end.
            eGl.PushMatrix();
            eGl.glTranslate((new EVector3D(0, 0, 0)) - target);
            eGl.glColor(100, 0, 0);
            // The ground-truth geometry is drawn first, with its own colour.
            geometry.DrawGL(Glp, H_cage_auv, false);

            eGl.glColor(0, 0, 100);

            var H_test = systemToTrack.H_auv_world();

            // The estimate's translation is multiplied by 100 to undo the 1/100 applied to the
            // simulated poses.
            H_test.block(3, 1)[0, 3] = H_test.block(3, 1)[0, 3] * 100.0;
            geometry.DrawGL(Glp, H_test, true);

            // draw samples
            var H_mean = systemToTrack.H_auv_world();
            H_mean.block(3, 1)[0, 3] = H_mean.block(3, 1)[0, 3] * 100.0;
            foreach (var sample in samples)
            {
                eGl.glColor(255, 000, 0);
                // Each sample is drawn in its own frame as a small axis triad and a sphere.
                Glp.drawInHFrame(sample, () =>
                {
                    Glp.DrawCoordinateSystem(true, 15);
                    Glp.DrawSphere(5, false);
                });
            }

            var H_auv = H_mean;
            eGl.glColor(0, 0, 0);
            geometry.DrawGL(Glp, H_auv, true);


            // The camera is drawn in its world frame as a square at z = -30 joined to the origin,
            // followed by a sphere, axes and a label.
            Glp.drawInHFrame(H_camera_world, () =>
            {
                var s = new EVector3D(-30, -30, -30);
                var s2 = new EVector3D(-30, 30, -30);
                var s3 = new EVector3D(30, 30, -30);
                var s4 = new EVector3D(30, -30, -30);
                eGl.BeginLineLoop();
                eGl.glVertex(s);
                eGl.glVertex(s2);
                eGl.glVertex(s3);
                eGl.glVertex(s4);
                eGl.End();
                eGl.BeginLines();

                eGl.glVertex(0, 0, 0);
                eGl.glVertex(s);
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(s2);
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(s3);
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(s4);

                eGl.End();

                Glp.DrawSphere(70, false);
                Glp.DrawCoordinateSystem(true, 50);
                Glp.DrawStringPost("Camera", 1, 2);

            });

            // Restores the matrix pushed at the start, so later drawing is not shifted by the
            // target translation.
            eGl.PopMatrix();

        }
    }
}
