using Alvetro.Common.ESerializer;
using SelroNor;
using System;
using System.Linq;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Tree node holding the geodetic network projects (NmMove3Project children); one of them is
    /// the active project, which the network menu and the survey point tool act on.
    /// </summary>
    public class NmMove3ProjectManager : ENMSelectable
    {
        Guid _activeProjectGuid = Guid.Empty;

        public NmMove3ProjectManager()
        {
            EModel.Name = "Geodetic Networks";
        }

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName()
        {
            return "NmMove3ProjectManager";
        }

        public static void s_onMove3ProjectManager(logWindowParams parms)
        {
            GlobalSingleton.DataModel.GetMove3ProjectManager();
        }

        /// <summary>
        /// The project whose GUID is held as active; when that project is gone (or none was set),
        /// the first project becomes the active one.
        /// </summary>
        public NmMove3Project GetActiveProject()
        {
            var projects = getSelectables<NmMove3Project>();
            var active = projects.FirstOrDefault(p => p.GetProjectGuid() == _activeProjectGuid) ?? projects.FirstOrDefault();
            _activeProjectGuid = active?.GetProjectGuid() ?? Guid.Empty;
            return active;
        }

        public Guid? GetActiveProjectGuid()
        {
            return GetActiveProject()?.GetProjectGuid();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeGuid(ref _activeProjectGuid, "ActiveProjectGuid", Guid.Empty);
        }
    }
}
