/*
 * Builds the patch test window around one calibration of the blocks given. The constructor creates
 * that calibration in the static MBECalibrationObject and validates it. Only after that does it
 * build a tab holding a dock panel, with the control panel and the cross and long profiles.
 * GetControl creates each control bound to the calibration, and CreateProfile creates each
 * profile. Because the calibration is static, all controls share it, and each new window replaces
 * it. Closing the window clears keepRunning on every scan.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.MBE;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.MBE_Calibration
{
    /// <summary>
    /// The patch test window: the calibration of the blocks given (MBECalibrationObject, one window at a
    /// time) with a control panel (the blocks, the heads, the scatter plot and the log; more controls
    /// through GetControl) and a cross and a long profile through the data, docked in a tab.
    /// </summary>
    public partial class MBE_Calibration_MainWindow : Form
    {
        /// <summary>The calibration the open patch test window works on.</summary>
        public static MBECalibration MBECalibrationObject;

        private readonly TabControl tabControl1 = new TabControl { Dock = DockStyle.Fill };
        private readonly DockPanel dockPanel1 = new DockPanel { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.DockingWindow, Theme = new PlainTheme() };

        public MBE_Calibration_MainWindow(List<NaviEditBlock> blocks, string xyzOutputPath)
        {
            Text = "Patch test";
            Size = new Size(1200, 800);
            try
            {
                // On a validation failure or an exception, the error is shown and the form is
                // disposed before any control is added. The caller then gets back a disposed form
                // with no controls.
                MBECalibrationObject = new MBECalibration(blocks, null, xyzOutputPath);
                string error;
                if (!MBECalibrationObject.Validate(out error))
                {
                    EMessageBox.ShowError(error, Text);
                    Dispose();
                    return;
                }
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, Text);
                Dispose();
                return;
            }
            var page = new TabPage(Text);
            page.Controls.Add(dockPanel1);
            tabControl1.TabPages.Add(page);
            Controls.Add(tabControl1);

            var panel = new MBEControlPanel(this) { TabText = "Controls" };
            // The four default controls are stacked top to bottom, and each wrapper is placed at
            // the sum of the heights above it. They are requested silently, and these kinds never
            // ask the user anyway.
            int y = 0;
            foreach (var type in new[] { ControlsToUse.Files, ControlsToUse.Headers, ControlsToUse.ScatterPlot, ControlsToUse.Log })
            {
                var w = new MBEControlDesignWrapper(GetControl(type, true, null), panel) { Location = new Point(0, y) };
                panel.Controls.Add(w);
                y += w.Height;
            }
            panel.Show(dockPanel1, DockState.Document);
            CreateProfile(MBECalibrationProfileControl.ProfileTypeEnum.CrossProfile, "Cross Profile", true);
            CreateProfile(MBECalibrationProfileControl.ProfileTypeEnum.LongProfile, "Long Profile", true);
            FormClosed += (s, e) =>
            {
                // Every scan of the shared calibration gets keepRunning set to false once the
                // window has closed.
                foreach (var scan in MBECalibrationObject.scans)
                    scan.keepRunning = false;
            };
        }

        /// <summary>
        /// A profile view through the data: from the first to the last vessel position of the first block
        /// (depths from its bounding box), or along easting where the block has no track yet.
        /// </summary>
        public EDockForm CreateProfile(MBECalibrationProfileControl.ProfileTypeEnum profileType, string text, bool show)
        {
            // Without a vessel track the profile runs from (0,0,0) to (1,0,0), which is one unit
            // along easting.
            EVector3D p0 = new EVector3D(0, 0, 0), p1 = new EVector3D(1, 0, 0);
            var first = MBECalibrationObject.scans.FirstOrDefault();
            var e = first?.collection?.vesselInfo?.list_posE?.vals;
            var n = first?.collection?.vesselInfo?.list_posN?.vals;
            if (e != null && n != null && e.Length > 0 && n.Length > 0)
            {
                // Depths come from the first block's bounding box scaled by 0.01: zmin = -4500
                // gives -45 at the start, and zmax sets the end. With no box, both ends are at 0.
                // The easting and northing arrays each use their own last element.
                double z0 = first.bb != null ? first.bb.zmin * 0.01 : 0, z1 = first.bb != null ? first.bb.zmax * 0.01 : 0;
                p0 = new EVector3D(e[0], n[0], z0);
                p1 = new EVector3D(e[e.Length - 1], n[n.Length - 1], z1);
            }
            var profile = new MBECalibrationProfileControl(profileType, p0, p1, text);
            if (show)
                profile.Show(dockPanel1, DockState.Document);
            return profile;
        }

        /// <summary>
        /// A control of the kind asked for, bound to the calibration; what it binds to is kept in its Tag
        /// (restored from vMeta when a saved panel is loaded): the option of a check box ("Tide", "SVP",
        /// "Bathy"), the head sensor and parameter of a slider or graph ("MB0|Rotation_X"), the text of a
        /// label or group box. Without vMeta the user chooses (the first choice when silent); null when the
        /// user cancels.
        /// </summary>
        public Control GetControl(ControlsToUse type, bool silence, List<string> vMeta)
        {
            // Only the first entry of vMeta is used.
            string meta = vMeta != null && vMeta.Count > 0 ? vMeta[0] : null;
            MBECalibration cal = MBECalibrationObject;
            switch (type)
            {
                case ControlsToUse.Files:
                    return FilesBox(cal);
                case ControlsToUse.Headers:
                    return HeadsBox(cal);
                case ControlsToUse.CheckBox:
                    {
                        // Any choice other than "Tide" and "SVP" drives bathy usage.
                        meta = meta ?? Choose(new List<string> { "Tide", "SVP", "Bathy" }, "Correction", silence);
                        if (meta == null)
                            return null;
                        // Bathy starts unchecked and the others start checked. The initial Checked
                        // is set before the handler is attached, so the calibration is told only
                        // when the user toggles the box.
                        var c = new CheckBox { Text = "Use " + meta, Tag = meta, AutoSize = true, Checked = meta != "Bathy" };
                        c.CheckedChanged += (s, e) =>
                        {
                            if (meta == "Tide") cal.SetTideUsage(c.Checked);
                            else if (meta == "SVP") cal.SetSVPUsage(c.Checked);
                            else cal.SetBathyUsage(c.Checked);
                        };
                        return c;
                    }
                case ControlsToUse.ComboBox:
                    {
                        // The Tag is always "SteppingType" and meta is not used. The items are the
                        // enum values, and the current one is selected from getStepType.
                        var c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Tag = "SteppingType" };
                        foreach (var t in Enum.GetValues(typeof(MBECalibration.SteppingTypes)))
                            c.Items.Add(t);
                        c.SelectedItem = cal.getStepType();
                        c.SelectedIndexChanged += (s, e) => cal.SetSteppingType((MBECalibration.SteppingTypes)c.SelectedItem);
                        return c;
                    }
                case ControlsToUse.ScatterPlot:
                    return new PatchTestScatterPlot(cal) { Size = new Size(400, 250) };
                case ControlsToUse.GroupBox:
                    // The group box and the label keep their text in Tag as well, so it can be
                    // restored. Without meta they take a default text.
                    return new GroupBox { Text = meta ?? "Group", Tag = meta ?? "Group", Size = new Size(200, 100) };
                case ControlsToUse.Label:
                    return new Label { Text = meta ?? "Label", Tag = meta ?? "Label", AutoSize = true };
                case ControlsToUse.Log:
                    return new LogTextBox(cal) { Multiline = true, ScrollBars = ScrollBars.Vertical, Size = new Size(400, 150) };
                case ControlsToUse.Slider:
                case ControlsToUse.Graph:
                    {
                        meta = meta ?? ChooseSetup(silence);
                        if (meta == null)
                            return null;
                        // meta must be "sensor|parameter" using names from the two VesselSetup
                        // enums, such as "MB0|Offset_X". A meta without '|' or with an unknown
                        // name throws.
                        string[] parts = meta.Split('|');
                        var sensor = (VesselSetup.Sensor)Enum.Parse(typeof(VesselSetup.Sensor), parts[0]);
                        var parameter = (VesselSetup.Parameter)Enum.Parse(typeof(VesselSetup.Parameter), parts[1]);
                        if (type == ControlsToUse.Slider)
                            return new MBESliderControl(cal, sensor, parameter);
                        return new PatchTestGraph(cal, sensor, parameter);
                    }
            }
            // Any other kind gives null.
            return null;
        }

        private static FileGroupBox FilesBox(MBECalibration cal)
        {
            var box = new FileGroupBox { Text = "Blocks" };
            var checks = new List<CheckBox>();
            int y = 20;
            foreach (var scan in cal.scans)
            {
                var c = new CheckBox { Text = scan.name, Checked = scan.blockVisible, Location = new Point(10, y), AutoSize = true };
                checks.Add(c);
                // Each toggle sends the names of all boxes checked at that moment, so blocks are
                // identified by their names. By the time the user can click, checks holds every
                // box.
                c.CheckedChanged += (s, e) => cal.EnsureBlocksUsed(checks.Where(k => k.Checked).Select(k => k.Text).ToList());
                box.Controls.Add(c);
                y += 24;
            }
            return box;
        }

        private static HeaderGroupBox HeadsBox(MBECalibration cal)
        {
            var box = new HeaderGroupBox { Text = "Heads" };
            var h0 = new CheckBox { Text = cal.getSounderName(0) ?? "Head 0", Checked = true, Location = new Point(10, 20), AutoSize = true };
            // Head 1 is disabled unless the sounder is dual-head. Either box sends both states
            // together. A sounder without a name falls back to "Head 0" or "Head 1".
            var h1 = new CheckBox { Text = cal.getSounderName(1) ?? "Head 1", Checked = true, Location = new Point(10, 44), AutoSize = true, Enabled = cal.isDualhead() };
            EventHandler changed = (s, e) => cal.SetHeadVisible(h0.Checked, h1.Checked);
            h0.CheckedChanged += changed;
            h1.CheckedChanged += changed;
            box.Controls.Add(h0);
            box.Controls.Add(h1);
            return box;
        }

        private static string Choose(List<string> items, string caption, bool silence)
        {
            // Silent mode takes the first item without asking, so items must not be empty. A
            // negative answer from GetUserValue means the user cancelled and gives null.
            if (silence)
                return items[0];
            int i = EUtil.GetUserValue(caption, "Patch test control", items);
            return i < 0 ? null : items[i];
        }

        private static string ChooseSetup(bool silence)
        {
            var items = new List<string>();
            // Lists every parameter from Offset_X up to but not including MaxParameter, first for
            // MB0 and then for MB1. The silent choice is therefore "MB0|Offset_X".
            foreach (VesselSetup.Sensor s in new[] { VesselSetup.Sensor.MB0, VesselSetup.Sensor.MB1 })
                for (var p = VesselSetup.Parameter.Offset_X; p < VesselSetup.Parameter.MaxParameter; p++)
                    items.Add(s + "|" + p);
            return Choose(items, "Sensor and parameter", silence);
        }
    }
}
