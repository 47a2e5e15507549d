/*
 * Docking behavior that extends RovDockCommand with a use-SPD flag and renders both as a
 * plain-text command for ISpiceBehavior export. Settings and serialization run the base class
 * first, then add the flag.
 */
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.Behaviors;
using static SelroNor.AutoControl;
using Alvetro.Utils;

namespace NaviModel
{
	public class RovDocking : RovDockCommand, ISpiceBehavior
	{
	    public enum DockingState
	    {
	        [Extensions.FriendlyName("Docking 1")]
	        Docking1,
	        [Extensions.FriendlyName("Docking 2")]
	        Docking2
	    }

	    public new RovDockingModel EModel
		{
			get { return (RovDockingModel)base.EModel; }
			set { base.EModel = value; }
		}

		public static string s_GetTypeName()
		{
			return "DockingBehavior";
		}

		public RovDocking()
		{
			EModel = new RovDockingModel(base.EModel);
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public override bool isvalid()
		{
			return true;
		}

		public override void GetHeaderActions(ActionItems.ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
			Mission.GetUploadAction(this, ac);
		}

		protected override void getLocalSettings(Handler v)
		{
			base.getLocalSettings(v);

			// The SPD checkbox is offered only for Docking1. This matches the export, where
			// Docking2 ignores _useSPD.
			if (_dockingState == DockingState.Docking1)
			{
				v.Check2("use SPD", () => EModel._useSPD, (bool x) => EModel._useSPD = x);
			}

       		EModel.Name = _dockingState.FriendlyName() ?? "";
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			 // Stored under the key "DockingType" after the base class has written DockingState;
			 // the default is false.
			 ser.SerializeBool(() => EModel._useSPD, (bool x) => EModel._useSPD = x, "DockingType", false);
		}

		public string GetSpiceExportString()
		{
			string a;
			a = EModel._useSPD ? "1" : "0";

            // For example, Docking1 with the flag set gives "DOCKING1 USE_SPD=1", and Docking2
            // always gives "DOCKING2".
            string dockingCommand = _dockingState == DockingState.Docking1 ? "DOCKING1 USE_SPD=" + a : "DOCKING2";

            string signalCommand = GetInstrumentsExportString();

			// A non-empty instrument string goes on its own line before the command, e.g. "SIGNAL
			// <instruments>\nDOCKING2".
			if (!string.IsNullOrEmpty(signalCommand))
			{
				dockingCommand = "SIGNAL " + signalCommand + "\n" + dockingCommand;
			}

			return dockingCommand;
		}

		public static string GetMenuName()
		{
			return "Docking";
		}
	}
}
