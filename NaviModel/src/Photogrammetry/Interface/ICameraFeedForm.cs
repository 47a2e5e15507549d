/*
 * Disposable form contract that exposes its window Handle, a HandleCreated event, its WinForms
 * Control and an EDockForm.
 */
using System;
using SelroNor;

namespace NaviModel.Photogrammetry.Interface
{
    public interface ICameraFeedForm : IDisposable
    {
        IntPtr Handle { get; }
        event EventHandler HandleCreated;
        System.Windows.Forms.Control GetControl();
        EDockForm GetForm();
    }
}
