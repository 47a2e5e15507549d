/*
 * Base of every project-tree item. Each item keeps its visibility per view in viewSettingsMap,
 * keyed by view id, and the m_bVisible setter spreads a change down to descendants and up to
 * hidden ancestors. Revision numbers, guarded by a lock, let master, supervisor and remote
 * stations sync; deletion and visibility rules consult SyncRoot and the master project file.
 * Serialize writes name, GUID, revision, children, view settings, references and attributes in a
 * fixed order, and SerializeFromXml re-reads one node with a RefManager kept in Temp. GetActions
 * builds the context menu and OnContextMenuCommand decodes clicks in the same order; most
 * tree-wide work recurses over m_Children.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.dynamicGridContent;
using static SelroNor.InfoWindow;
using static SelroNor.StatusBulbs;
using ZenbeDex;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using static Alvetro.Utils.UnitScheme;
using CaltaTec;
using NaviModel.Runline;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils.Calculator.Scripter;
using WeifenLuo.WinFormsUI.Docking;
using Type = System.Type;

namespace NaviModel
{
     /// <summary>
     /// Base for every project-tree item. Visibility is stored per view in viewSettingsMap, keyed
     /// by the GLParameters id, so one item can be shown in one view and hidden in another.
     /// </summary>
     public partial class ENMSelectable : ESelectable, ESerializable, Undoable, KpAxisDrawable, ITouchable, SmoothForm.Host, IScriptable, InfoWindow.Host, ILiveDataProvider, currenttool
     {
          /// <summary>
          /// Guards EModel.RevisionNumber so that increments and remote-driven overwrites cannot
          /// interleave.
          /// </summary>
          private readonly object _revisionNumberLock = new object();
          /// <summary>
          /// Holds the path of the file this item keeps in the project folder and the last write
          /// time stamped on it. SaveFileInProject sets the path only after DoFileSave succeeds,
          /// and SetLastWriteTime reads the path and updates the remembered time.
          /// </summary>
          public SelectableFileInfo selFileInfo = new SelectableFileInfo();
          /// <summary>
          /// Attribute handler, reached by subclasses through ECAttributes. Every attribute helper
          /// below checks SupportsAttributes and this field for null, so an item that supports
          /// attributes but never gets a handler sees no-ops, false or null results instead of
          /// exceptions.
          /// </summary>
          protected ECAttributeHandler m_Attributes = null;
          /// <summary>
          /// Per-view settings keyed by the GLParameters id. getViewSettings fills it lazily,
          /// cleanupViewSettings prunes it, and Serialize saves and loads its values. It has no
          /// lock; the methods that read it for other views call assertmainthread first.
          /// </summary>
          protected Dictionary<int, ENMSelectableViewSettings> viewSettingsMap = new Dictionary<int, ENMSelectableViewSettings>();

          /// <summary>
          /// Null whenever the subclass names no save folder, which makes GetFolderPath and
          /// therefore GetFullSavePath return null, so nothing is written into the project for such
          /// items.
          /// </summary>
          protected string savefolderName { get { return GetSaveFolderName(); } }

          /// <summary>
          /// The identity used across the program: master file lookups, GetSelectableByGUID,
          /// RefManager GUID links, the duplicate check in EnsureUniqueGuid and the
          /// remote-ownership checks all compare this value.
          /// </summary>
          public Guid GUID
          {
               get { return EModel.Id; }
          }

          /// <summary>
          /// Replaces the identity directly, with none of the uniqueness checks that loading runs
          /// in EnsureUniqueGuid.
          /// </summary>
          public void SetGUID(Guid g)
          {
               EModel.Id = g;
          }
               
          /// <summary>
          /// Subclasses return the name of their folder inside the project. The base returns null,
          /// which switches off every project-file save for the item.
          /// </summary>
          protected virtual string GetSaveFolderName()
          {
               return null;
          }

          /// <summary>
          /// Resolves the named subfolder through the data model. When no folder name is given the
          /// result is null, and GetFullSavePath gives up.
          /// </summary>
          public virtual string GetFolderPath()
          {
               if (savefolderName == null) return null;
               return GlobalSingleton.DataModel.GetProjectFolder(savefolderName, true);
          }

          /// <summary>
          /// Null by default, which also makes GetFullSavePath return null. The value is appended
          /// to the file name as it stands, so a subclass must include the dot itself.
          /// </summary>
          public virtual string GetFileExtension()
          {
               return null;
          }

          /// <summary>
          /// The label serves as the file name; GetFullSavePath turns it into a legal file name
          /// before building the path.
          /// </summary>
          public virtual string GetFileName()
          {
               return GetLabel();
          }

          /// <summary>
          /// Builds the path an item saves to. It returns null if the name, the folder or the
          /// extension is missing; otherwise it cleans the name and folder for the file system and
          /// asks GetUniqueFullSavePath for a free path, which also reserves that path in the
          /// shared project file list.
          /// </summary>
          public virtual string GetFullSavePath(bool overwriteIfExists = false)
          {
               string fileName = GetFileName();
               string folderPath = GetFolderPath();
               string extension = GetFileExtension();              
               if (fileName == null || folderPath == null || extension == null) return null;               
               fileName = EUtil.GetLegalFileName(fileName);
               folderPath = EUtil.GetLegalDirectoryPath(folderPath);
               return GetUniqueFullSavePath(overwriteIfExists, fileName, folderPath, extension);
          }

          /// <summary>
          /// Makes the path unique against the project file list kept in Temp under
          /// DataModel.projectFilesKey. The list holds lower-cased paths, so matching ignores case.
          /// With no list present, the plain path comes back unchecked.
          /// </summary>
          private string GetUniqueFullSavePath(bool overwriteIfExists, string filename, string folderPath, string extension)
          {             
              // Starts from the plain name; for name "a" and extension ".xyz" this is a.xyz inside
              // the folder.
              string filepath = Path.Combine(folderPath, filename + extension);
              // Suffix counter. It is pre-incremented below, so the first alternative tried is
              // "(1)".
              int i = 0;
              List<string> existingList = (List<string>)Alvetro.Common.Utils.Temp.get(DataModel.projectFilesKey, false);
              if (existingList != null)
              {
                  // If "a.xyz" is taken, this tries "a (1).xyz", then "a (2).xyz", and so on. With
                  // overwriteIfExists set, the first taken path is reused and added to the list a
                  // second time.
                  while (existingList.Contains(filepath.ToLower()))
                  {
                      if (overwriteIfExists) break;
                      // Each retry rebuilds from the bare name, so suffixes do not pile up: the
                      // third try is "a (2).xyz", not "a (1) (2).xyz".
                      filepath = Path.Combine(folderPath, filename + " (" + (++i) + ")" + extension);
                  }

                  // Claims the path, so later items saved in the same pass cannot pick it.
                  existingList.Add(filepath.ToLower());
              }

              return filepath;             
          }

          /// <summary>
          /// Called from Serialize while view settings are saved. The path is only moved once
          /// DoFileSave reports success, and SetLastWriteTime comes afterwards because it reads the
          /// new path to find the file to stamp.
          /// </summary>
          public void SaveFileInProject() 
          {
               // Null means the item has nothing to save inside the project.
               string fullSavePath = GetFullSavePath();
               if (fullSavePath == null) return;
               if (DoFileSave(fullSavePath))
               {
                    selFileInfo.filepath = fullSavePath;
                    SetLastWriteTime();
               }
          }

          /// <summary>
          /// The default save only copies an existing source file into the project. It returns
          /// false when there is no source file, and then SaveFileInProject leaves
          /// selFileInfo.filepath unchanged.
          /// </summary>
          protected virtual bool DoFileSave(string absolutePath)
          {
               // The current source of the item's data; the copy goes from here to the project
               // path.
               string existingPath = selFileInfo.filepath;
               if (existingPath == null || !File.Exists(existingPath)) return false;
               // Already at the target: nothing is copied, but it still counts as success, so the
               // path and time are recorded.
               if (existingPath == absolutePath) return true;
               // The result of the copy decides whether SaveFileInProject records the new path.
               return DataModel.copyToProject(existingPath, absolutePath);
          }

          /// <summary>
          /// Sets the file's timestamp only when the revision number, the child count or subclass
          /// checks have changed since the last save. Otherwise it puts back the last recorded
          /// time, so a save with no changes does not make the file look newer.
          /// </summary>
          protected void SetLastWriteTime()
          {
               // The file just saved. If it is not there, nothing is stamped and the remembered
               // time stays as it was.
               var fileinfo = new FileInfo(selFileInfo.filepath);
               if (fileinfo.Exists)
               {
                    // Any exception while stamping the time is swallowed, so a save never fails at
                    // this point; the file has already been written or copied.
                    try
                    {
                        // DirtyCheck keys on this object plus "fileSave". The first call for an
                        // object is presumably dirty, so the first save stamps the current time.
                        DirtyCheck revisionDirtyCheck = DirtyCheck.begin(this, "fileSave").add(RevisionNumber).add(m_Children.Count);
                        // Subclasses add their own values to the same check, so changes that
                        // neither the revision nor the child count reflect still count as
                        // modifications.
                        AddAdditionalChecksForLastWrittenDateTime(revisionDirtyCheck);
                         
                        if (revisionDirtyCheck.isDirty())
                        {
                             // The same moment is written to the file and kept in selFileInfo, so
                             // a later save without changes can put it back exactly.
                             var newTime = DateTime.Now;
                             fileinfo.LastWriteTime = newTime;
                             selFileInfo.latestWrittenDateTime = newTime;
                        }
                        else if (selFileInfo.latestWrittenDateTime != DateTime.MinValue)
                        {
                             // Puts back the time of the last real change, so the file's timestamp
                             // does not move forward on saves that changed nothing.
                             fileinfo.LastWriteTime = selFileInfo.latestWrittenDateTime;
                        }
                    }
                    catch(Exception)
                    {

                    }
               }
          }

          /// <summary>
          /// Hook for subclasses to add values whose change should make the next save stamp a new
          /// time; the base adds none.
          /// </summary>
          protected virtual void AddAdditionalChecksForLastWrittenDateTime(DirtyCheck revisionDirtyCheck) {}

          /// <summary>
          /// Creates the item with the given name.
          /// </summary>
          public ENMSelectable(string sName) : base(sName) { }

          /// <summary>
          /// Parameterless construction for subclasses and for creation by type, as in GetChild,
          /// CreateAndNotify and AddMissingChildren.
          /// </summary>
          protected ENMSelectable() 
          {
          }

          /// <summary>
          /// False for ordinary items; group types override it.
          /// </summary>
          public virtual bool isGroup()
          {
               return false;
          }

          /// <summary>
          /// By default an item may only be moved among its own siblings.
          /// </summary>
          public virtual moveToOptions ableToMoveTo() { return moveToOptions.withinMyParentOnly; }

          /// <summary>
          /// Direction for SortChildren. ChildSort casts its radio button index to this type, so
          /// Ascending must stay 0 and Descending 1.
          /// </summary>
          protected enum SortDirection
          {
               Ascending,
               Descending
          }

          /// <summary>
          /// Combines the GUIDs of all descendants of type T, depth first, in child order.
          /// Reordering the children therefore changes the hash.
          /// </summary>
          public int getSelectablesHash<T>() where T : ENMSelectable
          {
               // Accumulator whose val is returned; a node with no children of type T returns the
               // value of an empty hash.
               Hash h = new Hash();
               foreach (object s in m_Children)
               {
                    T s1 = s as T;
                    // Only children of type T are descended into, so a T that sits below a child
                    // of another type is not part of the hash.
                    if (s1 != null)
                    {
                         // Each node adds its own GUID hash and then its subtree's hash, so moving
                         // a node under a different parent also changes the result.
                         h.add(s1.GUID.GetHashCode());
                         h.add(s1.getSelectablesHash<T>());
                    }
               }
               return h.val;
         }

          /// <summary>
          /// True unless a remote workspace with a loaded master project lists this GUID among
          /// masterElementGuids. Every missing piece of sync state counts as local.
          /// </summary>
          public bool IsLocalSelectable()
          {
               if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false)) return true;
               if (!SyncRoot.UsesRemoteService()) return true;
               if (SyncRoot.CurrentMasterProjectFile == null) return true;
               SyncRoot syncRoot = GlobalSingleton.DataModel.GetSyncRoot(false);
               if (syncRoot?.masterElementGuids == null) return true;

               // Copied to a List so that Exists can be used on it.
               var masterElementGuids = syncRoot.masterElementGuids.ToList();
               if (masterElementGuids.Count == 0) return true;

               // GUIDs are compared as strings in the default Guid.ToString form, lower case with
               // dashes, so the master file must store them in that form for a match.
               return !masterElementGuids.Exists(x => x?.Value != null && x.Value == this.GUID.ToString());
          }

          /// <summary>
          /// Only the master or a supervisor flags a project save after bumping revisions. The flag
          /// is skipped while a project is loading, so loading does not trigger a save.
          /// </summary>
          public void UpdateRevisionNumberRecursivelyAndSave()
          {
               // Every node of the subtree is bumped before the save flag is considered.
               UpdateRevisionNumberRecursively();

               if (SyncRoot.IsMaster() || SyncRoot.IsSupervisor())
               {
                    if (!DataModel.loadingProject)
                    {
                         Temp.setBool("SaveProjectDueToRevisionNumberIncrement", true);                        
                    }
               }               
          }

          /// <summary>
          /// Depth first, each node before its children. A child that is not ENMSelectable is
          /// skipped together with its own subtree.
          /// </summary>
          private void UpdateRevisionNumberRecursively()
          {
               this.UpdateRevisionNumber();

               foreach (var eSelectable in this.m_Children)
               {
                    var child = eSelectable as ENMSelectable;

                    // The null-conditional call also skips children of other types.
                    child?.UpdateRevisionNumberRecursively();
               }
          }
          
          /// <summary>
          /// Increments when this node is master or uses the remote service, unless
          /// SyncRoot.preventUpdateRevision is set (it is set while XML nodes are re-read). At
          /// int.MaxValue it wraps to 0 first and then increments, so the next value is 1 rather
          /// than an overflow.
          /// </summary>
          public virtual void UpdateRevisionNumber()
          {
               // && binds tighter than ||, so this reads: (master and not prevented) or (remote
               // service in use and not prevented).
               if (SyncRoot.IsMaster() && !SyncRoot.preventUpdateRevision || 
                    (SyncRoot.UsesRemoteService() && !SyncRoot.preventUpdateRevision))
               {
                    lock (_revisionNumberLock)
                    {
                         // Wrapping before the increment: int.MaxValue becomes 0 and then 1, so
                         // the value never overflows to a negative number.
                         if (this.EModel.RevisionNumber == int.MaxValue)
                         {
                              this.EModel.RevisionNumber = 0;
                         }

                         this.EModel.RevisionNumber++;

                         // A real increment marks the project object below the data model as
                         // changed, if there is one.
                         var project = GlobalSingleton.DataModel?.getChild<EProject>();

                         if (project != null) project.HasChanged = true;
                    }
               }

               // Independent of the increment above: a master or supervisor flags a project save
               // even when preventUpdateRevision blocked the bump, as long as no project is
               // loading.
               if (SyncRoot.IsMaster() || SyncRoot.IsSupervisor())
               {
                    if (!DataModel.loadingProject)
                    {
                         Temp.setBool("SaveProjectDueToRevisionNumberIncrement", true);                        
                    }
               }
          }

          /// <summary>
          /// Read-only view of the revision kept in EModel.
          /// </summary>
          public int RevisionNumber {
               get
               {
                    return EModel.RevisionNumber;
               }
          }

          /// <summary>
          /// Write-only setter; the "ReSync With Master" menu entry assigns 0 through it.
          /// </summary>
          public int SetRevisionNumber
          {
               set
               {
                    EModel.RevisionNumber = value;
               }
          }

          /// <summary>
          /// Lets a remote take the master's revision number as is. It does nothing when no remote
          /// service is in use.
          /// </summary>
          protected void SetRevisionNumberOnRemoteControlledHMD(int revNumber)
          {
               // On stations without a remote service the master's number is ignored and the local
               // one kept.
               if (!SyncRoot.UsesRemoteService()) return;               
               // Takes the same lock as UpdateRevisionNumber, so an increment and an overwrite
               // cannot interleave.
               lock (_revisionNumberLock) { EModel.RevisionNumber = revNumber; }
          }

          /// <summary>
          /// Gate for every attribute helper below. It is false by default, so a handler is ignored
          /// unless a subclass turns this on.
          /// </summary>
          public virtual bool SupportsAttributes() { return false; }

          /// <summary>
          /// Lets subclasses set or replace the handler that the helpers below use.
          /// </summary>
          protected ECAttributeHandler ECAttributes
          {
               get { return m_Attributes; }
               set { m_Attributes = value; }
          }

          /// <summary>
          /// Public read access to the handler, null when none was set.
          /// </summary>
          public ECAttributeHandler GetECAttributes
          {
               get { return m_Attributes; }
          }

          /// <summary>
          /// Subclasses append their items to the Attributes submenu; separators they leave at
          /// either end are trimmed by GetAttributeContextMenuItems.
          /// </summary>
          protected virtual void addAttributeMenu(ToolStripItemCollection m)
          {

          }

          /// <summary>
          /// Adds the handler's properties to the grid; does nothing when attributes are not
          /// supported or no handler exists.
          /// </summary>
          protected void AddAttributeToDynamicGrid(dynamicGridContent dgc)
          {
               if (!SupportsAttributes()) return;
               m_Attributes?.GetDynamicGrid(dgc);
          }

          /// <summary>
          /// Adds the attribute handler's items between separators, followed by an "Attributes"
          /// submenu. The first item is always "Remove Attribute(s)".
          /// </summary>
          protected void GetAttributeContextMenuItems(ToolStripItemCollection items)
          {
               if (!SupportsAttributes() || m_Attributes == null) return;
               items.Add( new ToolStripSeparator() );
               m_Attributes.GetAttributeContextMenuItems( items );
               items.Add( new ToolStripSeparator() );

               // The Attributes submenu with its fixed first entry, wired straight to the
               // handler's remove method.
               var atts = (ToolStripMenuItem)items.Add("Attributes");
               ((ToolStripMenuItem)atts.DropDownItems.Add("Remove Attribute(s)")).Click += new EventHandler(m_Attributes.RemoveAttributes_Click);
               atts.DropDownItems.Add(new ToolStripSeparator());
               addAttributeMenu(atts.DropDownItems);

               // Trims a separator left at the start or end of the submenu by subclass items. Only
               // one is removed at each end.
               ToolStripItemCollection mm = atts.DropDownItems;
               if (mm.Count > 0)
               {
                    int pos = 0;
                    if (mm[pos] is ToolStripSeparator)
                         mm.RemoveAt(pos);
               }
               if (mm.Count > 0)
               {
                    int pos = mm.Count - 1;
                    if (mm[pos] is ToolStripSeparator)
                         mm.RemoveAt(mm.Count - 1);
               }
               // Closing separator after the attribute block.
               items.Add( new ToolStripSeparator() );
          }

          /// <summary>
          /// Subtracts the number of attribute items from nIndex, plus one more, so that callers
          /// further down see an index relative to their own items.
          /// </summary>
          protected int OnAttributeContextMenuCommand(int nIndex)
          {
               if (!SupportsAttributes() || m_Attributes == null) return nIndex;
               // The handler subtracts the number of its own menu items.
               nIndex = m_Attributes.OnAttributeContextMenuCommand(nIndex);
               // One more for the Attributes submenu, which is added after the handler's items and
               // is not counted by the handler.
               nIndex--;
               return nIndex;
          }

          /// <summary>
          /// Draws the attributes' opaque parts in the given view.
          /// </summary>
          protected void DrawAttributes( GLParameters Glp )
          {
               if (!SupportsAttributes()) return;
               m_Attributes?.DrawGL( Glp );
          }

          /// <summary>
          /// Draws the attributes' transparent parts; DrawTransparentGL calls this for each visible
          /// child.
          /// </summary>
          protected void DrawTransparentAttributes(GLParameters Glp)
          {
               if (!SupportsAttributes()) return;
               m_Attributes?.DrawTransparentGL(Glp);
          }

          /// <summary>
          /// Null, not an empty sequence, when attributes are unsupported or no handler exists, so
          /// callers must check before enumerating.
          /// </summary>
          public IEnumerable<T> GetAttributesOfType<T>()
          {
               if (!SupportsAttributes() || m_Attributes == null) return null;
               return m_Attributes.GetAttributesOfType<T>();
          }

          /// <summary>
          /// False when attributes are unsupported or no handler exists; otherwise the handler
          /// decides.
          /// </summary>
          public bool AddAttribute(ECAttribute a)
          {
               if (!SupportsAttributes() || m_Attributes == null) return false;
               return m_Attributes.AddAttribute(a);
          }

          /// <summary>
          /// Silently does nothing without a supported handler.
          /// </summary>
          public void RemoveAttribute( Guid uniqueId )
          {
               if (!SupportsAttributes() || m_Attributes == null) return;
               m_Attributes.RemoveAttribute(uniqueId);
          }

          /// <summary>
          /// Null when unsupported, without a handler, or when the handler has no attribute with
          /// that id.
          /// </summary>
          public ECAttribute GetAttribute( Guid uniqueId )
          {
               if (!SupportsAttributes() || m_Attributes == null) return null;
               return m_Attributes.GetAttribute(uniqueId);
          }

          #region view settings

          /// <summary>
          /// Exposes the live dictionary, not a copy, so changes made through it bypass the
          /// main-thread checks of the methods below.
          /// </summary>
          public Dictionary<int, ENMSelectableViewSettings> GetViewSettingsMap
          {
               get { return viewSettingsMap; }
          }

          /// <summary>
          /// Makes this subtree hold settings for exactly the given view ids. Stale ids are dropped
          /// and missing ones are created with defaults. An empty list leaves everything as it is.
          /// This must run on the main thread because viewSettingsMap is not locked.
          /// </summary>
          public void cleanupViewSettings(List<int> ids)
          {
               if (ids.Count == 0) return;
               GlobalSingleton.assertmainthread();
               // Keys are copied with ToList so entries can be removed while looping.
               foreach (var key in viewSettingsMap.Keys.ToList())
               {
                    if (!ids.Contains(key)) viewSettingsMap.Remove(key);
               }
               // getViewSettings creates default settings for every listed id that is still
               // missing.
               foreach (var id in ids)
               {
                    getViewSettings(id);
               }
               // Recurses into every child with the same list; the cast assumes all children are
               // ENMSelectable.
               foreach (var child in m_Children)
               {
                    ((ENMSelectable)child).cleanupViewSettings(ids);
               }
          }

          /// <summary>
          /// Collects only entries of type T, in dictionary order; entries of other settings types
          /// are skipped.
          /// </summary>
          public List<T> getAllViewSettings<T>() where T : ENMSelectableViewSettings
          {
               GlobalSingleton.assertmainthread();
               var result = new List<T>();
               foreach (var settings in viewSettingsMap.Values)
               {
                    var typed = settings as T;
                    if (typed != null) result.Add(typed);
               }
               return result;
          }

          /// <summary>
          /// A null view gives null settings, which visible reads as hidden and syncVisibility as
          /// synced.
          /// </summary>
          public ENMSelectableViewSettings getViewSettings(GLParameters glp)
          {
               if (glp == null) return null;
               return getViewSettings(glp.id);
          }

          /// <summary>
          /// Creates default settings (visible, sync on) the first time a view id is asked for.
          /// Asking for an id therefore never fails, but it grows the map.
          /// </summary>
          public ENMSelectableViewSettings getViewSettings(int glpid)
          {
               GlobalSingleton.assertmainthread();
               ENMSelectableViewSettings settings;
               if (!viewSettingsMap.TryGetValue(glpid, out settings))
               {
                    // getNewViewSettingsInstance lets subclasses store their own settings type.
                    // viewIndex is set to the key, which is the invariant
                    // hasViewSettingsCorrectlyStored checks.
                    settings = getNewViewSettingsInstance();
                    settings.EModel.viewIndex = glpid;
                    viewSettingsMap[glpid] = settings;
               }
               return settings;
          }

          /// <summary>
          /// Compares against the sorted keys, so view_ids must already be sorted ascending to
          /// match.
          /// </summary>
          public bool hasExactlyTheseViewSettingsIds(List<int> view_ids)
          {
               // Example: map keys {3, 1} sort to [1, 3]; view_ids [1, 3] match, but [3, 1] does
               // not.
               var keys = viewSettingsMap.Keys.ToList();
               keys.Sort();
               if (view_ids.Count != keys.Count) return false;
               for (int i = 0; i < view_ids.Count; i++)
               {
                    if (view_ids[i] != keys[i]) return false;
               }
               return true;
          }

          /// <summary>
          /// Checks the invariant that every entry's viewIndex equals its key; getViewSettings and
          /// the load path in Serialize both key entries by viewIndex.
          /// </summary>
          public bool hasViewSettingsCorrectlyStored()
          {
               foreach (var entry in viewSettingsMap)
               {
                    if (entry.Key != entry.Value.EModel.viewIndex) return false;
               }
               return true;
          }

          /// <summary>
          /// Settings for the global current view. Reading this can create an entry.
          /// </summary>
          public ENMSelectableViewSettings vs
          {
               get { return getViewSettings(GlobalSingleton.glp); }
          }

          /// <summary>
          /// Hook for subclasses that keep more per-view state; the base gives plain visible and
          /// sync flags.
          /// </summary>
          public virtual ENMSelectableViewSettings getNewViewSettingsInstance()
          {
               return new ENMSelectableViewSettings();
          }

          /// <summary>
          /// Empty by default; subclasses that sync by name return it here.
          /// </summary>
          public virtual string getSyncName()
          {
               return "";
          }

          /// <summary>
          /// MinValue means the item has no sync time of its own.
          /// </summary>
          public virtual DateTime GetMySyncDateTime()
          {
               return DateTime.MinValue;
          }

          /// <summary>
          /// Ignored by the base, which keeps no sync time.
          /// </summary>
          public virtual void SetMySyncDateTime(DateTime dt)
          {
          }

          /// <summary>
          /// Raw flag for the current view with no side effects. m_bVisible is the public path that
          /// cascades, marks the project dirty and bumps revisions.
          /// </summary>
          protected bool visible
          {
               get
               {
                    var settings = vs;
                    // No current view parameters: reads as hidden.
                    if (settings == null) return false;
                    return settings.EModel.visible;
               }
               set
               {
                    var settings = vs;
                    if (settings != null) settings.EModel.visible = value;
               }
          }

          /// <summary>
          /// Defaults to true when there are no settings, which means following the master.
          /// </summary>
          protected bool syncVisibility
          {
               get
               {
                    var settings = vs;
                    if (settings == null) return true;
                    return settings.EModel.syncVisibility;
               }
               set
               {
                    var settings = vs;
                    if (settings != null) settings.EModel.syncVisibility = value;
               }
          }

          /// <summary>
          /// Setting this changes the current view only. On a remote, an element owned by the
          /// master whose visibility follows the master ignores local changes. Items without the
          /// Visible flag just refresh.
          /// </summary>
          public virtual bool m_bVisible
          {
               get { return visible; }
               set
               {
                    if (SyncRoot.IsRemote() && !IsLocalSelectable() && syncVisibility) return;
                    var flags = new PropertyFlags();
                    getPropertyFlags(flags);
                    if (!flags.hasVisible)
                    {
                         Refresh();
                         return;
                    }
                    // An unchanged value stops here, so repeated sets do not cascade, dirty the
                    // project or bump revisions.
                    if (value == visible) return;
                    visible = value;
                    // Marks the project as needing a save.
                    GetDataModel().ProjectDirty = true;
                    // Pushes the new state down to every descendant that differs from it, and
                    // bumps each one's revision so the change can sync.
                    foreach (var descendant in base.getSelectables<ENMSelectable>())
                    {
                         // Only descendants whose state differs are touched, so unchanged ones
                         // keep their revision numbers.
                         if (descendant.visible != value)
                         {
                              descendant.visible = value;
                              descendant.Refresh();
                              descendant.UpdateRevisionNumber();
                         }
                    }
                    // Refreshes this node after its descendants.
                    Refresh();
                    // Making the item visible also makes every hidden ancestor visible, so the
                    // item cannot be shown under a hidden parent. Hiding never touches ancestors.
                    if (visible)
                    {
                         // Walks up while parents are ENMSelectable; the loop ends at the first
                         // parent of another type or at the root.
                         ENMSelectable ancestor = this;
                         while (true)
                         {
                              ancestor = ancestor.m_Parent as ENMSelectable;
                              if (ancestor == null) break;
                              if (!ancestor.visible)
                              {
                                   ancestor.visible = true;
                                   ancestor.Refresh();
                                   ancestor.UpdateRevisionNumber();
                              }
                         }
                    }
                    // On a remote, a change that is unlocked from the master or contradicts the
                    // parent's locking is kept local. OnPropertyChanged, which would bump the
                    // revision, is skipped.
                    if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false) && SyncRoot.IsRemote())
                    {
                         if (!syncVisibility || ContradictedSyncVisibilites()) return;
                    }
                    // Reports the change with index 0; OnPropertyChanged forces a refresh and
                    // bumps the revision of syncable items.
                    int index = 0;
                    OnPropertyChanged(ref index);
               }
          }

          /// <summary>
          /// True when this node follows the master but its parent does not.
          /// </summary>
          public bool ContradictedSyncVisibilites()
          {
               return syncVisibility && !MyParentSyncVisibility();
          }

          private bool MyParentSyncVisibility()
          {
               // A root counts as synced, so a top node never contradicts its parent.
               if (m_Parent == null) return true;
               // The cast assumes the parent is ENMSelectable.
               return (m_Parent as ENMSelectable).syncVisibility;
          }

          #endregion

          /// <summary>
          /// Hidden from property grids; returns GetLabel.
          /// </summary>
          [Browsable(false)]
          public string Label
          {
               get { return GetLabel(); }
          }

          /// <summary>
          /// Text shown for a mouse touch; the label by default.
          /// </summary>
          public virtual string getTouchInfoText(TouchedObject to)
          {
               return GetLabel();
          }

          /// <summary>
          /// Fills one tree row: a checkbox for items with the Visible flag while a map view
          /// exists, the duration of the time range, an info bulb counting external references, and
          /// two warning bulbs when visibility is unlocked on a remote.
          /// </summary>
          public override void GetTreeNodeInfo(TreeNodeInfo tni)
          {
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               if (flags.hasVisible && GlobalSingleton.currentMapView != null)
               {
                    // 1 shows the box checked, 0 unchecked, following visibility in the current
                    // view.
                    tni.checkState = m_bVisible ? 1 : 0;
               }
               TimeRange range = getTimeRange();
               // An empty range, MaxValue to MinValue from getTimeRange, is not valid, so no
               // duration appears.
               if (range != null && range.isValid)
               {
                    tni.sequenceMessage = EUtil.formatTimeSpan(range.ToTimeSpan());
               }
               ReferenceList references = getExternalReferences();
               // The bulb text reads, for example, "3 External references".
               if (references != null && references.Count > 0)
               {
                    tni.status_bulps.Add(StatusBulbs.Type.Info, references.Count.ToString() + " External references");
               }
               // The two warning bulbs show together whenever visibility has been unlocked from
               // the master on a remote.
               if (!(this is ETopping) && GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false) && SyncRoot.isSyncableObject(this) && SyncRoot.IsRemote() && !syncVisibility)
               {
                    tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.Warning, "Visibility is unlocked from master", "lock_off"));
                    tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.Warning, "Governed by Master", "lock_on"));
               }
          }

          /// <summary>
          /// Shows the candidates in a checkbox list and returns the chosen ones, or null on
          /// cancel. Columns come from a '|'-separated header and '|'-separated row strings, so a
          /// row with fewer fields leaves cells empty. Defaults: all descendants of T, a single
          /// Name column, all included, and checked when visible.
          /// </summary>
          public List<T> getSelectablesFromUser<T>(string checkBoxWindowTitle, Func<T, bool> includeInList = null, Func<T, bool> isChecked = null, List<T> sourcelist = null, string columnNames = null, Func<T, string> getColumnsForObject = null) where T : ENMSelectable
          {
               List<T> candidates = sourcelist;
               if (candidates == null) candidates = base.getSelectables<T>();
               if (columnNames == null) columnNames = "Name";
               // Tags in the header text are replaced before it is split into columns; no unit
               // scheme is passed.
               columnNames = EUtil.replaceTagsInString(columnNames, (Alvetro.Utils.UnitScheme)null);
               if (getColumnsForObject == null) getColumnsForObject = k => k.GetLabel();
               if (includeInList == null) includeInList = k => true;
               if (isChecked == null) isChecked = k => k.m_bVisible;
               // Filtering happens before rows are built, so row positions and the indices
               // returned by the window both refer to this list.
               candidates = candidates.Where(k => includeInList(k)).ToList();

               var columns = new List<string>();
               columns.AddRange(columnNames.Split('|'));
               var checkedRows = new List<int>();
               var rows = new List<List<string>>();
               foreach (var item in candidates)
               {
                    var row = getColumnsForObject(item).Split('|').ToList();
                    // rows.Count before the Add is the position this row gets, so checkedRows
                    // holds row positions.
                    if (isChecked(item)) checkedRows.Add(rows.Count);
                    rows.Add(row);
               }

               var window = new ListSelectWindow(columns, rows, true, checkBoxWindowTitle, 0, ColumnHeaderAutoResizeStyle.ColumnContent, (List<Color>)null, checkedRows, (Func<int, bool>)null, (List<string>)null, "", (int[])null);
               // Any result but OK returns null, which callers treat as a cancel.
               if (window.ShowDialog() != DialogResult.OK) return null;

               var selected = new List<T>();
               // selectedIndices refer to the filtered candidates list, so candidates must not
               // change between building the rows and reading the result.
               foreach (int index in window.selectedIndices)
               {
                    selected.Add(candidates[index]);
               }
               return selected;
          }

          /// <summary>
          /// Goes through m_bVisible, so the tree checkbox gets the full cascade, the sync rules
          /// and the revision bump.
          /// </summary>
          public override void OnTreeNodeChecked(bool newState)
          {
               m_bVisible = newState;
          }

          /// <summary>
          /// Subclasses switch features off here: clearing hasName or hasVisible drops those
          /// properties and menu entries, and clearing saveChildren stops Serialize from writing
          /// CHILDREN. PropertyFlags starts with all three true.
          /// </summary>
          protected virtual void getPropertyFlags(PropertyFlags pf)
          {
          }

          /// <summary>
          /// True unless a subclass cleared the Visible flag.
          /// </summary>
          public bool hasVisible()
          {
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               return flags.hasVisible;
          }

          /// <summary>
          /// Builds the General, Source and Information categories of the property grid from the
          /// flags and subclass hooks, then appends the attributes.
          /// </summary>
          private void getMyProps(dynamicGridContent dgc)
          {
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               dgc.addCategory("General");
               if (flags.hasName)
               {
                    // Edits from the grid write EModel.Name and then call OnNameChangedFromGUI.
                    var nameEntry = (dynamicEntry)dgc.addString("Name", EModel, "Name", "Name of this object");
                    nameEntry.onChanged += OnNameChangedFromGUI;
               }
               if (flags.hasVisible)
               {
                    // Bound by property name, so grid edits go through m_bVisible and its cascade.
                    dgc.addBool("Visible", "m_bVisible", "Toggle shown/hidden state of this object. Objects below this node will be affected by this setting. You can also right click and toggle visibility on/off in the context menu.");
               }
               string opacityName;
               double opacityFrac;
               // The slider is bound to the member whose name getOpaticy gives and shown in
               // percent.
               if (getOpaticy(out opacityName, out opacityFrac))
               {
                    dgc.addSlider("Opacity", opacityName, "%", 100, 0, 1, "Opacity of the terrain surface. Right click Opacity in context menu to adjust using slider.", false);
               }
               string path = getFileOrFolderAssociated();
               if (path != null)
               {
                    // Shows the path through a special folder alias where one applies, read-only.
                    string alias = DBSurveyFactory.getSpecialFolders(true, true).getAlias(path);
                    dgc.add<string>("Path", alias).setReadOnly(true).setDescription("Path of the file or folder associated with this object.");
               }
               SourceInfo source = getSourceInfo();
               if (source != null)
               {
                    dgc.addCategory("Source");
                    dgc.addStringReadOnly("Type", source.filetype);
                    dgc.addStringReadOnly("Number of points", source.numpointsAsString());
               }
               dgc.addCategory("Information");
               ((dynamicEntry)dgc.addString("GUID", EModel, "Id", "guid")).setReadOnly(true);
               // Start, End and Duration appear only when a subclass filled both times.
               DateTime t0 = DateTime.MinValue;
               DateTime t1 = DateTime.MinValue;
               getTimeRange(ref t0, ref t1);
               if (t0 != DateTime.MinValue && t1 != DateTime.MinValue)
               {
                    dgc.addStringReadOnly("Start", t0.ToStringAA());
                    dgc.addStringReadOnly("End", t1.ToStringAA());
                    dgc.addStringReadOnly("Duration", EUtil.formatTimeSpan(t1 - t0));
               }
               // Node and length figures appear only for objects that report a single line. This
               // takes two calls: one to collect capabilities and one to fetch the polylines.
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               if (getPolylineCollection(pcp) && pcp.isSingleLine)
               {
                    pcp.t = PolylineCollectionParameters.polylineTask.getPolylines;
                    if (getPolylineCollection(pcp))
                    {
                         var lines = pcp.getLines().Select(k => k.getPoints()).ToList();
                         // calculateLength with false gives the 3D length and with true the 2D
                         // length, matching the rows added below.
                         double length3d = lines.Sum(v => Geometry.calculateLength(v, false));
                         double length2d = lines.Sum(v => Geometry.calculateLength(v, true));
                         // The node count sums the points of all returned lines.
                         dgc.addDoubleReadOnly("Nodes", lines.Sum(k => k.Count), "", 1, "Number of nodes in this line");
                         dgc.addDoubleWithXYUnitReadOnly("Total length 2D", length2d, 1, "Total length of this line, in 2D.");
                         dgc.addDoubleWithXYUnitReadOnly("Total length 3D", length3d, 1, "Total length of this line, in 3D.");
                    }
               }
               // Attributes come last in the grid.
               AddAttributeToDynamicGrid(dgc);
          }

          /// <summary>
          /// Null hides the Source category.
          /// </summary>
          protected virtual SourceInfo getSourceInfo()
          {
               return null;
          }

          /// <summary>
          /// False hides the Opacity slider; subclasses return the bound member's name.
          /// </summary>
          protected virtual bool getOpaticy(out string name, out double frac)
          {
               name = null;
               frac = 0;
               return false;
          }

          /// <summary>
          /// Hook run after the name is edited in the property grid.
          /// </summary>
          public virtual void OnNameChangedFromGUI()
          {
          }

          /// <summary>
          /// Hook run after a rename from the tree; empty by default.
          /// </summary>
          public virtual void OnF2Renamed(string newName)
          {
          }

          /// <summary>
          /// Base properties first, then this class's categories.
          /// </summary>
          public override void GetDynamicGrid(dynamicGridContent dgc)
          {
               base.GetDynamicGrid(dgc);
               getMyProps(dgc);
          }

          /// <summary>
          /// Used by AutoControl both to show controls and, on a store pass, to apply them. Values
          /// are edited in local copies and written back.
          /// </summary>
          public override void ExposeGui(AutoControl.Handler v)
          {
               base.ExposeGui(v);
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               v.Section("General", false);
               // Read before the controls are built so the check box starts from the current
               // state.
               bool isVisible = m_bVisible;
               if (flags.hasVisible)
               {
                    v.Check("Visible", ref isVisible, false, true, true);
               }
               if (flags.hasName)
               {
                    string name = EModel.Name;
                    v.String("Name", ref name, (string)null, true, (Func<string, string>)null, true);
                    // Written back on every pass, not only on store.
                    EModel.Name = name;
               }
               // GUI values are applied only on a store pass. Visibility goes through m_bVisible
               // so that descendants, ancestors and revisions follow. The tree refresh is posted
               // to the UI thread.
               if (v.action == AutoControl.exposeaction.store)
               {
                    GlobalSingleton.updateAllViews();
                    m_bVisible = isVisible;
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => ((EDockForm)GlobalSingleton.MF._TreeForm).OnRefresh(this)));
               }
          }

          /// <summary>
          /// Sets a forced refresh in Temp, then bumps the revision for syncable objects so the
          /// change reaches other stations.
          /// </summary>
          public override void OnPropertyChanged(ref int index)
          {
               // ForceRefresh in Temp is set on every property change before the refresh.
               Temp.setBool("ForceRefresh", true);
               Refresh(this);
               if (SyncRoot.isSyncableObject(this))
               {
                    UpdateRevisionNumber();
               }
          }

          #region serialization

          /// <summary>
          /// Wrapper for property-style values: reads the current value, converts it, and writes
          /// the result back. On save the value comes back unchanged.
          /// </summary>
          protected void serializePathRelatively(ESerializer.GetStringValueDelegate getValue, ESerializer.SetStringValueDelegate setValue, string name, ESerializer ser)
          {
               string path = getValue();
               serializePathRelatively(ref path, name, ser);
               setValue(path);
          }

          /// <summary>
          /// Stores paths relative to the project when saving and resolves them to absolute paths
          /// when loading, so a moved project folder still works.
          /// </summary>
          protected void serializePathRelatively(ref string absolutePath, string name, ESerializer ser)
          {
               string relativePath = "";
               // On save the absolute path is turned into a path relative to the project.
               if (ser.IsSaving()) relativePath = GetDataModel().getRelativePath(absolutePath);
               ser.SerializeString(ref relativePath, name, null);
               // On load the stored relative text, or the null default when the key is missing, is
               // resolved against the project.
               if (ser.IsLoading()) absolutePath = GetDataModel().getAbsolutePath(relativePath);
          }

          /// <summary>
          /// The order of steps matters. GUID and revision come before children. REF_ID is read
          /// only when a RefManager is active. View settings come next, then references and default
          /// children, and attributes last.
          /// </summary>
          public virtual void Serialize(ESerializer ser)
          {
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               // The name loads from either key, NAME or Name, and keeps the current name when
               // both are missing.
               ser.SerializeString(() => EModel.Name,
                                   n => EModel.Name = n,
                                   "NAME|Name",
                                   EModel.Name);
               // The GUID is settled before anything below refers to it.
               SerializeGuid(ser);
               // A missing key loads as revision 0.
               ser.SerializeInt(() => EModel.RevisionNumber,
                                n => EModel.RevisionNumber = n,
                                "RevisionNumber",
                                0);
               // saveChildren can be cleared by a subclass; the serializer's _ignoreChildren is
               // set when a single node is re-read from XML, so its children are kept.
               if (flags.saveChildren && !ser._ignoreChildren)
               {
                    ser.SerializeList(this, "CHILDREN");
               }
               var refManager = Temp.get("refmanager", false) as RefManager;
               if (refManager != null && ser.IsLoading())
               {
                    // REF_ID is only read here; -1 stands for absent and RefManager.setid ignores
                    // it.
                    int id = -1;
                    ser.SerializeInt(ref id, "REF_ID|ID", -1);
                    refManager.setid(this, id);
               }
               if (flags.hasVisible)
               {
                    var loaded = new List<ENMSelectableViewSettings>();
                    if (ser.IsSaving())
                    {
                         // Saves every view's settings in one list.
                         var toSave = viewSettingsMap.Values.ToList();
                         ser.SerializeList(ref toSave, "ViewSettings");
                         // Saving the view settings also copies or stamps this item's file in the
                         // project folder.
                         SaveFileInProject();
                    }
                    else
                    {
                         // Reads the new list form; an empty result falls back to the older keys
                         // below.
                         ser.SerializeList(ref loaded, "ViewSettings");
                         // A project with no ViewSettings list falls back to the old VISIBLE_n
                         // keys.
                         if (loaded == null || loaded.Count == 0)
                         {
                              legacy_load_view_settings(ser);
                         }
                         else
                         {
                              foreach (var settings in loaded)
                              {
                                   // Loaded settings overwrite entries by viewIndex and keep any
                                   // ids that are not in the file.
                                   viewSettingsMap[settings.EModel.viewIndex] = settings;
                              }
                         }
                    }
               }
               // External references serialize only for the types listed in hasExternalReferences.
               getExternalReferences()?.Serialize(ser);
               // Runs on save and load; after loading it recreates default children that the file
               // lacked.
               AddMissingChildren();
               // The attribute handler is serialized last, under its own key.
               ser.SerializeSerializable(m_Attributes, "ATTRIBUTESHANDLER", null);
          }

          /// <summary>
          /// Reads VISIBLE_0 (or plain VISIBLE), VISIBLE_1 and so on into views 0, 1 and so on. It
          /// stops at the first missing key. Items whose visibility does not follow the master skip
          /// this step.
          /// </summary>
          private void legacy_load_view_settings(ESerializer ser)
          {
               // Legacy keys are only read for items that follow the master.
               if (!syncVisibility) return;
               int index = 0;
               bool value = false;
               string baseName = "VISIBLE";
               while (true)
               {
                    string ext = "_" + index;
                    string name = baseName + ext;
                    if (index == 0) name = name + "|" + baseName;
                    // Probe only: value is thrown away. A missing key ends the loop; otherwise
                    // getViewSettings(index).serialize reads the real flags under the same suffix.
                    if (!ser.SerializeBool(ref value, name, true)) break;
                    // Creates view index's settings if needed and reads VISIBLE_n and
                    // SyncVisibility_n into it.
                    getViewSettings(index).serialize(ser, ext);
                    index++;
               }
          }

          /// <summary>
          /// When saving, a new GUID is used as the default if there is none. On a master or local
          /// station, loading runs a collision check. Other roles keep whatever loading leaves in
          /// place. An empty GUID is always replaced at the end.
          /// </summary>
          private void SerializeGuid(ESerializer ser)
          {
               if (ser.IsSaving())
               {
                    ser.SerializeGuid(() => EModel.Id,
                                      n => EModel.Id = n,
                                      "GUID",
                                      Guid.NewGuid());
               }
               else if (SyncRoot.IsMaster() || SyncRoot.IsLocal())
               {
                    // Master and local stations check the file's GUID against the tree before
                    // taking it.
                    EnsureUniqueGuid(ser);
               }
               if (EModel.Id == Guid.Empty)
               {
                    EModel.Id = Guid.NewGuid();
               }
          }

          /// <summary>
          /// Keeps the GUID from the file unless another item in the data model already uses it, in
          /// which case a new one is made. Events run a separate check against the event manager,
          /// but the tree check that follows overwrites its result.
          /// </summary>
          private void EnsureUniqueGuid(ESerializer ser)
          {
               Guid localGuid = EModel.Id;
               // Reads the file's GUID into localGuid; a missing key gives a fresh GUID.
               ser.SerializeGuid(ref localGuid, "GUID", Guid.NewGuid());
               // The item already carries this non-empty GUID, so nothing needs checking.
               if (EModel.Id.Equals(localGuid) && !EModel.Id.Equals(Guid.Empty)) return;

               // Any item anywhere in the data model that already carries localGuid forces a new
               // GUID.
               var sameGuid = GlobalSingleton.DataModel?.getSelectables<ENMSelectable>().Where(o => o.GUID.Equals(localGuid)).ToList();
               if (this is NaviModel.Event.Event)
               {
                    var sameGuidEvents = GlobalSingleton.DataModel?.GetEventManager(false)?.GetEvents().Where(o => o.GUID.Equals(localGuid)).ToList();
                    EModel.Id = sameGuidEvents?.Count == 0 ? localGuid : Guid.NewGuid();
               }
               EModel.Id = sameGuid?.Count == 0 ? localGuid : Guid.NewGuid();
          }

          /// <summary>
          /// Stops revision bumps while re-reading, so loading from XML does not look like a local
          /// edit.
          /// </summary>
          public void SerializeSingleNodeFromXml(XElement node, ESerializer serializer)
          {
               // The flag is static on SyncRoot, so every revision bump anywhere is stopped while
               // the node is read.
               SyncRoot.preventUpdateRevision = true;
               // true ignores children, so only this node's own fields are re-read; Drawings
               // override it below.
               SerializeFromXml(node, this, true, serializer);
               SyncRoot.preventUpdateRevision = false;
          }

          /// <summary>
          /// Defaults to ignoring children, as the debug reload actions need.
          /// </summary>
          private void SerializeFromXml(XElement node, bool ignoreChildren = true)
          {
               SerializeFromXml(node, this, ignoreChildren);
          }

          /// <summary>
          /// Builds a serializer for the current project file and runs the full re-read below.
          /// </summary>
          public static void SerializeFromXml(XElement node, ENMSelectable owner, bool ignoreChildren)
          {
               var serializer = new ESerializer(GlobalSingleton.DataModel._ProjectFilePath);
               SerializeFromXml(node, owner, ignoreChildren, serializer);
          }

          /// <summary>
          /// Children that the master file does not list under this node are re-added if loading
          /// dropped them. This keeps local-only children. Drawings always load their children. The
          /// RefManager in Temp resolves REF_ID links, and it is removed when done.
          /// </summary>
          private static void SerializeFromXml(XElement node, ENMSelectable owner, bool ignoreChildren, ESerializer serializer)
          {
               var refManager = new RefManager();
               Temp.set("refmanager", refManager);
               serializer._ignoreChildren = owner is NaviModel.DrawingStructure.Drawing ? false : ignoreChildren;
               // Children the master list lacks, taken before the load; the same list after the
               // load shows which of them loading removed.
               var childrenBefore = FindChildrenToReAdd(owner);
               serializer.LoadFromNode(owner, node, GlobalSingleton.DataModel);
               var childrenAfter = FindChildrenToReAdd(owner);
               foreach (var child in childrenBefore.Except(childrenAfter).ToList())
               {
                    // Skipped when a node with that GUID already exists anywhere below owner, so
                    // re-adding never duplicates.
                    if (child != null && owner.GetSelectableByGUID<ENMSelectable>(child.GUID) == null)
                    {
                         owner.AddChild(child);
                    }
               }
               // Links are filled in only after the whole node has been read, when every target
               // can exist.
               refManager.apply();
               // Tells owner and its subtree that loading has finished.
               owner.Notify(NotificationType.OnNewProjectLoaded, null);
               // Removed so later serialization does not read REF_IDs into a finished manager.
               Temp.remove("refmanager");
          }

          /// <summary>
          /// Lists the current children whose GUIDs are missing from this node's CHILDREN in the
          /// master file. With no master file, or no entry for this node, the list is empty.
          /// </summary>
          private static List<ENMSelectable> FindChildrenToReAdd(ENMSelectable owner)
          {
               var result = new List<ENMSelectable>();
               string parentGuid = owner.GUID.ToString();
               // Finds the first GUID element equal to this node's GUID, steps to its parent
               // element, and takes the direct elements of its first CHILDREN element.
               var childElements = SyncRoot.CurrentMasterProjectFile?.Descendants("GUID")
                    .FirstOrDefault(o => o.Value == parentGuid)?.Parent?
                    .Descendants("CHILDREN").FirstOrDefault()?
                    .Elements().ToList();
               if (childElements == null) return result;

               var masterChildGuids = new List<string>();
               foreach (var element in childElements)
               {
                    // A child element's GUID is the first GUID element found anywhere below it.
                    string guid = element?.Descendants("GUID").FirstOrDefault()?.Value;
                    if (!string.IsNullOrWhiteSpace(guid)) masterChildGuids.Add(guid);
               }

               // Only direct children are compared, not deeper descendants.
               foreach (var child in owner.GetChildren<ENMSelectable>())
               {
                    if (!masterChildGuids.Contains(child.GUID.ToString())) result.Add(child);
               }
               return result;
          }

          /// <summary>
          /// Type names of children every instance must have, in display order. CanRemoveChild
          /// protects these types from removal.
          /// </summary>
          public virtual string[] GetDefaultChildren()
          {
               return null;
          }

          /// <summary>
          /// Called on new instances; AddMissingChildren calls Create on each child it makes, so
          /// default children get their own defaults too.
          /// </summary>
          public virtual void Create()
          {
               AddMissingChildren();
          }

          /// <summary>
          /// Creates any missing default-child types and inserts each one at its position in
          /// GetDefaultChildren, so the defaults stay at the top and in order.
          /// </summary>
          protected void AddMissingChildren()
          {
               string[] defaultChildren = GetDefaultChildren();
               if (defaultChildren == null) return;
               for (int i = 0; i < defaultChildren.Length; i++)
               {
                    string typeName = defaultChildren[i];
                    bool found = false;
                    for (int c = 0; c < m_Children.Count; c++)
                    {
                         // A default counts as present if any child has that type name, wherever
                         // it sits.
                         if (((ENMSelectable)m_Children[c]).GetTypeName() == typeName)
                         {
                              found = true;
                              break;
                         }
                    }
                    if (!found)
                    {
                         var child = (ENMSelectable)GetDataModel().CreateSerializable(typeName, null);
                         if (child != null)
                         {
                              child.Create();
                              // The parent is set directly instead of calling AddChild, so no log
                              // line, refresh or visibility change happens.
                              child.m_Parent = this;
                              // Example: defaults [A, B] with only B present at index 0; A is
                              // inserted at 0, giving A, B.
                              m_Children.Insert(i, child);
                         }
                    }
               }
          }

          /// <summary>
          /// Loading CHILDREN replaces the whole child list and re-parents each item. Saving adds
          /// the children to v in their current order.
          /// </summary>
          public virtual void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
          {
               lock (m_Children)
               {
                    if (bSaving)
                    {
                         if (sListName == "CHILDREN")
                         {
                              foreach (ENMSelectable child in m_Children)
                              {
                                   v.Add(child);
                              }
                         }
                    }
                    else if (sListName == "CHILDREN")
                    {
                         // The existing children are dropped first, so anything not in the loaded
                         // list is gone; SerializeFromXml re-adds master-missing ones afterwards.
                         m_Children.Clear();
                         foreach (var item in v)
                         {
                              ((ENMSelectable)item).m_Parent = this;
                              m_Children.Add(item);
                         }
                    }
               }
          }

          #endregion
          
          /// <summary>
          /// How far an item may be dragged in the tree; ableToMoveTo picks one.
          /// </summary>
          public enum moveToOptions
          {
               withinMyParentOnly,
               withinMyParentType,
               toAll,
               none
          }

          /// <summary>
          /// One view's visibility state. EModel holds the visible flag, the sync flag and the view
          /// id it belongs to.
          /// </summary>
          public class ENMSelectableViewSettings : ESerializable
          {
               public virtual BaseViewSettings EModel { get; set; }

               public ENMSelectableViewSettings()
               {
                    // Defaults: visible and synced in view 0; getViewSettings then sets the real
                    // view id.
                    EModel = new BaseViewSettings { visible = true,
                                                    syncVisibility = true,
                                                    viewIndex = 0};
               }

               const string viewIndexName = "ViewIndex";
               const string visibilityName = "VISIBLE";
               const string syncVisibilityName = "SyncVisibility";

               /// <summary>
               /// The type name for this settings class.
               /// </summary>
               public virtual string GetTypeName()
               {
                    return "ENMSelectableViewSettings";
               }

               /// <summary>
               /// The older per-view form. Keys carry the suffix ("VISIBLE_1"), and the suffix-free
               /// name is an alternative key.
               /// </summary>
               public virtual void serialize(ESerializer ser, string ext)
               {
                    ser.SerializeBool(()   => EModel.visible,
                                            n => EModel.visible = n,
                                            visibilityName + ext + "|VISIBLE",
                                            true);

                    ser.SerializeBool(() => EModel.syncVisibility,
                                            n => EModel.syncVisibility = n,
                                            syncVisibilityName + ext + "|SyncVisibility",
                                            true);
               }

               /// <summary>
               /// The current list form with plain keys; missing keys give view 0, visible and
               /// synced.
               /// </summary>
               public virtual void Serialize(ESerializer ser)
               {
                    ser.SerializeInt(() => EModel.viewIndex,
                                      n => EModel.viewIndex = n,
                                      viewIndexName,
                                      0);

                    ser.SerializeBool(() => EModel.visible,
                                            n => EModel.visible = n,
                                            visibilityName,
                                            true);

                    ser.SerializeBool(() => EModel.syncVisibility,
                                            n => EModel.syncVisibility = n,
                                            syncVisibilityName,
                                            true);
               }

               /// <summary>
               /// No lists to serialize.
               /// </summary>
               public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
               {
               }
          }

          /// <summary>
          /// Signature of the profile drawing methods.
          /// </summary>
          protected delegate void DrawProfileDelegate(GraphicsWrapper g, EProfile.profileDefinition profile);

          /// <summary>
          /// Receives the position of the clicked item in a submenu built by addSubMenu, separators
          /// not counted.
          /// </summary>
          public delegate void handleClickFunction(int i);

          /// <summary>
          /// Fills the list with "name|shortcut|icon" strings, or "-" for a separator.
          /// </summary>
          public delegate void getItemsFunction(List<string> v);

          private delegate void InvokeRefreshDelegate();

          private delegate void addChildDel(ESelectable sel);

          private delegate void voiddel();
          
          /// <summary>
          /// Stored in a menu item's Tag: the item's position and the handler to call with it.
          /// </summary>
          private class menutag
          {
               public int index;
               public handleClickFunction handler;

               public menutag(int index, handleClickFunction handler)
               {
                    this.index = index;
                    this.handler = handler;
               }
          }
          
          /// <summary>
          /// Shown in the Source category: file type and a point count, -1 while counting runs.
          /// </summary>
          protected class SourceInfo
          {
               public string filetype;
               public int numpoints;

               /// <summary>
               /// A count of -1 means counting is still running.
               /// </summary>
               internal string numpointsAsString()
               {
                    if (numpoints == -1) return "Calculating...";
                    return EUtil.insertThousandSeparator(numpoints.ToString());
               }
          }
          
          /// <summary>
          /// All true by default; getPropertyFlags overrides turn features off.
          /// </summary>
          protected class PropertyFlags
          { 
               public bool hasVisible = true;
               public bool hasName = true;
               public bool saveChildren = true;
          }
          
          /// <summary>
          /// Maps the int REF_IDs read during one load to objects. Weak references to IDs or GUIDs
          /// are collected and filled in by apply() once the whole tree exists.
          /// </summary>
          public class RefManager
          {
               /// <summary>
               /// REF_ID to object for the current load; a repeated id keeps the last object.
               /// </summary>
               private readonly Dictionary<int, ENMSelectable> _map = new Dictionary<int, ENMSelectable>();
               /// <summary>
               /// Pending links, filled in by apply once the tree exists.
               /// </summary>
               private readonly List<RefEntry> _weakReferences = new List<RefEntry>();
               
               /// <summary>
               /// One pending link: the WeakReference to fill and either an int id or a GUID. The
               /// unset field keeps its default, 0 or Guid.Empty, which apply uses to tell them
               /// apart.
               /// </summary>
               public class RefEntry
               {
                    public WeakReference reference;
                    public int targetid;
                    public Guid targetGuid;
               }

               internal void setid(ENMSelectable o, int id)
               {
                    // -1 marks a node that had no REF_ID in the file.
                    if (id == -1) return;
                    _map[id] = o;
               }
               
               internal void add(WeakReference reference, int id)
               {
                    // -1 means no link to record.
                    if (id == -1) return;
                    add_helper(reference, id, null);
               }

                internal void add(WeakReference reference, Guid id)
                {
                     // An empty GUID means no link to record.
                     if (id == Guid.Empty) return;
                     add_helper(reference, null, id);
                }

               private void add_helper(WeakReference reference, int? id, Guid? guid)
               {
                    RefEntry entry = new RefEntry();
                    entry.reference = reference;
                    if (id != null) entry.targetid = (int)id;
                    if (guid != null) entry.targetGuid = (Guid)guid;
                    _weakReferences.Add(entry);
               }

               /// <summary>
               /// GUID targets are looked up in the data model, and then among events. If both
               /// fail, the reference is handed to the sync root to resolve once remote data
               /// arrives. Integer targets come from this load's map only.
               /// </summary>
               internal void apply()
               {
                    foreach (var reference in _weakReferences)
                    {
                         ENMSelectable defobj;
                         // Entries made with a GUID take this branch.
                         if (reference.targetGuid != Guid.Empty)
                         {
                              defobj = GlobalSingleton.DataModel.GetSelectableByGUID(reference.targetGuid);
                              if (defobj != null) reference.reference.Target = defobj;
                              if (defobj == null)
                              {
                                   var sync = GlobalSingleton.DataModel.GetSyncRoot(false);
                                   sync?.AddToRefManagerForRemotes(reference);
                              }
                         }
                         else
                         {
                              // Int entries: an id not in this load's map leaves the target unset.
                              if (_map.TryGetValue(reference.targetid, out defobj)) reference.reference.Target = defobj;
                         }

                         // Reached by GUID entries not found in the tree and by int entries not
                         // found in the map; events are the second place searched.
                         if (defobj == null)
                         {
                              defobj = GlobalSingleton.DataModel.GetEventByGUID(reference.targetGuid);
                              if (defobj != null) reference.reference.Target = defobj;
                              // Uses a non-short-circuit '&'. Both sides are plain bools, so the
                              // result is the same.
                              if (defobj == null & !(reference.targetGuid.Equals(Guid.Empty)))
                              {
                                   var sync = GlobalSingleton.DataModel.GetSyncRoot(false);
                                   sync?.AddToRefManagerForRemotes(reference);
                              }
                         }
                    }
               }
               
               /// <summary>
               /// Null for an id not seen in this load.
               /// </summary>
               internal ENMSelectable getObject(int id)
               {
                    _map.TryGetValue(id, out var r);
                    return r;
               }
          }
          
          /// <summary>
          /// A command and its parameter text, as listed by logWindowHelp.
          /// </summary>
          public class logHelpItem
          {
               public string command;
               public string pars;

               public logHelpItem(string cmd, string par)
               {
                    command = cmd; pars = par;
               }
          }

          public class logWindowParams
          {
               public string val;

               public logWindowParams(string p)
               {
                    val = p;
                    // Splits on spaces but keeps "double" or 'single' quoted runs whole. For
                    // example, a "b c" 'd' gives a, b c, 'd'. The single quotes stay in the value.
                    Regex r = new Regex(" *(\"([^\"]+)\")|(('[^']+'))|(([^ \"]+))");
                    Match m = r.Match(p);
                    var v = new List<string>();
                    while (m.Success)
                    {
                         if (m.Groups[2].Length > 0)
                              v.Add(m.Groups[2].Value);
                         if (m.Groups[4].Length > 0)
                              v.Add(m.Groups[4].Value);
                         if (m.Groups[6].Length > 0)
                              v.Add(m.Groups[6].Value);

                         m = m.NextMatch();
                    }
                    // The split words; the indexer and Length below read them.
                    vals = v.ToArray();
               }
               string[] vals;
               /// <summary>
               /// An index past the end throws, as an array read does.
               /// </summary>
               public string this[int i] { get { return vals[i]; } }
               public int Length { get { return vals.Length; } }
               public string[] asArray()
               {
                    return vals;
               }
          }
#region HMD Supporting 

        /// <summary>
        /// Visibility in the current view; collectSelectables and getVisibleIndex rely on this.
        /// </summary>
        public virtual bool IsVisible()
        {
            return this.m_bVisible;
        }

        /// <summary>
        /// Get current Fly route definition.
        /// </summary>
        /// <param name="vRoute">Fly route defined as a list of coordinates.</param>
        /// <param name="sName">Fly route name</param>
        public virtual void GetFlyRoute(out List<EVector3D> vRoute, out string sName)
        {
            // The base has no route: null and an empty name.
            vRoute = null;
            sName = "";
        }

          public List<EVector3D> getPolylineCollectionLine()
          {
               // The first call only asks what the object can offer.
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               if (!this.getPolylineCollection(pcp)) return null;
               if (!pcp.isSingleLine) return null;
               
               // The same parameters are reused with the task switched to fetching the lines.
               pcp.t = PolylineCollectionParameters.polylineTask.getPolylines;
               if (!this.getPolylineCollection(pcp)) return null;
               if (pcp.getLines().Count == 0) return null;

               // Null unless the object reports a single line that has at least one line.
               return pcp.getPoints();
          }

          /// <summary>
          /// Wraps the scaled loops in a polygon; null when the object is not a boundary.
          /// </summary>
          public EPolygon2D getPolylineCollectionBoundary(double resolution_m)
          {
               var polygon = getPolylineCollectionBoundaryLoops(resolution_m);
               if (polygon == null) return null;
               return new EPolygon2D(polygon);
          }

          public List<List<EVector3D>> getPolylineCollectionBoundaryLoops(double resolution_m)
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               if (!this.getPolylineCollection(pcp)) return null;
               // Only objects that report a boundary return loops.
               if (!pcp.isBoundary) return null;

               pcp.t = PolylineCollectionParameters.polylineTask.getPolylines;
               if (!this.getPolylineCollection(pcp)) return null;
               var polygon = new List<List<EVector3D>>();
               // Scales metres by 1/resolution, so the polygon is in grid cells. With 0.5 m, a 10
               // m edge becomes 20 units.
               var scaling = 1 / resolution_m;
               foreach (var p in pcp.getPointLists()) polygon.Add(Geometry.scale(p, scaling));
               return polygon;
          }

          public virtual int getPolylineCollectionHash()
          {
               // Asks for the lines directly, without a capability step.
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, this);
               if (!this.getPolylineCollection(pcp)) return 0;

               int r = 397;
               // Starts at 397 and, for each line in order, multiplies by 397 and XORs the line's
               // hash. Line order therefore affects the result. Returns 0 when there are no
               // polylines.
               foreach (var l in pcp.vv_m) r = r*397 ^ Geometry.calculateHash(l);
               return r;
          }

          /// <summary>
          /// The base has no lines and returns false for every task. Subclasses fill pcp according
          /// to its task and return true.
          /// </summary>
          public virtual bool getPolylineCollection(PolylineCollectionParameters pcp)
          {
               return false;
          }

          /// <summary>
          /// Runs only the capability step and lets the caller judge the result; false if the
          /// object has no lines.
          /// </summary>
          public bool getPolylineCollection(Func<PolylineCollectionParameters, bool> acceptFunc)
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               if (!this.getPolylineCollection(pcp)) return false;
               return acceptFunc(pcp);
          }

        /// <summary>
        /// True by default.
        /// </summary>
        public virtual bool getPolylineCollectionInit()
        {
            return true;
        }

        /// <summary>
        /// Centre of the bounding box, in cm; null when there is no valid box.
        /// </summary>
        public virtual EVector3D GetCenterPositionENZ_cm()
          {
               EBoundingBox box = GetBoundingBox();
               if (box == null) return null;
               if (!box.IsValid) return null;
               return box.Center;
          }
#endregion

          /// <summary>
          /// Ticks all children under the child-list lock and ORs together "changed" from the
          /// timers and the docked-form updates.
          /// </summary>
          public virtual bool OnTimer( int ticks )
          {
               bool bChanged = false;
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int i = 0; i < m_Children.Count; i++)
                         {
                              var s = (ENMSelectable)m_Children[i];
                              // Time taken before each child's tick for DebugTiming.
                              var s0 = HiPerfTimer.GetTime_ms();
                              bChanged |= s.OnTimer( ticks );
                              DebugTiming(s, s0);
                              // Each child's docked form is brought in step with the child once
                              // per tick, and a change counts as changed.
                              bChanged |= s.updateFormVisibility();
                         }
                    }
               }
               return bChanged;
          }

          /// <summary>
          /// Global switch for DebugTiming.
          /// </summary>
          public static bool OnTimerTimingDebug = false;

          /// <summary>
          /// Bumps the revision only on a master with remotes and only for syncable items.
          /// </summary>
          public void UpdateRevisionNumberIfChildrenCountChanged()
          {
               if (IsSyncableObject() && SyncRoot.IsMaster())
                    UpdateRevisionNumber();
          }

          /// <summary>
          /// Syncable only in workspaces with remotes, and only for types SyncRoot accepts.
          /// </summary>
          protected bool IsSyncableObject()
          {
               return GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false) && SyncRoot.isSyncableObject(this);
          }

          private void DebugTiming(ENMSelectable s, double s0)
          {
               if (!OnTimerTimingDebug) return;
               var s1 = HiPerfTimer.GetTime_ms();
               // Records only children whose tick took more than 10 ms, and only while
               // OnTimerTimingDebug is on.
               if (s1 - s0 > 10)
               {
                    GlobalSingleton.LiveDataHandler.AddData(s, s1 - s0, s.EModel.Name + ".OnTimer()", "NaviModel Performance", "ms");
               }
          }

          /// <summary>
          /// Passes the call to every child; subclasses override it to prepare before drawing.
          /// </summary>
          public virtual void BeginRender(GLParameters Glp)
          {
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int nChild = 0; nChild < m_Children.Count; nChild++)
                         {
                              var Sel = (ENMSelectable)m_Children[nChild];
                              if (Sel != null)
                              {
                                   Sel.BeginRender(Glp);
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Returns null when no descendant reports databases. The first non-null child list is
          /// reused and appended to, not copied.
          /// </summary>
          public virtual List<string> collectDatabases()
          {
               List<string> ret = null;
               foreach(object x in m_Children)
               {
                    ENMSelectable s = x as ENMSelectable;
                    if (s != null)
                    {
                         List<string> rv = s.collectDatabases();
                         if (rv != null)
                         {
                              if (ret == null) ret = rv;
                              else ret.AddRange(rv);
                         }
                    }
               }
               return ret;
          }

          /// <summary>
          /// A hidden child cuts off its whole subtree when onlyVisible is set, even if its
          /// descendants are visible.
          /// </summary>
          private void collectSelectables<T>( List<T> v, bool onlyVisible) where T : ENMSelectable
          {
               // Depth first, parents before their children, in child order.
               for (int c = 0; c < m_Children.Count; c++)
               {
                    var child = m_Children[c] as ENMSelectable;
                    if (child == null) continue;
                    if (onlyVisible && !child.IsVisible()) continue;
                    T v1 = child as T;
                    if (v1 != null)
                    {
                         v.Add(v1);
                    }
                    child.collectSelectables<T>(v, onlyVisible);
               }
          }

          /// <summary>
          /// Descendants only; this node itself is never in the list.
          /// </summary>
          public List<T> getSelectables<T>(bool onlyVisible) where T : ENMSelectable
          {
               List<T> v = new List<T>();
               collectSelectables(v, onlyVisible);
               return v;
          }

          /// <summary>
          /// The base adds nothing itself and only gathers from children.
          /// </summary>
          public virtual void collectKpAxisObjects( List<KpAxisDrawable> v )
          {
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int nChild = 0; nChild < m_Children.Count; nChild++)
                         {
                              var Sel = (ENMSelectable)m_Children[nChild];
                              if (Sel != null)
                              {
                                   Sel.collectKpAxisObjects( v );
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Hook; the base draws nothing in a profile.
          /// </summary>
          public virtual void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
          {
          }

          public virtual void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
          {

          }

          /// <summary>
          /// Draw 3D point to Profile mouse touch functionality
          /// </summary>
          /// <param name="glp"></param>
          public virtual void drawTouchOverlays(GLParameters glp)
          {
               // Default is to do nothing. Only override this function if the object is profile-drawable.
          }

          /// <summary>
          /// Gathers help lines from the whole subtree.
          /// </summary>
          public virtual void logWindowHelp( List<logHelpItem> Lines )
          {
               lock (m_Children)
               {
                    for (int nChild = 0; nChild < m_Children.Count; nChild++)
                    {
                         var Sel = (ENMSelectable)m_Children[nChild];
                         Sel.logWindowHelp(Lines);
                    }
               }
          }

          /// <summary>
          /// Offers the command to children in order; the first that handles it ends the search.
          /// </summary>
          public virtual bool logWindowCommand( string command, logWindowParams param )
          {
               lock (m_Children)
               {
                    for (int nChild = 0; nChild < m_Children.Count; nChild++)
                    {
                         var Sel = (ENMSelectable)m_Children[nChild];
                         if (Sel.logWindowCommand(command, param)) return true;
                    }
               }
               return false;
          }

          /// <summary>
          /// Find the first parent of the specified type
          /// </summary>
          /// <param name="typeName">Class type to find</param>
          /// <returns>Found object or null</returns>
          public ENMSelectable getParent(string typeName)
          {
               // Walks up recursively comparing type names; the cast assumes every ancestor is
               // ENMSelectable.
               if (m_Parent == null) return null;
               ENMSelectable s = (ENMSelectable)m_Parent;
               if (s.GetTypeName() == typeName) return s;
               return s.getParent(typeName);
          }

          #region log window commands

          /// <summary>
          /// Flips the static selected-outline flag of the current view parameters and logs the new
          /// state.
          /// </summary>
          public static void s_onSelectedOutline( logWindowParams parameters )
          {
               bool f = !GlobalSingleton.glp.StaticPar.selectedOutline;
               GlobalSingleton.glp.StaticPar.selectedOutline = f;
               GlobalSingleton.LogMessage( "Selected object outline is " + (f ? "on" : "off") );
          }
          #endregion

          public virtual void DrawGL( GLParameters Glp )
          {
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int nChild = 0; nChild < m_Children.Count; nChild++)
                         {
                              var Sel = (ENMSelectable)m_Children[nChild];
                              // Only children visible in this view are drawn, along with their
                              // subtrees. The two error checks tag GL errors from before and after
                              // each child's draw.
                              if (Sel != null && Sel.getViewSettings(Glp).EModel.visible)
                              {
                                   Glp.CheckGraphicsError(77685348, Sel.GetLabel());
                                   Sel.DrawGL( Glp );
                                   Glp.CheckGraphicsError(77685349, Sel.GetLabel());
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Creates default settings for a view seen for the first time, so a new view shows the
          /// item.
          /// </summary>
          public bool isVisibleInView(GLParameters glp)
          {
               return getViewSettings(glp).EModel.visible;
          }

          /// <summary>
          /// True if any stored view has the item visible; views never asked about do not count.
          /// </summary>
          public bool isVisibleInAnyView()
          {
               GlobalSingleton.assertmainthread();
               foreach (var view in viewSettingsMap)
               {
                    if (view.Value.EModel.visible)
                    {
                         return true;
                    }
               }

               return false;
          }

          /// <summary>
          /// Transparent pass: each visible child draws its transparent parts, then its attributes'
          /// transparent parts.
          /// </summary>
          public virtual void DrawTransparentGL( GLParameters Glp )
          {
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int nChild = 0; nChild < m_Children.Count; nChild++)
                         {
                              ENMSelectable Sel = (ENMSelectable)m_Children[nChild];
                              if (Sel != null && Sel.getViewSettings(Glp).EModel.visible)
                              {
                                   Sel.DrawTransparentGL( Glp );
                                   Sel.DrawTransparentAttributes(Glp);
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// Null means the object cannot be touched.
          /// </summary>
          public virtual TouchedObject GetMouseTouchPoint(GLParameters glp)
          {
               return null;
          }

          public virtual TouchedObject GetMouseTouchPointAfterMouseStoppedMoving(GLParameters glp)
          {
               return null;
          }

          /// <summary>
          /// A node hidden in this view skips itself and its whole subtree. A touch counts only
          /// when it has a valid position.
          /// </summary>
          public virtual void collectMouseTouch(GLParameters glp, List<TouchedObject> v)
          {
               if (!getViewSettings(glp).EModel.visible) return;
               TouchedObject info = this.GetMouseTouchPoint(glp);
               if (EVector3D.isValid(info?.m_TouchPosition)) v.Add(info);

               // Children are searched after this node's own touch point.
               for (int c = 0; c < m_Children.Count; c++)
               {
                    ((ENMSelectable)m_Children[c]).collectMouseTouch(glp, v);
               }

               // Events are searched in this pass but not in the stopped-moving pass below.
               var events = GetEvents();
               for (int i = 0; i < events.Count; i++)
               {
                    events[i].collectMouseTouch(glp, v);
               }
          }

          /// <summary>
          /// Same rules as collectMouseTouch, for the touch computed once the mouse has stopped.
          /// </summary>
          public virtual void collectMouseTouchAfterMouseStoppedMoving(GLParameters glp, List<TouchedObject> v)
          {
               if (!getViewSettings(glp).EModel.visible) return;
               TouchedObject info = this.GetMouseTouchPointAfterMouseStoppedMoving(glp);
               if (EVector3D.isValid(info?.m_TouchPosition)) v.Add(info);

               for (int c = 0; c < m_Children.Count; c++)
               {
                    ((ENMSelectable)m_Children[c]).collectMouseTouchAfterMouseStoppedMoving(glp, v);
               }
          }

          /// <summary>
          /// The base ignores mouse movement.
          /// </summary>
          public virtual bool OnMouseMove( GLParameters glp, MouseEventArgs e )
         {
             return false;
         }

         /// <summary>
         /// Every child sees the double click; the result is true if any of them handled it.
         /// </summary>
         public virtual bool OnDoubleClick( GLParameters Glp, System.EventArgs e )
         {
             bool bRet = false;
             if (m_Children != null)
             {
                 lock (m_Children)
                 {
                      for (int nChild = 0; nChild < m_Children.Count; nChild++)
                      {
                         var Sel = (ENMSelectable)m_Children[nChild];
                         bRet |= Sel.OnDoubleClick( Glp, e );
                      }
                 }
             }
             return bRet;
         }

         /// <summary>
         /// Visits no children; it only re-enables left-mouse camera rotation and reports the press
         /// as unhandled.
         /// </summary>
         public virtual bool OnMouseDown( GLParameters Glp, MouseEventArgs e )
         {
              bool bRet = false; 
              Glp.Camera.m_bLeftMouseRotation = true;
              return bRet;
         }

         /// <summary>
         /// Every child sees the wheel; true if any handled it.
         /// </summary>
         public virtual bool OnMouseWheel( GLParameters Glp, MouseEventArgs e )
         {
              bool bRet = false;
              if (m_Children != null)
              {
                   lock (m_Children)
                   {
                        for (int nChild = 0; nChild < m_Children.Count; nChild++)
                        {
                             var Sel = (ENMSelectable)m_Children[nChild];
                             bRet |= Sel.OnMouseWheel( Glp, e );
                        }
                   }
              }
              return bRet;
         }

         /// <summary>
         /// Every child sees the release; true if any handled it.
         /// </summary>
         public virtual bool OnMouseUp( GLParameters Glp, MouseEventArgs e )
         {
              bool bRet = false;
              if (m_Children != null)
              {
                   lock (m_Children)
                   {
                        for (int nChild = 0; nChild < m_Children.Count; nChild++)
                        {
                             var Sel = (ENMSelectable)m_Children[nChild];
                             bRet |= Sel.OnMouseUp( Glp, e );
                        }
                   }
              }

              return bRet;
         }

          /// <summary>
          /// Mouse was clicked while the object was touched
          /// </summary>
          public virtual void OnMouseClick( )
          {
          }

          /// <summary>
          /// Passes the drop to every child.
          /// </summary>
          protected virtual void OnDrop_obsolete(EDropInfo dropInfo)
          {
               lock (m_Children)
               {
                    for (int nChild = 0; nChild < m_Children.Count; nChild++)
                    {
                         var Sel = (ENMSelectable)m_Children[nChild];
                         if (Sel != null)
                         {
                              Sel.OnDrop_obsolete(dropInfo);
                         }
                    }
               }
          }

          // Checks if this object can be moved in a single view.
          protected virtual bool hasMoveTo()
          {
               // A box valid in XY is enough for "Move to".
               EBoundingBox bb = GetBoundingBox();
               if (bb != null && bb.IsValidXY) return true;
               EVector3D p = GetCenterPositionENZ_cm();
               // Otherwise a centre point is enough.
               if (p != null) return true;
               return false;
          }

          /// <summary>
          /// The base hosts its own menu.
          /// </summary>
          public virtual ENMSelectable GetContextMenuHost()
          {
               return this;
          }
          /// <summary>
          /// Null by default. A path here adds the Path property and the open and edit menu
          /// entries.
          /// </summary>
          protected virtual string getFileOrFolderAssociated() { return null; }

          // get a file we can use to uniquely identify this data-object before we send it to the master
          public virtual string getSyncFile()
          {
               // Null by default; subclasses give a file that identifies the item before it goes
               // to the master.
               return null;
          }

          /// <summary>
          /// Builds the context actions. OnContextMenuCommand recounts the visible non-separator
          /// items, so visibility must not change between building the menu and handling the click.
          /// </summary>
          public virtual void GetActions(ActionItems.ActionCollection ac)
         {
              PropertyFlags flags = new PropertyFlags();
              getPropertyFlags(flags);
              PolylineCollectionParameters pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
              // Null when the object has no lines, which hides the start and end entries and the
              // line actions.
              if (!this.getPolylineCollection(pcp)) pcp = null;
              // Debug entries are added to every menu but shown only in test versions; hidden
              // entries are not counted when OnContextMenuCommand maps a click.
              ac.Add("DEBUG Copy node path", DataModel.programFeatures.General, onCopyNodePath).SetVisible( DataModel.IsTestVersion() );
              ac.Add("DEBUG Reload node", DataModel.programFeatures.General, onReloadNodeFromProjectFile).SetVisible( DataModel.IsTestVersion() );
              ac.Add("DEBUG Reload Child nodes", DataModel.programFeatures.General, onReloadChildrenFromProjectFile).SetVisible( DataModel.IsTestVersion() );
              ac.Add("DEBUG Reload Descendants", DataModel.programFeatures.General, onReloadDescendantsFromProjectFile).SetVisible( DataModel.IsTestVersion() );
              ac.Add("DEBUG Type: "+GetType().Name, DataModel.programFeatures.General, null).SetVisible( DataModel.IsTestVersion() || Alvetro.Utils.TestRobotForm.playing ).SetEnabled(false);
              ac.Add("ROBOT REPORT", DataModel.programFeatures.General, onRobotReport).SetVisible(DataModel.IsTestVersion() || Alvetro.Utils.TestRobotForm.playing);

              // "Move to" and, for objects with lines, "Move to start" and "Move to end".
              addMoveTo(ac, pcp);

              ac.Add("Follow", DataModel.programFeatures.General, onFollow).SetVisible(GetCenterPositionENZ_cm()!=null);
              ac.Add("Remove", DataModel.programFeatures.General, onDelete).SetVisible(canBeDeleted()).SetIcon("delete").SetShortcut("Del");
              ac.Add("Remove Subnodes...", DataModel.programFeatures.General, onRemoveSubnodes).SetVisible(canRemoveChildren());
              ac.Add("Sort Subnodes...", DataModel.programFeatures.General, onSortSubnodes).SetVisible(canRemoveChildren());

              // H is the shortcut, handled the same way in OnKeyDown.
              ac.Add("Visible", DataModel.programFeatures.General, delegate { m_bVisible = !m_bVisible; }).SetVisible(flags.hasVisible).SetShortcut("H").SetChecked(m_bVisible);
              ac.Add("Visibility Slider", DataModel.programFeatures.General, onVisibilitySlider).SetVisible(childrenHaveVisible());
              // Hidden when the tree already follows the selection.
              ac.Add("Locate in tree", DataModel.programFeatures.General, onLocateIntree).SetVisible(!expandToSelection());
              ac.Add("Info window", DataModel.programFeatures.General, onInfoWindow).SetVisible(HasInfo()).SetIcon("information");

             var par = (m_Parent as ENMSelectable);
             // "New group" appears for nodes that can group children, "Group with" when the parent
             // can, and "Flatten" on groups, but only when one of the first two holds.
             bool amGroupable = canGroupSubNodes();
             bool childGroupable = par != null && par.canGroupSubNodes();
             bool amGroup = this is NMGroup;
             if (amGroupable || childGroupable)
             {
                  ac.AddSeparator();
                  if (amGroupable) ac.Add("New group...", DataModel.programFeatures.General, () => onNewGroup(null) );
                  if (childGroupable) ac.Add("Group with...", DataModel.programFeatures.General, () => par.onNewGroup(this) );
                  if (amGroup) ac.Add("Flatten", DataModel.programFeatures.General, onUngroup );
             }

             ac.AddSubMenu(getExternalReferences()?.GetExternalReferenceActionItems());
             ac.AddSeparator();
             ac.Add(pcp?.GetActionItems());
             // Shown only when the item has a form that is not already floating.
             ac.Add("Float Window", DataModel.programFeatures.General, onFloatWindow).SetVisible(getForm()!= null && !getForm().IsFloat);

             string file = getFileOrFolderAssociated();
             // The size text stays "0" when there is no existing file.
             string filesize = "0";
             bool existingfile = false;
             if (file != null && File.Exists(file))
             {
                  System.IO.FileInfo fi = new FileInfo(file);
                  filesize = EUtil.FormatFileSize(fi.Length);
                  existingfile = true;
             }
             bool naviEditExternal = isNaviEditExternal(file);
             ac.Add("Open in text editor ("+filesize+")", DataModel.programFeatures.General, () => GetDataModel().StartTextEditor(file, false)).SetVisible(existingfile).SetIcon(getTextEditorIconName());
             ac.Add("Open containing folder", DataModel.programFeatures.General, () => EUtil.OpenFolder(file)).SetVisible(existingfile).SetIcon("folder");
             // Directory.Exists returns false for null, so the entry hides when there is no path.
             ac.Add("Open folder", DataModel.programFeatures.General, () => EUtil.OpenFolder(file)).SetVisible(Directory.Exists(file)).SetIcon("folder");
             ac.Add("Header Editor...", DataModel.programFeatures.General, onHeaderEditor).SetVisible(naviEditExternal);
             ac.Add("Data Editor...", DataModel.programFeatures.General, onDataEditorEditor).SetVisible(naviEditExternal);
             ac.AddSeparator();
             ac.Add("ReSync With Master", DataModel.programFeatures.General, delegate { SetRevisionNumber = 0; }).SetVisible(SyncRoot.IsRemote());
             ac.AddSeparator();

             // Surveys and the surveys manager never offer "Send To Master".
             if (SyncRoot.isSyncableObject(this) && !(this is DBSurvey) && !(this is NaviModel.ProjectTree.SurveysManager))
             {
                  ac.Add("Send To Master", DataModel.programFeatures.General, delegate { SendToMaster(); }).SetVisible(SyncRoot.UsesRemoteService() && SyncRoot.IsSupervisor());
             }

             // Null hides the Views submenu.
             ViewDefinition[] views = GetViewDefinitions();
             if (views != null)
             {
                  ac.AddSeparator();
                  var viewsmenu = ac.AddSubMenu("Views");
                  foreach (ViewDefinition view in views)
                  {
                       // Each view is checked while it is open.
                       viewsmenu.Add(view.caption, DataModel.programFeatures.General, view.onClick).SetChecked( view.isOpen());
                  }
                  ac.AddSeparator();
                  viewsmenu.AddSeparator();
                  getViewMenuExtended( viewsmenu );
             }

             // Export custom shows only when the subtree reports source descriptors; the base
             // gathers them from all children.
             var sourceDesc = new List<SourceDescriptor>();
             getSourceDesctriptors(sourceDesc);
             ac.Add("Export custom...", onExportCustom).SetVisible( sourceDesc.Count > 0 );
         }

          /// <summary>
          /// False by default; subclasses that allow groups override it.
          /// </summary>
          protected virtual bool canGroupSubNodes()
          {
               return false;
          }

          /// <summary>
          /// Moves the children into this node's slot, taking them from the end and inserting each
          /// at the same index, so their order is kept. Then it removes the empty group.
          /// </summary>
          protected void onUngroup()
          {
               // The group's slot in its parent, where the children go.
               var parent = m_Parent;
               int index = parent.m_Children.IndexOf(this);
               while (m_Children.Count > 0)
               {
                    var last = m_Children.Count - 1;
                    var child = m_Children[last] as ENMSelectable;
                    m_Children.RemoveAt(last);
                    parent.m_Children.Insert(index, child);
                    child.m_Parent = parent;
               }
               // Only the now empty group goes through RemoveChild; its children moved directly on
               // m_Children, without add events or log lines.
               parent.RemoveChild(this, RemoveEvents.RemoveBecauseOfSelectableRemove);
         }

          /// <summary>
          /// The group goes where the earliest chosen child was. If the user cancels the name
          /// prompt, nothing changes.
          /// </summary>
          private void onNewGroup(ENMSelectable selected)
         {
              // Only direct children are offered, and the one the menu came from starts checked.
              var toadd = getSelectablesFromUser<ENMSelectable>("New Group", s => this == s.m_Parent, s => s == selected);
              if (toadd == null) return;
              // Starts at Count so any chosen child lowers it to the lowest chosen index.
              var lasti = m_Children.Count;
              foreach (var o in toadd)
              {
                   var child = o as ENMSelectable;
                   var i = m_Children.IndexOf(child);
                   if (i < lasti) lasti = i;
              }
              var name = EUtil.GetUserString("Name of group?", "New Group", "Group 1");
              if (name == null) return;
              var g = new NMGroup();
              g.EModel.Name = name;
              // Children move directly, without AddChild or RemoveChild, so no removal events or
              // log lines fire for them.
              foreach (var o in toadd)
              {
                   var child = o as ENMSelectable;
                   m_Children.Remove(child);
                   g.m_Children.Add(child);
                   child.m_Parent = g;
              }
              // Example: choosing c and e from [a, b, c, d, e] places the group at 2, giving a, b,
              // group(c, e), d.
              AddChildAt(g, lasti);
         }

          /// <summary>
          /// Hook for extra entries in the Views submenu.
          /// </summary>
          protected virtual void getViewMenuExtended(ActionItems.ActionCollection q)
          {
          }

          private void addMoveTo(ActionItems.ActionCollection ac, PolylineCollectionParameters pcp)
          {
               // Shown whenever hasMoveTo holds; the start and end entries follow only for objects
               // with lines.
               ac.Add("Move to", DataModel.programFeatures.General, onMoveTo).SetShortcut("M").SetVisible(hasMoveTo());
               if (pcp == null) return;
               addStartAndEnd(ac);
          }

          /// <summary>
          /// Labels the ends "top"/"bottom" when the line rises more than it runs horizontally (z
          /// change greater than the XY length), and "start"/"end" otherwise. Line points are in
          /// metres and the camera target is in cm, so they are scaled by 100.
          /// </summary>
          private void addStartAndEnd(ActionItems.ActionCollection ac)
          {
               if (!hasMoveTo()) return;
               var pl = getPolylineCollectionLine();
               if (pl == null) return;
               var show = false;

               var startlabel = "start";
               var endlabel = "end";
               EVector3D start, end;
               if (pl != null && pl.Count >= 2)
               {
                    start = pl.First();
                    end = pl.Last();
                    var diff = end - start;
                    // Example: start (0,0,0), end (3,4,10): the XY length 5 is not above 10, so
                    // the labels become top and bottom. A falling line has negative z and always
                    // gets start and end.
                    if (diff.lenXY() > diff.z)
                    {
                         startlabel = "start";
                         endlabel = "end";
                    }
                    else
                    {
                         startlabel = "top";
                         endlabel = "bottom";
                    }
                    show = true;
               }
               else
               {
                    start = EVector3D.NaN;
                    end = EVector3D.NaN;
               }
               ac.Add("Move to "+startlabel, DataModel.programFeatures.General, () => GlobalSingleton.setCameraTarget(start*100)).SetVisible(show);
               ac.Add("Move to "+endlabel, DataModel.programFeatures.General, () => GlobalSingleton.setCameraTarget(end*100)).SetVisible(show);
          }

          private void onExportCustom()
          {
              ExportCustom.onExportCustom(this);
          }

          /// <summary>
          /// The base only gathers from its children.
          /// </summary>
          public virtual void getSourceDesctriptors(List<SourceDescriptor> sources)
         {
              foreach (var child in m_Children)
              {
                   ((ENMSelectable) child).getSourceDesctriptors(sources);
              }
         }

         /// <summary>
         /// Selects the item, then appends the action entries, the attribute block and, on a
         /// remote, the sync toggle; OnContextMenuCommand consumes the index in this order.
         /// </summary>
         public override void GetContextMenuItems( ToolStripItemCollection items )
         {
              Select(this);
              ActionItems.ActionCollection ac = new ActionItems.ActionCollection(EModel.Name);
              GetActions(ac);
              ActionItems.ActionItemToFormsContextMenu.AppendMenuItems(items, ac);

              items.Add( new ToolStripSeparator() );
              GetAttributeContextMenuItems(items);

              if(GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
              {
                   if (SyncRoot.IsRemote())
                   {
                        items.Add(new ToolStripSeparator());
                        // The text tells what the toggle will do: stop while syncing, start
                        // otherwise.
                        if (syncVisibility)
                        {
                             items.Add("Stop syncing visibility with Master");
                        }
                        else
                        {
                             items.Add("Start syncing visibility with Master");
                        }

                        items.Add(new ToolStripSeparator());
                   }
              }
         }

         /// <summary>
         /// Subtract the action items first, then the attribute items. A remaining 0 on a remote
         /// means the sync-visibility toggle. This matches the order used in GetContextMenuItems.
         /// </summary>
         public override int OnContextMenuCommand( int nIndex )
         {
              // The actions are rebuilt only to count them, so the count must match what the menu
              // showed.
              ActionItems.ActionCollection ac = new ActionItems.ActionCollection(EModel.Name);
              GetActions(ac);
              // Deduct for the items already handled by ActionItems (as the menu shows them: a submenu with no visible item is left out)
              nIndex = nIndex - ac.Items.Count(x => !(x is ActionItems.ActionSeparator) && x.IsVisible && !(x is ActionItems.ActionCollection c && !c.Items.Any(i => i.IsVisible)));

              // The attribute block comes next in the menu, so its items are taken off next.
              nIndex = OnAttributeContextMenuCommand( nIndex );

              if(GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
              {
                   if (SyncRoot.IsRemote())
                   {
                        // Post-decrement: a remaining 0 runs the toggle, and any other index is
                        // passed on one lower.
                        if (nIndex-- == 0)
                        {
                             onSyncVisibility();
                        }
                   }
              }

              // What is left belongs to callers further down.
              return nIndex;
         }

          /// <summary>
          /// Flips the mode for the whole subtree.
          /// </summary>
          private void onSyncVisibility()
          {
              if (syncVisibility)
              {
                  DisableSyncVisibility();
              }
              else
              {
                  EnableSyncVisibility();
              }
          }

         /// <summary>
         /// True only for strings with the editor's URI scheme, in any case, that
         /// NaviEditExternalPath can parse without throwing.
         /// </summary>
         private bool isNaviEditExternal(string s)
         {
              if (s == null) return false;
              if (!s.ToLower().StartsWith("naviedit://")) return false;
              try
              {
                   new NaviEditExternalPath(s);
                   return true;
              } 
              catch(Exception)
              {
              }
              return false;
         }

         /// <summary>
         /// The configured editor's path when that file exists, otherwise ".txt".
         /// </summary>
         public string getTextEditorIconName()
         {
             string s = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sTextEditor;
             if (File.Exists(s)) return s;
             return ".txt";
         }

         /// <summary>
         /// Takes one off the index when the item supports external references.
         /// </summary>
         private void handleExternalReferences( ref int nIndex )
         {
              var er = getExternalReferences();
              if (er == null) return;
              nIndex--;

         }

         /// <summary>
         /// Hook for the ROBOT REPORT entry; empty by default.
         /// </summary>
         public virtual void onRobotReport()
         {

         }

         /// <summary>
         /// A path that cannot be parsed shows its message in an error box.
         /// </summary>
         private void onHeaderEditor()
         {
              try
              {
                   DataModel.onOpenNaviEditHeaderEditor(new NaviEditExternalPath(getFileOrFolderAssociated()).block);
              }
              catch (System.Exception e)
              {
                   EMessageBox.ShowError(e.Message, "Header Editor");
              }
         }

         /// <summary>
         /// A path that cannot be parsed shows its message in an error box.
         /// </summary>
         private void onDataEditorEditor()
         {
              try
              {
                   DataModel.onOpenNaviEditDataEditor(new NaviEditExternalPath(getFileOrFolderAssociated()).block);
              }
              catch (System.Exception e)
              {
                   EMessageBox.ShowError(e.Message, "Data Editor");
              }
         }

         /// <summary>
         /// Null for types without external reference support.
         /// </summary>
         public ReferenceList getExternalReferences()
          {
               if (!hasExternalReferences()) return null;
               return ExternalReferences.getInstance(this);
          }

         /// <summary>
         /// A fixed list of types; subclasses of any listed type match too.
         /// </summary>
         private bool hasExternalReferences()
          {
               if (this is EDigitizedLine) return true;
               if (this is EProject) return true;
               if (this is WellPath) return true;
               if (this is Waypoint) return true;
               if (this is EPipeLine) return true;
               if (this is NaviModel.ProjectTree.PipetrackerManager) return true;
               if (this is DBSurvey) return true;
               if (this is TinSurvey) return true;
               if (this is NaviModel.Pointcloud.Memory.MemoryPointCloud) return true;
               if (this is NaviModel.Event.Event) return true;
               if (this is NMShapeFile) return true;
               if (this is ETrack) return true;
               if (this is NaviModel.ProjectTree.WellManager) return true;
               if (this is NaviModel.ProjectTree.SurveysManager) return true;
               if (this is NaviModel.ProjectTree.RunlineManager) return true;
               if (this is NaviModel.ProjectTree.EventManager) return true;
               if (this is NaviModel.ProjectTree.EPipesManager) return true;
               if (this is NaviModel.ProjectTree.WaypointManager) return true;
               if (this is NaviModel.ProjectTree.LinesManager) return true;
               if (this is NaviModel.ProjectTree.MeasuresManager) return true;
               if (this is MeasureObject) return true;
               if (this is RoutesFolder) return true;
               if (this is NMRoute) return true;
               if (this is TrenchingRoute) return true;
               return false;
          }

         private void onFloatWindow()
          {
               // Nothing to float without a form.
               var f = getForm();
               if (f == null) return;
               var location = GlobalSingleton.MF.Location;
               int w = GlobalSingleton.MF.Width;
               int h = GlobalSingleton.MF.Height;
               // Put it in the middle.
               Rectangle rect = new Rectangle(location.X, location.Y, w, h);
               // Shrinks the main form's rectangle by a tenth of its size on each side. For a
               // 1000x800 form at (0,0) that gives 800x640 at (100,80).
               rect.Inflate(-w/10, -h/10);
               f.FloatAt( rect );
          }

          /// <summary>
          /// False if any child lacks the Visible flag, or if there are no children.
          /// </summary>
          private bool childrenHaveVisible()
          {
               if (m_Children == null || m_Children.Count == 0) return false;
               foreach (var childelement in m_Children)
               {
                    var child = childelement as ENMSelectable;
                    if (child != null)
                    {
                         var pf = new PropertyFlags();
                         child.getPropertyFlags(pf);
                         if (!pf.hasVisible) return false;
                    }
               }
               return true;
          }

          /// <summary>
          /// The slider shows one child at a time. With exactly one child visible it starts there,
          /// otherwise at child 0.
          /// </summary>
          private void onVisibilitySlider()
          {
               // Needs two children, since the slider runs from 0 to Count-1.
               if (m_Children.Count < 2)
               {
                    EMessageBox.Show("Sliding visibility take 2 or more sub nodes.", "Slide Visibility");
                    return;
               }

               int numVisible;
               var i = getVisibleIndex(out numVisible);

               // Starts at the single visible child, otherwise at 0.
               if (numVisible != 1) i = 0;

               // Shows only that child before the slider opens.
               setVisibleSurvey(i);

               var sf = new SliderForm(this.GetLabel() + " Visibility", "v", 0, m_Children.Count - 1, i, false);
               sf.SliderChanged += sf_SliderChanged;

               sf.StartPosition = FormStartPosition.Manual;
               // Opens at the mouse position.
               sf.Location = Cursor.Position;
               sf.Show(GlobalSingleton.MF);
          }

          /// <summary>
          /// Returns the last visible child's index, or -1, and counts all visible children.
          /// </summary>
          protected int getVisibleIndex(out int numVisible)
          {
               int k = -1;
               numVisible = 0;
               for (int i = 0; i < m_Children.Count; i++)
               {
                    if (((ENMSelectable) m_Children[i]).IsVisible())
                    {
                         numVisible++;
                         k = i;
                    }
               }
               return k;
          }
          
          /// <summary>
          /// Counts views in which this item is visible, not visible children.
          /// </summary>
          public int getVisibleCount()
          {
              int num = 0;
              foreach (var viewSetting in this.getAllViewSettings<ENMSelectableViewSettings>())
              {
                  if (viewSetting.EModel.visible)
                  {
                      num++;
                  }
              }

              return num;
          }

          /// <summary>
          /// Ids of the views that show the item, in dictionary order.
          /// </summary>
          public List<int> getViewsWhereVisible()
          {
              GlobalSingleton.assertmainthread();
              var currViews = new List<int>();
              foreach (var view in viewSettingsMap)
              {
                  if (view.Value.EModel.visible)
                  {
                      currViews.Add(view.Key);
                  }
              }

              return currViews;
          }
          
          /// <summary>
          /// Maps 0..1 onto a child index. With 4 children, 0.6 gives floor(2.4) = 2, and 1.0 is
          /// clamped to 3.
          /// </summary>
          protected void setVisibleChild(double frac)
          {
               int k = Geometry.limit((int) Math.Floor(m_Children.Count*frac), 0, m_Children.Count - 1);
               setVisibleSurvey(k);
          }

          /// <summary>
          /// Out-of-range indices wrap: k at or past the count becomes 0, and a negative k becomes
          /// the last child. When the chosen child is a survey, it also becomes the current survey.
          /// </summary>
          protected void setVisibleSurvey(int k)
          {
               if (m_Children == null || m_Children.Count <= 0) return;
               if (k >= m_Children.Count) k = 0;
               if (k < 0) k = m_Children.Count - 1;
               for (int i = 0; i < m_Children.Count; i++)
               {
                    var s = (ENMSelectable) m_Children[i];
                    if (i == k)
                    {
                         // Setting m_bVisible cascades, dirties the project and bumps revisions
                         // for each child.
                         s.m_bVisible = true;
                         if (s is DBSurvey)
                         {
                              var survey = (DBSurvey) s;
                              // The visible survey also becomes the current survey.
                              GetDataModel().SetSurvey(survey);
                         }
                    }
                    else
                    {
                         s.m_bVisible = false;
                    }
               }
          }

          private void sf_SliderChanged( string id, double fraction )
          {
               // The slider sends the position as a double; rounding gives the child index, and
               // setVisibleSurvey wraps anything out of range.
               int k = (int) Math.Round(fraction);
               setVisibleSurvey(k);
          }
          #region context menu actions
          /// <summary>
          /// Turns expand-to-selection on only for this Select, so the tree reveals the node, and
          /// then restores it.
          /// </summary>
          private void onLocateIntree()
          {
               GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bExpandToSelection = true;
               Select( this );
               GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bExpandToSelection = false;
          }

          /// <summary>
          /// Goes through OnDelete, so the user must confirm.
          /// </summary>
          private void onDelete()
          {
               OnDelete( null, null );
          }

          private void onFollow()
          {
               // The data model follows this item from now on.
               GetDataModel().setFollowObject(this);
          }
          #endregion

          /// <summary>
          /// Adds an item with shortcut text and icon and returns it, so the caller can attach a
          /// Click handler.
          /// </summary>
          protected ToolStripMenuItem addItem( string text, string shortcut, string image, ToolStripItemCollection items )
          {
               var it = (ToolStripMenuItem) items.Add( text );
               it.ShortcutKeyDisplayString = shortcut;
               it.Image = EUtil.getIconImage(image);
               return it;
          }

          /// <summary>
          /// Each label is "name|shortcut|icon", with optional parts. A "-" adds a separator. The
          /// Action is kept in Tag and run on click.
          /// </summary>
          public static ToolStripMenuItem addSubMenu( string name, ToolStripItemCollection items, List<Tuple<string, Action>> itemsToAdd )
          {
               var m = (ToolStripMenuItem) items.Add( name );
               for (int i = 0; i < itemsToAdd.Count; i++)
               {
                    if (itemsToAdd[i].Item1 == "-")
                    {
                         m.DropDownItems.Add( new ToolStripSeparator() );
                         continue;
                    }
                    var item = itemsToAdd[i].Item1.Split(new[] {'|'});
                    var n = item[0];
                    string sc = null;                    
                    // Empty parts count as absent.
                    if (item.Length > 1 && item[1].Length > 0) sc = item[1];
                    Bitmap ic = null;
                    if (item.Length > 2 && item[2].Length > 0) ic = EUtil.getIconImage(item[2]);
                    var it = (ToolStripMenuItem)m.DropDownItems.Add(n);
                    it.ShortcutKeyDisplayString = sc;
                    it.Image = ic;
                    it.Tag = itemsToAdd[i].Item2;
                    it.Click += onSubmenuClickLambda;
               }
               return m;
          }

          public static void onSubmenuClickLambda(object sender, EventArgs e)
          {
               // Runs the Action stored in Tag directly, with no pre-click step and no view
               // update, unlike onSubmenuClick.
               var b = (sender as ToolStripMenuItem).Tag as Action;
               b();
          }

          public static ToolStripMenuItem addSubMenu( string name, ToolStripItemCollection items, getItemsFunction getItems, handleClickFunction handleClick )
          {
               // getItems runs once, when the menu is built.
               var m = (ToolStripMenuItem) items.Add( name );               
               var cmds = new List<string>();
               getItems( cmds );
               int index = 0;
               for (int i = 0; i < cmds.Count; i++)
               {
                    if (cmds[i] == "-")
                    {
                         m.DropDownItems.Add( new ToolStripSeparator() );
                         continue;
                    }
                    var item = cmds[i].Split(new[] {'|'});
                    var n = item[0];
                    string sc = null;
                    Bitmap ic = null;
                    if (item.Length > 1 && item[1].Length > 0) sc = item[1];
                    if (item.Length > 2 && item[2].Length > 0) ic = EUtil.getIconImage(item[2]);
                    var it = (ToolStripMenuItem)m.DropDownItems.Add(n);
                    it.ShortcutKeyDisplayString = sc;
                    it.Image = ic;
                    // The index counts only real items, not separators, so handleClick receives
                    // positions with separators skipped.
                    it.Tag = new menutag(index++, handleClick);
                    it.Click += onSubmenuClick;
               }
               return m;
          }


          /// <summary>
          /// Runs the data model's pre-click step for the object owning the handler, then the
          /// handler with the item's position, then redraws all views.
          /// </summary>
          public static void onSubmenuClick( object sender, EventArgs e )
          {
               var m = (ToolStripMenuItem)sender;
               var t = (menutag) m.Tag;
               DataModel.OnPreContextMenuClick(t.handler.Target as ENMSelectable, m);
               t.handler(t.index);
               GlobalSingleton.updateAllViews();
          }

          /// <summary>
          /// Adds the item under the topping manager and selects it.
          /// </summary>
          public virtual void addToProject()
          {
               GlobalSingleton.DataModel.GetToppingManager(true).AddChild( this );
               Select( this );
          }

          /// <summary>
          /// Offers every object in the data model that reports a boundary.
          /// </summary>
          public ENMSelectable getBoundaryFromUser()
          {
               var l = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(x => x.isBoundary()).ToList();

               return GlobalSingleton.DataModel.getSelectableFromUser( "Select boundary", GlobalSingleton.MF, l );
          }

          /// <summary>
          /// Offers every object that reports a single line.
          /// </summary>
          public ENMSelectable getSingleLineFromUser()
          {
               var l = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(x => x.isSingleLine()).ToList();

               return GlobalSingleton.DataModel.getSelectableFromUser("Select line", GlobalSingleton.MF, l);
          }

          public ENMSelectable getGeoFenceZoneBoundaryFromUser()
          {
               var l = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(x =>
                                                                                             {
                                                                                                 // Geofence candidates: boundaries, waypoints and
                                                                                                 // live distance providers.
                                                                                                 if (x.isBoundary() || x is Waypoint || x is NaviModel.Live_Data.LiveDistanceProviderGen2) return true;

                                                                                                 var dLine = x as EDigitizedLine;
                                                                                                 // Digitized lines count only with a non-zero
                                                                                                 // diameter.
                                                                                                 if (dLine != null && dLine.m_diameter != 0)
                                                                                                    return true;
                                                                                                 return false;
                                                                                             }
                                                                                             ).ToList();

               return GlobalSingleton.DataModel.getSelectableFromUser("Select Boundary", GlobalSingleton.MF, l);
          }
          #region context menu and subnode-removal

          /// <summary>
          /// Only sort keys that every descendant offers are listed, so SortChildren can always
          /// find the chosen key.
          /// </summary>
          private void onSortSubnodes()
          {
               var sortingNames = base.getSelectables<ENMSelectable>().Select(x => x.GetChildSortmethods().Select(y => y.Name)).ToList();
               // Starts from every name any descendant offers, then keeps only the ones all of
               // them offer.
               var sortingNamesSelectable = sortingNames.SelectMany(x => x).Distinct().ToList();

               foreach (var namesInChild in sortingNames)
               {
                    sortingNamesSelectable = sortingNamesSelectable.Intersect(namesInChild).ToList();
               }

               var childsort = new ChildSort(sortingNamesSelectable);
               // Sorts only when the dialog is confirmed.
               if (new AutoForm(childsort, "Sort Subnodes", 300, false, null, null, 600).ShowDialog(GlobalSingleton.MF))
               {
                    SortChildren(childsort.SortName, childsort.SortDirection);
               }
          }

          /// <summary>
          /// Rebuilds the child list sorted by the chosen key, then sorts each non-empty subtree
          /// the same way. Entries in m_Children that are not ENMSelectable are dropped. A null
          /// SortName throws in First.
          /// </summary>
          protected void SortChildren(string sortingName, SortDirection direction)
          {
               var allMethodsPerChild =
                    m_Children
                    .OfType<ENMSelectable>()
                    .Select(child => new { child = child, methods = child.GetChildSortmethods() })
                    .ToList();

               var childSortValues = 
                    allMethodsPerChild
                    .Select(a => new KeyValuePair<ENMSelectable, IComparable>(a.child, a.methods.First(x => x.Name.Equals(sortingName)).ValueFunc()))
                    .ToList();

               // OrderBy and OrderByDescending are stable, so children with equal keys keep their
               // previous order.
               var newDirectionChildren = direction == SortDirection.Ascending ?
                                                             childSortValues.OrderBy(x => x.Value).Select(x => x.Key).ToArray() :
                                                             childSortValues.OrderByDescending(x => x.Value).Select(x => x.Key).ToArray();
               m_Children = new ArrayList(newDirectionChildren);
               Refresh(this);

               foreach (var child in m_Children.OfType<ENMSelectable>().Where(child => child.m_Children.Count > 0))
               {
                    child.SortChildren(sortingName, direction);
               }
          }

          private List<SortingMethod> GetChildSortmethods()
          {
               // Name and Random are offered by every node, so the intersection in onSortSubnodes
               // always keeps them when there are descendants.
               var methods = new List<SortingMethod>() { new SortingMethod("Name", GetLabel) };
               // The random key uses a new GUID, so each sort shuffles again.
               methods.Add(new SortingMethod("Random", () => Guid.NewGuid()));
               methods.AddRange(GetSortingMethods());
               return methods;
          }

          /// <summary>
          /// Extra sort keys for subclasses. Values of the same key are compared across siblings,
          /// so they must be of one comparable type.
          /// </summary>
          public virtual List<SortingMethod> GetSortingMethods()
          {
               return new List<SortingMethod>();
          }

          /// <summary>
          /// Dialog model: a radio for the direction and a combo of the shared key names.
          /// </summary>
          private class ChildSort : AutoForm.Host
          {
               private readonly List<string> vSortingNames;

               private int _SortbyIndex;             

               private int _SortMethodIndex;

               public string SortName
               {
                    get
                    {
                         // Null when the index is past the list, as with an empty list.
                         if (vSortingNames != null && _SortMethodIndex < vSortingNames.Count)
                         {
                              return vSortingNames[_SortMethodIndex];
                         }

                         return null;
                    }
               }

               public SortDirection SortDirection
               {
                    // Radio index 0 is Ascending and 1 Descending.
                    get { return (SortDirection)_SortbyIndex; }
               }

               public ChildSort(List<string> vSortingNames)
               {
                    this.vSortingNames = vSortingNames;
               }

               public void ExposeGui(AutoControl.Handler v)
               {
                    v.Radio("Sort order", ref _SortbyIndex, new List<string> { "Ascending", "Descending" });
                    v.Combo("Sort by:", ref _SortMethodIndex, vSortingNames);
               }
          }

          /// <summary>
          /// A sort key's name and the function giving each node's value.
          /// </summary>
          public class SortingMethod
          {
               public string Name;
               public Func<IComparable> ValueFunc;

               public SortingMethod(string name, Func<IComparable> sortValueFunc)
               {
                   Name = name;
                   ValueFunc = sortValueFunc;
               }
          }

          private void onInfoWindow()
          {
               DockContent win = new NMInfoWindow(this);
               // HideOnClose false, so closing the window disposes it.
               win.HideOnClose = false;
               win.Show(GlobalSingleton.MF.DockPanel);
          }
          
          /// <summary>
          /// Describes in a row how a given child of this object is shown when selecting subnodes
          /// </summary>
          protected abstract class SelectableRowDescriptor
          {
               /// <summary>
               /// '|'-separated headers matching the fields getRow returns.
               /// </summary>
               internal abstract String getColumnNames();
               internal abstract String getRow(ENMSelectable s);
          }
          
          protected class DefaultSubnodeDescriptor : SelectableRowDescriptor
          {
               internal override String getRow(ENMSelectable s)
               {
                    return s.GetLabel();
               }

               internal override String getColumnNames()
               {
                    return "Name";
               }
          }

          /// <summary>
          /// True if at least one child may be removed; it also gates Remove and Sort Subnodes and
          /// moveChild.
          /// </summary>
          protected virtual bool canRemoveChildren()
          {
               foreach (ESelectable c in m_Children)
                    if (CanRemoveChild(c))
                         return true;
               return false;
          }


          /// <summary>
          /// Lists only removable children; the window's results are read back from v and written
          /// through m_bVisible.
          /// </summary>
          protected virtual void OnShowHideSubnodes()
          {
               var names = new List<string>();
               var v = new List<bool>();
               var childs = new List<ENMSelectable>();
               foreach (ENMSelectable s in m_Children)
               {
                    if (!CanRemoveChild(s)) continue;
                    names.Add(s.GetLabel());
                    v.Add(s.m_bVisible);
                    childs.Add(s);
               }

               var sc = new CheckBoxWindow(names, v, "Hide Subnodes");
               if (sc.ShowDialog() != DialogResult.OK) return;

               for (int i = 0; i < v.Count; i++)
               {
                    childs[i].m_bVisible = v[i];
               }
               Refresh(this);
          }

          /// <summary>
          /// Same scaling as getPolylineCollectionBoundaryLoops, but problems are reported to the
          /// user; task is the dialog title.
          /// </summary>
          private EPolygon2D getPolygon(String task, double resolution)
          {
               var polylines = getPolylines(null).getPointLists();
               if (polylines.Count == 0)
               {
                    EMessageBox.Show("The object contains no lines", task, MessageIcon.Exclamation);
                    return null;
               }
               var polygon = new EPolygon2D();
               foreach (var p in polylines) polygon.addLoop(Geometry.scale(p, 1/resolution));
               // A polygon without a valid XY extent had no usable points.
               if (!polygon.getBoundingBox().IsValidXY)
               {
                    EMessageBox.Show("Invalid boundary. The boundary must contain one or more polylines.", task, MessageIcon.Exclamation);
                    return null;
               }
               return polygon;
          }

          public bool touch(EPolygon2D boundary_m)
          {
               var b = GetBoundingBox();
               if (b == null) return false;
               if (!b.IsValid) return false;
               if (boundary_m == null) return true;
               // A copy is scaled, so the object's own box is left unchanged.
               b = new EBoundingBox(b);
               // The bounding box is in cm and the boundary in metres, so it is scaled by 0.01
               // before the test. With no boundary, any valid box counts as touching.
               b.Scale(0.01); // fudge index resolution
               return boundary_m.Touch(b);
          }

          protected virtual void onRemoveSubnodes()
          {
              // Null means the user cancelled or there was nothing to remove.
              List<ESelectable> toremove = getsubnodefromuser();
              if (toremove == null) return;
              remove_now(toremove);
          }

          private List<ESelectable> getsubnodefromuser()
          {
               // Offers only removable direct children.
               var nodes = GetChildren<ENMSelectable>().Where(k => CanRemoveChild(k)).ToList();
               if (nodes.Count == 0)
               {
                   EMessageBox.ShowError("Nothing to remove", "Remove subnodes");
                   return null;
               }

               var rd = getRemoveSubnodeRowDescriptor();
               // Visible children start checked.
               Func<ENMSelectable, bool> sel = k => k.m_bVisible;
               // Columns come from the row descriptor, which subclasses can replace through
               // getRemoveSubnodeRowDescriptor.
               var s = getSelectablesFromUser<ENMSelectable>("Remove subnodes", null, sel, nodes, rd.getColumnNames(), rd.getRow);
               if (s == null) return null;
               return s.Cast<ESelectable>().ToList();
          }

          protected virtual SelectableRowDescriptor getRemoveSubnodeRowDescriptor()
          {
               return new DefaultSubnodeDescriptor();
          }

          /// <summary>
          /// A supervisor sends the delete of any item the master knows to the master instead of
          /// removing it locally. For a child of a topping, the topping's GUID is checked. A master
          /// also tells the remotes. Afterwards the selection moves to the slot of the last removed
          /// item, and an empty parent may delete itself.
          /// </summary>
          private void remove_now(List<ESelectable> toremove)
          {
               var next = 0;
               XDocument masterProjectFile = null;
               if (SyncRoot.IsSupervisor())
               {
                    // The master file is fetched once for the whole batch.
                    masterProjectFile = SyncRoot.GetMasterProjectFileFromServer();
               }

               foreach (var o in toremove)
               {
                    // Taken before removal; after the loop it holds the slot of the last removed
                    // item.
                    next = m_Children.IndexOf(o);
                    if (SyncRoot.IsSupervisor())
                    {
                         var obj = o as ENMSelectable;
                         if (obj != null)
                         {
                              var guid = obj.GUID;
                              var parent = obj.m_Parent as ETopping;
                              if (parent != null) guid = parent.GUID;
                              var existsMaster = masterProjectFile?.Root?.Descendants("GUID")
                                   .FirstOrDefault(xe => xe.Value == guid.ToString("D"));

                              if (existsMaster != null)
                              {                                   
                                   SyncRoot.TransmitDeleteObjectOnMaster(obj);
                                   // Sent to the master and left in place here.
                                   continue;
                              }                                   
                         }
                    }

                    if (SyncRoot.IsMaster())
                    {
                         var obj = o as ENMSelectable;
                         if (obj != null) SyncRoot.TransmitDeleteObjectOnRemotes(obj);
                    }

                    RemoveChild(o, RemoveEvents.RemoveBecauseOfSelectableRemove);
               }

               // SelectNext steps a slot past the end back by one.
               next = SelectNext(next);
               Refresh(this);
               // This node may delete itself once it is empty.
               EmptySelectableNeedToBeDeleted();
          }

         /// <summary>
         /// Deletes this node when its last child has gone, if the subclass asks for that and
         /// deletion is allowed.
         /// </summary>
         private bool EmptySelectableNeedToBeDeleted()
         {
              if (m_Children.Count == 0 && canBeDeleted() && deleteWhenLastChildIsDeleted())
              {
                   DoDeletionAndNewSelection();
                   return true;
              }

              return false;
         }

         #endregion

          /// <summary>
          /// Keys: M moves to the item, H toggles visibility, F flips z on editable lines, and
          /// Ctrl+Up or Ctrl+Down moves the item among its siblings. M and H report the key as
          /// handled even when nothing changes.
          /// </summary>
          public override bool OnKeyDown( KeyEventArgs e )
         {
              base.OnKeyDown(e);
              if (e.KeyCode == Keys.M)
              {
                   onMoveTo();
                   return true;
              }
              if (e.KeyCode == Keys.H)
              {
                   PropertyFlags flags = new PropertyFlags();
                   getPropertyFlags(flags);
                   if (flags.hasVisible)
                   {
                        m_bVisible = !m_bVisible;
                   }
                   return true;
              }
              if (e.KeyCode == Keys.F)
              {
                   var polylines = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
                   // F flips only lines that accept changes; otherwise the key goes on to the
                   // checks below.
                   if (getPolylineCollection(polylines) && polylines.canApplyChanges)
                   {
                        polylines.onFlipz();
                        return true;
                   }
              }
              // Only Control with no other modifier moves the item.
              if (e.Modifiers == Keys.Control)
              {
                   if (e.KeyCode == Keys.Down)
                   {
                        (m_Parent as ENMSelectable)?.moveChild(this, 1);
                        return true;
                   }
                   if (e.KeyCode == Keys.Up)
                   {
                        (m_Parent as ENMSelectable)?.moveChild(this, -1);
                        return true;
                   }
              }

              return false;
         }

         /// <summary>
         /// Moves only when both the old and the new index are in range, so moving the first item
         /// up or the last item down does nothing.
         /// </summary>
         private void moveChild(ENMSelectable child, int delta)
         {
              // Allowed only when some child is removable.
              if (canRemoveChildren())
              {
                   var oldIndex = m_Children.IndexOf(child);
                   var newIndex = oldIndex + delta;
                   // Example: with three children, moving index 2 by +1 gives 3, which is out of
                   // range, so nothing moves.
                   if (0 <= Math.Min(oldIndex, newIndex) && Math.Max(oldIndex, newIndex) < m_Children.Count)
                   {
                        m_Children.RemoveAt(oldIndex);
                        m_Children.Insert(newIndex, child);
                        Refresh();
                   }
              }
         }

         public virtual void onMoveTo()
         {
              var cam = GlobalSingleton.glp?.Camera;

              // Stops when there is no camera or the camera could not move.
              if (!doMoveTo(cam))
                   return;

              logMovedTo(cam);

              // When the option is on and the video window shows, the video jumps to the time of
              // the new camera target.
              if (GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bMoveVideo && VideoWindow.FormVisible)
              {
                   var cameraTargetTimePosition = GlobalSingleton.DataModel.getTimeForPosition(cam.TargetENZ_cm, false);
                   VideoWindow.Instance.JumpToTimePosition(cameraTargetTimePosition);
              }
         }

          public static void logMovedTo( ECamera cam )
         {
              if (cam == null)
              {
                   GlobalSingleton.LogMessage("T5488 no camera");
                   return;
              }

              // The target is converted from cm to metres before formatting.
              EVector3D p = cam.TargetENZ_cm * 0.01;
              GlobalSingleton.LogMessage( "Moved to " + formatPosition(p) );
         }

          public static string formatPosition(EVector3D p)
          {
               string sX, sY, sZ;
               // Writes x;y;z in display units with invariant decimals, for example
               // "1234.500;987.250;-45.000" at three decimals.
               double f = p.x * GlobalUnitScheme.GetXYUnitScale();
               sX = f.ToString("F" + EUtil.numDecimals(), CultureInfo.InvariantCulture);
               f = p.y * GlobalUnitScheme.GetXYUnitScale();
               sY = f.ToString( "F" + EUtil.numDecimals(), CultureInfo.InvariantCulture );
               f = p.z * GlobalUnitScheme.GetZUnitScale();
               sZ = f.ToString("F" + EUtil.numDecimals(), CultureInfo.InvariantCulture);

               var sb = new StringBuilder();
               sb.Append( sX );
               sb.Append( ';' );
               sb.Append( sY );
               sb.Append( ';' );
               sb.Append( sZ );
               return sb.ToString();
          }

          /// <summary>
          /// Zooms to the bounding box when possible, and otherwise centres on the centre point.
          /// </summary>
          public virtual bool doMoveTo(ECamera cam)
          {
               if (cam == null) return false;
               if (cam.ZoomTo(GetBoundingBox()))
                    return true;
               return cam.SetTarget(GetCenterPositionENZ_cm());
          }

          public static void doCalculateArea( ENMSelectable boundary )
          {
               // Fetches all lines of the boundary.
               PolylineCollectionParameters pcp = boundary.getPolylines();
               double area_m2 = 0;
               var count = 0;
               var points = 0;
               foreach (var poly in pcp.getPointLists())
               {
                    int p1, c1;
                    // The per-line counts are summed; the message reports the polyline count.
                    Geometry.getBoundaryStats(poly, out c1, out p1);
                    count += c1;
                    points += p1;
                    // Adds the absolute area of each polyline, so nested loops add up and holes
                    // are not subtracted.
                    area_m2 += Math.Abs(Geometry.calcArea(poly));
               }

               var resultheader = "Area = " + EUtil.FormatWithAreaUnit(area_m2);
               var resultbody = "The area was calculated as the sum of areas of " + count + " polyline(s).";
               GlobalSingleton.LogMessage(resultheader + ". " + resultbody );
               EMessageBox.Show( resultbody, resultheader );
          }

          /// <summary>
          /// Null when nothing matches, so callers can show no count.
          /// </summary>
          public string getChildCountMessage(Func<ESelectable, bool> counts)
          {
               var childCount = getNumberOfChildrenOfType(counts);
               return childCount == 0 ? null : childCount.ToString();

          }

          /// <summary>
          /// Counts every matching descendant, not just direct children. A null filter counts all
          /// of them.
          /// </summary>
          public int getNumberOfChildrenOfType(Func<ESelectable, bool> counts)
          {
               var result = 0;

               foreach (ESelectable eSelectable in m_Children)
               {
                    var child = eSelectable as ENMSelectable;
                    if (child != null)
                    {
                         if (counts == null || counts(child))
                              result += 1;

                         result += child.getNumberOfChildrenOfType(counts);
                    }
               }
               return result;
          }

          /// <summary>
          /// Copies the item's tree path to the clipboard.
          /// </summary>
          private void onCopyNodePath()
          {
               var content = GetTreePath_withoutbuggyendingslash(null);
               Clipboard.SetText( content );
          }

          /// <summary>
          /// Re-reads this node from the saved project file on disk: it finds the first element
          /// whose GUID child matches and deserializes that element with children ignored. Nothing
          /// happens without a project path or when the GUID is not in the file.
          /// </summary>
          private void onReloadNodeFromProjectFile()
          {
               var filepath = GetDataModel()._ProjectFilePath;
               if (string.IsNullOrEmpty(filepath)) return;
               var doc = XDocument.Parse(File.ReadAllText(filepath));
               var foundElement = doc.Root?.Descendants("GUID").FirstOrDefault(x => x.Value == this.GUID.ToString("D"))?.Parent;
               if (foundElement == null) return;
               this.SerializeFromXml(foundElement);
          }

          /// <summary>
          /// Reloads each direct child the same way.
          /// </summary>
          private void onReloadChildrenFromProjectFile()
          {
               var children = this.m_Children.OfType<ENMSelectable>();
               foreach (var c in children)
               {
                    c.onReloadNodeFromProjectFile();
               }
          }

          /// <summary>
          /// Reloads every descendant the same way.
          /// </summary>
          private void onReloadDescendantsFromProjectFile()
          {
               var descendants = this.getSelectables<ENMSelectable>();
               foreach (var d in descendants)
               {
                    d.onReloadNodeFromProjectFile();
               }
          }

         /// <summary>
         /// Always returns the parameters, filled or not, even for objects with no lines.
         /// </summary>
         public PolylineCollectionParameters getPolylines(string commandExt = null)
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, this);
               if (commandExt != null) pcp.command = commandExt;
               getPolylineCollection(pcp);
               return pcp;
          }

          /// <summary>
          /// Null when the object offers no lines.
          /// </summary>
          public PolylineCollectionParameters getPolylineCapabilities()
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               if (getPolylineCollection(pcp)) return pcp;
               return null;
          }

          /// <summary>
          /// Writes the object's lines to a file.
          /// </summary>
          public virtual void SaveLine( string sFile )
          {
              var pcp = getPolylines();
              pcp.save(sFile);
          }

          /// <summary>
          /// Save a line to a stream.
          /// </summary>
          /// <param name="stream">Stream to save to</param>
          public virtual void SaveLine(Stream stream)
          {
              getPolylines().save(stream);
          }

          /// <summary>
          /// A missing file does nothing; loaded lines are applied with the "smooth" command and
          /// all views redraw.
          /// </summary>
          public virtual void LoadLine( string sFile )
          {
               if (!File.Exists( sFile )) return;
               var plano = PolylineCollectionParameters.load(sFile);
               plano.command = "smooth";
               plano.applyChanges(this);
               GlobalSingleton.updateAllViews();
          }

          /// <summary>
          /// Smooths each line's points on the axes in nAxisMask, nNumTimes passes, smooths each
          /// value series along the line the same number of times, and applies the result back.
          /// </summary>
          public virtual void OnSmooth( int nAxisMask, int nNumTimes )
          {
              var pcp = getPolylines("smooth");
              foreach (var l in pcp.getLines())
              {
                   var vPoints = l.getPoints();
                   vPoints = Geometry.Smooth( vPoints, nAxisMask, nNumTimes );
                   l.setPoints(vPoints);
                   foreach (var d in l.getDoubles())
                   {
                        var vDoubles = d.getValues();
                        Geometry.Smooth(vDoubles, nNumTimes);
                        d.setValues(vDoubles);
                   }
               }
               pcp.applyChanges(this);
               GlobalSingleton.updateAllViews();
          }

          public string GetName()
          {
               return EModel.Name;
          }

          /// <summary>
          /// Needs a survey chosen by the user; the pipe diameter is converted from cm to m, and
          /// canChangeNumberOfPoints lets records with no match be removed. The dialog calls
          /// matchToPipeFinished when done.
          /// </summary>
          private void onMatchToPipeInDTM(bool canChangeNumberOfPoints)
          {
               var sur = GetDataModel().getDbSurvey("Match to Pipe in DTM");
               if (sur == null) return;
               var pcp = getPolylines();
               var command = new MatchToPipeCommand
               {
                    diameter_m = GetDataModel().projectSettings.pipeSettings.m_dDiameter_cm / 100,
                    removeNotFoundRecords = canChangeNumberOfPoints,
                    pcp = pcp,
                    sur = sur
               };
               command.showForm(matchToPipeFinished);
          }

          private void matchToPipeFinished(object args)
          {
               // Applies the matched lines back to this object.
               var data = (args as MatchToPipeCommand);
               data.pcp.applyChanges(this);
          }

          /// <summary>
          /// Combines every child's box and centre. An empty or invalid result gives null rather
          /// than an invalid box.
          /// </summary>
          public virtual EBoundingBox GetBoundingBox()
          {
               EBoundingBox box = new EBoundingBox();
               if (m_Children != null)
               {
                    lock (m_Children)
                    {
                         for (int nChild = 0; nChild < m_Children.Count; nChild++)
                         {
                              var Sel = (ENMSelectable)m_Children[nChild];
                              EBoundingBox box2 = Sel.GetBoundingBox();
                              if (box2 != null)
                              {
                                   box.Add(box2);
                              }

                              // Child centres are added as points too, so children with only a
                              // centre still count.
                              EVector3D c = Sel.GetCenterPositionENZ_cm();
                              if (c != null)
                              {
                                   box.Add(c);
                              }
                         }
                    }
               }
               if (!box.IsValid) return null;
               return box;
          }

          /// <summary>
          /// With no data this returns MaxValue..MinValue, which callers check through isValid.
          /// </summary>
          public virtual TimeRange getTimeRange()
          {
               DateTime t0 = DateTime.MaxValue;
               DateTime t1 = DateTime.MinValue;
               getTimeRange(ref t0, ref t1);

               return new TimeRange(t0, t1);
          }

          /// <summary>
          /// Hook: subclasses widen t0 and t1 to their data.
          /// </summary>
          public virtual void getTimeRange(ref DateTime t0, ref DateTime t1)
          {
          }

          protected float getCurrentLineWidth(ENMSelectable k, double initialthickness = 1)
          {
               // The base width is clamped to 1..10, with one added for selected and one for
               // mouse-touched, so the maximum is 12.
               var currentLineWidth = (float) Geometry.limit(initialthickness, 1, 10);

               if (IsSelected(k))
                    currentLineWidth = currentLineWidth+1;

               if (MouseTouchInfo.isMouseTouched(k))
                    currentLineWidth = currentLineWidth+1;

               return currentLineWidth;
          }

          /// <summary>
          /// Exceptions from the data model read as not selected.
          /// </summary>
          protected virtual bool IsSelected(ENMSelectable s)
          {
               if (s == null) return false;
               try
               {
                    return GlobalSingleton.DataModel.GetSelectedItem() == s;
               }
               catch (Exception)
               {
               }
               return false;
          }

          public bool IsSelected() {  return IsSelected(this);  }

          protected bool isMouseTouched(ENMSelectable s)
          {
               return MouseTouchInfo.isMouseTouched(s);
          }

          /// <summary>
          /// Follows the general option, which onLocateIntree turns on briefly.
          /// </summary>
          public override bool expandToSelection()
          {
               return GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_bExpandToSelection;
          }

          protected DataModel GetDataModel()
          {
               return GlobalSingleton.DataModel;
          }

          public virtual bool IsTypeName(string sType)
          {
              return GetTypeName() == sType;
          }

          /// <summary>
          /// Runs the search on the main form's thread when called from another thread and waits
          /// for the result.
          /// </summary>
          public List<ENMSelectable> wGetChildsOfType(Type selType)
          {
              List<ENMSelectable> res = null;
              if (GlobalSingleton.MF_InvokeRequired)
              {
                  GlobalSingleton.MF_Invoke(new voiddel(delegate
                  {
                      res = getChildsOfType(selType);
                  }));
              }
              else
              {
                  res = getChildsOfType(selType);
              }
              return res;
          }

        /// <summary>
        /// First direct child of type T, or null; nothing below is searched.
        /// </summary>
        public T getChild<T>() where T : ENMSelectable
        {
            foreach (object o in m_Children)
            {
                if (o is T)
                {
                    return o as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up an existing T with getSelectable; if none and create is set, adds a new T as a
        /// direct child and refreshes.
        /// </summary>
        public T GetChild<T>(bool create = true) where T : ENMSelectable
        {
            var existing = getSelectable<T>();
            if (existing != null) return existing;
            if (!create) return null;
            var s = Activator.CreateInstance<T>();
            AddChild(s);
            Refresh();
            return s;
        }

        /// <summary>
        /// Direct children of type T only.
        /// </summary>
        public List<T> GetChildren<T>() where T : ENMSelectable
        {
            return m_Children.OfType<T>().ToList();
        }

        /// <summary>
        /// Includes this node itself when it matches, unlike getSelectables.
        /// </summary>
        public List<ENMSelectable> getChildsOfType(Type selType)
        {
            List<ENMSelectable> v = new List<ENMSelectable>();
            this.BuildSelectableList(v, selType);
            return v;
        }
          /// <summary>
          /// Descendants whose IsTypeName matches; this node itself is not checked.
          /// </summary>
          public void BuildSelectableList( List<ENMSelectable> v, string sTypeName )
          {
               if (m_Children == null) return;
               lock (m_Children)
               {
                    for (int c = 0; c < m_Children.Count; c++)
                    {
                         var child = (ENMSelectable) m_Children[c];
                         if (child == null) continue;

                         if (child.IsTypeName(sTypeName))
                         {
                            v.Add(child);
                         }
                         child.BuildSelectableList(v, sTypeName);
                    }
               }
          }

        public void BuildSelectableList( List<ENMSelectable> v, Type selType )
          {
               Type t1 = GetType();
               // Matches the exact type, subclasses and, through ImplInterface, anything
               // assignable to selType, which covers interfaces.
               if (t1 == selType || t1.IsSubclassOf(selType) || ImplInterface(selType))
               {
                    v.Add(this);
               }
               if (m_Children == null) return;
               lock (m_Children)
               {
                    for (int c = 0; c < m_Children.Count; c++)
                    {
                         var child = m_Children[c] as ENMSelectable;
                         child?.BuildSelectableList(v, selType);
                    }
               }
          }

          private bool ImplInterface(Type selType)
          {
               return selType.IsAssignableFrom(GetType());
          }

          /// <summary>
          /// ArrayList.Sort orders by each child's IComparable.
          /// </summary>
          public virtual void sortChildren()
          {
               m_Children.Sort();
               Refresh(this);
          }


          /// <summary>
          /// Each child adjusts itself, then its subtree. &amp;= keeps going after a failure and
          /// returns false if any step failed.
          /// </summary>
          public bool AdjustLevel(LevelAdjuster.Adjuster adjuster)
          {
               bool r = true;
               foreach (var child in m_Children)
               {
                    r &= (child as ENMSelectable).LevelAdjust(adjuster);
                    r &= (child as ENMSelectable).AdjustLevel(adjuster);
               }
               return r;
          }

          /// <summary>
          /// True by default: nothing to adjust.
          /// </summary>
          public virtual bool LevelAdjust(LevelAdjuster.Adjuster Adjuster)
          {
               return true;
          }

         /// <summary>
         /// Alive means attached to the data model.
         /// </summary>
         public virtual bool IsAlive()
         {
             return isAlive(this);
         }

         public virtual bool IsValidData()
         {
             return true;
         }

         /// <summary>
         /// Alive means the parent chain reaches the data model. A detached node or subtree is not
         /// alive.
         /// </summary>
         private static bool isAlive(ESelectable sel)
         {
             if (sel == GlobalSingleton.DataModel)
                 return true;
             if (sel.m_Parent == null)
                 return false;
             if (sel.m_Parent is DataModel)
                 return true;
             return isAlive(sel.m_Parent);
         }

         public enum NotificationType
         {
             // It signals that someone (provider of depth raw) has updated the km-to-depth transformation, which is used by many objects.
             // Needed by ETrace, when a km-to-depth raw provider is changed.
             // DataModel.OnNewKpProvider : provider
             OnNewKpProvider,

             // Needed by Pipe, when a digitized line is changed.
             // DataModel.OnDigitizedLineChanged : object
             OnDigitizedLineChanged,

             // Needed by VideoAnnotationLine & VideoDeferredAnnotationLine, when a line in some EPipe is changed.
             // EProject.OnPipeChanged : line
             OnPipeChanged,

             // Notification to objects that are interested in rov travel.
             //DataModel.OnNewRovInfoProvider : provider (ERovTrack)
             OnNewRovInfoProvider,
             
             // Notification that a new project is about to be opened.
             // DataModel.OnOpeningNewProject : none
             OnOpeningNewProject,
             
             // Notification that a new project has been opened (if a project is loaded, then it is sent after OnOpeningNewProject)
             // DataModel.OnNewProjectOpened : none
             OnNewProjectLoaded,

             // Notification sent in place of a real Refresh.
             // DataModel/EProject/EDataCatalog.OnColorModePropertyChanged : none
             OnColorModePropertyChanged,

             // Notification to the datamodel that files were dropped somwhere in the program (drag-n-drop of file)
             FilesDropped,

             OnShortcutChanged,

             ProjectSettingsChanged,
             
             OnRunlineDeleted,

             OnCacheConstructed,
             OnProjectSaving,
             OnProjectSaved,
             OnNewWayPointContainerAdded,
             OnWaypointDeleted,
             SaveProjectNeeded,
             OnEventCreated,
             OnEventGeometryEdited,

             // Notification that a new ENMSelectable has been created, e.g. by ENMSelectable.CreateAndNotify
             NewInstanceCreated,
             NewConnection,
             SerializationLoadingDone,

             // Checked by TrackLine and EDigitizedLine; no sender of these is in the sources.
             dataModelChanged,
             OnNewRunReRun
         }
         
         /// <summary>
         /// The default forwards the notification to every child in order.
         /// </summary>
         public virtual void Notify( NotificationType nEvent, Object o )
         {
             for (int i = 0; i < m_Children.Count; i++)
             {
                 var s = (ENMSelectable) m_Children[i];
                 s.Notify( nEvent, o );
             }
         }
        
          /// <summary>
          /// Creates through the public parameterless constructor and tells the whole data model a
          /// new instance exists; the object is not added to the tree here.
          /// </summary>
          public static T CreateAndNotify<T>() where T:ENMSelectable
          {
               var s = (T)Activator.CreateInstance(typeof(T));
               GlobalSingleton.DataModel.Notify(ENMSelectable.NotificationType.NewInstanceCreated, s);
               return s;
          }

          /// <summary>
          /// The global XY unit, with no special name.
          /// </summary>
          public virtual UnitScheme.LengthUnits? GetExportPointUnit(out string specialName)
          {
               specialName = null; 
               return GlobalUnitScheme.GetXYUnit();
          }

          /// <summary>
          /// The base export needs no GUI, so both paths return the same.
          /// </summary>
          public virtual List<EVector3D> GetExportPointListNoGui(out string sName, out bool bInterpolate, double step)
          {
               return GetExportPointList(out sName, out bInterpolate, step);
          }

          /// <summary>
          /// Exports the first polyline scaled by 100 from metres to cm; null with no lines.
          /// </summary>
          public virtual List<EVector3D> GetExportPointList(out string sName, out bool bInterpolate, double step)
          {
              var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.getPolylines, this);
              if (getPolylineCollection(pcp) && pcp.vv_m.Count > 0)
              {
                   sName = "Line";
                   bInterpolate = true;
                   return Geometry.scale(pcp.vv_m.First(),100);
              }
              sName = "";
              bInterpolate = true;
              return null;
          }

          // external plugin interface
          public virtual void GetDataTypes(AsciiExportForm.ExportTypes et)
         {
         }

         /// <summary>
         /// On failure the column is padded with "ERROR" up to the expected row count, so the
         /// exported columns stay aligned. A count of -1 means one row per point.
         /// </summary>
         public void GetDataOfType_Safely(ColumnData cd, int numlines)
          {
               try
               {
                    GetDataOfType(cd, numlines);
               }
               catch (Exception e)
               {
                    GlobalSingleton.LogError("Unexpected error while getting column data for: " + cd.DataType + " (" + e.Message + ")");
                    // Example: 10 rows expected with 6 written adds 4 ERROR lines.
                    int n = (numlines == -1 ? cd.getPointCount() : numlines) - cd.GetLineCount();
                    for (int i = 0; i < n; i++) cd.AddData("ERROR");
               }
          }

         /// <summary>
         /// Hook: subclasses write their column values into cd.
         /// </summary>
         public virtual void GetDataOfType(ColumnData cd, int Antal)
         {
         }

         /// <summary>
         /// Only "General" gets extra info: one block per DBSurvey with version, export time, name,
         /// location and cell size. Other types return null.
         /// </summary>
         public virtual ExtraInfo GetExtraInfoForType(ColumnData cd)
         {
              ExtraInfo info = null;
              if (cd.DataType == "General")
              {
                   info = new ExtraInfo();
                   info.m_sType = "General info";
                   List<ENMSelectable> surveys = GetDataModel().GetSelectables(typeof(DBSurvey));
                   if (surveys.Count > 0)
                   {
                        foreach (BaseSurvey survey in surveys.Cast<BaseSurvey>())
                        {
                             info.m_vInfo.Add("Version: NaviModel " + Application.ProductVersion);
                             info.m_vInfo.Add("Export Date: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
                             info.m_vInfo.Add("");
                             info.m_vInfo.Add("Name: " + ((Alvetro.Common.Model.Base)survey.EModel).Name);
                             info.m_vInfo.Add("Location: " + survey.RepositoryPath);
                             info.m_vInfo.Add("Cellsize: " + survey.GetCellsize().ToString());
                        }
                        info.m_vInfo.Add("");
                   }
              }
              return info;
         }

         /// <summary>
         /// A titled block of lines written with the export.
         /// </summary>
         public class ExtraInfo
         {
             public string m_sType;
             public List<string> m_vInfo = new List<string>();
         }

         /// <summary>
         /// One export column: format settings, the text written so far, progress reporting and
         /// optional per-value math.
         /// </summary>
         public class ColumnData
         {
             private Alvetro.Utils.UnitScheme _us;
             private NaviModel.Runline.NMRunline _kpp;
             private IRovInfo _track;
             
             /// <summary>
             /// Null overrides fall back to the global unit scheme, KP provider and ROV track on
             /// every read.
             /// </summary>
             public Alvetro.Utils.UnitScheme us { get { return _us ?? Alvetro.Utils.GlobalUnitScheme.instance; } }
             public NaviModel.Runline.NMRunline kpp { get { return _kpp ?? GlobalSingleton.DataModel.GetKpProvider(null); } }
             public IRovInfo track { get { return _track ?? GlobalSingleton.DataModel.GetRovInfoProvider(); } }

             /// <summary>
             /// Setting the format parses it at once into DecimalCount, Length, sDateFormat and
             /// ExportMath.
             /// </summary>
             public string sFormat
             {
                 get { return m_sFormat; }
                 set
                 {
                     m_sFormat = value;

                     ParseFormat(m_sFormat, out DecimalCount, out Length, out sDateFormat, out ExportMath);
                 }
             }

             public AsciiExportForm.PropertyObject Properties = new AsciiExportForm.PropertyObject();
             public int nStepSize = 1;
             public string sSep = " - ";
             public int DecimalCount = 3;
             public int Length = 0 ;
             public NaviModel.Commands.tempStringContainer m_DataContent = new NaviModel.Commands.tempStringContainer();
             public string sDateFormat = "";

             public System.Action<double, string> Progress;
             public double dStartKP = 0;
             public double dEndKP = 0;
             /// <summary>
             /// Backing field; its default "3" matches DecimalCount 3 without a parse.
             /// </summary>
             private string m_sFormat = "3";

             /// <summary>
             /// Becomes true with the first value added of any kind.
             /// </summary>
             private bool bDataAdded = false;
             /// <summary>
             /// Points of the column; GetDataOfType_Safely counts them when numlines is -1.
             /// </summary>
             public List<EVector3D> vPoints = null;
             public string DataType;
             //Used for storing math to be performed on data in case of more then 1 type of data to export. I.E. export UT1[1-2] and UT2[0-1] in the same column
             public string ExportMath;
             //What should be done with this item in the Data list if the list is ascending or not.
             public bool FlipIfAscending;
             public bool FlipIfDescending;

             public Alvetro.Common.Utils.Calculator.Calculator calc = new Alvetro.Common.Utils.Calculator.Calculator();
             /// <summary>
             /// Values the user typed for ask:(name) prompts, kept for later rows.
             /// </summary>
             private Dictionary<string, double> vUserVariables = new Dictionary<string, double>(); 

             /// <summary>
             /// Only the unit scheme is given; KP and track fall back to the globals.
             /// </summary>
             public ColumnData(Alvetro.Utils.UnitScheme us)
             {
                 _us = us;
                 _kpp = null;
                 _track = null;
             }

             /// <summary>
             /// Strips every "[expr]" into Math first, then reads the rest. A plain integer gives
             /// decimals. "length,decimals" such as "10,2" gives width 10 and 2 decimals. Anything
             /// else is taken as a date format.
             /// </summary>
             public void ParseFormat(string sFormat, out int Decimals, out int Length, out string sDateFormat, out string Math)
             {
                Math = string.Empty;

                // Example: "[*2]10,2" gives Math "[*2]", then width 10 and 2 decimals.
                while (sFormat.Contains('[') && sFormat.Contains(']'))
                {
                    int start = sFormat.IndexOf('[') + 1;
                    int end = sFormat.IndexOf(']');
                    string mathStr = sFormat.Substring(start, end - start);
                    sFormat = sFormat.Replace(string.Format("[{0}]", mathStr), string.Empty);
                    Math += string.Format("[{0}]", mathStr);
                }

                 Decimals = 3;
                 Length = 0;
                 sDateFormat = "";
                 int n;
                 // A plain integer such as "4" sets only the decimals.
                 if (int.TryParse(sFormat, out n))
                 {
                     Decimals = n;
                     return;
                 }
                 // Check for "length, decimals"
                 string[] Fields = sFormat.Split(new[] { ',' });
                 // Exactly two fields; a field that is not an integer keeps its default.
                 if (Fields.Length == 2)
                 {
                     int lgth;
                     if (int.TryParse(Fields[0], out lgth)) Length = lgth;
                     if (int.TryParse(Fields[1], out n)) Decimals = n;
                     return;
                 }
                 // Anything else, such as "yyyy-MM-dd", is a date format.
                 sDateFormat = sFormat;
             }
             
             public bool DataAdded
             {
                  get { return bDataAdded; }
             }

             /// <summary>
             /// Resets the tick count; a total of 0 reports raw ticks.
             /// </summary>
             public void InitProgress(int nTotalTicks)
             {
                  m_nTick = 0;
                  m_nTotalTicks = nTotalTicks;
             }

             /// <summary>
             /// Formats with the default first; the column format replaces it unless it is empty or
             /// "0" or the date is MinValue, and a format that throws keeps the default.
             /// </summary>
             public void AddData( DateTime date, string sDefaultFormat )
             {
                  bDataAdded = true;
                  TickProgress();
                  string sData = date.ToString(sDefaultFormat);
                  if (sFormat != "" && sFormat != "0" && date != DateTime.MinValue)
                  {
                       try
                       {
                            sData = date.ToString(sFormat);
                       }
                       catch
                       {
                       }
                  }
                  m_DataContent.WriteLine(sData);
             }

             public virtual void AddData(Double dText)
             {
                  bDataAdded = true;
                  TickProgress();
                  // Do any of the special stuff (splicing for example)
                  dText = DoMathStuff(dText);

                  // format the main number
                  string lText;
                  // Builds a "0.00.." pattern with at most DecimalCount zeros and only as many as
                  // fit in Length. For example, Length 8 with 123.4567 gives "0.0000",
                  // right-aligned to 8.
                  if (Length > 0)
                  {
                       // Make the whole string have a length = Length (e.g. to level numbers neatly in a column).
                       string sFormat = "0."; 
                       // The integer part as text, split at either separator so the current
                       // culture does not matter.
                       string sSmall = Math.Round(dText, 0).ToString().Split(new char[] { ',', '.' })[0];
                       // Example continued: 123 has 3 digits, so at most 8-1-3 = 4 zeros fit,
                       // capped by DecimalCount.
                       for (int i = 0; i < (Length - 1) - sSmall.Length; i++)
                       {
                            if (i >= DecimalCount) break;
                            sFormat += "0";
                       }
                       var fl = Length;
                       // Right-aligned to Length; a longer number is not cut.
                       lText = string.Format(CultureInfo.InvariantCulture, "{0," + fl.ToString() + ":" + sFormat + "}", dText);
                  }
                  else
                       lText = dText.ToString("F" + DecimalCount.ToString(), CultureInfo.InvariantCulture);

                  m_DataContent.WriteLine(lText);  
             }

             /// <summary>
             /// Uses the ExportMath string, such as "[*2][+1]". Each bracketed part is applied to
             /// the running value in turn. "ask:(name)" prompts once and the value is then stored
             /// in place of the prompt. If the prompt is cancelled, the value is returned
             /// unchanged.
             /// </summary>
             public double DoMathStuff(double dText)
             {
                 // Do any math that has been included and return dText back
                 if (!string.IsNullOrEmpty(ExportMath))
                 {
                    if (ExportMath.ToLower().Contains("ask:(") && !ForViewOnly)
                    {
                        var p = "ask:(";
                        var start = ExportMath.ToLower().IndexOf( p ) + p.Length;
                        var end = ExportMath.ToLower().IndexOf( ')', start );
                        // The name runs from after "ask:(" to the next ")".
                        var name = ExportMath.Substring( start, end - start );
                        if (!vUserVariables.ContainsKey(name))
                        {
                            var value = 0.0;
                            if (EUtil.GetUserValue(name, "User Input Needed", ref value, string.Empty, "AddDataUserValue"))
                            {
                                vUserVariables.Add(name, value);
                            }
                            else
                            {
                                return dText;
                            }
                        }
                        // The prompt is replaced by the number and the whole string wrapped in
                        // brackets, so later rows skip the prompt; "ask:(offset)" with 2.5 becomes
                        // "[2.5]".
                        ExportMath = string.Format("[{0}]", ExportMath.Replace(string.Format("ask:({0})",name ), vUserVariables[name].ToString()));
                    }
                    var mathExpressions = GetMathExpressions(ExportMath);
                    
                    // In view-only mode an unanswered prompt leaves the value unchanged.
                    if (!ForViewOnly || !ExportMath.ToLower().Contains("ask:("))
                    {
                        var runningresult = dText;
                        foreach (var tmp in mathExpressions)
                        {
                            var result = 0.0;
                            // Each part is appended to the running value as text, so 10 and "*2"
                            // make "10*2"; a part the calculator rejects is skipped.
                            if (calc.calc(string.Format("{0}{1}", runningresult, tmp), out result))
                            {
                                runningresult = result;
                            }
                        }

                        dText = runningresult;
                    }
                }

                return dText;
            }

            private IEnumerable GetMathExpressions(string exportMath)
            {
                // Splits on both brackets and drops empty parts: "[*2][+1]" gives "*2" and "+1".
                return exportMath.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            }

            /// <summary>
            /// Writes the text as given, with no formatting or math.
            /// </summary>
            public void AddData( String sText )
             {
                  bDataAdded = true;
                  TickProgress();
                  m_DataContent.WriteLine(sText);
             }

             public int GetLineCount()
             {
                  return m_DataContent.Lines;
             }


             /// <summary>
             /// -1, so the first tick always reports.
             /// </summary>
             private int m_nLastProgress = -1;
             private int m_nTick;
             private int m_nTotalTicks;

             private void TickProgress()
             {
                  m_nTick++;
                  int i = m_nTick;
                  // Reports a percentage when a total is known, and otherwise the raw tick count.
                  // Progress fires only when the value changes.
                  if (m_nTotalTicks > 0) i = 100 * m_nTick / m_nTotalTicks;
                  if (m_nLastProgress != i)
                  {
                       m_nLastProgress = i;
                       Progress?.Invoke(m_nLastProgress, "");
                  }

             }

             internal int getPointCount()
             {
                  if (vPoints == null) return 0;
                  return vPoints.Count;
             }
             /// <summary>
             /// Set for previews: no prompt is shown and prompted math is skipped.
             /// </summary>
             public bool ForViewOnly = false;
         }

          /// <summary>
          /// Collects depth adjustments against KP or time and hands out an Adjuster that applies
          /// them to points.
          /// </summary>
          public class LevelAdjuster
          {
               private List<double> m_vKP = new List<double>();
               private List<DateTime> m_vTime = new List<DateTime>();
               private List<double> m_vAdjust = new List<double>();

               public void Clear()
               {
                    m_vKP.Clear();
                    m_vTime.Clear();
                    m_vAdjust.Clear();
               }
               public int count { get { return m_vAdjust.Count; } }
               /// <summary>
               /// Returns the live lists, not copies.
               /// </summary>
               public void GetElements(out List<double> vKP, out List<DateTime> vTime, out List<double> vAdjust)
               {
               vKP = m_vKP;
               vTime = m_vTime;
               vAdjust = m_vAdjust;
               }

               /// <summary>
               /// Negates every adjustment, turning an applied adjustment into its undo.
               /// </summary>
               public void RevertAdjust()
               {
                    for (int i = 0; i < m_vAdjust.Count; i++)
                    {
                         m_vAdjust[i] *= -1;
                    }
               }

               public void AddAdjustElement(double dKp, double dAdjust)
               {
                    m_vKP.Add(dKp);
                    m_vAdjust.Add(dAdjust);
                    Geometry.SortPoints(m_vAdjust, m_vKP);

               }
               
               public void AddAdjustElement(DateTime time, double dAdjust)
               {
                    m_vTime.Add(time);
                    m_vAdjust.Add(dAdjust);
                    // This sorts the KP list, not the time list, so time entries are left unsorted
                    // here. GetAdjuster re-sorts its own copies.
                    Geometry.SortPoints(m_vAdjust, m_vKP);
               }
               
               public void AddAdjustElement(List<double> vKp, List<double> vAdjust)
               {
                    // Lists of unequal length are not added.
                    if (vKp.Count == vAdjust.Count)
                    {
                         m_vKP.AddRange(vKp);
                         m_vAdjust.AddRange(vAdjust);
                    }
                    Geometry.SortPoints(m_vAdjust, m_vKP);
               }

               public void AddAdjustElement(List<DateTime> vTime, List<double> vAdjust)
               {
                    // Lists of unequal length are not added.
                    if (vTime.Count == vAdjust.Count)
                    {
                         m_vTime.AddRange(vTime);
                         m_vAdjust.AddRange(vAdjust);
                    }
                    // Sorts the passed lists; the stored lists are ordered later by Sort or by the
                    // Adjuster constructor.
                    Geometry.Sort(ref vTime, ref vAdjust);
               }

               /// <summary>
               /// KP entries win whenever there are any; otherwise time is used.
               /// </summary>
               public Adjuster GetAdjuster()
               {
                    if (m_vKP.Count > 0)
                         return new Adjuster(m_vKP, m_vAdjust);
                    return new Adjuster(m_vTime, m_vAdjust);
               }
               
               /// <summary>
               /// Sorts by key while keeping each pair together; pairing is by index, so m_vAdjust
               /// must be at least as long as the key list.
               /// </summary>
               public void Sort()
               {
                    if (m_vKP != null && m_vKP.Count > 0)
                    {
                        var binded = m_vKP.Select((t, i) => new Tuple<double, double>(t, m_vAdjust[i])).ToList();
                        binded = binded.OrderBy(x => x.Item1).ToList();
                        m_vKP = binded.Select(x => x.Item1).ToList();
                        m_vAdjust = binded.Select(x => x.Item2).ToList();
                    }
                    else
                    {
                        var binded = m_vTime.Select((t, i) => new Tuple<DateTime, double>(t, m_vAdjust[i])).ToList();
                        binded = binded.OrderBy(x => x.Item1).ToList();
                        m_vTime = binded.Select(x => x.Item1).ToList();
                        m_vAdjust = binded.Select(x => x.Item2).ToList();
                    }
               }
               
               /// <summary>
               /// Applies sorted adjustments to point lists, by KP or by time.
               /// </summary>
               public class Adjuster
               {
                    private List<double> m_vKP;
                    private List<DateTime> m_vTime;
                    private List<double> m_vAdjust;
                    
                    /// <summary>
                    /// True when built from KP pairs.
                    /// </summary>
                    public bool UseKP
                    {
                         get { return m_vKP != null && m_vKP.Count > 0; }
                    }

                    /// <summary>
                    /// Pairs KP with adjustment and sorts by KP, so the lookups below can
                    /// interpolate.
                    /// </summary>
                    public Adjuster(IEnumerable<double> vKp, IEnumerable<double> vAdjust)
                    {
                        var binded = vKp.PairWith(vAdjust).OrderBy(x => x.Item1);
                        m_vKP = binded.Select(x => x.Item1).ToList();
                        m_vAdjust = binded.Select(x => x.Item2).ToList();
                    }

                    public Adjuster(List<DateTime> vTime, List<double> vAdjust)
                    {
                        var binded = vTime.PairWith(vAdjust).OrderBy(x => x.Item1);
                        m_vTime = binded.Select(x => x.Item1).ToList();
                        m_vAdjust = binded.Select(x => x.Item2).ToList();
                    }

                    /// <summary>
                    /// Adds the adjustment to each point's z in place; false when the needed
                    /// provider is missing.
                    /// </summary>
                    public bool Adjust(List<EVector3D> vPoints_cm)
                    {
                         if (m_vKP != null && m_vKP.Count > 0)
                              return AdjustByKp(vPoints_cm);
                         return AdjustByTime(vPoints_cm);
                    }

                    private bool AdjustByKp(IEnumerable<EVector3D> vPoints_cm)
                    {
                         if (GlobalSingleton.DataModel.GetKpProvider(null) != null)
                         {
                              foreach (EVector3D p in vPoints_cm)
                              {
                                   // Points are in cm; the KP is looked up from metres.
                                   var dKp = GlobalSingleton.DataModel.GetKp(p * 0.01);
                                   p.z += GetAdjusting(dKp);
                              }
                              return true;
                         }
                         return false;
                    }
                    private bool AdjustByTime(IEnumerable<EVector3D> vPoints_cm)
                    {
                         if (GlobalSingleton.DataModel.GetRovInfoProvider() != null)
                         {
                              foreach (EVector3D p in vPoints_cm)
                              {
                                   // The cm point is passed as it is, as onMoveTo does with the
                                   // camera target.
                                   DateTime time = GlobalSingleton.DataModel.getTimeForPosition(p, false);
                                   p.z += GetAdjusting(time);
                              }
                              return true;
                         }
                         return false;
                    }

                    public double GetAdjusting(double dKp)
                    {
                         // Outside the KP span the adjustment is 0. Inside, it interpolates
                         // linearly between neighbouring entries.
                         if (m_vKP.Count == 0 || dKp < m_vKP[0] || dKp > m_vKP[m_vKP.Count - 1]) return 0;
                         // Example: KP 0 gives 0.2 and KP 100 gives 0.4, so KP 50 gives 0.3, while
                         // KP 150 gives 0.
                         return Geometry.PointAlongLine(m_vAdjust, m_vKP, dKp);
                    }

                    public double GetAdjusting(DateTime time)
                    {
                         if (m_vTime.Count == 0 || time < m_vTime.First() || time > m_vTime.Last()) return 0;
                         // Time is converted from ticks (100 ns each) with a 1e-9 scale. Only the
                         // ratios matter for the interpolation.
                         return Geometry.PointAlongLine(m_vAdjust, m_vTime.Select(x => x.Ticks*0.000000001).ToList(), time.Ticks*0.000000001);
                    }
               }
          }

          /// <summary>
          /// Script view of an item's context menu, built once from GetContextMenuItems and
          /// searched by item text.
          /// </summary>
          private class SelectableMenu : IScriptable
          {
               private ENMSelectable s;
               ContextMenuStrip m_ContextMenu;

               public void ScriptError(string msg)
               {
                    GlobalSingleton.LogMessage(s.EModel.Name + " " + msg);
               }
               
               /// <summary>
               /// Building it selects the item, since GetContextMenuItems calls Select.
               /// </summary>
               public SelectableMenu(ENMSelectable sel)
               {
                    s = sel;
                    m_ContextMenu = new ContextMenuStrip();
                    s.GetContextMenuItems(m_ContextMenu.Items);
               }
               
               /// <summary>
               /// Picks the first top-level menu item whose lowercase text, with spaces and dots
               /// removed, starts with name. For example, "move" matches "Move to".
               /// </summary>
               public IScriptable ScriptLookupNamespace(string name)
               {
                    foreach (ToolStripItem tsi in m_ContextMenu.Items)
                    {
                         // name is used as given, so it must already be lower case to match.
                         if (tsi.Text.ToLower().Replace(" ", "").Replace(".", "").StartsWith(name))
                         {
                              return new ScriptedToolStripItem(tsi);
                         }
                    }

                    return null;
               }
               
               /// <summary>
               /// No functions; only lookups are supported.
               /// </summary>
               public List<string> ScriptCallFunction( string name, string[] pars )
               {
                    return new List<string>();
               }
          }

          #region deletion, children and synchronisation

          /// <summary>
          /// Default children are never removable. Everything else is.
          /// </summary>
          public override bool CanRemoveChild(ESelectable sel)
          {
               string[] defaultChildren = GetDefaultChildren();
               if (defaultChildren != null)
               {
                    string typeName = ((ENMSelectable)sel).GetTypeName();
                    foreach (string name in defaultChildren)
                    {
                         if (name == typeName) return false;
                    }
               }
               return true;
          }

          /// <summary>
          /// A root, or an element the master owns on a remote, cannot be deleted; otherwise the
          /// parent decides.
          /// </summary>
          public virtual bool canBeDeleted()
          {
               if (m_Parent == null || !IsLocalSelectable()) return false;
               return m_Parent.CanRemoveChild(this);
          }

          /// <summary>
          /// Subclasses return true to go away with their last child.
          /// </summary>
          public virtual bool deleteWhenLastChildIsDeleted()
          {
               return false;
          }

          public override void OnDelete(object sender, EventArgs e)
          {
               if (!canBeDeleted()) return;
               // Continues only when the first button, Yes, is chosen.
               if (EMessageBox.Show("Remove " + GetLabel() + " from project?", "Remove", "Yes|Cancel", MessageIcon.Question, null) != 0) return;
               Delete();
          }

          /// <summary>
          /// Deletes without asking, unlike OnDelete.
          /// </summary>
          public void Delete()
          {
               DoDeletionAndNewSelection();
               // On a master with remotes, the revision is bumped.
               UpdateRevisionNumberIfChildrenCountChanged();
          }

          /// <summary>
          /// When sync deletes the item through the master, it stays in place here. Otherwise it is
          /// removed and the selection moves to a neighbour or to the parent.
          /// </summary>
          private void DoDeletionAndNewSelection()
          {
               var parent = (ENMSelectable)m_Parent;
               if (parent == null || HMDSelectableDeletionProcedures()) return;
               // Taken before removal to choose the next selection.
               int index = parent.m_Children.IndexOf(this);
               // Deselected before removal.
               SetSelected(false);
               parent.RemoveChild(this, RemoveEvents.RemoveBecauseOfSelectableRemove);
               ActOnParentAfterChildDeletion(parent, index);
          }

          private void ActOnParentAfterChildDeletion(ENMSelectable parent, int childIndex)
          {
               if (parent.EmptySelectableNeedToBeDeleted()) return;
               // An empty parent that stays is selected through its own parent.
               if (parent.m_Children.Count == 0)
               {
                    ((ENMSelectable)parent.m_Parent)?.Select(parent);
                    return;
               }
               // Selects the sibling now in the deleted slot, or the new last sibling when the
               // deleted item was last.
               if (childIndex >= parent.m_Children.Count) childIndex = parent.m_Children.Count - 1;
               if (childIndex >= 0)
               {
                    GetDataModel().Select((ESelectable)parent.m_Children[childIndex]);
               }
          }

          /// <summary>
          /// Returns true when a supervisor passed the delete to the master, so the caller must not
          /// remove the item locally. Surveys are always deleted locally. On a remote, a topping's
          /// file is deleted only when it lies inside this item's project folder.
          /// </summary>
          private bool HMDSelectableDeletionProcedures()
          {
               if (SyncRoot.IsSupervisor())
               {
                    // The master file is fetched from the server on each delete.
                    var masterGuids = SyncRoot.GetMasterProjectFileFromServer()?.Root?.Descendants("GUID").ToList();
                    var guid = GUID;
                    var topping = m_Parent as ETopping;
                    if (topping != null) guid = topping.GUID;
                    var existsMaster = masterGuids?.FirstOrDefault(o => o.Value == guid.ToString("D"));
                    if (existsMaster != null && !(this is DBSurvey))
                    {
                         SyncRoot.TransmitDeleteObjectOnMaster(this);
                         return true;
                    }
               }
               if (SyncRoot.IsMaster())
               {
                    SyncRoot.TransmitDeleteObjectOnRemotes(this);
               }
               if (SyncRoot.IsRemote())
               {
                    var topping = this as ETopping;
                    if (topping != null)
                    {
                         string folder = GetFolderPath();
                         string filePath = topping.FilePath;
                         // Contains is a plain substring test on the path.
                         if (File.Exists(filePath) && filePath.Contains(folder))
                         {
                              File.Delete(filePath);
                         }
                    }
               }
               return false;
          }

          /// <summary>
          /// Supervisor, master and any station without remotes always count as local. A remote
          /// counts as master-owned when its GUID is in the master file. For a child of a "wp"/"rl"
          /// topping it also counts when the topping's file lists the child and the master knows
          /// the topping.
          /// </summary>
          public virtual bool IamLocal(out ENMSelectable mirrorSel)
          {
               bool isLocal = true;
               mirrorSel = null;
               if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false)) return true;
               if (SyncRoot.IsSupervisor() || SyncRoot.IsMaster()) return isLocal;
               if (SyncRoot.CurrentMasterProjectFile == null) return isLocal;

               // Built whenever a master file exists.
               var masterGuids = SyncRoot.CurrentMasterProjectFile?.Descendants("GUID").Select(x => x.Value).ToList();
               if (masterGuids.Contains(GUID.ToString())) isLocal = false;

               var topping = m_Parent as ETopping;
               if (topping != null)
               {
                    if (string.IsNullOrWhiteSpace(topping.FilePath)) return isLocal;
                    string extension = Path.GetExtension(topping.FilePath);
                    // Any extension containing "wp" or "rl" qualifies.
                    if (!extension.Contains("wp") && !extension.Contains("rl")) return isLocal;
                    XDocument toppingDoc = SyncRoot.ReadXMLFile(topping.FilePath);
                    if (toppingDoc == null) return isLocal;
                    var found = toppingDoc.Descendants("GUID").FirstOrDefault(x => x.Value == GUID.ToString());
                    if (found == null) return isLocal;
                    if (masterGuids.Contains(topping.GUID.ToString())) isLocal = false;
               }
               return isLocal;
          }

          /// <summary>
          /// Logs the send and returns SyncRoot's result.
          /// </summary>
          public virtual bool SendToMaster()
          {
               GlobalSingleton.LogMessage("Sending to master: " + EModel.Name);
               return SyncRoot.SendENMSelectableToMaster(this);
          }

          /// <summary>
          /// The base only gathers from children.
          /// </summary>
          public virtual void CollectNearestRoots(EVector3D p, List<NearestCandidate> v)
          {
               for (int i = 0; i < m_Children.Count; i++)
               {
                    ((ENMSelectable)m_Children[i]).CollectNearestRoots(p, v);
               }
          }

          /// <summary>
          /// Re-enters itself on the UI thread when needed; Invoke waits, then this node refreshes.
          /// </summary>
          protected void InvokeRefresh()
          {
               if (GlobalSingleton.MF == null) return;
               if (GlobalSingleton.MF.InvokeRequired)
               {
                    GlobalSingleton.MF.Invoke(new InvokeRefreshDelegate(InvokeRefresh), new object[0]);
                    return;
               }
               Refresh(this);
          }

          /// <summary>
          /// Same removal with no log line.
          /// </summary>
          public virtual void RemoveChildNoLog(ESelectable sel, RemoveEvents mode)
          {
               doRemoveChild(sel, mode);
          }

          /// <summary>
          /// Logs after removal, naming the child and this node.
          /// </summary>
          public override void RemoveChild(ESelectable sel, RemoveEvents mode)
          {
               doRemoveChild(sel, mode);
               GlobalSingleton.LogMessage("[" + sel.GetLabel() + "] deleted from [" + GetLabel() + "]");
          }

          /// <summary>
          /// Clears the input listener if it is the child being removed, so that input is not sent
          /// to a detached object.
          /// </summary>
          private void doRemoveChild(ESelectable sel, RemoveEvents mode)
          {
               if (sel == null) return;
               EUtil.assertmain();
               var child = (ENMSelectable)sel;
               if (GetDataModel().IsInputListener(child))
               {
                    GetDataModel().SetInputListenerToNothing();
               }
               base.RemoveChild(sel, mode);
          }

          /// <summary>
          /// The index is the slot the removed item used. Past the end it steps back one, and -1
          /// selects this node.
          /// </summary>
          public int SelectNext(int next)
          {
               // Example: two children left and slot 2: it steps back to 1 and selects the last
               // child.
               if (next == m_Children.Count) next--;
               if (next == -1)
               {
                    Select(this);
               }
               else if (0 <= next && next < m_Children.Count)
               {
                    Select(m_Children[next] as ESelectable);
               }
               return next;
          }

          /// <summary>
          /// Adding a child to an item in the live tree makes the item visible, so the new child is
          /// not hidden under it. Self-adds and null adds are ignored.
          /// </summary>
          public override void AddChild(ESelectable sel)
          {
               if (sel == null) return;
               if (sel == this) return;
               // Only for nodes attached under the data model; detached trees being built keep
               // their visibility.
               if (base.HasAncestor(GlobalSingleton.DataModel))
               {
                    var flags = new PropertyFlags();
                    getPropertyFlags(flags);
                    if (flags.hasVisible && !visible) visible = true;
               }
               base.AddChild(sel);
               Refresh(this);
               GlobalSingleton.LogMessage("[" + sel.GetLabel() + "] added to [" + GetLabel() + "]");
          }

          /// <summary>
          /// No visibility change, unlike AddChild.
          /// </summary>
          public override void AddChildAt(ESelectable sel, int Position)
          {
               base.AddChildAt(sel, Position);
               GlobalSingleton.LogMessage("[" + sel.GetLabel() + "] added to [" + GetLabel() + "]");
               Refresh(this);
          }

          /// <summary>
          /// Moves to the main form's thread when called from another thread; no log line.
          /// </summary>
          public virtual void AddChildNoLog(ESelectable sel)
          {
               if (GlobalSingleton.InvokeRequired)
               {
                    GlobalSingleton.MF.Invoke(new addChildDel(AddChildNoLog), new object[] { sel });
                    return;
               }
               base.AddChild(sel);
               Refresh(this);
          }

          /// <summary>
          /// Works before the main form exists by adding directly.
          /// </summary>
          public void AddChildrenSafe(ESelectable sel)
          {
               if (GlobalSingleton.MF != null)
               {
                    AddChildNoLog(sel);
               }
               else
               {
                    base.AddChild(sel);
               }
               Refresh(this);
          }

          /// <summary>
          /// Hooks for the undo system; empty by default.
          /// </summary>
          public virtual void Undo(UserEvent ue)
          {
          }

          public virtual void Redo(UserEvent ue)
          {
          }

          /// <summary>
          /// Null means no KP-axis strip.
          /// </summary>
          public virtual List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
          {
               return null;
          }

          /// <summary>
          /// Adds nothing by default.
          /// </summary>
          public virtual void getStripNames(List<string> v)
          {
          }

          /// <summary>
          /// Project close does not mark the project dirty. Live-data providers are always dropped.
          /// </summary>
          public override void OnRemoved(RemoveEvents mode)
          {
               if (SupportsAttributes())
               {
                    m_Attributes?.OnRemoved(mode);
               }
               GlobalSingleton.DataModel.LiveDataHandler.removeProvider(this);
               if (mode == RemoveEvents.RemoveBecauseOfProjectClose) return;
               GlobalSingleton.DataModel.ProjectDirty = true;
          }

          /// <summary>
          /// Adding under a project marks it dirty; a runline also bumps its parent's revision.
          /// </summary>
          public override void OnAdded()
          {
               DataModel dataModel = GlobalSingleton.DataModel;
               if (dataModel != null && base.getParent<EProject>() != null)
               {
                    dataModel.ProjectDirty = true;
               }
               base.OnAdded();
               UpdateRevisionNumberIfChildrenCountChanged();
               if (this is NaviModel.Runline.NMRunline)
               {
                    (m_Parent as ENMSelectable)?.UpdateRevisionNumber();
               }
          }

          #endregion

          #region scripting

          /// <summary>
          /// Checks direct children by name or label, with dots and spaces removed and lowercased,
          /// before searching deeper, so that near matches win. "menu" and "contextmenu" expose the
          /// context menu to scripts. This always runs on the main thread.
          /// </summary>
          public virtual IScriptable ScriptLookupNamespace(string name)
          {
               if (GlobalSingleton.MF_InvokeRequired)
               {
                    IScriptable res = null;
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => { res = ScriptLookupNamespace(name); }));
                    return res;
               }
               foreach (ESelectable child in m_Children)
               {
                    if (child is ENMSelectable)
                    {
                         // name is compared as given, so callers pass it lower case without spaces
                         // or dots.
                         if (child.EModel.Name.Replace(".", "").Replace(" ", "").ToLower().StartsWith(name)) return (ENMSelectable)child;
                         if (child.GetLabel().Replace(".", "").Replace(" ", "").ToLower().StartsWith(name)) return (ENMSelectable)child;
                    }
               }
               // The second pass recurses depth first, so a deep match in an early child wins over
               // later children.
               foreach (ESelectable child in m_Children)
               {
                    if (child is ENMSelectable)
                    {
                         IScriptable found = ((ENMSelectable)child).ScriptLookupNamespace(name);
                         if (found != null) return found;
                    }
               }
               // Reached only when nothing below matched.
               if (name == "menu") return new SelectableMenu(this);
               if (name == "contextmenu") return new SelectableMenu(this);
               return null;
          }

          /// <summary>
          /// Logs the error prefixed with the item's name.
          /// </summary>
          public void ScriptError(string msg)
          {
               GlobalSingleton.LogMessage(EModel.Name + " " + msg);
          }

          /// <summary>
          /// No functions by default: an empty result.
          /// </summary>
          public virtual List<string> ScriptCallFunction(string name, params string[] vals)
          {
               return new List<string>();
          }

          #endregion

          /// <summary>
          /// Hook for clicks in a profile; empty by default.
          /// </summary>
          public virtual void onProfileClickToMove(EProfile.profileDefinition profile, EVector3D p, EProfile.ElementInfo ei)
          {
          }

          /// <summary>
          /// Builds the whole info list just to see whether anything would be shown.
          /// </summary>
          private bool HasInfo()
          {
               var items = new InfoWindowItems();
               getInfo(items);
               return items.GetItems().Any();
          }

          public virtual void getInfo(InfoWindowItems iw)
          {
               EBoundingBox box = GetBoundingBox();
               if (box != null)
               {
                    iw.addCategory("Size");
                    // The box is in cm; the values are shown in metres.
                    iw.addDoubleWithXYUnit("X", box.dx * 0.01);
                    iw.addDoubleWithXYUnit("Y", box.dy * 0.01);
                    iw.addDoubleWithZUnit("Z", box.dz * 0.01);
                    // The area is that of the XY box, dx times dy.
                    iw.addDoubleWithAreaUnit("Area", box.dx * 0.01 * (box.dy * 0.01));
                    iw.addCategory("Bounding Box");
                    iw.addDoubleWithXYUnit("Easting min", box.xmin * 0.01);
                    iw.addDoubleWithXYUnit("Easting max", box.xmax * 0.01);
                    iw.addDoubleWithXYUnit("Northing min", box.ymin * 0.01);
                    iw.addDoubleWithXYUnit("Northing max", box.ymax * 0.01);
                    iw.addDoubleWithZUnit("Depth min", box.zmin * 0.01);
                    iw.addDoubleWithZUnit("Depth max", box.zmax * 0.01);
               }
               NaviModel.Runline.NMRunline kpProvider = GlobalSingleton.DataModel.GetKpProvider(null);
               if (kpProvider != null)
               {
                    EVector3D center = GetCenterPositionENZ_cm();
                    if (center != null)
                    {
                         EVector3D nearest = null;
                         double dcc = 0;
                         double other = 0;
                         // positionToEverything takes metres and fills nearest, dcc and other; the
                         // KP is returned.
                         double kp = kpProvider.positionToEverything(center * 0.01, ref nearest, ref dcc, ref other);
                         iw.addCategory("Runline");
                         // GetKpForGui converts to the KP the user sees.
                         iw.addDouble("KP", kpProvider.GetKpForGui(kp), 1, "", 5, null);
                         iw.addDoubleWithXYUnit("DCC", dcc);
                    }
               }
               DateTime t0 = DateTime.MinValue;
               DateTime t1 = DateTime.MinValue;
               getTimeRange(ref t0, ref t1);
               if (t0 != DateTime.MinValue && t1 != DateTime.MinValue)
               {
                    iw.addCategory("Time");
                    iw.addString("Start", t0.ToStringAA());
                    iw.addString("End", t1.ToStringAA());
                    iw.addString("Duration", EUtil.formatTimeSpan(t1 - t0));
               }
          }

          /// <summary>
          /// The camera follows the centre by default.
          /// </summary>
          public virtual EVector3D getFollowCenter()
          {
               return GetCenterPositionENZ_cm();
          }

          /// <summary>
          /// No heading by default.
          /// </summary>
          public virtual double getFollowHeading()
          {
               return 0;
          }

          /// <summary>
          /// True only when the object reports lines that form a boundary.
          /// </summary>
          public bool isBoundary()
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               return getPolylineCollection(pcp) && pcp.isBoundary;
          }

          /// <summary>
          /// True only when the object reports a single line.
          /// </summary>
          public bool isSingleLine()
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               return getPolylineCollection(pcp) && pcp.isSingleLine;
          }

          /// <summary>
          /// True when the object reports any lines.
          /// </summary>
          internal bool isLines()
          {
               var pcp = new PolylineCollectionParameters(PolylineCollectionParameters.polylineTask.collectCapabilities, this);
               return getPolylineCollection(pcp);
          }

          /// <summary>
          /// Null leaves the placement in the tree to the caller.
          /// </summary>
          public virtual ENMSelectable getDefaultLocationInTree()
          {
               return null;
          }

          #region tool window handling

          /// <summary>
          /// Null means no preferred pane; applychanges then tries the panel.
          /// </summary>
          protected virtual DockPane getPreferedDockPane()
          {
               return null;
          }

          /// <summary>
          /// Null means no preferred panel; the main form's panel is used.
          /// </summary>
          protected virtual DockPanel getPreferedDockPanel()
          {
               return null;
          }

          /// <summary>
          /// Null for items without a window; updateFormVisibility then does nothing.
          /// </summary>
          public virtual EDockForm getForm()
          {
               return null;
          }

          /// <summary>
          /// The tab shows the item's name by default.
          /// </summary>
          public virtual string GetTabText()
          {
               return EModel.Name;
          }

          /// <summary>
          /// Brings a form to the front when its item is newly selected, and selects the item when
          /// its form newly appears. DirtyCheck keeps this from repeating on every tick.
          /// </summary>
          private void syncSelectedAndFormToFront(EDockForm frm)
          {
               bool selected = IsSelected(this);
               bool formVisible = frm.Visible;
               bool selectedChanged = DirtyCheck.begin(this, "isSelected").add(selected).isDirty();
               bool formVisibleChanged = DirtyCheck.begin(this, "formVisible").add(formVisible).isDirty();
               // Nothing to do when selection and form agree.
               if (selected == formVisible) return;
               try
               {
                    if (selectedChanged && selected)
                    {
                         var pane = frm.Parent as DockPane;
                         if (pane != null) pane.ActiveContent = frm;
                    }
                    if (formVisibleChanged && formVisible)
                    {
                         // The selection is queued through GlobalSingleton.invoke instead of made
                         // here.
                         GlobalSingleton.invoke(new GlobalSingleton.voidDel(() => Select(this)));
                    }
               }
               catch (Exception)
               {
               }
          }

          /// <summary>
          /// Checks this item's own form.
          /// </summary>
          private bool updateFormVisibility()
          {
               return updateFormVisibility(getForm());
          }

          /// <summary>
          /// Called every timer tick. A disposed form removes its item from the tree. Otherwise the
          /// form's shown state is aligned with the item's visibility: a visibility change shows or
          /// hides the form, and the user closing or opening the form sets visibility.
          /// </summary>
          protected bool updateFormVisibility(EDockForm frm)
          {
               if (frm == null) return false;
               if (frm.IsDisposed)
               {
                    m_Parent?.RemoveChild(this, RemoveEvents.RemoveBecauseOfFormClosed);
                    return false;
               }
               frm.TabText = GetTabText();
               frm.Text = GetTabText();
               // Items without the Visible flag, or with no current view, count as visible, so
               // their forms stay open.
               bool thisVisible = (hasVisible() && GlobalSingleton.glp != null) ? m_bVisible : true;
               // Tells whether the item changed since the last tick; if not, a mismatch came from
               // the form.
               bool checkChanged = DirtyCheck.begin(this, "v").add(thisVisible).isDirty();
               // Unknown and Hidden count as not shown.
               bool shown = frm.DockState != DockState.Unknown && frm.DockState != DockState.Hidden;
               if (thisVisible) syncSelectedAndFormToFront(frm);
               if (shown != thisVisible)
               {
                    applychanges(frm, thisVisible, checkChanged, shown);
                    return true;
               }
               return false;
          }

          private void applychanges(EDockForm frm, bool thisVisible, bool checkChanged, bool shown)
          {
               // The item changed: it shows in the preferred pane, to the right at half size, else
               // in the preferred panel, else in the main dock panel, centring floating windows.
               if (checkChanged)
               {
                    if (thisVisible)
                    {
                         DockPanel panel = getPreferedDockPanel();
                         DockPane pane = getPreferedDockPane();
                         if (pane != null)
                         {
                              frm.Show(pane, DockAlignment.Right, 0.5);
                              return;
                         }
                         if (panel != null)
                         {
                              frm.Show(panel);
                         }
                         else
                         {
                              frm.Show(GlobalSingleton.MF.DockPanel);
                         }
                         positionFloatingWindowInCenterOfMainForm(frm);
                         return;
                    }
                    frm.Hide();
                    return;
               }
               // The form changed: items with the Visible flag follow it.
               var flags = new PropertyFlags();
               getPropertyFlags(flags);
               if (flags.hasVisible)
               {
                    m_bVisible = shown;
                    return;
               }
               // An item without the Visible flag is removed when its form is shut.
               m_Parent?.RemoveChild(this, RemoveEvents.RemoveBecauseOfSelectableRemove);
          }

          /// <summary>
          /// Sizes a floating window from its preferred size, where values above 1 are pixels and
          /// values up to 1 are a fraction of the main form. The default is half the main form,
          /// centred on it.
          /// </summary>
          private static void positionFloatingWindowInCenterOfMainForm(EDockForm frm)
          {
               if (frm.DockState != DockState.Float) return;
               if (frm.Parent == null) return;
               if (frm.Parent.Parent == null) return;
               var floatWindow = frm.Parent.Parent as FloatWindow;
               if (floatWindow == null) return;
               var location = GlobalSingleton.MF.Location;
               int w = GlobalSingleton.MF.Width;
               int h = GlobalSingleton.MF.Height;
               int centerX = location.X + w / 2;
               int centerY = location.Y + h / 2;
               int width = w / 2;
               int height = h / 2;
               float preferredWidth, preferredHeight;
               frm.GetPreferredFloatingSize(out preferredWidth, out preferredHeight);
               if (preferredWidth > -1)
               {
                    if (preferredWidth > 1) width = (int)preferredWidth;
                    else width = (int)(w * preferredWidth);
               }
               if (preferredHeight > -1)
               {
                    if (preferredHeight > 1) height = (int)preferredHeight;
                    else height = (int)(h * preferredHeight);
               }
               floatWindow.Width = width;
               floatWindow.Height = height;
               // Example: main form 1000x800 at (0,0) with no preference gives 500x400 at
               // (250,200); a preferred width of 0.3 gives 300.
               floatWindow.Location = new Point(centerX - width / 2, centerY - height / 2);
          }

          #endregion

        /// <summary>
        /// False: the item cannot be distributed by default.
        /// </summary>
        public virtual bool CanDistribute()
        {
            return false;
        }

        /// <summary>
        /// Hook; empty by default.
        /// </summary>
        public virtual void LostInputListener()
        {
            
        }

        /// <summary>
        /// Lays out Data1 (4 bytes), Data2 (2), Data3 (2) and Data4 (8) in that order. BitConverter
        /// uses the machine's byte order, which is little-endian on Windows, the same as
        /// Guid.ToByteArray.
        /// </summary>
        public byte[] GetBytes(NaviSuiteCommunication.HK_GUID guid)
        {
            byte[] GUIDBytes = new byte[16];
            uint data1 = guid.Data1;
            ushort data2 = guid.Data2;
            ushort data3 = guid.Data3;
            byte[] data4 = guid.Data4;

            byte[] bytes1 = BitConverter.GetBytes(data1);
            byte[] bytes2 = BitConverter.GetBytes(data2);
            byte[] bytes3 = BitConverter.GetBytes(data3);
            byte[] bytes4 = data4;

            // Example: Data1 0x01020304 becomes bytes 04 03 02 01 at positions 0 to 3 on a
            // little-endian machine.
            Array.Copy(bytes1, 0, GUIDBytes, 0, bytes1.Length);
            Array.Copy(bytes2, 0, GUIDBytes, 4, bytes2.Length);
            Array.Copy(bytes3, 0, GUIDBytes, 6, bytes3.Length);
            Array.Copy(bytes4, 0, GUIDBytes, 8, bytes4.Length);

            return GUIDBytes;
        }

        /// <summary>
        /// XORs two arrays of equal length and returns upper-case hex without dashes. Different
        /// lengths throw ArgumentException.
        /// </summary>
        public static string exclusiveOR(byte[] key, byte[] PAN)
        {
            if (key.Length == PAN.Length)
            {
                byte[] result = new byte[key.Length];

                for (int i = 0; i < key.Length; i++)
                {
                    result[i] = (byte)(key[i] ^ PAN[i]);
                }

                // Example: {0x0A} and {0x0F} give "05".
                return BitConverter.ToString(result).Replace("-", "");

            }
            else
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Copies length items starting at index; bounds past the source throw, as Array.Copy does.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

          /// <summary>
          /// Reads two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}. An odd length throws on
          /// the last Substring.
          /// </summary>
          public static byte[] StringToByteArray(String hex)
          {
              return Enumerable.Range(0, hex.Length)
                               .Where(x => x % 2 == 0)
                               .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                               .ToArray();
          }

          /// <summary>
          /// Empty by default; collectMouseTouch walks these.
          /// </summary>
          public virtual List<NaviModel.Event.Event> GetEvents()
          {
              return new List<NaviModel.Event.Event>();
          }

          /// <summary>
          /// Null means the item has no Views submenu.
          /// </summary>
          public virtual ViewDefinition[] GetViewDefinitions()
          {
              return null;
          }

          /// <summary>
          /// Opens every view the item defines.
          /// </summary>
          public void OpenToolWindows()
          {
              var vd = GetViewDefinitions();
              if (vd == null) return;
              foreach (ViewDefinition view in vd)
              {
                  view.Open();
              }
          }

          /// <summary>
          /// Null: no settings dialog.
          /// </summary>
          public virtual AutoForm.Host GetSettings(int settings)
          {
              return null;
          }

          /// <summary>
          /// Text that is not a GUID gives null.
          /// </summary>
          public ENMSelectable GetSelectableByGUID(string guid)
          {
              Guid g;
              if (Guid.TryParse(guid, out g))
              {
                  return GetSelectableByGUID<ENMSelectable>(g);
              }

              return null;
          }

        /// <summary>
        /// The first match in the order getSelectablesLazyBreadth yields, or null.
        /// </summary>
        public T GetSelectableByGUID<T>(Guid guidKey) where T : ENMSelectable
        {
            return getSelectablesLazyBreadth<T>().FirstOrDefault(o => o.GUID.Equals(guidKey));
        }

        public ENMSelectable GetSelectableByGUIDLazyBreadth(Guid guidKey)
          {
              return getSelectablesLazyBreadth<ENMSelectable>().FirstOrDefault(o => o.GUID.Equals(guidKey));
          }

          /// <summary>
          /// Turns master-following off for this whole subtree. Re-enabling also bumps the
          /// revisions so that the master's state is fetched again.
          /// </summary>
          public void DisableSyncVisibility()
          {
               // Turns master-following off for every node below, with no revision bump.
               syncVisibility = false;
               foreach (var child in m_Children)
               {
                    if (child != null)
                    {
                         var n = (ENMSelectable)child;
                         n.DisableSyncVisibility();
                    }
               }
          }

          public void EnableSyncVisibility()
          {
               syncVisibility = true;
               // Each node of the subtree bumps its revision when sync is turned back on.
               UpdateRevisionNumber();

               foreach (var child in m_Children)
               {
                    if (child != null)
                    {
                         var n = (ENMSelectable)child;
                         n.EnableSyncVisibility();
                    }
               }
          }

          /// <summary>
          /// Save a shapefile of this object.
          /// </summary>
          /// <param name="fn"></param>
          /// <returns></returns>
          public virtual bool saveAsShape(string fn)
          {
               // False: the base cannot write a shapefile.
               return false;
          }

          /// <summary>
          /// Space-separated "key=value" figures in metres with two decimals, for the test robot:
          /// the centre, then the box size.
          /// </summary>
          public virtual string getRobotSelectableDiagnostics()
          {
               var sb = new StringBuilder();
               var c = GetCenterPositionENZ_cm();
               if (c != null)
               {
                    add("X=" + ts(c.x), sb);
                    add("Y=" + ts(c.y), sb);
                    add("Z=" + ts(c.z), sb);
               }
               
               var bb = GetBoundingBox();
               if (bb != null)
               {
                    var bc = bb.Center;
                    if (bb.IsValidXY)
                    {
                         add("dx=" + ts(bb.dx), sb);
                         add("dy=" + ts(bb.dy), sb);
                    }

                    if (bb.IsValidXY) add("dz=" + ts(bb.dz), sb);
               }
               return sb.ToString();
          }

          /// <summary>
          /// cm to metres, two decimals, invariant culture.
          /// </summary>
          private string ts(double d)
          {
               return (d * 0.01).ToString("F2", CultureInfo.InvariantCulture);
          }

          /// <summary>
          /// Puts a space before every part but the first.
          /// </summary>
          private void add(string s, StringBuilder sb)
          {
               if (sb.Length > 0) sb.Append(' ');
               sb.Append(s);
          }

          #region properties

          /// <summary>
          /// Plain accessors over EModel's name and revision.
          /// </summary>
          private string GetNameValue()
          {
              return EModel.Name;
          }

          private void SetNameValue(string n)
          {
              EModel.Name = n;
          }

          private int GetRevisionNumberValue()
          {
              return EModel.RevisionNumber;
          }

          private void SetRevisionNumberValue(int n)
          {
              EModel.RevisionNumber = n;
          }

          #endregion

    }
}
