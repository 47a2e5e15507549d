/*
 * Turns dropped files into TIN surveys: readable files are offered as a "TIN model" drop action,
 * and Load splits the chosen files into point clouds (.xyz) and everything else. Clouds all share
 * one scale transform and go through a choice of merging into the active TIN, building one new
 * TIN, or building one per file. Every non-cloud file gets its own new survey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
  public class TinSurveyDragDrop
  {
    private class action
    {
      public string name;
      public int id;
      public action(string name, int id)
      {
        this.name = name;
        this.id = id;
      }
    }
    /// <summary>
    /// Keeps only files that exist and pass canReadFile, and registers Load as the handler for the
    /// filtered list, keeping the original userDrop flag.
    /// </summary>
    public static void _GetDropActions(DropInfo di, DropActions da)
    {
      var tins = new List<EFileInfo>();
      foreach (var fni in di.Files)
      {
        if(fni.Exists)
          if (canReadFile(fni))
            tins.Add(fni);
      }

      DropInfo dropInfo = new DropInfo(tins, di.userDrop);
      da.Add(dropInfo, "TIN model", Load, "TIN");
    }

    public static void Load(DropInfo dropInfo)
    {
      var files = dropInfo.Files;
      bool userDrop = dropInfo.userDrop;

      if (files.Count() <= 0)
        return;

      // Any file not ending in ".xyz" counts as a TIN file, so .tin, .edm, .epdm and LandXML files
      // all go to loadTinFiles.
      List<EFileInfo> clouds = files.Where(k => ispcfile(k.fn)).ToList();
      List<EFileInfo> tins = files.Where(k => istinfile(k.fn)).ToList();

      // scale transform at start:
      var transform = userDrop ?
                            ScaleFinder.GetSourceImportInfoFromUserOnce(clouds): // user chooses scale
                            Alvetro.Common.Utils.SourceTransform.defaultTransform(); // no scaling
      // Clouds are loaded before TIN files, and only clouds use the transform.
      loadCloudFiles(clouds.Select(k => k.fn).ToList(), transform);
      loadTinFiles(tins.Select(k => k.fn).ToList());
    }

    private static void loadCloudFiles(List<string> clouds, Alvetro.Common.Utils.SourceTransform transform)
    {
      if (clouds.Count == 0)
        return;

      // reached holds the chosen action id, and -1 means the user still has to be asked.
      int reached = -1;
      TinSurvey tin = GlobalSingleton.DataModel.GetSurvey() as TinSurvey;
      var actions = new List<action>();
      int MergeInto = 0, NewSurvey = 1, EachFile = 2, Cancel = 3;

      // One file with no active TIN skips the dialog and behaves as "each file", so the new survey
      // is named after that file.
      if (clouds.Count == 1 && tin == null)
        reached = EachFile;
      else if (clouds.Count == 1 && tin != null)
      {
        actions.Add(new action("Merge into active TIN", MergeInto));
        actions.Add(new action("Create a new TIN", NewSurvey));
        actions.Add(new action("Cancel", Cancel));
      }
      else if (clouds.Count > 1 && tin == null)
      {
        actions.Add(new action("Create one new TIN", NewSurvey));
        actions.Add(new action("Create a TIN for each file", EachFile));
        actions.Add(new action("Cancel", Cancel));
      }
      else if (clouds.Count > 1 && tin != null)
      {
        actions.Add(new action("Merge into active TIN", MergeInto));
        actions.Add(new action("Create one TIN", NewSurvey));
        actions.Add(new action("Create a TIN for each file", EachFile));
        actions.Add(new action("Cancel", Cancel));
      }

      if (reached == -1)
      {
        // The dialog returns the index of the chosen button, and the labels are joined with '|'.
        // actions maps that index to an id. For example, with 3 files and an active TIN, button 2
        // maps to EachFile.
        reached = Alvetro.Utils.EMessageBox.Show(clouds.Count == 1 ? "What to do with this file?" : "What to do with these " + clouds.Count + " files?", "TIN", string.Join("|", actions.Select(k => k.name)));
        reached = actions[reached].id;
      }

      // Cancel matches none of the branches below, so nothing is loaded.
      if (reached == MergeInto)
      {
        tin.LoadFilesQ(clouds, transform);
      }
      else if (reached == NewSurvey)
      {
        TinSurvey ns = new TinSurvey();
        ns.EModel.Name = namefromfiles(clouds);
        ns.LoadFilesQ(clouds, transform);
        ns.addToProject();
      }
      else if (reached == EachFile)
      {
        foreach (var cloud in clouds)
        {
          TinSurvey ns = new TinSurvey();
          ns.EModel.Name = Path.GetFileNameWithoutExtension(cloud);
          var list = new List<string>();
          list.Add(cloud);
          ns.LoadFilesQ(list, transform);
          ns.addToProject();
        }
      }
    }

    /// <summary>
    /// One file gives its name without extension, and several give the fixed name "TIN".
    /// </summary>
    private static string namefromfiles(List<string> clouds)
    {
      if (clouds.Count == 1)
        return (Path.GetFileNameWithoutExtension(clouds[0]));
      else
        return "TIN";
    }

    private static void loadTinFiles(List<string> tins)
    {
      foreach (var tin in tins)
      {
        TinSurvey ns = new TinSurvey();
        ns.EModel.Name = Path.GetFileNameWithoutExtension(tin);
        var list = new List<string>();
        list.Add(tin);
        // Uses LoadFiles with no transform, unlike the cloud path.
        ns.LoadFiles(list);
        ns.addToProject();
      }
    }

    static private bool ispcfile(string fn)
    {
      return fn.EndsWith(".xyz", StringComparison.InvariantCultureIgnoreCase);
    }
    static private bool istinfile(string fn)
    {
      return !ispcfile(fn);
    }

    /// <summary>
    /// Extension checks are exact string comparisons. An .xml file is accepted only if it is ASCII
    /// and one of its first three lines, trimmed, starts with "&lt;LandXML".
    /// </summary>
    public static bool canReadFile(EFileInfo fn)
    {
      if (fn.FileExtension == ".tin")
        return true;
      if (fn.FileExtension == ".xyz")
        return true;
      if (fn.FileExtension == ".edm")
        return true;
      if (fn.FileExtension == ".epdm")
        return true;
      if (fn.FileExtension == ".xml" && fn.IsAscii)
        for (int i = 0; i < 3; i++)
          if (fn.GetLine(i).Trim().StartsWith("<LandXML"))
            return true;

      return false;
    }


  }
}
