/*
 * Sets up eventing for the ROV: it finds an event collection file, opens the event window and
 * eventing tablet docked as bottom auto-hide, and registers the loaded collection as active with
 * the event manager. The file is looked for first under MobulaConfigurationFiles\Eventing, then
 * under DefaultProjects\Eventing, in the program data folder. If neither exists, nothing is opened
 * or loaded.
 */
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using System.Windows.Forms;

namespace NaviModel.ROV_Protocols
{
    internal static class ROVEventHelper
    {
        public static void CreateEventItems()
        {
            string programData = EUtil.GetProgramDataFolder();

            string configurationFilesEventDir = programData + "\\MobulaConfigurationFiles\\Eventing";
            string defaultProjectsEventsDir = programData + "\\DefaultProjects\\Eventing";

            string PathOfConfiguationFilesEventCollection = configurationFilesEventDir + "\\Mobula Event Collection Simple.xml";
            string PathOfDefaultProjectsEventCollection = defaultProjectsEventsDir + "\\Mobula Event Collection Simple.xml";
            string eventCollectionPath;

            // A non-null result from EFile.Exists counts as found; the configuration-files copy
            // wins when both exist.
            if (EFile.Exists(PathOfConfiguationFilesEventCollection, false) != null)
            {
                eventCollectionPath = PathOfConfiguationFilesEventCollection;
            }
            else if (EFile.Exists(PathOfDefaultProjectsEventCollection, false) != null)
            {
                eventCollectionPath = PathOfDefaultProjectsEventCollection;
            }
            else
            {
                return;
            }

            CreateEventWindow();
            CreateEventTablet();
            CreateEventCollection(eventCollectionPath);
        }

        private static void CreateEventWindow()
        {
            GlobalSingleton.MF._EventWindow.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottomAutoHide;
            GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._EventWindow);
        }

        private static void CreateEventTablet()
        {
            GlobalSingleton.MF._EventingTablet.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockBottomAutoHide;
            GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._EventingTablet);
        }

        private static void CreateEventCollection(string eventCollectionPath)
        {
            EventManager em = GlobalSingleton.DataModel.GetEventManager(true);
            // With no event manager, the windows already opened stay open but no collection is
            // added.
            if (em == null) return;

            EventCollection ec = new EventCollection();
            ec.LoadEvents(eventCollectionPath);
            ec.onSetAsActive();

            em.AddEventCollection(ec);
        }
    }
}
