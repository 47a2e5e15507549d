/*
 * Lets a docking host query a streaming or video control for its WinForms control, TimeSpan
 * position, slider height and visibility, dock state and managing form.
 */
using System;
using System.Windows.Forms;

using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Workspace;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.VideoDisplay
{
    // Interface for making something that can plotted into Dock-Panels.
    public interface IStreamingAndVideoControl 
    {
        Control GetController();

        TimeSpan GetPosition();
        
        int GetSliderHeight();

        bool IsSliderVisible();

        DockState GetDockState();

        EDockForm GetManagerForm();
    }
}
