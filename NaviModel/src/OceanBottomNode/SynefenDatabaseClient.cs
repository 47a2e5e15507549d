/*
 * Shows the ocean bottom nodes held in a message broker's data model as coloured points in a GL
 * view, and lets the user pick, reserve, free, deploy and recover nodes for a vehicle. Connect and
 * one of the Initialize overloads fill the data model. UpdateAllViews then recomputes the bounding
 * box and rebuilds the offset point and colour arrays that DrawGL renders. GetMouseTouchPoint
 * stores a picked node centre that SetNextNodeIdFromMap turns into the next node id. After
 * loading, OnTimer drives a background worker that retries connecting with stored credentials, and
 * InitializeLock keeps that worker and a manual reconnect from initializing at the same time.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.DBIO;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using CaltaTec;
using Google.Protobuf.Collections;
using Grpc.Core;
using NaviModel.Import.Synefen;
using NaviModel.MissionPlan.Mocking;
using NaviModel.OceanBottomNode.ServerAccessStorage;
using NaviModel.Vehicles;
using IxbeLia;
using IxbeLia.Dto;
using IxbeLia.Dto.Communication;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using static NaviModel.Vessel;

namespace NaviModel.OceanBottomNode
{
    /// <summary>
    /// Selectable model object drawn by the GL views. All server calls, and the node, vehicle,
    /// deployment and pickup collections, go through messageBroker, which receives this instance
    /// when it is constructed.
    /// </summary>
    public class SynefenDatabaseClient : ENMSelectable, IViewsUpdate
    {
        // Connection to the node server
        private OceanBottomNodeMessageBroker messageBroker;

        /// <summary>
        /// Overwritten by GetBoundingBox. Its Center is the origin that UpdateGLPoints and DrawGL
        /// both subtract, so every stored point is an offset from it.
        /// </summary>
        private EBoundingBox boundingBox = new EBoundingBox();

        /// <summary>
        /// GL buffer handles, where -1 means not generated yet. DrawGL creates both on the first
        /// draw that has data, and OnRemoved deletes them.
        /// </summary>
        private int positionVbo = -1;
        private int colorVbo = -1;

        /// <summary>
        /// Centre of the last node hit by GetMouseTouchPoint, already scaled by 100. DrawGL draws
        /// it as a white marker and GetSelectedId resolves it to a node id. It is only replaced by
        /// a later hit and is never cleared by a miss.
        /// </summary>
        private EVector3D pickingPoint = null;
        /// <summary>
        /// Flat x,y,z float triples, one per node, relative to the bounding box centre, with a
        /// matching RGB byte triple per node in glColorsIntendedPositions. UpdateGLPoints rebuilds
        /// both together, and DrawGL skips drawing while either is null.
        /// </summary>
        private float[] glPointsIntendedPositions = null;
        private byte[] glColorsIntendedPositions = null;
        /// <summary>
        /// Offset triples only for laid nodes whose actual X or Y differs from the intended
        /// position. The array is empty, not null, when no laid node moved.
        /// </summary>
        private float[] glPointsActualPositions = null;

        /// <summary>
        /// Selects which Initialize overload ConnectAndInitialize reruns on a reconnect. It is
        /// serialized, so a reloaded object reconnects in the same mode.
        /// </summary>
        private TaskDefinition givenTask;

        public TaskDefinition GivenTask
        {
            get { return givenTask; }
            private set { givenTask = value; }
        }

        /// <summary>
        /// Id of the vehicle named in the last SetCurrentVehicleId call, or Guid.Empty when that
        /// name was not found. The vehicle actions in the context menu appear only while it is set.
        /// </summary>
        private Guid currentVehicleId = Guid.Empty;
        /// <summary>
        /// Node highlighted by DrawGL. It is serialized, and it is set either directly or from the
        /// map pick.
        /// </summary>
        private Guid nextNodeId = Guid.Empty;

        public void SetNextNodeId(Guid nextNodeId)
        {
            this.nextNodeId = nextNodeId;
        }

        /// <summary>
        /// Assigned by Initialize and passed back to it by ConnectAndInitialize, so an automatic or
        /// manual reconnect reloads the last project.
        /// </summary>
        private string projectName = string.Empty;

        // A simple lock object to ensure only one Initialize is running
        private readonly object InitializeLock = new object();

        // Lock for the automatic reinitialization
        private readonly object autoReinitializeWorkerLock = new object();

        // Next time an automatic initialize should run
        private DateTime nextReinitialize = DateTime.MinValue;

        /// <summary>
        /// Non-null while an automatic attempt is running. TryAutoReinitialize starts no new worker
        /// until AutoReinitializeWorker or StopAutoReinitialize sets this back to null. It is read
        /// and written under autoReinitializeWorkerLock.
        /// </summary>
        private BackgroundWorker autoReinitializeWorker;
        /// <summary>
        /// Armed on load and cleared after a successful connect. While it is false, the timer ticks
        /// do nothing.
        /// </summary>
        private bool performAutoReinitialize = false;

        /// <summary>
        /// Host, port, project, task and next node id persist, read or written straight into the
        /// broker's fields by ref. No user name or password is serialized here, so a loaded object
        /// cannot connect immediately. Instead it arms the automatic reconnect, which looks the
        /// credentials up in the stored server access info.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // When the keys are absent, the defaults are the loopback address and port 0.
            ser.SerializeString(ref this.messageBroker.hostAddress, "hostAddress", "127.0.0.1");
            ser.SerializeInt(ref this.messageBroker.port, "port", 0);
            ser.SerializeString(ref this.projectName, "projectName", string.Empty);
            ser.SerializeEnum(ref this.givenTask, "givenTask", TaskDefinition.None);
            ser.SerializeGuid(ref this.nextNodeId, "nextNodeId", Guid.Empty);
            // Only loading arms the reconnect. Saving leaves the flag as it is.
            if (ser.IsLoading())
            {
                this.StartAutoReinitialize();
            }
        }

        /// <summary>
        /// Looks the name up in the loaded vehicle list. An unknown name, or a data model that has
        /// not loaded yet, clears the id instead of keeping the previous one.
        /// </summary>
        public void SetCurrentVehicleId(string rovName)
        {
            if (!GetVehicleID(rovName, out Guid vehicleId))
            {
                currentVehicleId = Guid.Empty;
                return;
            }
            currentVehicleId = vehicleId;
        }

        public Guid GetCurrentVehicleId()
        {
            return this.currentVehicleId;
        }

        /// <summary>
        /// Needs both a current vehicle and a prior pick. GetSelectedId returns the first node
        /// within 20 units of pickingPoint. On either failure, nextNodeId keeps its old value and
        /// false is returned.
        /// </summary>
        public bool SetNextNodeIdFromMap()
        {
            if (this.currentVehicleId == Guid.Empty) return false;

            Guid nextNodeId = GetSelectedId(pickingPoint);
            if (nextNodeId == Guid.Empty)
            {
                return false;
            }

            this.nextNodeId = nextNodeId;
            return true;
        }

        public Guid GetNextNodeId()
        {
            return this.nextNodeId;
        }

        /// <summary>
        /// The broker is created once and lives as long as this object. Dispose disconnects it.
        /// </summary>
        public SynefenDatabaseClient()
        {
            // Message Broker is used to simplify use of of Grpc Connections
            // needed for seperation of IDatamodel and Server Access
            this.messageBroker = new OceanBottomNodeMessageBroker(this);
        }

        /// <summary>
        /// Adds a button whose label is computed on demand from the broker's current host and port,
        /// and whose click opens the credentials dialog.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Server connection");
            dgc.addTextButton("Change server credentials",
                // Lambda function to get server connection as string
                () => { return $"Server = {this.messageBroker.hostAddress}:{this.messageBroker.port}"; },
                this.UserClick_ChangeObnConnectionCredentials,
                "Use this in case you need to change the username or password, needed for the connection to the OBN server");
        }

        /// <summary>
        /// Pass-through to the broker. When it returns false, exceptionMessage carries the broker's
        /// reason.
        /// </summary>
        public bool Connect(string HostName, int Port, string UserName, string Password, out string exceptionMessage)
        {
            return this.messageBroker.Connect(HostName, Port, UserName, Password, out exceptionMessage);
        }

        /// <summary>
        /// Scans every node once for the per-axis minimum and maximum of its position scaled by
        /// 100. It writes into the shared boundingBox instance and returns that instance. It
        /// returns null when there is no data model or node map. With an empty map, the box keeps
        /// its sentinels: min double.MaxValue and max double.MinValue. Example: nodes at (1,2,0)
        /// and (3,-1,5) give x 100..300, y -100..200 and z 0..500.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            double xMin = double.MaxValue;
            double xMax = double.MinValue;
            double yMin = double.MaxValue;
            double yMax = double.MinValue;
            double zMin = double.MaxValue;
            double zMax = double.MinValue;

            if (this.messageBroker.dataModel == null || this.messageBroker.dataModel?.Nodes == null)
            {
                return null;
            }

            foreach (var nodePair in this.messageBroker.dataModel.Nodes)
            {
                var nodeConvertReadyPosition = nodePair.Value;

                double x = nodeConvertReadyPosition.X * 100;
                double y = nodeConvertReadyPosition.Y * 100;
                double z = nodeConvertReadyPosition.Z * 100;

                if (x < xMin) xMin = x;
                if (y < yMin) yMin = y;
                if (z < zMin) zMin = z;
                if (x > xMax) xMax = x;
                if (y > yMax) yMax = y;
                if (z > zMax) zMax = z;
            }

            boundingBox.xmin = xMin;
            boundingBox.xmax = xMax;
            boundingBox.ymin = yMin;
            boundingBox.ymax = yMax;
            boundingBox.zmin = zMin;
            boundingBox.zmax = zMax;
            return boundingBox;
        }

        /// <summary>
        /// Draws nothing until the data and the point arrays exist. Everything is translated by the
        /// box centre minus the camera target, because the stored points are offsets from the box
        /// centre. A node at scaled position p therefore ends up at p minus the camera target.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            if (this.messageBroker.dataModel == null || this.messageBroker.dataModel.Nodes == null ||
                this.messageBroker.dataModel.Nodes.Count == 0 ||
                this.glPointsIntendedPositions == null || this.glColorsIntendedPositions == null)
            {
                return;
            }

            // Calculate center of model for camera
            EVector3D CameraTarget = Glp.Camera.TargetENZ_cm;
            EVector3D BoundingBoxCenter = boundingBox.Center;

            // Both handles are generated together on the first draw that gets past the guard
            // above.
            if (this.positionVbo == -1 && this.colorVbo == -1)
            {
                this.positionVbo = eGl.GenBuffer();
                this.colorVbo = eGl.GenBuffer();
            }

            eGl.PushMatrix();

            eGl.DisableLighting();
            eGl.glTranslate(BoundingBoxCenter - CameraTarget);
            // Matched by PopAttributes and PopMatrix at the end of the method. A return added
            // between them would leave the pushed matrix and attributes on the GL stacks.
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.ColorBufferBit);

            {
                // The next node is drawn first as a 20-pixel point, in the same RGB as reserved
                // nodes, when its id is in the map. The point size is then reset to 10 before the
                // bulk draw.
                if (this.messageBroker.dataModel.Nodes.TryGetValue(this.nextNodeId, out OceanBottomNodeDto nextNodeDto))
                {
                    eGl.glColor(10, 206, 255);
                    eGl.PointSize(20);
                    eGl.BeginPoints();
                    eGl.glVertex(
                    nextNodeDto.X * 100 - this.boundingBox.Center.x,
                    nextNodeDto.Y * 100 - this.boundingBox.Center.y,
                    nextNodeDto.Z * 100 - this.boundingBox.Center.z
                    );
                    eGl.End(); ;
                }
                eGl.PointSize(10);
            }



            // Smoothing and blending are enabled only around the two bulk point draws and are
            // disabled again before the picking marker.
            eGl.EnablePointSmoothWithBlend();

            // Need separate arrays here as we need to attach different Vbos
            // Intended points displayed as is
            // Actual points (laid only) displayed in different color
            eGl.RenderPointsWithColorUsingVBO(this.positionVbo, this.colorVbo, this.glPointsIntendedPositions, this.glColorsIntendedPositions);

            // The actual only points needs to be displayed if laid
            if (this.glPointsActualPositions != null)
            {
                // Moved laid nodes are drawn on top of the VBO points as a plain vertex array in
                // one fixed colour.
                eGl.PointSize(10f);
                eGl.glColor(246, 212, 19);
                eGl.DrawVertexArray(this.glPointsActualPositions, null, false);
            }

            eGl.DisablePointSmoothWithBlend();

            this.GetMouseTouchPointIntendedPosition(Glp, this.messageBroker.dataModel.Nodes);

            // The last picked node gets a larger white marker, offset by the box centre like every
            // other point.
            if (this.pickingPoint != null)
            {
                eGl.glColor(255, 255, 255);
                eGl.PointSize(20f);
                eGl.BeginPoints();
                eGl.glVertex(this.pickingPoint.x * 100 - this.boundingBox.Center.x,
                            this.pickingPoint.y * 100 - this.boundingBox.Center.y, this.pickingPoint.z * 100 - this.boundingBox.Center.z
                            );
                eGl.End();
            }

            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Viewer mode: loads the project and all nodes, then refreshes the display. The project
        /// name and the task are stored before the connection check, so a call that throws
        /// "Connection not established" still changes what a later reconnect will load.
        /// </summary>
        public async Task Initialize(string projectName)
        {
            this.projectName = projectName;
            this.EModel.Name = projectName;
            this.givenTask = TaskDefinition.JustShowNodes;

            if (!this.messageBroker.connectionEtablished)
            {
                throw new Exception("Connection not established");
            }

            await this.messageBroker.GetProjectAsync(projectName);
            await this.messageBroker.GetAllOBNsAsync();

            UpdateAllViews();
        }

        // Used by ships (or vehicles that haves its own Obn DataSet)
        public async Task Initialize(string projectName, string vesselName, List<string> vehicleNames)
        {
            // Laying mode: each vehicle is registered with the vessel and the project, and then
            // the project, vessel, vehicles and nodes are fetched in that order. Because every
            // call is awaited, the first one that throws stops the rest, and no view refresh
            // happens.
            this.projectName = projectName;
            this.EModel.Name = projectName;
            this.givenTask = TaskDefinition.PerformNodeLaying;

            if (!this.messageBroker.connectionEtablished)
            {
                throw new Exception("Connection not established");
            }

            foreach (var vehicleName in vehicleNames)
            {
                await this.messageBroker.RegisterVehicleVesselToProjectAsync(vehicleName, vesselName, projectName);
            }

            await this.messageBroker.GetProjectAsync(projectName);
            await this.messageBroker.GetVesselAsync(vesselName);
            await this.messageBroker.GetVehiclesAsync();
            await this.messageBroker.GetAllOBNsAsync();

            UpdateAllViews();
        }

        /// <summary>
        /// Returns a touched object when pickingPoint is more than 0 and less than 10 units from
        /// some node. A pick exactly on a node, at distance 0, does not match. Example: a pick 5
        /// units from a node matches, and one 12 units away does not. It returns null when nothing
        /// has been picked.
        /// </summary>
        public TouchedObject GetMouseTouchPointIntendedPosition(GLParameters glp, ConcurrentDictionary<Guid, OceanBottomNodeDto> nodes)
        {
            if (this.pickingPoint == null)
            {
                return null;
            }

            foreach (var nodePair in nodes)
            {
                var nodeConvertReadyPosition = nodePair.Value;

                EVector3D cp = new EVector3D(nodeConvertReadyPosition.X, nodeConvertReadyPosition.Y, nodeConvertReadyPosition.Z) * 100;
                var d = this.pickingPoint?.Distance(cp);
                if (!d.HasValue)
                {
                    return null;
                }
                if (d > 0 && d < 10)
                {
                    return new TouchedObject(pickingPoint, this, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the mouse ray against a sphere around each node and stops at the first hit in
        /// dictionary enumeration order. That centre is remembered as pickingPoint for the marker
        /// and for SetNextNodeIdFromMap.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {

            if (this.messageBroker.dataModel?.Nodes != null)
            {

                foreach (var nodePair in this.messageBroker.dataModel?.Nodes)
                {
                    var nodeConvertReadyPosition = nodePair.Value;

                    EVector3D centerPoint = new EVector3D(nodeConvertReadyPosition.X, nodeConvertReadyPosition.Y, nodeConvertReadyPosition.Z) * 100;
                    if (this.SphereHit(centerPoint))
                    {
                        this.pickingPoint = centerPoint;
                        return new TouchedObject(centerPoint, this, null);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A hit is a squared distance from p to the mouse ray below the squared radius, so no
        /// square root is needed. The radius is half of getSphereSize_cm at p. The global GL
        /// parameters are used rather than any passed in.
        /// </summary>
        private bool SphereHit(EVector3D p)
        {
            ECamera cam = GlobalSingleton.glp.Camera;
            double r = this.getSphereSize_cm(GlobalSingleton.glp, p) * 0.5;
            return p.SquaredDistanceToLine(cam.MouseRaySource, cam.MouseRayDirection) < r * r;
        }

        /// <summary>
        /// Converts a fixed 12-pixel size at point p into a size in the camera's logic units.
        /// </summary>
        protected double getSphereSize_cm(GLParameters glp, EVector3D p)
        {
            double ownSize_pixel = 12;
            return glp.Camera.LogicSizeFast_cm(ownSize_pixel, p);
        }

        /// <summary>
        /// Disconnects the broker after base disposal. The GL buffers are released separately in
        /// OnRemoved.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.messageBroker.Disconnect();
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            eGl.DeleteBuffer(this.positionVbo);
            eGl.DeleteBuffer(this.colorVbo);
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Refuses to open the dialog when the stored host is not an IP address. After the user
        /// confirms, it connects and reinitializes with the new credentials and then disarms the
        /// automatic reconnect. On a failed connect it shows the error and leaves the automatic
        /// reconnect as it was.
        /// </summary>
        private void UserClick_ChangeObnConnectionCredentials()
        {
            var formOBN = new OBN_ChangeServerAccessCredentialsHost();

            IPAddress ipAddress = null;
            if (!IPAddress.TryParse(this.messageBroker.hostAddress, out ipAddress))
            {
                EMessageBox.Show(this.messageBroker.hostAddress, "Invalid ip address for OBN dataset server", MessageIcon.Error, true);
                return;
            }

            formOBN.ShowDialog(ipAddress, this.messageBroker.port);

            if (!formOBN.Success)
                return;

            Cursor.Current = Cursors.WaitCursor;
            // Waits up to 15 seconds for an automatic attempt that holds InitializeLock, so the UI
            // thread does not block indefinitely. The lock is released in finally, including on
            // the early error return.
            if (Monitor.TryEnter(this.InitializeLock, new TimeSpan(0, 0, 15)))
            {
                try
                {
                    string exceptionMessage = string.Empty;
                    if (!ConnectAndInitialize(formOBN.IPAddress, formOBN.Port, formOBN.ObnServerUser, formOBN.ObnServerPassword, this.GivenTask, out exceptionMessage))
                    {
                        Cursor.Current = Cursors.Default;
                        EMessageBox.Show(exceptionMessage, "Error", MessageIcon.Error, true);
                        return;
                    }
                    this.StopAutoReinitialize();
                }
                finally
                {
                    Monitor.Exit(this.InitializeLock);
                }
            }
            else
            {
                EMessageBox.Show("Changes to credentials where successfull, but an automated reconnect is in progress, please try again later or wait for the automated reconnect to happen again.", "Failed to reconnect", MessageIcon.Warning, true);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Each timer tick gives the automatic reconnect a chance to start. The base result is
        /// passed through unchanged.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool res = base.OnTimer(ticks);

            this.TryAutoReinitialize();

            return res;
        }

        /// <summary>
        /// Only arms the flag. TryAutoReinitialize creates the worker on a later tick.
        /// </summary>
        protected void StartAutoReinitialize()
        {
            Monitor.Enter(this.autoReinitializeWorkerLock);
            try
            {
                this.performAutoReinitialize = true;
            }
            finally
            {
                Monitor.Exit(this.autoReinitializeWorkerLock);
            }
        }

        /// <summary>
        /// Waits at most one second for the lock and skips the tick if it cannot get it. A worker
        /// is started only when reconnecting is armed, no worker is running and the back-off time
        /// has passed. The next allowed time is set before starting, so an attempt started at time
        /// t allows the next one at t+10 s, or on the first tick after that.
        /// </summary>
        protected void TryAutoReinitialize()
        {
            if (Monitor.TryEnter(this.autoReinitializeWorkerLock, new TimeSpan(0, 0, 1)))
            {
                try
                {
                    if (this.performAutoReinitialize)
                    {
                        if (this.autoReinitializeWorker != null)
                        {
                            // Running no need to retry
                            return;
                        }

                        if (this.nextReinitialize <= DateTime.Now)
                        {
                            this.nextReinitialize = DateTime.Now.AddSeconds(10);

                            this.autoReinitializeWorker = new BackgroundWorker();
                            this.autoReinitializeWorker.WorkerSupportsCancellation = true;
                            this.autoReinitializeWorker.DoWork += this.AutoReinitializeWorker;
                            this.autoReinitializeWorker.RunWorkerAsync();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this.autoReinitializeWorkerLock);
                }
            }
        }

        /// <summary>
        /// Disarms, asks any running worker to cancel, drops its reference and resets the back-off
        /// to MinValue, so a later StartAutoReinitialize can start on its next tick. It is also
        /// called from the worker thread after a successful attempt.
        /// </summary>
        protected void StopAutoReinitialize()
        {
            Monitor.Enter(this.autoReinitializeWorkerLock);
            try
            {
                this.performAutoReinitialize = false;

                this.autoReinitializeWorker?.CancelAsync();
                this.autoReinitializeWorker = null;

                this.nextReinitialize = DateTime.MinValue;
            }
            finally
            {
                Monitor.Exit(this.autoReinitializeWorkerLock);
            }
        }

        /// <summary>
        /// Runs on the worker thread. Success disarms everything through StopAutoReinitialize.
        /// Failure raises a warning alert and clears the worker reference under the lock, which
        /// lets the next tick after the back-off start another attempt.
        /// </summary>
        protected void AutoReinitializeWorker(object sender, DoWorkEventArgs e)
        {
            string exception = string.Empty;
            if (this.AutomatedReconnetAndReinitialize(out exception))
            {
                this.StopAutoReinitialize();

                return;
            }

            string name = this.GetName();
            AlertAbout.Warning(name, $"The OBN dataset {name} could not initialize itself: {exception}");

            Monitor.Enter(this.autoReinitializeWorkerLock);
            try
            {
                this.autoReinitializeWorker = null;
            }
            finally
            {
                Monitor.Exit(this.autoReinitializeWorkerLock);
            }
        }

        /// <summary>
        /// Loads the stored access info and looks up the user and password for the current host and
        /// port. A failed load, a host that is not an IP address or an unknown server returns false
        /// without connecting. If InitializeLock is not obtained within five seconds, the method
        /// still returns true and no connection is attempted.
        /// </summary>
        private bool AutomatedReconnetAndReinitialize(out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!ServerAccessInfoService.Instance.Load(out errorMessage))
            {
                return false;
            }

            IPAddress ipAddress = null;
            if (!IPAddress.TryParse(this.messageBroker.hostAddress, out ipAddress))
            {
                return false;
            }

            ServerAccessInfo accesInfo = ServerAccessInfoService.Instance.GetAccessInfoForServer(ipAddress, this.messageBroker.port, out errorMessage);
            if (accesInfo == null)
            {
                return false;
            }

            if (Monitor.TryEnter(this.InitializeLock, new TimeSpan(0, 0, 5)))
            {
                try
                {
                    // Checked again under InitializeLock because a manual reconnect may have
                    // succeeded and disarmed the flag while this thread waited. In that case it
                    // reports success without connecting a second time.
                    if (!performAutoReinitialize)
                    {
                        return true;
                    }

                    if (!ConnectAndInitialize(ipAddress, this.messageBroker.port, accesInfo.User, accesInfo.Password, this.GivenTask, out errorMessage))
                    {
                        // If access info already exist, this should not be a problem
                        return false;
                    }

                    this.StopAutoReinitialize();
                }
                finally
                {
                    Monitor.Exit(this.InitializeLock);
                }
            }

            return true;
        }

        /// <summary>
        /// Connects, then reruns the Initialize overload that matches givenTask and blocks the
        /// caller until it finishes. Exceptions from Initialize are caught inside the task and come
        /// back as a prefixed error message instead of being thrown. None, or any other value, only
        /// connects and reports success.
        /// </summary>
        private bool ConnectAndInitialize(IPAddress address, int port, string obnServerUser, string obnServerPassword, TaskDefinition givenTask, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!this.Connect(address.ToString(), port, obnServerUser, obnServerPassword, out errorMessage))
            {
                errorMessage = "Failed to connect to OBN dataset server: " + errorMessage;
                return false;
            }

            switch (givenTask)
            {
                case TaskDefinition.JustShowNodes:
                    {
                        string initErrorMessage = string.Empty;
                        // Task.Run moves the async Initialize onto the thread pool, so the
                        // blocking Wait does not depend on the calling thread to resume the
                        // awaits. The lambda writes initErrorMessage, which is read only after
                        // Wait returns.
                        Task.Run(async () =>
                        {
                            try
                            {
                                await this.Initialize(this.projectName);
                            }
                            catch (Exception e)
                            {
                                initErrorMessage = e.Message;
                            }
                        }
                        ).Wait();

                        // An empty message means Initialize completed without throwing.
                        if (!initErrorMessage.Equals(string.Empty))
                        {
                            errorMessage = "Failed to get dataset from OBN server: " + initErrorMessage;
                            return false;
                        }
                        return true;
                    }
                case TaskDefinition.PerformNodeLaying:
                    {
                        string surfaceVessel = string.Empty;
                        List<string> underwaterVehicles = new List<string>();
                        // Laying mode needs a surface vessel and at least one vehicle name from
                        // the local data model before it asks the server to register them. Without
                        // them it returns the reason and does not initialize.
                        if (!TryGetVesselAndVehiclesFromNaviPacData(out surfaceVessel, out underwaterVehicles, out errorMessage))
                        {
                            errorMessage = "The NaviPac configuration is missing required objects. Details: " + errorMessage;
                            return false;
                        }

                        string initErrorMessage = string.Empty;

                        Task.Run(async () =>
                        {
                            try
                            {
                                await this.Initialize(this.projectName, surfaceVessel, underwaterVehicles);
                            }
                            catch (Exception e)
                            {
                                initErrorMessage = e.Message;
                            }
                        }
                        ).Wait();

                        if (!initErrorMessage.Equals(string.Empty))
                        {
                            errorMessage = "Failed to get dataset from OBN server: " + initErrorMessage;
                            return false;
                        }
                        return true;
                    }
                case TaskDefinition.None:
                default:
                    // Resets the wait cursor set on the credentials path, because no loading
                    // follows for this task.
                    Cursor.Current = Cursors.Default;
                    return true;
            }
        }

        /// <summary>
        /// Reads vessels from the connection node first, and falls back to the vehicle manager when
        /// that returns null or an empty list. When called off the main form thread, for example
        /// from the reconnect worker, the lookup is invoked on that thread instead. It returns null
        /// when neither source exists.
        /// </summary>
        private static List<Vessel> GetVesselsAndVehiclesList()
        {
            List<Vessel> vessels = null;

            //We might need to run it in a Main Thread, else it might freeze or return an error
            if (GlobalSingleton.MF_InvokeRequired)
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    vessels = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                    if (vessels == null || !vessels.Any())
                    {
                        vessels = GlobalSingleton.DataModel.getSelectable<VehicleManager>()?.getSelectables<Vessel>();
                    }
                }
                ));
            else
            {
                vessels = GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.getSelectables<Vessel>();
                if (vessels == null || !vessels.Any())
                {
                    vessels = GlobalSingleton.DataModel.getSelectable<VehicleManager>()?.getSelectables<Vessel>();
                }
            }
            return vessels;
        }
        /// <summary>
        /// The surface vessel is the entry with ObjectNo 0, and vehicles are entries with ObjectNo
        /// 20 through 29. The method fails and logs the reason when the list is null, no surface
        /// vessel exists or no vehicle is in that range. If only the vehicle check fails,
        /// surfaceVessel is already filled. Example: ObjectNo 0, 20 and 31 give one vessel and one
        /// vehicle, the one at 20.
        /// </summary>
        public static bool TryGetVesselAndVehiclesFromNaviPacData(out string surfaceVessel, out List<string> underwaterVehicles, out string errorMessage)
        {
            errorMessage = string.Empty;
            surfaceVessel = string.Empty;
            underwaterVehicles = new List<string>();

            List<Vessel> vessels = GetVesselsAndVehiclesList();

            var underwaterVehiclesFromNaviPac = vessels?.Where(oo => oo.ObjectNo > 19 && oo.ObjectNo < 30).ToList();
            var surfaceVesselFromNaviPac = vessels?.FirstOrDefault(oo => oo.ObjectNo == 0);

            if (surfaceVesselFromNaviPac == null)
            {
                errorMessage = "No surface vessel found. Please check that NaviPac is correctly configured and try again.";
                GlobalSingleton.LogError(errorMessage);
                return false;
            }

            surfaceVessel = surfaceVesselFromNaviPac.Name;

            if (underwaterVehiclesFromNaviPac == null || !underwaterVehiclesFromNaviPac.Any())
            {
                errorMessage = "No Rovs found. Please check that NaviPac is correctly configured and try again.";
                GlobalSingleton.LogError(errorMessage);
                return false;
            }

            underwaterVehicles = underwaterVehiclesFromNaviPac.Select(o => o.Name).ToList() ?? new List<string>();

            return true;
        }

        /// <summary>
        /// Adds nothing and raises a warning while no data model is loaded. With a current vehicle,
        /// it offers setting the next node from the last pick and freeing that vehicle's
        /// reservations. The free call is not awaited, so the click handler returns before the
        /// server answers.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            if (this.messageBroker.dataModel == null)
            {
                AlertAbout.Warning(this.GetName(), $"Data not yet loaded for OBN dataset: {this.GetName()}");
                return;
            }

            var currentVehicleId = this.GetCurrentVehicleId();
            // Null when the current id is not in the loaded vehicle list. The menu labels then
            // fall back to a hint text.
            var vehicleName = this.messageBroker.dataModel?.Vehicles.FirstOrDefault(o => o.Id.Equals(currentVehicleId))?.Name;

            // Enable this only for the vehicle
            if (currentVehicleId != Guid.Empty)
            {
                var setNextNodeId = (ToolStripMenuItem)items.Add(
                    $"Set starting node for {vehicleName ?? "Pick Vehicle From Vehicle control"}");

                setNextNodeId.Click += (object sender, EventArgs e) =>
                {
                    SetNextNodeIdFromMap();
                };

                var freeVehicleNode = (ToolStripMenuItem)items.Add(
                    $"Free reservation for {vehicleName ?? "Pick Vehicle From Vehicle control"}");
                freeVehicleNode.Click += (object sender, EventArgs e) =>
                {
                    this.messageBroker.FreeOBNsForVehicleAsync(currentVehicleId, "NotPlanned");
                };
            }
        }

        /// <summary>
        /// Rebuilds the per-node position and colour triples in dictionary order, relative to the
        /// current bounding box centre, which UpdateAllViews computes first. Each status string
        /// maps to a fixed RGB triple, and any unrecognized status is white. Example: with box
        /// centre (200,50,250), a node at (3,1,5) is stored as (100,50,250).
        /// </summary>
        private void UpdateGLPoints()
        {
            var bbx = this.boundingBox.Center.X;
            var bby = this.boundingBox.Center.Y;
            var bbz = this.boundingBox.Center.Z;

            // Three floats and three bytes per node, so index and colorIndex both end at three
            // times the node count.
            this.glPointsIntendedPositions = new float[this.messageBroker.dataModel.Nodes.Count * 3];
            this.glColorsIntendedPositions = new byte[this.messageBroker.dataModel.Nodes.Count * 3];

            int index = 0;
            int colorIndex = 0;
            List<EVector3D> actualPositions = new List<EVector3D>();
            foreach (var itemPair in this.messageBroker.dataModel.Nodes)
            {
                double lx = itemPair.Value.X * 100;
                double ly = itemPair.Value.Y * 100;
                double lz = itemPair.Value.Z * 100;

                float x = (float)lx - (float)bbx;
                float y = (float)ly - (float)bby;
                float z = (float)lz - (float)bbz;

                this.glPointsIntendedPositions[index++] = x;
                this.glPointsIntendedPositions[index++] = y;
                this.glPointsIntendedPositions[index++] = z;

                // based on color
                if (itemPair.Value.Status == "Reserved")
                {
                    this.glColorsIntendedPositions[colorIndex++] = 10;
                    this.glColorsIntendedPositions[colorIndex++] = 206;
                    this.glColorsIntendedPositions[colorIndex++] = 255;
                }
                else if (itemPair.Value.Status == "Missed") // red
                {
                    this.glColorsIntendedPositions[colorIndex++] = 255;
                    this.glColorsIntendedPositions[colorIndex++] = 31;
                    this.glColorsIntendedPositions[colorIndex++] = 31;
                }
                else if (itemPair.Value.Status == "DeployInProgress" || itemPair.Value.Status == "RecoverInProgress")
                {
                    this.glColorsIntendedPositions[colorIndex++] = 0;
                    this.glColorsIntendedPositions[colorIndex++] = 114;
                    this.glColorsIntendedPositions[colorIndex++] = 143;
                }
                else if (itemPair.Value.Status == "Laid") // green
                {
                    this.glColorsIntendedPositions[colorIndex++] = 0;
                    this.glColorsIntendedPositions[colorIndex++] = 245;
                    this.glColorsIntendedPositions[colorIndex++] = 131;
                }
                else if (itemPair.Value.Status == "PickedUp") // picked up are grey
                {
                    this.glColorsIntendedPositions[colorIndex++] = 96;
                    this.glColorsIntendedPositions[colorIndex++] = 117;
                    this.glColorsIntendedPositions[colorIndex++] = 126;
                }
                else
                {
                    this.glColorsIntendedPositions[colorIndex++] = 255;
                    this.glColorsIntendedPositions[colorIndex++] = 255;
                    this.glColorsIntendedPositions[colorIndex++] = 255;
                }

                // Only X and Y are compared, so a laid node that differs only in depth gets no
                // separate actual point.
                if (itemPair.Value.Status == "Laid")
                {
                    // Actual coordiantes
                    if (itemPair.Value.X != itemPair.Value.ActualX || itemPair.Value.Y != itemPair.Value.ActualY)
                    {
                        actualPositions.Add(new EVector3D(itemPair.Value.ActualX * 100, itemPair.Value.ActualY * 100, itemPair.Value.ActualZ * 100));
                    }
                }
            }

            // Rather compute this in advance than in draw
            this.glPointsActualPositions = new float[actualPositions.Count * 3];
            int aindex = 0;
            foreach (var vertex in actualPositions)
            {
                var x = (float)vertex.X - (float)bbx;
                var y = (float)vertex.Y - (float)bby;
                var z = (float)vertex.Z - (float)bbz;

                this.glPointsActualPositions[aindex++] = x;
                this.glPointsActualPositions[aindex++] = y;
                this.glPointsActualPositions[aindex++] = z;
            }

        }

        /// <summary>
        /// This and the next three methods forward to the broker and pass its results and
        /// exceptions through unchanged.
        /// </summary>
        public async Task<List<Guid>> GetReservedNodesForVehicleAsync(Guid vehicleId)
        {
            return await this.messageBroker.GetReservedNodesForVehicleAsync(vehicleId);
        }

        public async Task<ResponseMessageDto<ListProjectResponseResultDto>> GetAllProjectsAsync()
        {
            return await this.messageBroker.GetAllProjectsAsync();
        }

        public async Task<ResponseMessageDto<NodeReservedByVehicleResponseResultDto>> ReserveOBNsForVehicleAsync(
            Guid nodeId, int numberOfNodes, Guid vehicleId, string validNodeState)
        {
            return await this.messageBroker.ReserveOBNsForVehicleAsync(nodeId, numberOfNodes, vehicleId, validNodeState);
        }

        public async Task UpdateOBNStatusForNodeByIdAsync(string status, List<Guid> nodeIds)
        {
            await this.messageBroker.UpdateOBNStatusForNodeByIdAsync(status, nodeIds);
        }

        /// <summary>
        /// Wraps the importer so callers get null plus a message instead of an exception. A null
        /// document from the importer gets its own message that names the file.
        /// </summary>
        public static Sps_Document ImportFileToDocument(string fileStr, out string errorMessage)
        {
            Sps_Document doc = null;
            errorMessage = string.Empty;
            
            try
            {
                doc = NaviModel.Import.Synefen.Sps_Importer.ImportFromFile(fileStr);
            }
            catch (Exception e)
            {
                errorMessage = "Could not add nodes from file. Error:" + e.Message;
                return null;
            }

            if (doc == null)
            {
                errorMessage = "Failed to read file: " + fileStr;
                return null;
            }
            return doc;
        }

        /// <summary>
        /// Keeps only letters, digits and whitespace and turns spaces into underscores. The result
        /// is returned as the suggestion, and the name is valid only if nothing changed. Example:
        /// "Area 7" gives the suggestion "Area_7" and fails, while "Area7" passes unchanged.
        /// </summary>
        public static bool ValidateDatasetName(string name, out string suggestedNameOut, out string errorMessage)
        {
            errorMessage = string.Empty;
            string text = new string(name.Where(c => Char.IsLetterOrDigit(c) || Char.IsWhiteSpace(c)).ToArray());
            text = text.Replace(' ', '_');
            text = text.Replace("'", "");
            text = text.Replace("\\", "");
            text = text.Replace("/", "");
            text = text.Replace(";", "");
            suggestedNameOut = text;

            if (!name.Equals(text, StringComparison.InvariantCulture))
            {
                errorMessage = "Dataset name contains illigal characters, suggested alternative name: " + text;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each record into a DTO, converting line and station numbers to int, and sends
        /// them in batches of 1000. Each batch is one awaited call, in file order. Example: 2,500
        /// records go out as 1000, 1000 and 500. An empty document sends nothing. A number that
        /// Convert.ToInt32 rejects throws before any batch is sent.
        /// </summary>
        public async Task CreateNewDataSet(Sps_Document datasetDocument, string datasetName)
        {
            List<List<Sps_RecordDto>> newNodesSegments = new List<List<Sps_RecordDto>>();
            int counter = 0;
            List<Sps_RecordDto> currentNodes = new List<Sps_RecordDto>();
            foreach (Sps_Record record in datasetDocument.records)
            {
                Sps_RecordDto nodeFromRecord = default(Sps_RecordDto);
                nodeFromRecord.Easting = record.Easting;
                nodeFromRecord.Northing = record.Northing;
                nodeFromRecord.Depth = record.Depth;
                nodeFromRecord.LineNumber = Convert.ToInt32(record.LineNumber);
                nodeFromRecord.StationNumber = Convert.ToInt32(record.StationNumber);
                currentNodes.Add(nodeFromRecord);

                if (++counter >= 1000)
                {
                    newNodesSegments.Add(currentNodes);
                    currentNodes = new List<Sps_RecordDto>();
                    counter = 0;
                }
            }
            if (currentNodes.Count > 0)
            {
                newNodesSegments.Add(currentNodes);
                currentNodes = null;
            }
            foreach (var currentNodes1 in newNodesSegments)
            {
                await messageBroker.AddOceanBottomNodesAsync(datasetName, currentNodes1);
            }
        }

        /// <summary>
        /// Returns the id of the first node, in dictionary order, whose scaled position lies within
        /// 20 units of the pick, distance 0 included. It returns Guid.Empty when nothing was picked
        /// or no node is close enough.
        /// </summary>
        private Guid GetSelectedId(EVector3D pickingPoint)
        {

            if (pickingPoint == null)
                return Guid.Empty;

            Guid selectedId = Guid.Empty;
            foreach (var nodePair in this.messageBroker.dataModel.Nodes)
            {
                var nodeConvertReadyPosition = nodePair.Value;

                EVector3D cp = new EVector3D(nodeConvertReadyPosition.X, nodeConvertReadyPosition.Y, nodeConvertReadyPosition.Z) * 100;
                var d = pickingPoint.Distance(cp);
                if (d >= 0 && d < 20)
                {
                    selectedId = nodeConvertReadyPosition.Id;
                    break;
                }
            }
            return selectedId;
        }

        /// <summary>
        /// Keeps the input order and skips ids that are not in the loaded node map, logging each id
        /// as found or missing.
        /// </summary>
        public List<OceanBottomNodeDto> GetNodesFromIds(List<Guid> reservedVehicleNode)
        {
            var retVal = new List<OceanBottomNodeDto>();

            foreach (var id in reservedVehicleNode)
            {
                OceanBottomNodeDto nodeFromMap = null;
                if (this.messageBroker.dataModel.Nodes.TryGetValue(id, out nodeFromMap))
                {
                    retVal.Add(nodeFromMap);
                    GlobalSingleton.LogMessage("GetNodesFromIds. Found: " + id.ToString());
                }
                else
                {
                    GlobalSingleton.LogMessage("GetNodesFromIds. Missing: " + id.ToString());
                }
            }
            return retVal;
        }

        /// <summary>
        /// Resolves the vehicle by name and returns without a message if the name is unknown. A
        /// null list shows an error, and an empty list is ignored. The deployments are appended to
        /// the local data model before the broker call, which receives the vehicle id and the
        /// status Laid.
        /// </summary>
        public async Task DeployNodesAsync(List<DeploymentParametersDto> deployments, string rovName)
        {
            if (!GetVehicleID(rovName, out Guid guid))
            {
                return;
            }

            if (deployments == null)
            {
                EMessageBox.Show("No deployments to send", "Error", MessageIcon.Error, true);
                return;
            }
            if (deployments.Count == 0)
            {
                return;
            }

            // Add deployment
            foreach (var deploy in deployments)
            {
                this.messageBroker.dataModel.Deployments.Add(deploy);
            }

            await this.messageBroker.DeployOBNsAsync(guid, "Laid");
        }

        /// <summary>
        /// Same flow as DeployNodesAsync for pickups with the status PickedUp. An unknown vehicle
        /// or an empty list returns without calling the broker.
        /// </summary>
        public async Task RecoverNodesAsync(List<PickUpParametersDto> pickups, string rovName)
        {
            if (!GetVehicleID(rovName, out Guid guid))
            {
                return;
            }

            if (pickups.Count == 0)
            {
                return;
            }

            // Add pickups
            foreach (var pickup in pickups)
            {
                this.messageBroker.dataModel.Pickups.Add(pickup);
            }

            await this.messageBroker.PickupOBNsAsync(guid, "PickedUp");
        }

        /// <summary>
        /// Exact, case-sensitive name match on the loaded vehicles, where the first match wins. It
        /// returns false with Guid.Empty when there is no data model, no vehicle list or no match.
        /// </summary>
        public bool GetVehicleID(string rovName, out Guid guid)
        {
            guid = Guid.Empty;
            var currentVehicle = this.messageBroker.dataModel?.Vehicles?.FirstOrDefault(o => o.Name == rovName);
            if (currentVehicle == null)
            {
                return false;
            }
            guid = currentVehicle.Id;
            return true;
        }

        public async Task<List<DeploymentParametersDto>> GetDeployParametersForVehicleAsync(Guid vehicleId)
        {
            return await messageBroker.GetDeployParametersForVehicleAsync(vehicleId);
        }

        /// <summary>
        /// Order matters: the bounding box is recomputed before UpdateGLPoints stores the offsets
        /// from its centre, and only then are all views redrawn.
        /// </summary>
        public void UpdateAllViews()
        {
            this.boundingBox = this.GetBoundingBox();
            this.UpdateGLPoints();
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Serialized with the object. None only connects, JustShowNodes loads the project and
        /// nodes, and PerformNodeLaying also registers vehicles and loads the vessel and vehicles.
        /// </summary>
        public enum TaskDefinition
        {
            None,
            JustShowNodes,
            PerformNodeLaying,
        }
    }

}
