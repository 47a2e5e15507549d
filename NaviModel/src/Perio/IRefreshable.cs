/*
 * Accepts a refresh action registered by the caller.
 */
using System;

namespace NaviModel.Perio
{
    interface IRefreshable
    {
        void RegisterRefreshAction(Action Refresh);
    }
}
