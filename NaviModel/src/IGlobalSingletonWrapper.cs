/*
 * Interface over an application-wide singleton. It hands out the main form, data model, live data
 * handler, current map view, application object, options and workspace settings. It also adds and
 * removes toolbars, registers commands, runs delegates through several Invoke-style methods, and
 * forwards error and plain log messages.
 */
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using NaviModel.GUI.Menu;
using System;
using System.Windows.Forms;

namespace NaviModel
{
    public interface IGlobalSingletonWrapper
    {
        bool MF_InvokeRequired { get; }
        MainForm GetMainForm();
        DataModel GetDataModel();
        ILiveDataHandler GetLiveDataHandler();
        /// <summary>
        /// Takes a default answer, which the implementation can return for the key.
        /// </summary>
        bool GetWorkspaceSetting(string key, bool defaultAnswer);
        MapView3D GetCurrentMapView();
        RenriNixApplication GetRenriNixApplication();
        NaviModelOptions GetNaviModelOptions();
        void RemoveToolbar(EMenuContainer toolbar);
        void AddToolbar(EMenuContainer toolbar);
        void InvokeUpdateAllViews();
        /// <summary>
        /// Overload that takes a dirty object, next to the one that names none.
        /// </summary>
        void InvokeUpdateAllViews(ENMSelectable dirtyObject);
        void BeginInvoke(GlobalSingleton.voidDel method);
        void Invoke(GlobalSingleton.voidDel method);
        void InvokeOnMainForm(MethodInvoker methodInvoker);
        void InvokeOnMainForm(Delegate method, object[] args);
        void AddCommandToCmdManager(string name, simpleCommand cmd, object obj, bool isControlCommand);
        Command AddCommand(string text, simpleCommand method, object args);
        void LogError(string errorMessage);
        void LogMessage(string message);
    }
}
