/*
 * Maps coverage assist settings to and from the HK2_SupervisorCoverageAssistSettings message used
 * in supervised mode. onSupervisorChangeCoverageAssistSettings copies the message into fresh
 * SuggestedLines and SmoothLines settings and a SupervisorSettings form object, then shows a modal
 * AutoForm. Only if that dialog is confirmed does it write the edited values back into the same
 * message, which is returned either way. GetSettings builds such a message from a live
 * CoverageAssist, and CoverageAssist.ApplySettings performs the reverse write.
 */
using SelroNor;
using static SelroNor.AutoControl;
using NaviSuiteCommunication;

namespace NaviModel
{
  public partial class CoverageAssist
  {
    public class SupervisorSupervisedMode
    {
      /// <summary>
      /// The message s is changed in place and also returned, so callers can use either reference.
      /// </summary>
      public static HK2_SupervisorCoverageAssistSettings onSupervisorChangeCoverageAssistSettings(HK2_SupervisorCoverageAssistSettings s)
      {
        SuggestedLines.Settings sls = new SuggestedLines.Settings
        {
          openingAngle = s.K3_OpeningAngle,
          overlap_m = s.K4_Overlap,
          smooth = s.K2_Smooth,
          sonarz_cm = s.ZOffset_m,
        };
        SmoothLines.Settings sls2 = new SmoothLines.Settings
        {
          strength = s.K1_smooth
        };

        SupervisorSettings cas = new SupervisorSettings
        {
          UpdateInterval = s.UpdateInterval,
          ExtendRunline_m = s.ExtendRunline_m,
          TurnRadius_m = s.TurnRadius_m,
          smoothSettings = sls2,
          suggestedLinesSettings = sls,
          SamplingDetail = (Edges.SamplingDetail)s.SamplingDetail,
          ExclusionZoneStrategy = (ExclusionZoneStrategy)s.ExclusionZoneStrategy,
          ExclusionZoneOffset_m = s.ExclusionZoneOffset
        };
        AutoForm form = new AutoForm(cas, "Coverage Assist [Supervisor]", 400);
        // On cancel nothing is written back, and s returns with its original values.
        if (form.ShowDialog(GlobalSingleton.MF))
        {
          s.UpdateInterval = cas.UpdateInterval;
          s.ExtendRunline_m = cas.ExtendRunline_m;
          s.TurnRadius_m = cas.TurnRadius_m;
          s.SamplingDetail = (int)cas.SamplingDetail;
          // Slider values are read back through sls and sls2, the settings objects that were
          // assigned to cas.
          s.K3_OpeningAngle = sls.openingAngle;
          s.K4_Overlap = sls.overlap_m;
          s.K2_Smooth = sls.smooth;
          s.ZOffset_m = sls.sonarz_cm;
          s.K1_smooth = sls2.strength;

          // The dialog fields for strategy and offset are filled from s, so OK writes back the
          // edited values.
          s.ExclusionZoneStrategy = (int)cas.ExclusionZoneStrategy;
          s.ExclusionZoneOffset = cas.ExclusionZoneOffset_m;
        }
        return s;
      }

      /// <summary>
      /// Enums travel as ints, so SamplingDetail and ExclusionZoneStrategy must keep the same
      /// member order wherever the message is cast back, as in ApplySettings.
      /// </summary>
      public static HK2_SupervisorCoverageAssistSettings GetSettings(CoverageAssist ca)
      {
        return new HK2_SupervisorCoverageAssistSettings
        {
          BoundaryLineGuid = ca.boundary.GUID,
          UpdateInterval = ca.K6,
          ExtendRunline_m = ca.extendRunline_m,
          TurnRadius_m = ca.turnRadius_m,
          SamplingDetail = (int)ca.K5,
          K3_OpeningAngle = ca.suggestedLineSettings.openingAngle,
          K4_Overlap = ca.suggestedLineSettings.overlap_m,
          K2_Smooth = ca.suggestedLineSettings.smooth,
          ZOffset_m = ca.suggestedLineSettings.sonarz_cm,
          K1_smooth = ca.smoothLineSettings.strength,
          ExclusionZoneOffset = ca._offsetFromExclusionZones_m,
          ExclusionZoneStrategy = (int)ca._exclusionZoneStrategy
        };
      }

      /// <summary>
      /// Mirrors the field layout of CoverageAssist.getLocalSettings, but edits these copies
      /// instead of a live instance.
      /// </summary>
      class SupervisorSettings : CoverageSettings
      {
        public int UpdateInterval;
        public double ExtendRunline_m;
        public double TurnRadius_m;
        public Edges.SamplingDetail SamplingDetail;
        public ExclusionZoneStrategy ExclusionZoneStrategy;
        public double ExclusionZoneOffset_m;

        public override void ExposeGui(Handler v)
        {
          v.Int("Update Interval", ref UpdateInterval, "sec");


          v.LabelHeader("Create");
          v.DoubleWithXYUnit("Extend runline outside boundary", ref ExtendRunline_m);
          v.DoubleWithXYUnit("Vessel turn radius", ref TurnRadius_m);
          v.RadioEnum<Edges.SamplingDetail>("Sampling detail", ref SamplingDetail, false);
          v.RadioEnum<ExclusionZoneStrategy>("Exclusion Zone Avoidance Strategy", ref ExclusionZoneStrategy, true);
          // The offset row only appears while the Edges strategy is selected, the same rule used
          // by getLocalSettings and GetDynamicGrid.
          if (ExclusionZoneStrategy == ExclusionZoneStrategy.Edges)
          {
            v.DoubleWithXYUnit("Exclusion Zone Offset", ref ExclusionZoneOffset_m);
          }
          
          // The base sliders are drawn last so they follow the Create section.
          base.ExposeGui(v);
        }
      }
    }
  }
}
