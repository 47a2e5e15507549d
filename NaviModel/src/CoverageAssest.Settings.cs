/*
 * Defines the settings objects that AutoForm dialogs edit. CoverageSettings puts sliders on the
 * SmoothLines and SuggestedLines settings it holds. CoverageAssistSettings only asks for a
 * boundary, which toggle uses before it creates a CoverageAssist.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.ESelectable;

namespace NaviModel
{
  public partial class CoverageAssist : ENMSelectable
  {
    public class CoverageSettings : Host
    {
      public SmoothLines.Settings smoothSettings;
      public SuggestedLines.Settings suggestedLinesSettings;

      /// <summary>
      /// Virtual so that SupervisorSettings can draw its own fields first and then call this to add
      /// the same four sliders. Overlap is limited to 0..10 and opening angle to 1..170.
      /// </summary>
      public virtual void ExposeGui(Handler v)
      {
        v.Slider("Edge smooth strength", ref smoothSettings.strength);
        v.Slider("Suggest line smooth", ref suggestedLinesSettings.smooth);
        v.Slider("Overlap", ref suggestedLinesSettings.overlap_m,0,10,false,true,"",5);
        v.Slider("Opening angle", ref suggestedLinesSettings.openingAngle,1,170);
      }
    }

    class CoverageAssistSettings : Host
    {
      public void ExposeGui(Handler v)
      {
        BoundarySelectContextButtonHelper.addBoundary2(v, "Boundary", boundary);
      }

      public NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
    }
  }
}
