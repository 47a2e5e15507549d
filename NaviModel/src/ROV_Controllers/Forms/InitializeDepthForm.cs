using System;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;

namespace NaviModel.ROV_Controllers.Forms;

/// <summary>
///     Form for forcing the depth sensor to be accurate. These methods fix the depth output, to be 0.0m in the air or -yy.yym
///     in the water.
/// </summary>
internal class InitializeDepthForm : AutoForm.Host {
    private AutoForm form;

    private readonly Action<double> SetWaterLevelOffset;

    private readonly Action InitializeDepthSensor;

    private double waterLevelOffset;

    public InitializeDepthForm(Action InitializeDepthSensor, Action<double> SetWaterLevelOffset) {
        this.InitializeDepthSensor = InitializeDepthSensor;
        this.SetWaterLevelOffset = SetWaterLevelOffset;
    }
        
    /// <summary>
    /// Only the first button (Apply) sends the offset. Any other index does nothing.
    /// </summary>
    private void OnClick(int index) {
        if (index != 0) return;
            
        SetWaterLevelOffset(this.waterLevelOffset);
    }

    private void OnCloseClick() {
        if (form == null) return;

        form.Close();
    }

    public void ExposeGui(Handler handler) {
        handler.DoubleButton("Water level offset", ref this.waterLevelOffset, GlobalUnitScheme.GetZUnitShortName(), 1, "Apply", this.OnClick);
        // Calibration runs directly through the caller's action. The water level offset only takes
        // effect when Apply is pressed.
        handler.Button("Initialize depth sensor", InitializeDepthSensor);
        handler.Button("Close", OnCloseClick);
    }
        
    public void ShowDialog() {
        form = new AutoForm(this, "Initialize depth", 300);
        form.ShowDialog("");
    }
}
