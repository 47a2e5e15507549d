/*
 * Controllers that expose an OnReached event to subscribers.
 */
using System;

namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    interface IReachableController
    {
        event EventHandler OnReached;
    }
    
}
