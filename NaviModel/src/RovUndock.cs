/*
 * Defines an undocking mission step whose only setting is which undocking state to use. The base
 * command handles settings, saving and header actions, and the subclass turns the state into a
 * command string for GetFlatfishExportString.
 */
using System;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using static SelroNor.AutoControl;

namespace NaviModel
{
    class RovUndock : RovUndockCommand, IFlatFishBehavior
    {
        public string GetFlatfishExportString()
        {
            // Undocking1 gives UNDOCK1 and any other state gives UNDOCK2. A non-empty instrument
            // string is put first on an INSTRUMENTS line.
            var outputString = _undockingState == UndockingState.Undocking1 ? "UNDOCK1" : "UNDOCK2";
            var instrumentStr = GetInstrumentsExportString();
            if (!string.IsNullOrEmpty(instrumentStr))
            {
                outputString = "INSTRUMENTS " + instrumentStr + "\n" + outputString;
            }
            return outputString;
        }

        public new static string GetMenuName()
        {
            return "Undocking";
        }
    }

    class RovUndockCommand : RovMission.MissionBehavior
    {

        /// <summary>
        /// Chosen in settings and saved under "UndockingState", defaulting to Undocking1 when
        /// absent.
        /// </summary>
        protected UndockingState _undockingState;

		public new static string s_GetTypeName()
		{
			return "UndockingBehavior";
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
			dgc.addEnum("Undocking State", nameof(_undockingState), "");
		}

		public override void GetHeaderActions(ActionItems.ActionCollection ac)
		{
			base.GetHeaderActions(ac);
		
			ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, this.OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
		}

		/// <summary>
		/// Choosing a state also renames the step to the state's friendly name, or an empty name if
		/// it has none.
		/// </summary>
		protected override void getLocalSettings(Handler v)
		{
			v.RadioEnum("Undocking Type", ref _undockingState);
            EModel.Name = _undockingState.FriendlyName() ?? "";
        }

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeEnum(ref _undockingState, "UndockingState", UndockingState.Undocking1);
		}

		
	}
}
