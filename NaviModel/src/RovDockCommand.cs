/*
 * Mission behavior that carries one docking choice, _dockingState. The choice shows as an enum in
 * the dynamic grid and as a radio group in the settings form, where it also renames the model to
 * the choice's friendly name. Serialize stores it under "DockingState" with Docking1 as the
 * default.
 */
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using SelroNor;
using NaviModel.ActionItems;
using System;
using NaviModel.MissionPlan;
using Alvetro.Utils;

namespace NaviModel
{
	public class RovDockCommand : RovMission.MissionBehavior
	{
		/// <summary>
		/// Shared with the RovDocking subclass. It starts at Docking1, the first enum member, until
		/// the settings form or deserialization changes it.
		/// </summary>
		protected RovDocking.DockingState _dockingState;

		public static string s_GetTypeName()
		{
			return "DockBehavior";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public override bool isvalid()
		{
			return true;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addEnum("Docking State", "_dockingState");
		}

		public override void GetHeaderActions(ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
			Mission.GetUploadAction(this, ac);
		}

		protected override void getLocalSettings(Handler v)
		{
			v.RadioEnum("Docking Type", ref _dockingState);

			EModel.Name = _dockingState.FriendlyName() ?? "";
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

		    ser.SerializeEnum(ref _dockingState, "DockingState", RovDocking.DockingState.Docking1);
		}
	}
}
