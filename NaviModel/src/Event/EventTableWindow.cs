using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using Alvetro.Utils.WPF;
using NaviModel;
using NaviModel.ProjectTree;
using NaviModel.Workspace;
using SelroNor;
using Alvetro.Utils;
using GlobalSingleton = NaviModel.GlobalSingleton;
using OpenTK;
using static NaviModel.Event.EventHelp;
using Functions = NaviModel.Workspace.Functions;

namespace NaviModel.Event
{
    public partial class EventTableWindow : EDockForm, EventManager.IActiveEventCollectionListner, EventSender.Listener
    {
        private bool m_bActive;
        private int m_nSelectedIndex = 0;
        
        /// <summary>
        /// Returns a read-only list of the event grids.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<EventGridControl> GetEventGridControls()
        {

            return vGrids.AsReadOnly();
        }

        List<EventGridControl> vGrids = new List<EventGridControl>();        

        public EventTableWindow()
        {            
            this.UpdateStyles();
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottom;

            InitializeComponent();
            InitializeShortcuts();

            EventManager.AddActiveChildListner(this);
            EventManager.RecieveNotificationEvents(this);
            
            m_bActive = false;

            vGrids.Clear();
            
            NewtabPage("All Events",String.Empty, (e,s) => true);
            TabPage addTab = new TabPage("  +");
            tabControl1.TabPages.Add(addTab);
            tabControl1.SelectedIndexChanged += (s, e) =>
            {
                ECrashLog.sLogMessage(String.Format("{0} Selected", tabControl1.SelectedTab.Text));
                if (tabControl1.SelectedTab == addTab)
                {
                    tabControl1.SelectedIndex = m_nSelectedIndex;
                    AddNewTab(this, null);
                }

                m_nSelectedIndex = tabControl1.SelectedIndex;

                if (GlobalSingleton.DataModel.projectSettings.eventSettings.FilterOnSelect)
                    GlobalSingleton.MF._EventWindow.PopulateGrid(EventManager.ActiveChild?.GetEvents().ToList());
            };
            Alvetro.Utils.GlobalTimer.addTimerTarget(OnTimer, 500);            
        }

        private void OnTimer()
        {
            var s = vGrids[m_nSelectedIndex]?.GetItems().Count().ToString();
            EventCountLable.Text = "Events: " + s;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CreateTabs();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            CreateTabs();
        }

        public void CreateTabs()
        {
            var currentEventCollection = EventManager.ActiveChild;
            if (currentEventCollection == null) 
                return;
            var vTabs = currentEventCollection.EventWindowTabs;            
            CreateTabsFromSummary(vTabs);
        }

        public void RefreshGrid()
        {
            vGrids[m_nSelectedIndex].Refresh();
        }

        public List<string> GetTabsSummary()
        {
            return vGrids.Select(grid => $"Title: {grid.m_Title} Exp: {grid.m_Expression} Selection: {grid.m_TabelSetup}").ToList();
        }
        
        public void CreateTabsFromSummary(List<string> vSummary)
        {
            for(int i = 0; i < vSummary.Count; i++)
            {
                try
                {
                    string sSummary = vSummary[i];

                    if (String.IsNullOrEmpty(sSummary.Trim()))
                        continue;

                    int titleIndex = sSummary.IndexOf("Title: ") + "Title: ".Length;
                    int expIndex = sSummary.IndexOf("Exp: ") + "Exp: ".Length;
                    int selectionIndex = sSummary.IndexOf("Selection: ") + "Selection: ".Length;

                    string title = sSummary.Substring(titleIndex, expIndex - "Exp: ".Length - titleIndex - 1);
                    string exp = sSummary.Substring(expIndex, selectionIndex - "Selection: ".Length - expIndex - 1);
                    TableSetup ts = new TableSetup(sSummary.Substring(selectionIndex, sSummary.Length - selectionIndex));

                    // Allow tab to already exist but update it's setup
                    if (tabControl1.TabPages.OfType<TabPage>().Any(x => x.Text == title))
                    {
                        vGrids[i].NewTableSetup(ts);
                        continue;
                    }

                    EventGridControl tp = NewtabPage(title, exp, EventTableFormularWindow.IncludeEvent);
                    tp.NewTableSetup(ts);
                }
                catch (Exception ex)
                {
                    ECrashLog.sLogMessage("FISH-68327 "+ ex.Message);
                    ECrashLog.sLogMessage(new StackTrace().ToString());
                }
            }
            EventManager.ActiveChild.EventWindowTabs = vSummary;
        }

        public void Reset()
        {
            EventManager.ActiveChild = null;
            if (vGrids.Count > 0)
            {
                vGrids.ForEach(x => { x.Clear(); x.Reset(); });
                EventGridControl._currentvItemsIndex = 0;
            }
            vGrids.RemoveRange(1, vGrids.Count-1);

            for (int i = tabControl1.TabPages.Count-2; i >= 1; i-- )
            {
                tabControl1.TabPages.RemoveAt(i);
            }
        }

        public void NewActiveChild(EventCollection newCollection)
        {
            m_bActive = true;
            if (vGrids.Count > 0)
                vGrids.ForEach(x => { x.Reset(); });

            EventCollectionLabel.Text = EventManager.ActiveChild?.EModel.Name;
        }

        public void ResetGrids()
        {
            m_bActive = true;
            if (vGrids.Count > 0)
                vGrids.ForEach(x => { x.Reset(); });
        }

        public EventGridControl NewtabPage(string sTitle, string sExpression, Func<Event, string, bool> includeEventFunction)
        {
            TabPage newPage = new TabPage(sTitle);
            
            EventGridControl grid = new EventGridControl(sTitle,includeEventFunction,sExpression);
            vGrids.Add(grid);
            newPage.Controls.Add(grid);
            grid.Dock = DockStyle.Fill;
            if (tabControl1.TabPages.Count == 0)
                tabControl1.TabPages.Add(newPage);
            else
                tabControl1.TabPages.Insert(tabControl1.TabPages.Count - 1, newPage); //have to add before the '+' tab

            return grid;
        }

        public void OnEvent(string name, Object args)
        {
            if (!m_bActive)
                return;

            if (name == EventManager.EventNoticeType.EventAdded.ToString())
            {
                GlobalSingleton.MF_Invoke(()=>
                {
                    var ev = args as Event;
                    if (ev == null) 
                        return;

                    if (m_nSelectedIndex < 0 || vGrids.Count <= m_nSelectedIndex)
                        return;

                    var grid = vGrids[m_nSelectedIndex];

                    // don't add an event if it has already been added (this occurs for e.g. hsp file import)
                    if (grid?.GetItems().FirstOrDefault(o => o.m_Ev.GUID.Equals(ev.GUID)) != null)
                        return;

                    grid?.OnNewEvent(ev);
                    GlobalSingleton.DataModel.Select(ev);
                });
            }
        }
                
        public List<Event> GetEvents()
        {
            if (m_nSelectedIndex < 0 || vGrids.Count <= m_nSelectedIndex)
                return new List<Event>();

            EventGridControl grid = vGrids[m_nSelectedIndex];
            if (grid == null)
                return null;

            IList<EventItem> items = grid.GetItems();
            if (items == null)
                return null;

            return items.Select(o => o.m_Ev).ToList();
        }
         
        private void tabControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ToolStripItem[] items = new ToolStripItem[]{
                    new ToolStripMenuItem("Rename Tab", null, RenameTab) {Tag = tabControl1.SelectedTab},
                    new ToolStripMenuItem("Add Tab", null, AddNewTab),
                    new ToolStripMenuItem("Remove Tab", null, RemoveTab) {Tag = tabControl1.SelectedTab}
                };
                ContextMenuStrip cms = new ContextMenuStrip();
                cms.Items.AddRange(items);
                if (tabControl1.SelectedIndex > 0)
                {
                    cms.Items.Add("Change Expression", null, NewTabExpression).Tag = tabControl1.SelectedTab;
                }
                cms.Items.Add("Table Setup", null, TableSetup).Tag = tabControl1.SelectedTab;
                cms.Show(this, e.Location);
            }
        }

        private void TableSetup(object sender,EventArgs e)
        {
            if (EventManager.ActiveChild == null)
            {
                var ec = GlobalSingleton.DataModel.getSelectableFromUser<EventCollection>("Select Event Collection",
                        GlobalSingleton.MF, GlobalSingleton.DataModel.GetEventManager(false).getSelectables<EventCollection>());
                if (ec != null)
                    EventManager.ActiveChild = ec;

                if (EventManager.ActiveChild == null)
                    return;
            }

            var item = sender as ToolStripMenuItem;
            if (item != null)
            {
                TabPage page = (TabPage)item.Tag;
                EventGridControl grid = page.Controls.OfType<EventGridControl>().FirstOrDefault();
                EventItem evItem = grid?.GetEventItems(EventManager.ActiveChild.GetEvents(),new TableSetup(),false).FirstOrDefault();

                if (evItem == null)
                    return;

                var strs = evItem.m_vProperties.Select(x=>x.Key)
                    .OrderBy(x=> grid.m_TabelSetup.IndexOf(x))
                    .ThenBy(o=>o)
                    .ToList();

                var vals = strs.Select(x => grid.m_TabelSetup.IncludeProperty(x)).ToList();
                var names = strs.Select(o =>
                {
                    if (o.Contains("Dynamic"))
                        return o.Replace("Dynamic", "") + " (Dynamic)";
                    if (o.Contains("Static"))
                        return o.Replace("Static", "") + " (Static)";
                    return o;
                }).ToList();
                CheckBoxWindow window = new CheckBoxWindow(names,vals, "Columns to include");                
                if (window.ShowDialog() != DialogResult.OK)
                    return;

                IList<object> chosen = window.GetSelectedObjects();

                Dictionary<string, int> newSetup = new Dictionary<string, int>();
                foreach (object o in chosen)
                {
                    var index = names.IndexOf(o.ToString());                    
                    string val = strs[index];
                    //attempt to find the original
                    if (!newSetup.ContainsKey(val))              
                        newSetup.Add(val, index);
                }
                grid.NewTableSetup(new TableSetup(newSetup));
            }
        }

        private void NewTabExpression(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if(item != null)
            {
                EventGridControl grid = ((TabPage)item.Tag).Controls.OfType<EventGridControl>().FirstOrDefault();
                if(grid != null)
                {
                    var allEventItems = vGrids.First().GetItems();
                    if (allEventItems.Count == 0)
                    {
                        Alvetro.Utils.EMessageBox.ShowWarning("No Events were found in the main tab", "New Tab Expression");
                        return;
                    }
                    EventTableFormularWindow window = new EventTableFormularWindow(allEventItems,grid.m_Expression);
                    if(window.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                    {
                        grid.m_Expression = window.sExpression;
                        grid.Reset();
                    }
                }
            }
        }

        private void RenameTab(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if(item != null)
            {
                TabPage tab = (TabPage)item.Tag;
                var name = Alvetro.Utils.EUtil.GetUserString("Tab Name:", "New Tab Title", "New Tab",null);
                if (String.IsNullOrEmpty(name))
                    return;
                tab.Text = name;
                var grid = tab.Controls.OfType<EventGridControl>().FirstOrDefault();
                if (grid != null)
                    grid.m_Title = name;
                if (EventManager.ActiveChild != null)
                    EventManager.ActiveChild.EventWindowTabs = GetTabsSummary();
            }
        }

        private void AddNewTab(object sender, EventArgs e)
        {
            if (tabControl1.TabPages.Count == 0)
            {
                NewtabPage("All Events",String.Empty, (ev,s) => true);
                return;
            }
                
            if (vGrids.First().GetItems().Count > 0)
            {
                EventTableFormularWindow f = new EventTableFormularWindow(vGrids.First().GetItems(), null);

                if (f.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                    {
                        this.NewtabPage(f.Title, f.sExpression, EventTableFormularWindow.IncludeEvent);
                    }
                    
            }
        }

        private void RemoveTab(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if(item != null)
            {
                TabPage tab = (TabPage)item.Tag;
                if(tabControl1.TabPages.IndexOf(tab) != 0)
                {
                    tabControl1.TabPages.Remove(tab);
                    var gControl = vGrids.Select(o => o).FirstOrDefault(o => o.Parent.Text == tab.Text);
                    if(gControl != null)
                    {
                        vGrids.Remove(gControl);
                    }
                }                
            }
        }


        public void SetSelectedEvent(Event ev)
        {
            if (ev == null)
                return;

            foreach(EventGridControl grid in vGrids)
            {
                grid.SetSelected(ev);
            }
        }

        #region *** Shortcuts ***

        private void InitializeShortcuts()
        {
            Bitmap recalcDynamicIcon = Functions.GetThemeIcon("Event_Recalc_dynamic");
            bRelocateToDynamic.Image = recalcDynamicIcon;

            Bitmap recalcStaticIcon = Functions.GetThemeIcon("Event_Recalc_static");
            bRelocateToStatic.Image = recalcStaticIcon;

            Bitmap recalcPipeIcon = Functions.GetThemeIcon("Event_Recalc_pipe");
            bRelocateToPipe.Image = recalcPipeIcon;

            Bitmap recalcSurfaceIcon = Functions.GetThemeIcon("Event_Recalc_surface");
            bRelocateToDTM.Image = recalcSurfaceIcon;

            Bitmap recalcTargetIcon = Functions.GetThemeIcon("Event_Recalc_target");
            bRelocateToCameraTarget.Image = recalcTargetIcon;

            Bitmap recalcVideoIcon = Functions.GetThemeIcon("Event_Recalc_video");
            bRelocateToVideo.Image = recalcVideoIcon;

            Bitmap bPopupPropertiesIcon = Functions.GetThemeIcon("Event_popup_properties");
            bPopupProperties.Image = bPopupPropertiesIcon;

            Bitmap bLinkEventsIcon = Functions.GetThemeIcon("Event_LinkEventRefresh_static");
            bLinkEvents.Image = bLinkEventsIcon;

            Bitmap bRelocateToTrackIcon = Functions.GetThemeIcon("Event_RelocateToTrack");
            bRelocateToTrack.Image = bRelocateToTrackIcon;

            Bitmap bRelocateToTrackBasedOnStaticIcon = Functions.GetThemeIcon("Event_RelocateToTrackBasedOnStatic");
            bRelocateTooTrackBasedOnStaticProperty.Image = bRelocateToTrackBasedOnStaticIcon;

            Bitmap bExportImagesIcon = Functions.GetThemeIcon("exportimages");
            bExportImages.Image = bExportImagesIcon;

            Bitmap bExportVideosIcon = Functions.GetThemeIcon("exportvideo");
            bExportVideos.Image = bExportVideosIcon;

            Bitmap addDynamicPropertyIcon = Functions.GetThemeIcon("Event_AddDynamicProperty");
            bAddDynamicProperties.Image = addDynamicPropertyIcon;

            Bitmap removeDynamicPropertyIcon = Functions.GetThemeIcon("Event_RemoveDynamicProperty");
            bRemoveDynamicProperties.Image = removeDynamicPropertyIcon;

            Bitmap addStaticPropertyIcon = Functions.GetThemeIcon("Event_AddStaticProperty");
            bAddStaticProperties.Image = addStaticPropertyIcon;

            Bitmap removeStaticPropertyIcon = Functions.GetThemeIcon("Event_RemoveStaticProperty");
            bRemoveStaticProperties.Image = removeStaticPropertyIcon;

            Bitmap qcIcon = Functions.GetThemeIcon("QC");
            this.bQCButton.Image = qcIcon;
            SetUpQCButton();

            Bitmap filterIcon = Functions.GetThemeIcon("Filter");
            this.bFilter.Image = filterIcon;

            this.toolStripButtonExport.Image = Functions.GetThemeIcon2("Export_events_16")?.Icon(16);

        }

        private void SetUpQCButton()
        {
            this.bQCButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bQCButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bQCButton.Name = "bQCExpression";
            this.bQCButton.Size = new System.Drawing.Size(23, 22);
            this.bQCButton.Text = "QC Expressions";
            this.bQCButton.ToolTipText = "QC Expressions";
            this.bQCButton.Click += new System.EventHandler(this.QcExpressionOnClick);
        }

        private void QcExpressionOnClick(object sender, EventArgs eventArgs)
        {
            var grid = m_nSelectedIndex < vGrids.Count ? vGrids[m_nSelectedIndex] : vGrids.FirstOrDefault();

            var queryNames = (grid.GetItems().FirstOrDefault()?.m_vProperties
                .Select(x => EventTableFormularWindow.GetKeyName(x.Key))
                .ToList()) ?? new List<string>();            

            var helpString = EventTableFormularWindow.SHelp(queryNames);
            QcExpressionWindow expressionWindow = new QcExpressionWindow(grid._qcExpressions, helpString);
            try
            {
                var result = expressionWindow.ShowDialog();

                if (result != DialogResult.OK)
                    return;

                grid._qcExpressions = new EObservableCollection<KeyValuePair<string, Color>>(expressionWindow.GetQcExpressions());
                grid.ApplyRowStyleToAllRows();

            } catch (Exception 
#if DEBUG
                ex
#endif
                )
            {
#if DEBUG
                DebugOnly.WriteException(ex);
#endif
            }
        }
        
        public void ExportImages(object sender, EventArgs e)
        {
            List<Event> selected = (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.GetSelectedEvents();
            EventManager.ActiveChild?.OnImageExport(selected);
        }

        public void ExportVideos(object sender, EventArgs e)
        {
            List<Event> selected = (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.GetSelectedEvents();
            EventManager.ActiveChild?.OnVideoExport(selected);
        }

        public void RelocateToCameraTarget()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.RelocateToCameraTarget();
        }
        private void toolStripButtonRelocateToCameraTarget_Click(object sender, EventArgs e)
        {
            RelocateToCameraTarget();
        }

        public void RelocateToTrack()
        {
            tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.RelocateToTrack();
        }
        private void toolStripButtonRelocateToTrack_Click(object sender, EventArgs e)
        {
            RelocateToTrack();
        }

        public void RelocateToTrackBasedOnStatic()
        {
            var grid = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault();
            var events = grid?.GetEvents().ToList();

            if (events != null)
            {
                GetDynamicAndStaticProperties(events, 
                    out var _, 
                    out var staticProperties,
                    out var _);                
                grid?.RelocateToTrackBasedOnStatic(staticProperties.ToList());
            }
        }
        private void toolStripButtonRelocateToTrackBasedOnStatic_Click(object sender, EventArgs e)
        {
            RelocateToTrackBasedOnStatic();
        }

        public void RelocateToPipe()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.RelocateToPipe();
        }
        private void toolStripButtonRelocateToPipe_Click(object sender, EventArgs e)
        {
            RelocateToPipe();
        }

        private void recalcStatic_Click(object sender, EventArgs e)
        {
            RelocateStatic();
        }

        public void RelocateStatic()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.recalcStatic();
        }
        private void recalcDynamic_Click(object sender, EventArgs e)
        {
            RelocateDynamic();
        }

        public void RelocateDynamic()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.recalcDynamic();
        }

        private void MoveToVideo_Click(object sender, EventArgs e)
        {
            RelocateVideo();
        }

        public void RelocateVideo()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.MoveToVideo();
        }

        private void DrapeToDTM_Click(object sender, EventArgs e)
        {
            RelocateDTM();
        }

        public void RelocateDTM()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.DrapeToDTM();
        }

        private void LinkEvents_Click(object sender, EventArgs e)
        {
            RefreshStaticLinks();
        }

        public void RefreshStaticLinks()
        {
            (tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault())?.LinkEvents();
        }

        private void toolStripPopupProperties_Click(object sender, EventArgs e)
        {
            PopupProperties();
        }

        public void PopupProperties()
        {
            var selectedGrid = m_nSelectedIndex < vGrids.Count ? vGrids[m_nSelectedIndex] : vGrids.FirstOrDefault();
            if (selectedGrid == null)
                return;
            selectedGrid.PopupProperties();
        }

        private void toolStripButtonAddDynamicProperties_Click(object sender, EventArgs e)
        {
            var events = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.GetEvents().ToList();
            if (events != null)
            {
                GetDynamicAndStaticProperties(events, 
                    out var dynamicProperties, 
                    out var staticProperties,
                    out var _);

                var item = EventHelp.MenuStuff.AddDynamicContextItemsPerEvent(dynamicProperties,
                    new EventHelp.EventNode(events), staticProperties.ToList());
                
                var cms = new ContextMenuStrip();
                foreach (var it in item.DropDownItems.OfType<ToolStripItem>().ToList())
                {
                    cms.Items.Add(it);
                }
                cms.Show(Cursor.Position);
            }
        }

        private void toolStripButtonRemoveDynamicProperties_Click(object sender, EventArgs e)
        {
            var events = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.GetEvents().ToList();
            if (events != null)
            {
                GetDynamicAndStaticProperties(events,
                    out var dynamicProperties,
                    out var staticProperties,
                    out var _);

                var item = EventHelp.MenuStuff.RemovePropertyContextItemsPerEvent("Remove Dynamic Properties",
                    dynamicProperties, new EventHelp.EventNode(events), Event.DataType.Dynamic);
                if (item == null)
                    return;

                var cms = new ContextMenuStrip();
                foreach (var it in item.DropDownItems.OfType<ToolStripItem>().ToList())
                {
                    cms.Items.Add(it);
                }
                cms.Show(Cursor.Position);
            }
        }

        private static void GetDynamicAndStaticProperties(List<Event> events, 
            out Dictionary<string, string> dynData,
            out HashSet<string> staSet,
            out Dictionary<string, string> staData)
        {
            dynData = new Dictionary<string, string>();
            staSet = new HashSet<string>();
            staData = new Dictionary<string, string>();
            
            foreach (var ev in events)
            {
                var dNames = ev.GetDynamicNameKeyPairs();
                foreach (var key in dNames.Keys)
                {
                    if (!dynData.ContainsKey(key))
                        dynData.Add(key, dNames[key]);
                }

                foreach (var key in ev.GetStaticKeys())
                {
                    if (!staSet.Contains(key))
                        staSet.Add(key);
                }

                var sValues = ev.GetStaticValues();
                foreach (var key in sValues.Keys)
                {
                    if (!staData.ContainsKey(key))
                        staData.Add(key, sValues[key]);
                }
            }
        }
        

        private void toolStripButtonAddStaticProperties_Click(object sender, EventArgs e)
        {
            var events = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.GetEvents().ToList();
            if (events != null)
            {
                GetDynamicAndStaticProperties(events,
                    out var dynamicProperties,
                    out var staticProperties,
                    out var staticValues);

                var item = EventHelp.MenuStuff.AddStaticContextItemsPerEvent(
                    staticValues, new EventHelp.EventNode(events), staticProperties.ToList());

                var cms = new ContextMenuStrip();
                foreach (var it in item.DropDownItems.OfType<ToolStripItem>().ToList())
                {
                    cms.Items.Add(it);
                }
                cms.Show(Cursor.Position);
            }
        }

        private void toolStripButtonRemoveStaticProperties_Click(object sender, EventArgs e)
        {
            var events = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.GetEvents().ToList();
            if (events != null && events.Count > 0)
            {
                GetDynamicAndStaticProperties(events,
                    out var dynamicProperties,
                    out var staticProperties,
                    out var staticValues);


                var item = EventHelp.MenuStuff.RemovePropertyContextItemsPerEvent("Remove Static Properties", 
                    staticValues, new EventHelp.EventNode(events), Event.DataType.Static);
                if (item == null)
                    return;

                var cms = new ContextMenuStrip();
                foreach (var it in item.DropDownItems.OfType<ToolStripItem>().ToList())
                {
                    cms.Items.Add(it);
                }
                cms.Show(Cursor.Position);
            }
        }


        #endregion

        private void EventCollectionLabel_Click(object sender, EventArgs e)
        {
            var ec = GlobalSingleton.DataModel.getSelectableFromUser<EventCollection>("Select Event Collection",
                    GlobalSingleton.MF, GlobalSingleton.DataModel.GetEventManager(false).getSelectables<EventCollection>());
            if (ec != null)
                EventManager.ActiveChild = ec;
        }

        private void bFilter_Click(object sender, EventArgs e)
        {
            FilterSettings filterSettings = new FilterSettings();
            if (!new AutoForm(filterSettings, "Filter").ShowDialog(GlobalSingleton.MF))
                return;

            if (string.IsNullOrEmpty(filterSettings.searchColumn) || filterSettings.searchColumn.Equals("...", StringComparison.InvariantCulture))
                return;

            vGrids[m_nSelectedIndex].SetFilter(filterSettings.searchColumn, filterSettings.searchValue);
        }

        private class FilterSettings : AutoForm.Host
        {
            // ReSharper disable once InconsistentNaming
            public string searchColumn;
            public string searchValue;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButton("Filter Column name", ref searchColumn, searchColumn, 
                    () => searchColumn = GlobalSingleton.MF._EventWindow.GetFilterColumn());                
                v.String("Search Value", ref searchValue);
            }
        }

        /// <summary>
        /// Pass along a list of events, if our filter is active, then filter the event window
        /// </summary>
        /// <param name="events"></param>
        public void FilterEventWindow(List<Event> events)
        {
            if (GlobalSingleton.DataModel.projectSettings.eventSettings.OnlyFilterFirstTab && m_nSelectedIndex != 0)
                return;

            PopulateGrid(events);
        }

        /// <summary>
        /// Checks against grid inclusion function before setting event
        /// This lets us avoid populating the grid with events that shouldn't be
        /// shown
        /// </summary>
        /// <param name="events"></param>
        public void PopulateGrid(List<Event> events)
        {
            var grid = vGrids[m_nSelectedIndex];
            var filteredWithFunction = events?.Where(x => grid.IncludeEventFunction.Invoke(x, grid.m_Expression)).ToList();

            if (filteredWithFunction != null)
                grid?.SetFilter(filteredWithFunction);
        }

        private string GetFilterColumn()
        {
            var headers = vGrids[m_nSelectedIndex].GetColumnNames().Select(o => new List<string> { o }).ToList();
            int index = EUtil.listSelect(
                new List<string>(){"Column Name"},
                headers,
                "Select Filtering Column Name",
                0
                );

            if (index >= 0)
                return headers[index][0];
            return "";
        }

        public void RemoveRow(Event ev)
        {
            vGrids[m_nSelectedIndex].RemoveRow(ev);
        }

        private void toolStripButtonExport_Click(object sender, EventArgs e)
        {
            ExportGrid();
        }

        public void ExportGrid()
        {
            StringBuilder vSB = new StringBuilder();
            var sFileName = EUtil.GetUserString("Export Filename\nThis will take some time", "Export", "events", "eventExport");
            if (String.IsNullOrEmpty(sFileName)) return;

            var vColumns = vGrids[m_nSelectedIndex].GetHeaders();
            vSB.AppendLine(string.Join(",",
                vColumns.Select(column => "\"" + column.HeaderText + "\"")
                    .ToArray()));

            // Iterate through the rows and cells.
            foreach (var row in vGrids[m_nSelectedIndex].GetRows())
            {
                var cells = row.Cells.Cast<DataGridViewCell>();
                vSB.AppendLine(string.Join(",", 
                    cells.Select(cell => $"\"{cell.Value}\"").ToArray()));
            }

            var sPath = Path.Combine(GlobalSingleton.DataModel.ExportPath, sFileName);
            File.WriteAllText(sPath, vSB.ToString());
            EUtil.showFileReadyMessage(sPath, "Export", true, true);
        }

        public List<Event> GetSelectedEvents()
        {
            var g = tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault();
            if (g == null)
                return null;

            List<Event> selected = g?.GetSelectedEvents();
            if (selected != null)
                return selected;

            Event p = g.selected;
            if(p != null)
                selected = new List<Event> { p };

            return selected;
        }

        public Event GetRecentEvent() =>
            tabControl1.TabPages[m_nSelectedIndex].Controls.OfType<EventGridControl>().FirstOrDefault()?.selected;

    }
}
