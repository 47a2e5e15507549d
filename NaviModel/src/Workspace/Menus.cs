/*
 * Supplies the menu layout for the shared workspace GUI base class: the root XML tag, the file
 * name Menus.xml and a default XML document. The default has four top-level menus, File, View,
 * Tools and Help. Each child element names one entry, and Separator elements mark dividers.
 */
using System;

namespace NaviModel.Workspace
{
    public class Menus : WorkspaceGuiBase
    {
        public override string GetXMLTag()
        {
            return "MenuXML";
        }

        public override string GetFileName()
        {
            return "Menus.xml";
        }

        public override string GetDefault()
        {
            // Placeholder {0} becomes the root tag, so the opening and closing tags always match
            // GetXMLTag. Placeholder {1} is DateTime.Now, written as date and time attributes. The
            // verbatim string has no other braces, so nothing needs escaping for string.Format.
            return string.Format(@"<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>
 <File>
  <newproject/>
  <openToolStripButton/>
  <Separator/>
  <AddFiletoProject/>
  <Import/>
  <DropMerge/>
  <Separator/>
  <ConnecttoNaviEdit/>
  <ConnecttoCARISHIPS/>
  <ConnecttoStarfix/>
  <ConnecttoWMTS/>
  <Separator/>
  <saveToolStripButton/>
  <SaveProjectAs/>
  <AutoSaveProject/>
  <ZipProject/>
  <Separator/>
  <RecentProject/>
  <RecentTerrain/>
  <RecentFolders/>
  <RecentFiles/>
  <Separator/>
  <Exit/>
 </File>
 <View>
  <ProjectTree/>
  <ObjectProperties/>
  <JobList/>
  <LogWindow/>
  <UndoRedoHistory/>
  <KPAxis/>
  <LongProfile/>
  <VideoWindow/>
  <EventWindow/>
  <Separator/>
  <PointCleaningToolbox/>
  <Separator/>
  <Toolbars/>
  <Separator/>
  <LightSettings/>
  <Separator/>
  <ResetWindowPositions/>
 </View>
 <Tools>
  <SetupGeodesy/>
  <Separator/>
  <measureButton/>
  <Separator/>
  <RecordingPanel/>
  <VisualWorksXPChecker/>
  <NedMonitor/>
  <SBDSplitter/>
  <TextFileComparer/>
  <LLZXYZConverter/>
  <Separator/>
  <FileAssociations/>
  <Separator/>
  <Workspace/>
  <ProjectSettings/>
  <CreateProjectBundle/>
  <Options/>
 </Tools>
 <Help>
  <Graphics/>
  <ReleaseNotes/>
  <Manual/>
  <ShowusaProblem/>
  <FixProgramResolution/>
  <Separator/>
  <SearchforHelp/>
  <Separator/>
  <DownloadSite/>
  <CompatibilityMatrix/>
  <Separator/>
  <LicenceActivator/>
  <About/>
 </Help>
</{0}>", GetXMLTag(), DateTime.Now);
        }
    }
}
