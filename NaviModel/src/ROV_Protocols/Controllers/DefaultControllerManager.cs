/*
 * Keeps one joystick controller, one trim controller, an optional complex controller and a table
 * of basic controllers found by reflection, and sums their outputs into one six-component wrench.
 * Basic controllers are built once at construction and afterwards only switched on or off through
 * their IsActive flag; when a controller is added, any active controller it cannot run alongside
 * is switched off. A complex controller receives delegates back into this manager, so it can
 * switch and update basic controllers itself. The add, remove, update, reset and input methods,
 * GetWrench and Dispose all take the same lock. C# locks are reentrant, so nested calls on one
 * thread, such as AddComplexController reaching AddBasicController, do not deadlock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Utils;
using NaviModel.Perio;
using NaviModel.ROV_Protocols.Controllers.Basic_Controllers;
using NaviModel.ROV_Protocols.Controllers.Complex_Controllers;
using NaviModel.ROV_Protocols.Controllers.Controller_Parameters.T200_parameters;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling;
using BasicType = NaviModel.ROV_Protocols.Controllers.Interfaces.BasicControllerType;

namespace NaviModel.ROV_Protocols.Controllers
{

    internal class DefaultControllerManager : IControllerManager, IDisposable
    {
        /// <summary>
        /// Offset of the control point, edited through GetDynamicGrid. Translations are used as
        /// given and the three angles are in degrees; the offset is applied only while
        /// enableControlOffset is true.
        /// </summary>
        private bool enableControlOffset = false;
        private double controlOffsetX = 0.0;
        private double controlOffsetY = 0.0;
        private double controlOffsetZ = 0.0;
        private double controlOffsetRoll = 0.0;
        private double controlOffsetPitch = 0.0;
        private double controlOffsetYaw = 0.0;

        private readonly ROVControlState controlState;
        private readonly ROVStatus status;
        private IJoystickController joystickController;
        /// <summary>
        /// Null when no complex controller is present; while it is set, GetWrench skips the trim
        /// controller's output.
        /// </summary>
        public IComplexController complexController;
        private ITrimController trimController;

        public bool IsComplexControllerActive { get { return complexController != null; } }

        public event EventHandler OnAddingComplexController;

        /// <summary>
        /// Pairs of basic controllers that must not be active together. Each pair is listed in both
        /// directions, so adding either one removes the other.
        /// </summary>
        private readonly IReadOnlyDictionary<BasicType, IList<BasicType>> incompatibilities = new Dictionary<BasicType, IList<BasicType>>
        {
            { BasicType.Depth, new List<BasicType>{BasicType.Altitude} },
            { BasicType.Altitude, new List<BasicType>{BasicType.Depth} },
            { BasicType.Displace, new List<BasicType> { BasicType.DisplaceBodyFrame } },
            { BasicType.DisplaceBodyFrame, new List<BasicType> { BasicType.Displace } },
            { BasicType.Yaw, new List<BasicType>{BasicType.HeadingCorrection} },
            { BasicType.HeadingCorrection, new List<BasicType>{BasicType.Yaw} }
        };
        /// <summary>
        /// Holds one instance per BasicType for the life of the manager; activation is tracked on
        /// the instance, not by adding or removing entries.
        /// </summary>
        private readonly ConcurrentDictionary<BasicType, IBasicController> basicControllers = new ConcurrentDictionary<BasicType, IBasicController>();
        /// <summary>
        /// Guards all controller fields; Monitor locks are reentrant, and the nested Add and Remove
        /// calls below rely on that.
        /// </summary>
        private readonly object controllerLock = new object();

        public DefaultControllerManager(ROVStatus status, ROVControlState controlState)
        {
            this.status = status;
            this.controlState = controlState;

            // All basic controllers are built here. The joystick starts as a body-frame controller
            // with no explicit attitude source, so it falls back to the global one.
            InitializeBasicControllers();
            InitializeJoystickController();
            InitializeTrimController();

            this.enableControlOffset = false;
            this.controlOffsetX = 0.0;
            this.controlOffsetY = 0.0;
            this.controlOffsetZ = 0.0;
            this.controlOffsetRoll = 0.0;
            this.controlOffsetPitch = 0.0;
            this.controlOffsetYaw = 0.0;
        }

        #region Initializers
        private void InitializeBasicControllers()
        {
            Type[] basicControllerTypes = this.GetAllBasicControllerTypes();

            foreach (Type type in basicControllerTypes)
            {
                var controller = this.CreateBasicController(type);
                // TryAdd keys by the ControllerType each instance reports, so if two classes
                // report the same type, only the first one enumerated is kept.
                this.basicControllers.TryAdd(controller.ControllerType, controller);
            }
        }

        private void InitializeJoystickController()
        {
            joystickController = new JoystickBodyFrameController(status, controlState);
        }

        private void InitializeTrimController()
        {
            trimController = new TrimController(status, controlState);
        }
        #endregion

        /// <summary>
        /// Unknown types are ignored. Before activating, every active controller listed as
        /// incompatible is removed through RemoveBasicController. For example, adding Depth while
        /// Altitude is active calls OnRemoved on Altitude and clears its flag, then activates
        /// Depth.
        /// </summary>
        public void AddBasicController(BasicType type)
        {
            lock (controllerLock)
            {
                if (!this.basicControllers.ContainsKey(type))
                    return;
                if (this.incompatibilities.ContainsKey(type))
                {
                    foreach (BasicType incompType in this.incompatibilities[type])
                    {
                        if (this.basicControllers[incompType].IsActive)
                            this.RemoveBasicController(incompType);
                    }
                }
                var controller = this.basicControllers[type];
                if (controller.IsActive)
                    return;
                // Activate runs before the flag is set, so IsActive still reads false while
                // Activate executes.
                controller.Activate();
                controller.IsActive = true;
            }
        }

        /// <summary>
        /// Any current joystick controller gets OnRemoved before it is replaced; T is built with
        /// the (status, controlState) constructor arguments.
        /// </summary>
        public void AddJoystickController<T>() where T : IJoystickController
        {
            lock (controllerLock)
            {
                this.joystickController?.OnRemoved();
                this.joystickController = this.CreateJoystickController<T>();
            }
        }

        /// <summary>
        /// Only one complex controller exists at a time. The current one is removed first, which
        /// also switches off the basic controllers named by its deactivation flags.
        /// </summary>
        public void AddComplexController<T>() where T : IComplexController
        {
            lock (controllerLock)
            {
                this.RemoveComplexController();
                IComplexController controller = this.CreateComplexController<T>();
                SetActivationFlags(controller.GetActivationFlags(), activate: true); // Have to update activation flags before init, because the complex controller will activate the corresponding basic controllers in init
                controller.Initialize();

                // Assigned only after Initialize returns, so during Initialize
                // IsComplexControllerActive reports false, because the old controller was just
                // removed.
                this.complexController = controller;

                // The event is raised inside the lock, with this manager as sender and null event
                // arguments.
                this.InvokeOnAddingComplexController(this, null);
            }
        }
        /// <summary>
        /// Ignores unknown or already inactive types, so calling it twice is harmless; OnRemoved
        /// runs before the flag is cleared.
        /// </summary>
        public void RemoveBasicController(BasicType type)
        {
            lock (controllerLock)
            {
                if (!this.basicControllers.ContainsKey(type))
                    return;
                if (!this.basicControllers[type].IsActive)
                    return;
                this.basicControllers[type].OnRemoved();
                this.basicControllers[type].IsActive = false;
            }
        }

        /// <summary>
        /// The deactivation flags are applied before OnRemoved, so the basic controllers the
        /// complex controller used are switched off first.
        /// </summary>
        public void RemoveComplexController()
        {
            lock (controllerLock)
            {
                if (this.complexController != null)
                {
                    SetActivationFlags(complexController.GetDeactivationFlags(), activate: false);
                    this.complexController.OnRemoved();
                }
                this.complexController = null;
            }
        }

        /// <summary>
        /// The complex controller goes first so its deactivation flags are handled, and the loop
        /// then removes whatever basic controllers are still active. Changing IsActive does not
        /// alter the dictionary's keys, so the enumeration is not disturbed.
        /// </summary>
        public void RemoveAll()
        {
            lock (controllerLock)
            {
                this.RemoveComplexController();
                foreach (var controller in this.basicControllers)
                {
                    if (controller.Value.IsActive)
                    {
                        var type = controller.Key;
                        this.RemoveBasicController(type);
                    }

                }
            }
        }

        /// <summary>
        /// Unlike Add and Remove, there is no ContainsKey check, so type must be one of the
        /// registered controllers. Returns null for an inactive controller and otherwise whatever
        /// the controller's Update returns.
        /// </summary>
        public object UpdateBasicController(BasicType type, object updates)
        {
            lock (controllerLock)
            {
                // apply controller changes no matter if controller is active
                if (updates is object[] &&
                    (updates as object[])[0] as string == "t200tuning")
                    this.basicControllers[type].Update(updates);
                // A tuning message, meaning an object array whose first element is the string
                // "t200tuning", has already reached the controller above even if it is inactive;
                // for an active controller the same update is passed again by the return below.
                if (!this.basicControllers[type].IsActive)
                    return null;

                return this.basicControllers[type].Update(updates);
            }
        }

        public void UpdateJoystickController(object updates)
        {
            lock (controllerLock)
            {
                this.joystickController?.Update(updates);
            }
        }

        /// <summary>
        /// A single argument is unwrapped. UpdateComplexController("x") calls Update("x"), while
        /// UpdateComplexController("a", 1) passes the whole two-element array. Returns null when no
        /// complex controller is present.
        /// </summary>
        public object UpdateComplexController(params object[] updates)
        {
            lock (controllerLock)
            {
                return this.complexController?.Update(updates.Length == 1 ? updates[0] : updates);
            }
        }

        public object UpdateTrimController(object updates)
        {
            lock (controllerLock)
            {
                return this.trimController?.Update(updates);
            }
        }

        public void ResetBasicController(BasicType type)
        {
            lock (controllerLock)
            {
                // The same precondition holds as for UpdateBasicController: type must be
                // registered, because the indexer is used directly.
                this.basicControllers[type].Reset();
            }
        }

        public void ResetJoystickController()
        {
            lock (controllerLock)
            {
                this.joystickController?.Reset();
            }
        }

        public void ResetComplexController()
        {
            lock (controllerLock)
            {
                this.complexController?.Reset();
            }
        }

        /// Resets the TrimController's parameters to their startup value.
        public void ResetTrimController()
        {
            lock (controllerLock)
            {
                this.trimController?.Reset();
            }
        }

        /// <summary>
        /// Input reaches the joystick, trim and complex controllers, but only the active basic
        /// controllers; inactive ones receive nothing.
        /// </summary>
        public void UpdateJoystickInput(GamepadState gamepadState)
        {
            lock (controllerLock)
            {
                joystickController?.UpdateJoystickInput(gamepadState);
                trimController?.UpdateJoystickInput(gamepadState);
                complexController?.UpdateJoystickInput(gamepadState);
                foreach (var controller in basicControllers.Values)
                {
                    if (controller.IsActive)
                        controller.UpdateJoystickInput(gamepadState);
                }
            }
        }

        /// <summary>
        /// Reads the field without taking the lock and compares the exact runtime type, so a
        /// subclass of StationKeepingController would return false.
        /// </summary>
        public bool IsStationKeepingOn()
        {
            if (complexController == null)
                return false;
            return complexController.GetType() == typeof(StationKeepingController);
        }

        #region Utility functions
        /// <summary>
        /// Scans every loaded assembly for concrete BaseBasicController subclasses. Each must have
        /// a public constructor taking (ROVStatus, ROVControlState), because CreateBasicController
        /// passes exactly those two arguments.
        /// </summary>
        private Type[] GetAllBasicControllerTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypesSafe()).Where(p => typeof(BaseBasicController).IsAssignableFrom(p) && !p.IsAbstract).ToArray();
        }

        private IBasicController CreateBasicController(Type basicControllerType)
        {
            return (IBasicController)this.CreateController(basicControllerType, new object[] { status, controlState });
        }

        private T CreateJoystickController<T>() where T : IJoystickController
        {
            return this.CreateController<T>(new object[] { status, controlState });
        }

        /// <summary>
        /// Complex controllers must offer a constructor taking the status, the control state, a
        /// delegate to UpdateBasicController and a delegate to SetActivationFlag. Through these
        /// they update and switch basic controllers via this manager, so its incompatibility rules
        /// and lock still apply.
        /// </summary>
        private T CreateComplexController<T>() where T : IComplexController
        {
            return CreateController<T>(new object[] { status, controlState, new Func<BasicType, object, object>(this.UpdateBasicController), new Action<BasicType, bool>(this.SetActivationFlag) });
        }

        private T CreateController<T>(object[] args) where T : IController
        {
            return (T)Activator.CreateInstance(type: typeof(T), args: args);
        }

        private IController CreateController(Type type, object[] args)
        {
            return (IController)Activator.CreateInstance(type, args);
        }

        private void SetActivationFlags(BasicType[] activationFlags, bool activate)
        {
            foreach (var activationFlag in activationFlags)
            {
                SetActivationFlag(activationFlag, activate);
            }
        }

        /// <summary>
        /// True goes through AddBasicController, so incompatible partners are dropped; false goes
        /// through RemoveBasicController.
        /// </summary>
        private void SetActivationFlag(BasicType activationFlag, bool activate)
        {
            if (activate)
            {
                AddBasicController(activationFlag);
            }
            else
            {
                RemoveBasicController(activationFlag);
            }
        }

        protected void InvokeOnAddingComplexController(object sender, EventArgs e)
        {
            this.OnAddingComplexController?.Invoke(sender, e);
        }
        #endregion

        /// return the result of the active controllers
        public EMatrix GetWrench()
        {
            // Accumulates Control() from each active basic controller and from the joystick
            // controller.
            lock (controllerLock)
            {
                Wrench result = new Wrench();
                foreach (var controller in basicControllers.Values)
                {
                    if (controller.IsActive)
                        result += controller.Control();
                }
                if (joystickController != null)
                    result += joystickController.Control();
                // The complex controller's ReferenceControl is called, but its return value is not
                // added. The trim controller's output is added only when no complex controller is
                // present.
                if (complexController != null)
                    complexController.ReferenceControl();
                else
                    result += this.trimController.Control();

                // The offset is applied to the summed wrench, after all contributions are in.
                if (this.enableControlOffset)
                    result = this.ApplyControlOffsets(result);

                // Components are logged in the order roll, pitch and yaw moments, then surge, sway
                // and heave forces, which is the same order as the twist built in
                // ApplyControlOffsets.
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[0, 0], "Control Roll Moment", "Controller output");
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[1, 0], "Control Pitch Moment", "Controller output");
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[2, 0], "Control Yaw Moment", "Controller output");
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[3, 0], "Control Surge Force", "Controller output");
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[4, 0], "Control Sway Force", "Controller output");
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, result[5, 0], "Control Heave Force", "Controller output");
                return result;
            }
        }

        /// <summary>
        /// Builds a twist from the offsets, maps it with SE3.exp to a transform and multiplies the
        /// wrench by the adjoint of that transform. With all six offsets at zero, the twist is
        /// zero, exp gives the identity and the wrench comes back unchanged.
        /// </summary>
        private Wrench ApplyControlOffsets(Wrench wrench)
        {
            Twist controlDeltaT = new Twist { Utility.Convert.DegToRad(controlOffsetRoll), Utility.Convert.DegToRad(controlOffsetPitch), Utility.Convert.DegToRad(controlOffsetYaw), controlOffsetX, controlOffsetY, controlOffsetZ };
            EMatrix dTb = SE3.exp(controlDeltaT);

            EMatrix adjointTransformation = SE3.FADjoint(dTb);

            return new Wrench(adjointTransformation * wrench);
         }

        /// <summary>
        /// Publishes the offset fields to an editing grid, and each second argument is the exact
        /// name of one of those fields. SetClientObject and RestoreClientObject bracket the
        /// entries.
        /// </summary>
        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
         {
         DynamicClientObject.SetClientObject(dgc, this);


         dgc.addCategory("Offset control point");
         dgc.addBool("Enable offset point", "enableControlOffset", "Boolean to de/-activate control offset");
         dgc.addDoubleWithXYUnit("Offset X", "controlOffsetX", 1, "Measurment from ROV CoG to the control point");
         dgc.addDoubleWithXYUnit("Offset Y", "controlOffsetY", 1, "Measurment from ROV CoG to the control point");
         dgc.addDoubleWithXYUnit("Offset Z", "controlOffsetZ", 1, "Measurment from ROV CoG to the control point");
         dgc.addDoubleWithXYUnit("Offset Roll", "controlOffsetRoll", 1, "Measurment from ROV CoG to the control point in degrees");
         dgc.addDoubleWithXYUnit("Offset Pitch", "controlOffsetPitch", 1, "Measurment from ROV CoG to the control point in degrees");
         dgc.addDoubleWithXYUnit("Offset Yaw", "controlOffsetYaw", 1, "Measurment from ROV CoG to the control point in degrees");

         DynamicClientObject.RestoreClientObject(dgc);
         }

        public void Dispose()
        {
            lock (controllerLock)
            {
                // Any exception from the three steps is swallowed, and a failure in one step skips
                // the steps after it.
                try
                {
                    DisposeBasicControllers();
                    DisposeJoystickController();
                    DisposeComplexController();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Active controllers get OnRemoved without their flags being cleared, and then the table
        /// is emptied. After that, AddBasicController and RemoveBasicController return immediately
        /// for every type.
        /// </summary>
        private void DisposeBasicControllers()
        {
            foreach (var controller in this.basicControllers.Values)
                if (controller.IsActive)
                    controller.OnRemoved();
            this.basicControllers?.Clear();
        }
        private void DisposeJoystickController()
        {
            this.joystickController?.OnRemoved();
            this.joystickController = null;
        }
        private void DisposeComplexController()
        {
            this.complexController?.OnRemoved();
            this.complexController = null;
        }
    }
}
