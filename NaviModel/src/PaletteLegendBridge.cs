/*
 * Chooses which object supplies the palette legend, using three option objects held in a fixed
 * array: none, automatic choice among visible palette hosts, or one host the user picks. A
 * property-grid text button shows the current option's text and opens a context menu. Each menu
 * handler swaps the current option and refreshes the selected item. getPaletteLegend delegates to
 * the current option and may return null. Serialization stores the current option as one of the
 * same array's instances, so a chosen host stays inside the shared SpecificSource object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.dynamicGridContent;
using CaltaTec;
using NaviModel.Pointcloud.Memory;

namespace NaviModel
{
  /// <summary>
  /// Provides a PaletteLegend from a specific source or automatically
  /// from the first visible IPaletteHost
  /// </summary>
  internal class PaletteLegendBridge : ESerializable, IPropertyHost
  {
    /// <summary>
    /// Always one of the instances in choices; the constructor sets it to the automatic option.
    /// </summary>
    PaletteOption currentOption;

    /// <summary>
    /// Get the results
    /// </summary>
    public PaletteLegend getPaletteLegend()
    {
      return currentOption.getPaletteLegend();
    }


    /// <summary>
    /// Order matters: the constructor and menu handlers pick options by index 0, 1 and 2.
    /// </summary>
    PaletteOption[] choices = new PaletteOption[]
        {
          new NoneSource(),
          new AutoSource(),
          new SpecificSource()
        };


    public PaletteLegendBridge()
    {
      currentOption = choices[1];
    }

    public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
    {
    }

    public string GetTypeName()
    {
      throw new NotImplementedException();
    }

    public void GetDynamicGrid(dynamicGridContent dgc)
    {
      dgc.addTextButton("Source", getText, onClick, "");
    }

    void onClick()
    {
      new ContextMenuStrip()
      {
        Items =
        {
          {"<None>",null,onNone },
          {"<Auto>",null,onAuto },
          {"Select...",null,onSpecific},
        }
      }.Show(Cursor.Position);
    }

    public void onNone(object sender, EventArgs e)
    {
      currentOption = choices[0];
      refresh();
    }

    void onAuto(object sender, EventArgs e)
    {
      currentOption = choices[1];
      refresh();
    }

    void onSpecific(object sender, EventArgs e)
    {
      // Only selectables that implement IPaletteHost are offered to the user.
      var compatibleTargets = GlobalSingleton.DataModel
        .getSelectables<ENMSelectable>()
        .Where(k => k is IPaletteHost)
        .ToList();

      var target = GlobalSingleton.DataModel
        .getSelectableFromUser("Select Palette Host", GlobalSingleton.MF, compatibleTargets);

      // A cancelled pick leaves the current option and any earlier specific target unchanged.
      if (target == null)
        return;

      var option = choices[2] as SpecificSource;
      option.paletteHost.Target = target;
      currentOption = option;

      refresh();
    }

    void refresh()
    {
      // The ForceRefresh flag is set before the selected item is refreshed, so that refresh runs
      // with the new source already in place.
      Temp.setBool("ForceRefresh", true);
      var t = GlobalSingleton.DataModel.GetSelectedItem();
      GlobalSingleton.DataModel.Refresh(t);
    }

    string getText()
    {
      return currentOption.getText();
    }

    public void Serialize(ESerializer ser)
    {
      ser.SerializeOptions("Options", ref currentOption, choices);
    }

    abstract class PaletteOption : DynamicGridOption
    {
      internal abstract PaletteLegend getPaletteLegend();
      internal abstract string getText();
    }

    class NoneSource : PaletteOption
    {
      public override void GetDynamicGrid(dynamicGridContent dgc) { }
      public override void Serialize(ESerializer ser) { }
      internal override PaletteLegend getPaletteLegend() { return null; }
      internal override string getText() { return "<NONE>"; }
    }

    class AutoSource : PaletteOption
    {
      public override void GetDynamicGrid(dynamicGridContent dgc) { }
      public override void Serialize(ESerializer ser) { }

      internal override string getText()
      {
        return "<Auto>";
      }

      internal override PaletteLegend getPaletteLegend()
      {

        var everything = GlobalSingleton.DataModel
          .getSelectables<IPaletteHost>()
          .Cast<ENMSelectable>()
          .ToList();

        // The map view being drawn comes from Temp, with -1 when none is set. Visibility is judged
        // by that view's settings.
        var id = Temp.getInt("CURRENTLY_DRAWING_MAPVIEW", -1);
        var visible = everything
          .Where(k => k.getViewSettings(id).EModel.visible)
          .ToList();

        //Prefer DBSurvey
        var db = GlobalSingleton.DataModel.getDbSurvey();


        // Priority is the DB survey if it is visible, then the first visible point cloud with no
        // children, then the first visible host in list order. The result is null when nothing is
        // visible.
        if (visible.Contains(db))
          return db?.getPaletteLegend();
        foreach (var t in visible)
        {
          if (t is MemoryPointCloud pcm)
          {
            if (pcm.m_Children.Count == 0)
              return pcm?.getPaletteLegend();
          }
        }

        var src = visible.FirstOrDefault() as IPaletteHost;
        if (src == null)
          return null;

        return src.getPaletteLegend();
      }
    }

    class SpecificSource : PaletteOption
    {
      public NMReference<ENMSelectable> paletteHost = new NMReference<ENMSelectable>();

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {

      }

      public override void Serialize(ESerializer ser)
      {
        ser.SerializeReference(paletteHost, "Palette");
      }

      internal override string getText()
      {
        // With no target chosen, the button reads <NONE>.
        return paletteHost.Target?.GetLabel() ?? "<NONE>";
      }

      internal override PaletteLegend getPaletteLegend()
      {
        // Null when no target is set or the target does not implement IPaletteHost.
        return (paletteHost.Target as IPaletteHost)?.getPaletteLegend();
      }
    }
  }
}
