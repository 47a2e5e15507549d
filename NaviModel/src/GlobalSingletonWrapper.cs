/*
 * Exposes the static GlobalSingleton members through the IGlobalSingletonWrapper interface, so
 * callers can depend on an instance that tests can replace with a mock; each member forwards a
 * single call and adds no logic of its own.
 */
using SelroNor;
using static Alvetro.AlvetroLock;
using Alvetro.GDAL;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using NaviModel.GUI.Menu;
using NaviModel.Workspace;
using PhotogrammetryUtils;
using System.Windows.Forms;
using static NaviModel.GlobalSingleton;

namespace NaviModel;

/// <summary>
/// Class is a wrapper for <see cref="GlobalSingleton"/> and can be used to automock the <see cref="GlobalSingleton"/> instance.
/// </summary>
public class GlobalSingletonWrapper : IGlobalSingletonWrapper
{
    public bool MF_InvokeRequired => GlobalSingleton.MF_InvokeRequired;

    public MainForm GetMainForm()
    {
        return GlobalSingleton.MF;
    }

    public DataModel GetDataModel()
    {
        return GlobalSingleton.DataModel;
    }

    public ILiveDataHandler GetLiveDataHandler()
    {
        return GlobalSingleton.LiveDataHandler;
    }

    /// <summary>
    /// CurrentWorkspace creates an empty workspace when none is loaded, so this call always has a
    /// workspace to ask.
    /// </summary>
    public bool GetWorkspaceSetting(string key, bool defaultAnswer)
    {
        return GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting(key, defaultAnswer);
    }

    public MapView3D GetCurrentMapView()
    {
        return GlobalSingleton.currentMapView;
    }

    public RenriNixApplication GetRenriNixApplication()
    {
        return GlobalSingleton.RenriNixApplication;
    }

    public NaviModelOptions GetNaviModelOptions()
    {
        return GlobalSingleton.NaviModelOptions;
    }

    /// <summary>
    /// The toolbar calls and InvokeOnMainForm use MF directly and need a main form.
    /// </summary>
    public void AddToolbar(EMenuContainer toolbar)
    {
        GlobalSingleton.MF.AddToolbar(toolbar);
    }

    public void RemoveToolbar(EMenuContainer toolbar)
    {
        GlobalSingleton.MF.RemoveToolbar(toolbar);
    }

    /// <summary>
    /// Runs the flag update on the UI thread and waits for it, or runs it directly when no main
    /// form exists.
    /// </summary>
    public void InvokeUpdateAllViews()
    {
        GlobalSingleton.MF_Invoke(GlobalSingleton.updateAllViews);
    }

    public void InvokeUpdateAllViews(ENMSelectable dirtyObject)
    {
        GlobalSingleton.MF_Invoke(() => GlobalSingleton.updateAllViews(dirtyObject));

    }

    public void BeginInvoke(voidDel method)
    {
        GlobalSingleton.MF_BeginInvoke(method);
    }

    public void Invoke(voidDel method)
    {
        GlobalSingleton.MF_Invoke(method);
    }

    /// <summary>
    /// Unlike Invoke, these skip the null and disposed checks of MF_Invoke and call the form's
    /// Invoke directly.
    /// </summary>
    public void InvokeOnMainForm(MethodInvoker methodInvoker)
    {
        GlobalSingleton.MF.Invoke(methodInvoker);
    }

    public void InvokeOnMainForm(System.Delegate m, object[] a)
    {
        GlobalSingleton.MF.Invoke(m, a);
    }

    /// <summary>
    /// isControlCommand is passed to the command manager unchanged.
    /// </summary>
    public void AddCommandToCmdManager(string name, simpleCommand cmd, object obj, bool isControlCommand)
    {
        GlobalSingleton.CmdManager.Add(name, cmd, obj, isControlCommand);
    }

    /// <summary>
    /// Uses the overload that attaches no end callback.
    /// </summary>
    public Command AddCommand(string text, simpleCommand method, object args)
    {
        return GlobalSingleton.addCommand(text, method, args);
    }

    public void LogError(string errorMessage)
    {
        GlobalSingleton.LogError(errorMessage);
    }

    public void LogMessage(string message)
    {
        GlobalSingleton.LogMessage(message);
    }
}
