using System;
using Alvetro.Common.MGeometry;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>The "Intensity Histogram" and "Z value Histogram" commands: the cloud's values in a docked histogram window.</summary>
    public partial class MemoryPointCloud
    {
        /// <summary>The intensities of all points, binned after scaling by the intensity histogram multiplier.</summary>
        void onIntensityHistogram()
        {
            var h = new Histogram();
            foreach (var p in GetAllrgbiPoints())
                h.add((int)Math.Round(p.i * _intensityHistogramMultiplyer));
            showHistogram(ref _intensityHistogramForm, h, GetLabel() + ": intensity", 1 / _intensityHistogramMultiplyer);
        }

        /// <summary>The heights of all points in whole centimetres, labelled in metres.</summary>
        void onZHistogram()
        {
            var h = new Histogram();
            foreach (var p in GetAllrgbiPoints())
                h.add((int)Math.Round(p.z));
            showHistogram(ref _zHistogramForm, h, GetLabel() + ": Z value", 0.01);
        }

        /// <summary>Shows h in the cloud's window for it, docked at the bottom; the window is made again once closed.</summary>
        void showHistogram(ref SelroNor.HistogramForm form, Histogram h, string caption, double labelScale)
        {
            if (form == null || form.IsDisposed)
            {
                form = new SelroNor.HistogramForm();
                MainForm.setDocking(form, DockState.DockBottom);
            }
            form.setup(h, caption, false, labelScale);
            form.Show(GlobalSingleton.MF.DockPanel, DockState.DockBottom);
        }
    }
}
