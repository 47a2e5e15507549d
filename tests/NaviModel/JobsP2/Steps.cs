using System;
using System.Reflection;
using NaviModel;
using SelroNor;
using Tests.NaviModelProgram;

namespace Tests.JobsP2
{
    /// <summary>Steps the P69 monitor tests share.</summary>
    static class Steps
    {
        /// <summary>The live data manager as DataModel.GetLiveDataManager makes it behind its RealtimeData check (under the project).</summary>
        public static LiveDataManager Manager()
        {
            var manager = MainWindow.DM.getSelectable<LiveDataManager>();
            if (manager == null)
                MainWindow.DM.getSelectable<EProject>().AddChild(manager = new LiveDataManager());
            return manager;
        }

        /// <summary>The settings object an AutoForm edits (what its rows write to).</summary>
        public static object Host(AutoForm form) => typeof(AutoForm).GetField("host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    }
}
