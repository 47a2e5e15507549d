using System;

namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    /// <summary>
    /// Basic controllers are keyed by their type, and only one complex controller is handled at a
    /// time.
    /// </summary>
    interface IControllerManager
    {
        void AddBasicController(BasicControllerType type);
        void AddJoystickController<T>() where T : IJoystickController;
        void AddComplexController<T>() where T : IComplexController;
        /// <summary>
        /// Raised when a complex controller is added, so listeners can react to the change of
        /// control mode.
        /// </summary>
        event EventHandler OnAddingComplexController;

        bool IsComplexControllerActive { get; }

        void RemoveBasicController(BasicControllerType type);
        void RemoveComplexController();
        void RemoveAll();

        /// <summary>
        /// The object returned is whatever the controller's own Update gives back, passed on
        /// untyped.
        /// </summary>
        object UpdateBasicController(BasicControllerType type, object updates);
        void UpdateJoystickController(object updates);
        /// <summary>
        /// One value is handed to the complex controller as it is; several (a key and its values)
        /// as one object[].
        /// </summary>
        object UpdateComplexController(params object[] updates);
        object UpdateTrimController(object updates);

        void ResetBasicController(BasicControllerType type);
        void ResetJoystickController();
        void ResetComplexController();
        void ResetTrimController();

    }
}
