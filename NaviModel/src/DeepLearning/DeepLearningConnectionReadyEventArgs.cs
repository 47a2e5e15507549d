/*
 * Event data for a deep learning connection's ready state.
 */
using System;

namespace NaviModel.DeepLearning
{
    public class DeepLearningConnectionReadyEventArgs : EventArgs
    {
        public bool IsReady { get; set; }
    }
}
