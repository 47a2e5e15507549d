/*
 * Base class for selection filters. Each filter pairs an ISVPSelectionFilter with a WinForms
 * settings panel, a dynamic-grid description and cloning. ToString returns FilterName, so lists
 * show each filter by its name.
 */
using SelroNor;
using Alvetro.SVProfiles;
using System;
using System.Windows.Forms;

namespace NaviModel.SVProfiles
{
    public abstract class AbstractNMSelectionFilter : ICloneable
    {
        abstract public string FilterName { get; }
        abstract public string FilterHelpText { get; }

        abstract public ISVPSelectionFilter GetFilter();
        abstract public UserControl GetFilterControl();
        abstract public void GetDynamicGrid(dynamicGridContent dgc);
        abstract public object Clone();
        public override string ToString()
        {
            return FilterName;
        }
    }
}
