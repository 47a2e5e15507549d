/*
 * Builds a settings panel that edits the ROV frame's thrusters and flaps in place. Every ExposeGui
 * pass copies actuator and frame properties into locals, lets the handler widgets change them, and
 * writes them straight back. While the configuration is hidden, each pass resets all thruster and
 * flap trims to their zero values. After drawing, dirty checks forward the show flag to the
 * config-showing manager and spread the software maximum PWM, with a mirrored minimum, to every
 * thruster.
 */
namespace NaviModel.ROV_Controllers.Settings.BlueROV_Settings {
	using System.Linq;
	using SelroNor;
	using static SelroNor.AutoControl;
	using Alvetro.Utils;
	using NaviModel.ROV_Protocols.Control_Allocation;
	using NaviModel.ROV_Protocols.ROV_Frame_Information;
	using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
	using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
	using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
	using Alvetro.Common.Utils;

	internal class ThrusterSpinDirectionSettings: AutoForm.Host {
		private readonly BaseROVFrame rovFrame;

		private bool shouldShowThrusterConfiguration;
		private double sw_maxPwm;
		private double maxPwm;
		private double minPwm;
		private double zeroPwm;
			
		private IUpdateable configShowingManager;

		public ThrusterSpinDirectionSettings(BaseROVFrame rovFrame, IUpdateable configShowingManager) {
			this.rovFrame = rovFrame;
			this.configShowingManager = configShowingManager;

			// The PWM limits for the whole panel come from the first actuator whose type is
			// Thruster.
			BaseThruster thruster = (BaseThruster)this.rovFrame.ActuatorFrame.Actuators.Find(actuator => actuator.GetActuatorType() == ActuatorType.Thruster);
			this.maxPwm = thruster.GetMaxValue();
			this.minPwm = thruster.GetMinValue();
			this.zeroPwm = thruster.GetZeroValue();
			this.sw_maxPwm = thruster.SoftwareMaxValue;
		}

		private void InsertSpacing(Handler handler) {
			handler.Label("  ");
		}

		private void ShowThrusterConfiguration(Handler handler) {
			ShowMaxOutputSlider(handler);
			ShowThrusterInfo(handler);
			InsertSpacing(handler);
			ShowCenterOfMassInfo(handler);
			InsertSpacing(handler);
			ShowCenterOfBuoyancyInfo(handler);
			// The export button only appears for a BlueROVFrame, which matches the type test in
			// OnExportFrame.
			if (this.rovFrame is BlueROVFrame)
				ShowExportFrame(handler);
		}

		private void ShowMaxOutputSlider(Handler handler) {
			// The slider runs from the zero value up to the hardware maximum. The change reaches
			// the thrusters in DirtyChecks, not here.
			handler.Slider("Maximum PWM: ", ref this.sw_maxPwm, this.zeroPwm, this.maxPwm, false, true);
		}

		private void ShowThrusterInfo(Handler handler) {
			// Thrusters are listed before flaps, and the explicit element type in each foreach
			// casts the filtered actuators.
			foreach (BaseThruster actuator in this.rovFrame.ActuatorFrame.Actuators.Where(actuator=> actuator.GetActuatorType() == ActuatorType.Thruster)) {
				CreateActuatorLabel(handler, actuator);
				CreateActuatorBrokenCheck(handler, actuator);
				CreateThrusterPolarityCheck(handler, actuator);
				CreateThrusterRotationCheck(handler, actuator);
				CreateThrusterSlider(handler, actuator);
			}
			foreach (BaseFlap flap in this.rovFrame.ActuatorFrame.Actuators.Where(actuator=> actuator.GetActuatorType() == ActuatorType.Flap)) {
				CreateActuatorLabel(handler, flap);
				CreateActuatorBrokenCheck(handler, flap);
				CreateFlapRotationCheck(handler, flap);
				CreateFlapSlider(handler, flap);
			}
			CreateResetButton(handler);
		}

		private void ShowCenterOfMassInfo(Handler handler) {
			// Properties cannot be passed by ref, so the offsets go through locals and are written
			// back on every pass, whether changed or not.
			var com_x = this.rovFrame.CenterOfMass.Fore;
			var com_y = this.rovFrame.CenterOfMass.Starboard;
			var com_z = this.rovFrame.CenterOfMass.Down;
			handler.SliderWithXYUnit("COM Offset X", ref com_x, -1, 1);
			handler.SliderWithXYUnit("COM Offset Y", ref com_y, -1, 1);
			handler.SliderWithXYUnit("COM Offset Z", ref com_z, -1, 1);
			this.rovFrame.CenterOfMass.Fore = com_x;
			this.rovFrame.CenterOfMass.Starboard = com_y;
			this.rovFrame.CenterOfMass.Down = com_z;
		}

		private void ShowCenterOfBuoyancyInfo(Handler handler) {
			var com_x = this.rovFrame.CenterOfBuoyancy.Fore;
			var com_y = this.rovFrame.CenterOfBuoyancy.Starboard;
			var com_z = this.rovFrame.CenterOfBuoyancy.Down;
			handler.SliderWithXYUnit("COB Offset X", ref com_x, -1, 1);
			handler.SliderWithXYUnit("COB Offset Y", ref com_y, -1, 1);
			handler.SliderWithXYUnit("COB Offset Z", ref com_z, -1, 1);
			this.rovFrame.CenterOfBuoyancy.Fore = com_x;
			this.rovFrame.CenterOfBuoyancy.Starboard = com_y;
			this.rovFrame.CenterOfBuoyancy.Down = com_z;
		}

		private void ShowExportFrame(Handler handler) {
			handler.Button("Export frame", this.OnExportFrame);
		}
		private void OnExportFrame() {
			string folder = EFile.openFolderDialog();

			// The chosen folder is passed on as returned, and export happens only when the frame
			// is a BlueROVFrame.
			if (this.rovFrame is BlueROVFrame bvrf)
				BlueROVCustomFrameExporter.Export(folder, bvrf);
		}

		private void CreateActuatorLabel(Handler handler, BaseActuator actuator) {
			var prestring = "Thruster";
			if (actuator.GetActuatorType() == ActuatorType.Flap)
				prestring = "Flap";

			// Flaps are labelled Flap, every other actuator Thruster, followed by its Id.
			handler.Label($"{prestring} {actuator.Id}");
		}

		private void CreateActuatorBrokenCheck(Handler handler, BaseActuator actuator) {
			bool boolean = actuator.IsBroken;
			var prestring = "Thruster";
			if (actuator.GetActuatorType() == ActuatorType.Flap)
				prestring = "Flap";
			handler.Check2($"{prestring} {actuator.Id} Broken", ref boolean, false, true);
			actuator.IsBroken = boolean;
		}

		private void CreateThrusterRotationCheck(Handler handler, BaseThruster thruster) {
			// Any spin direction other than Clockwise shows as unchecked and is rewritten as
			// CounterClockwise after the first pass.
			bool boolean = thruster.SpinDirection == SpinDirection.Clockwise;
			handler.Check($"Thruster {thruster.Id} Clockwise", ref boolean, false, false, true);
			thruster.SpinDirection = boolean ? SpinDirection.Clockwise : SpinDirection.CounterClockwise;
		}

		private void CreateFlapRotationCheck(Handler handler, BaseFlap flap) {
			bool boolean = flap.SpinDirection == SpinDirection.Clockwise;
			handler.Check($"Flap {flap.Id} Clockwise", ref boolean, false,true, true);
			flap.SpinDirection = boolean ? SpinDirection.Clockwise : SpinDirection.CounterClockwise;
		}

		private void CreateThrusterPolarityCheck(Handler handler, BaseThruster thruster) {
			bool boolean = thruster.IncorrectWiring;
			handler.Check2($"Thruster {thruster.Id} Flip Polarity", ref boolean, false, true);
			thruster.IncorrectWiring = boolean;
		}

		private void CreateThrusterSlider(Handler handler, BaseThruster thruster) {
			var trim = thruster.Trim;
			// The slider limits trim to this thruster's own minimum and maximum, which are read
			// again on each pass.
			handler.Slider($"Thruster {thruster.Id} Thrust", ref trim, thruster.GetMinValue(), thruster.GetMaxValue());
			thruster.Trim = trim;
		}

		private void CreateFlapSlider(Handler handler, BaseFlap flap) {
			var trim = flap.Trim;
			handler.Slider($"Flap {flap.Id} Angle", ref trim, flap.GetMinValue(), flap.GetMaxValue());
			flap.Trim = trim;
		}

		private void CreateResetButton(Handler handler) {
			handler.Button("Reset PWMs", this.ZeroOutPWM);
		}

		/// <summary>
		/// Shared by the Reset button and by the hidden state of ExposeGui. Actuators other than
		/// thrusters and flaps keep their trim.
		/// </summary>
		private void ZeroOutPWM() {
			foreach (var actuator in this.rovFrame.ActuatorFrame.Actuators) {
				if (actuator.GetActuatorType() == ActuatorType.Thruster) {
					BaseThruster thruster = (BaseThruster) actuator;
					// Trim is set to the actuator's own zero value, not the panel-wide zeroPwm.
					thruster.Trim = actuator.GetZeroValue();
				}
				else if (actuator.GetActuatorType() == ActuatorType.Flap) {
					BaseFlap flap = (BaseFlap) actuator;
					flap.Trim = actuator.GetZeroValue();
				}
			}
		}
			
		/// <summary>
		/// Renders the GUI for the ThrusterSpinDirectionSettings class. 
		/// </summary>
		/// <param name="handler"></param>
		public void ExposeGui(Handler handler) {
			handler.Label("ROV Thruster Configuration");

			InsertSpacing(handler);

			handler.Check("Show thruster configuration", ref this.shouldShowThrusterConfiguration, true, true, true);

			InsertSpacing(handler);
			if (shouldShowThrusterConfiguration) {
				ShowThrusterConfiguration(handler);
			}
			else {
				// Hiding the configuration discards any trims, since they are reset again on every
				// pass until it is shown.
				ZeroOutPWM();
			}

			// Runs after the widgets so it sees the values edited during this pass.
			DirtyChecks();
		}

		private void DirtyChecks() {
			// Asserting that the changed PWM values are only updated once
			if (DirtyCheck.begin(this, "Show_config")
				.add(this.shouldShowThrusterConfiguration)
				.isDirty()) {
				configShowingManager.Update("showframe", this.shouldShowThrusterConfiguration);
			}
			
			// Each check is keyed by this instance and its own name, so the show flag and the
			// maximum are tracked apart.
			if(DirtyCheck.begin(this, "Max_PWM")
				.add(this.sw_maxPwm)
				.isDirty()) {
				foreach (var actuator in this.rovFrame.ActuatorFrame.Actuators.Where(actuator=> actuator.GetActuatorType() == ActuatorType.Thruster)) {
					var thruster = (BaseThruster) actuator;
					thruster.SoftwareMaxValue = this.sw_maxPwm;
					// The software minimum mirrors the maximum about the hardware midpoint. With
					// min 1100, max 1900 and a software max of 1700, the minimum becomes 1300.
					thruster.SoftwareMinValue = this.minPwm + this.maxPwm - this.sw_maxPwm;
				}
			}
		}
	}
}
