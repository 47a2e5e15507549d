/*
 * Owners that supply a second label and a list of labels.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.RawIoMonitor
{
    public interface IOwnerWithDifferentLabels
    {
        string GetLabel2();
        List<String> GetLabelsList();
    }
}
