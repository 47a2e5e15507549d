/*
 * Mission step that starts or stops camera recording, defaulting to Start. Its name and map label
 * follow the chosen state. It exports a line such as "CAMERAStart", preceded by a SIGNAL line when
 * instrument text exists.
 */
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using CaltaTec;

namespace NaviModel
{
	class RovCamera : RovMission.MissionBehavior, ISpiceBehavior
	{
		new public RovCameraModel EModel { get { return (RovCameraModel)base.EModel; } set { base.EModel = value; } }

		public RovCamera() {
			EModel = new RovCameraModel(base.EModel);
			EModel.Recording = RecordingState.Start;
		}

		public override bool isvalid()
		{
			return true;
		}

		public override void GetHeaderActions(ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));

			Mission.GetUploadAction(this, ac);
		}

		protected override void getLocalSettings(SelroNor.AutoControl.Handler v)
		{
			v.RadioEnum<RecordingState>("Recording", () => EModel.Recording, newValue => EModel.Recording = newValue);
			// The name is refreshed each time the form is built, so it matches the current
			// selection.
			EModel.Name = EModel.Recording == RecordingState.Start ? "Rov Camera Start" : "Rov Camera Stop";
		}

		protected override void OnOkClicked(SelroNor.AutoForm.Host h)
		{
			base.OnOkClicked(h);
			Refresh(this);
		}

		public string GetSpiceExportString()
		{
			// The enum value is appended by name, giving for example "CAMERAStop".
			string retStr = "CAMERA" + EModel.Recording;
			string instruments = GetInstrumentsExportString();
			if (!string.IsNullOrEmpty(instruments))
			{
				// With instruments "A" the result is "SIGNAL A\nCAMERAStart".
				retStr = "SIGNAL " + instruments + "\n" + retStr;
			}

			return retStr;
		}

		new public static string GetMenuName()
		{
			return "Camera";
		}

		public override void DrawGL(GLParameters glp)
		{
			base.DrawGL(glp);
			var pos = LastMissionBehaviourPosition();
			// The label is drawn at the previous step's position, when one exists.
			if(pos != null)
			glp.DrawString(pos, GetMapViewString(), -1, -1, false);
		}

		protected override string GetMapViewString()
		{
			if (EModel.Recording != RecordingState.Start)
				return "Rov Camera \nStop";
			else
				return "Rov Camera \nStart";
		}
	}
}
