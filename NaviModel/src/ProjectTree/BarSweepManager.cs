/*
 * Manages bar sweep projects in the project tree, where each BarSweepManager instance is one
 * project. A project's sweep areas, loaded from .bsl or .sweep files, are grouped into
 * SweepDepthFolder children sorted by depth. A project comes from a folder that the user picks or
 * drops, and that folder must hold an Internal subfolder with .bsl files. Loose sweep files that
 * are dropped go into a project the user chooses. New projects are attached under the root bar
 * sweep manager and selected. Polyline editing is forwarded to the project's descendants, and the
 * unions of its depth folders can be exported to one ESRI shape file.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;

using Alvetro.Utils;
using SelroNor;

namespace NaviModel.ProjectTree
{
  public class BarSweepManager : ProjectTreeManager
  {
    public static string savefolder = "BarSweeps";
    public static string fileExtension = ".sweep";
    
    /// <summary>
    /// Override as type string does not match folder name.
    /// Is used for serializing ClassName attribute,
    /// Which gets restored in DataModel.CreateClassByName
    /// </summary>
    public static string s_GetTypeName()
    {
      return "BarSweep";
    }
    public override string GetTypeName()
    {
      return s_GetTypeName();
    }
    public BarSweepManager() : base(savefolder) { }
    
    public static void s_onBarSweep(ENMSelectable.logWindowParams param)
    {
      // get project folder with files .bsl
      string projectFolder = EUtil.GetUserFolder("Barsweep project folder?", "Bar sweep", "latest_barsweep", "");
      if(!Directory.Exists(projectFolder))
        return;

      addNewBarSweepProject(projectFolder);
    }
    
    /// <summary>
    /// A project is created only when Internal holds at least one .bsl file, so a wrong folder
    /// leaves the tree unchanged. The project takes the folder's name.
    /// </summary>
    private static void addNewBarSweepProject(string projectFolder)
    {
      var internal_folder = projectFolder+"\\Internal";
      if(!Directory.Exists(internal_folder)) return;
      var bsl_files = Directory.GetFiles(internal_folder, "*.bsl");
      if(bsl_files.Length == 0) return;

      var proj = createNewProject(Path.GetFileName(projectFolder));
      if(proj == null) return;

      proj.addSweepFiles(bsl_files);
      proj.onMoveTo();
    }
        
    /// <summary>
    /// Gives the project root for either the root or its Internal folder, or null when Internal has
    /// no .bsl files; Survey\Internal and Survey both give Survey.
    /// </summary>
    private static string getBarSweepProjectFolder(string fn)
    {
      // accept drops of the project folder or its Internal folder
      var root_folder = fn.EndsWith("\\Internal") ? Path.GetDirectoryName(fn) : fn;
      var internal_folder = root_folder + "\\Internal";
      if(!Directory.Exists(internal_folder)) return null;
      var bsl_files = Directory.GetFiles(internal_folder, "*.bsl");
      return bsl_files.Length == 0 ? null : root_folder;
    }
        
    public static BarSweepManager createNewProject(string name)
    {
      var v = new BarSweepManager() { EModel = { Name = name } };
      v.addToProject();
      return v;
    }
    
    /// <summary>
    /// The project is attached under the root bar sweep manager and selected, so callers get a
    /// project that is already in the tree.
    /// </summary>
    public override void addToProject()
    {
      var mgr = GlobalSingleton.DataModel.GetBarSweepManager(true);
      mgr.AddChild(this);
      Select(this);
    }
    
    private void addSweepFiles(IEnumerable<string> sweepFiles)
    {
      // create new sweeps
      foreach(var swf in sweepFiles) {
        var sa = SweepArea.fromSweepFile(swf);
        // A file that fromSweepFile cannot turn into an area gives null and is skipped.
        if(sa == null) continue;
        var depthFolder = getFolderForDepth(sa.depth_cm, true);
        depthFolder.AddChild(sa);
      }
    }
    
    /// <summary>
    /// Reuses the folder whose depth_cm is equal. Otherwise, when create is set, it adds a folder
    /// named by the depth in metres and re-sorts the folders by ascending depth; 250 cm formats 2.5
    /// with the Z unit, and any decimal comma becomes a dot.
    /// </summary>
    private SweepDepthFolder getFolderForDepth(int depth_cm, bool create)
    {
      var r = getSelectables<SweepDepthFolder>().Where(x=>x.depth_cm == depth_cm).FirstOrDefault();
      if(r != null)
        return r;
      if(!create) return null;
      
      // create new folder
      r = new SweepDepthFolder();
      r.EModel.Name = EUtil.FormatWithZUnit(depth_cm*0.01, true).Replace(',', '.');
      r.depth_cm = depth_cm;
      AddChild(r);
      sortChildren<SweepDepthFolder>((x,y)=> x.depth_cm.CompareTo(y.depth_cm));
      return r;
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
      base.GetContextMenuItems(items);
      items.Add("Organize in depth folders");
      items.Add("Save Unions (.shp)...");
    }
    
    public override int OnContextMenuCommand(int nIndex)
    {
      nIndex = base.OnContextMenuCommand(nIndex);
      // The base menu handles the first indices and returns the rest. Post-decrement then walks
      // this class's items: a remainder of 0 organizes, 1 saves unions, and the leftover index is
      // returned to callers.
      if(nIndex-- == 0)
        onOrganizeInDepthFolders();
      if(nIndex-- == 0)
        onSaveUnions();
      return nIndex;
    }

    public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      dgc.addCategory("Barsweep project");
      dgc.add("Number of points", getNumPoints().ToString()).setReadOnly(true);
    }

    public override bool getPolylineCollection(PolylineCollectionParameters pcp)
    {
      if(pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities) {
        pcp.canApplyChanges = true;
        pcp.canChangeNumberOfPoints = true;
        return true;
      }
      // edit all children that we have
      if(pcp.t == PolylineCollectionParameters.polylineTask.getPolylines) {
        // The get and apply tasks are both passed to every descendant selectable, so each one
        // reads or writes its own polylines. Any other task returns false.
        foreach(var o in getSelectables<ENMSelectable>(true))
          o.getPolylineCollection(pcp);
        return true;
      }
      // when user wants to finish the editing, apply changes from a temporary container to the real data source
      if(pcp.t == PolylineCollectionParameters.polylineTask.applyChanges) {
        foreach(var o in getSelectables<ENMSelectable>(true))
          o.getPolylineCollection(pcp);
        return true;
      }
      return false;
    }

    private int getNumPoints()
    {
      var n = 0;
      foreach(var sa in getSelectables<SweepArea>()) {
        n += sa.getNumPoints();
      }
      return n;
    }
    
    public void onOrganizeInDepthFolders()
    {
      // The areas are gathered first, and then the child list is cleared, which drops the old
      // depth folders. getFolderForDepth rebuilds the folders and the areas are re-added without
      // logging.
      var csa = getSelectables<SweepArea>();
      m_Children.Clear();
      foreach(var sa in csa) {
        var df = this.getFolderForDepth(sa.depth_cm, true);
        df.AddChildNoLog(sa);
      }
      // update selected folder or project children
      Refresh(this);
    }
    
    /// <summary>
    /// Save _all_ the sweep areas at once
    /// </summary>
    private void onSaveUnions()
    {
      saveUnionsAsShape(getSelectables<SweepDepthFolder>(true));
    }
    
    /// <summary>
    /// Save some the sweep areas to one shape file
    /// </summary>
    public static void saveUnionsAsShape(IEnumerable<SweepDepthFolder> folders)
    { 
      // Cancelling the dialog returns before anything is built. Otherwise each folder adds its
      // union to one shape, which is saved with the project geodesy.
      var fpath = EFile.saveFileDialog("ESRI Shape (*.shp)|*.shp|All files (*.*)|*.*");
      if(fpath == null) return;
      
      var shape = new ShapeFile();
      foreach(var f in folders) {
        f.addUnion(shape);
      }
      shape.save(fpath, GlobalSingleton.DataModel.GetGeodesy());
      EUtil.showFileReadyMessage(fpath, "Save Unions (*.shp)");
    }

    // ---- DragDrop stuff ----
    
    public static void _GetDropActions(DropInfo di, DropActions da)
    {
      // Two actions are offered: directories that pass the project-folder check, and existing .bsl
      // or .sweep files.
      var dropped_folder_ = new List<EFileInfo>();
      foreach(var dfi in di.Files)
      {
        if(dfi.IsDirectory && getBarSweepProjectFolder(dfi.fn) != null)
        {
          dropped_folder_.Add(dfi);
        }
      }
      da.Add(dropped_folder_, "Barsweep project", onDropProjects);

      var dropped_sweep_ = new List<EFileInfo>();
      foreach(var dfi in di.Files)
      {
        if(dfi.Exists && (
          dfi.FileExtension == ".bsl" ||
          dfi.FileExtension == ".sweep"
          )) 
        {
          dropped_sweep_.Add(dfi);
        }
      }
      // add th files to a list and then call onDropSweepFiles upon drop or doubleclick
      da.Add(dropped_sweep_, "Barsweep area", onDropSweepFiles);
    }
    
    private static void onDropSweepFiles(IEnumerable<EFileInfo> v)
    {
      var target_project = BarSweepManager.getTargetProject();
      // A null target means the user cancelled.
      if(target_project == null) return;

      target_project.addSweepFiles(v.Select(x=>x.fn));
      target_project.onMoveTo();
    }
    private static void onDropProjects(IEnumerable<EFileInfo> v)
    {
      foreach(var dfi in v) {
        addNewBarSweepProject(getBarSweepProjectFolder(dfi.fn) ?? dfi.fn);
      }
    }
    
    private static BarSweepManager getTargetProject()
    {
      // With no project yet, one named BarSweep is created without asking.
      var mgrs = GlobalSingleton.DataModel.getSelectables<BarSweepManager>();
      if(mgrs.Count == 0) return createNewProject("BarSweep");

      var bsProjects = new StringBuilder("Create a new project");
      foreach(var mgr in mgrs) {
        bsProjects.Append('|');
        bsProjects.Append("Add to "+mgr.GetLabel());
      }
      bsProjects.Append("|Cancel");
      // Option 0 creates a project, options 1 to n map to mgrs[opt-1], and the last option
      // cancels. With two projects, choosing 3 gives opt 2, which is not below the count, so null
      // is returned.
      int opt = EMessageBox.Show("Where to put .bsl files?", "Add barsweep .bsl", bsProjects.ToString());
      if(opt == 0) return createNewProject("BarSweep");
      opt--;

      return opt < mgrs.Count ? mgrs[opt] : null;
    }
  }
}
