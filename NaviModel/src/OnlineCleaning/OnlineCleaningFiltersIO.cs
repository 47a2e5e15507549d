/*
 * Saves and loads the scan filters, area cleaning methods and outputs of online cleaning as one
 * object through ESerializer. A RefManager is registered in a shared temporary store under
 * "refmanager" only for the duration of each save or load. After loading, its apply() runs once
 * that entry is removed. A failed save is reported to the user in an error box, while Deserialize
 * returns its object without a status check.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.DBIO.Filtering;
using static NaviModel.ENMSelectable;
using NaviModel.EC3D;

namespace NaviModel.OnlineCleaning;


[System.Serializable]
public class OnlineFiltersSerializeObject : ESerializable
{
    public List<ScanFilterBase> ScanFilters;
    public List<CleaningMethod> AreaFilters;
    public List<FilterOutputBase> Outputs;

    public void Serialize(ESerializer ser)
    {
        // The same calls serve saving and loading; each list is read or written by ref under its
        // own key.
        ser.SerializeList<ScanFilterBase>(ref ScanFilters, "scanFilters");
        ser.SerializeList<CleaningMethod>(ref AreaFilters, "areaFilters");
        ser.SerializeList<FilterOutputBase>(ref Outputs, "outputs");
    }

    public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
    {
    }

    public string GetTypeName()
    {
        // Fixed name reported to the serializer for this type.
        return "OnlineFiltersSerializeObject";
    }
}

public static class OnlineFiltersIO
{
    // Saving
    public static void Serialize(string path, OnlineFiltersSerializeObject obj)
    {
        var rm = new RefManager();
        // Must be set before Save so the serializer can find it, and removed right after.
        Alvetro.Common.Utils.Temp.set("refmanager", rm);

        var ok = ESerializer.Save(path, obj, false);

        Alvetro.Common.Utils.Temp.remove("refmanager");

        if (!ok)
            Alvetro.Utils.EMessageBox.ShowError("Could not save filters to " + path, "Save filters");
    }

    //Loading
    public static OnlineFiltersSerializeObject Deserialize(string path)
    {
        var result = new OnlineFiltersSerializeObject();

        var rm = new RefManager();
        Alvetro.Common.Utils.Temp.set("refmanager", rm);

        ESerializer.Load(path, result, GlobalSingleton.DataModel);

        Alvetro.Common.Utils.Temp.remove("refmanager");
        // Called only after Load has finished reading the whole file.
        rm.apply();

        return result;
    }
}
