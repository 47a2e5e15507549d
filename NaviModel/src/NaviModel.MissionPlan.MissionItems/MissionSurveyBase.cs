using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using ArmadaProtocol;
using NaviModel.ActionItems;
using NaviModel.RovMission;
using static NaviModel.DataModel;

namespace NaviModel.MissionPlan.MissionItems
{
    /// <summary>
    /// Base of the survey mission items: a lawn-mower pattern over a boundary line. "Survey
    /// pattern" shows the item's pattern settings (GetSurveySettings); OK hands them to
    /// OnLawnMowerPatternOK, where the item builds its lines. The survey's actions are those of its
    /// lines, in order.
    /// </summary>
    public abstract class MissionSurveyBase : MissionBehavior
    {
        private readonly NMReference<EDigitizedLine> boundaryRef = new NMReference<EDigitizedLine>();

        /// <summary>The line whose area the pattern covers.</summary>
        public EDigitizedLine Boundary
        {
            get { return boundaryRef.Target; }
            set { boundaryRef.Target = value; }
        }

        /// <summary>The settings the pattern dialog shows.</summary>
        protected virtual LawnMowerLineSettings GetSurveySettings()
        {
            return new LawnMowerLineSettings(LawnMowerLineSettings.OutputType.Runline, Boundary);
        }

        /// <summary>The user accepted the pattern settings.</summary>
        protected abstract void OnLawnMowerPatternOK(LawnMowerLineSettings pls, EDigitizedLine boundary);

        private void OnSurveyPattern()
        {
            var pls = GetSurveySettings();
            pls.speed = EModel.speed_mps;
            new SelroNor.AutoForm(pls, "Survey pattern", 300, true).Show(GlobalSingleton.MF,
                host => OnLawnMowerPatternOK(pls, pls.Boundary),
                host => LawnMowerLineSettings.OnCancelLawnMowerPatternClicked(pls));
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Survey pattern", programFeatures.General, OnSurveyPattern));
            Mission.GetUploadAction(this, ac);
        }

        /// <summary>Valid when every line of the survey is.</summary>
        public override bool isvalid()
        {
            return GetChildren<MissionBehavior>().All(o => o.isvalid());
        }

        public override List<UsvAction> GetUSVActions(ref string fromId)
        {
            var actions = new List<UsvAction>();
            foreach (var child in GetChildren<MissionControlItem>())
                actions.AddRange(child.GetUSVActions(ref fromId));
            return actions;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(boundaryRef, "Boundary");
        }
    }
}
