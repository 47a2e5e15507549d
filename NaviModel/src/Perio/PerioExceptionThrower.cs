/*
 * Static hook PerioManager.BecomeActive calls with each config key and the produced group's id.
 */
using NaviModel.Perio.Clustering;
using System;

namespace NaviModel.Perio
{
    public static class PerioExceptionThrower
    {
        public static void ThrowIfIdDiffers_Debug(string type, Guid configId, Guid producedId)
        {
        }
    }
}
