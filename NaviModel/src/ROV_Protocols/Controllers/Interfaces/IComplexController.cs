/*
 * Complex controllers work on basic controllers only through delegates set from outside: one
 * updates a basic controller by type and one sets its activation flag, while the flag arrays list
 * the types to switch on and off.
 */
using System;

namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    interface IComplexController: IController
    {
        Func<BasicControllerType, object, object> UpdateBasicController { get; set; }
        bool ReferenceControl();

        BasicControllerType[] GetActivationFlags();
        BasicControllerType[] GetDeactivationFlags(); 

        Action<BasicControllerType, bool> SetActivationFlag { get; set; }

        void Initialize();
        
    }
}
