/*
 * Marks 3D link objects as ghost button targets so that MakeGhosts can ask each marked link to
 * create a vessel waypoint. GetAvailableObjects scans the data model's selectable links, skips any
 * without attribute support, and keeps each one that carries at least one attribute of this type.
 */
using System.Collections.Generic;
using System.Linq;
using SelroNor;

namespace NaviModel;

public class GhostButtonTargetAttribute : ECAttribute
{
    public GhostButtonTargetAttribute()
    {
        Name = s_GetMenuName();
    }

    public static void MakeGhosts()
    {
        foreach (var ghostTarget in GetAvailableObjects())
            ghostTarget.OnCreateVesselWaypoint();
    }

    private static List<E3DLink> GetAvailableObjects()
    {
        var availableObjects = new List<E3DLink>();

        foreach (var e3dLink in GlobalSingleton.DataModel.getSelectables<E3DLink>())
        {
            if (!e3dLink.SupportsAttributes()) continue;

            var attrChecker = e3dLink.GetAttributesOfType<GhostButtonTargetAttribute>();
            if (attrChecker.ToList().Any())
                availableObjects.Add(e3dLink);
        }

        return availableObjects;
    }

    /// <summary>
    /// Shows only a read-only note, under a category named after the menu name and bound to the
    /// dummyTxt field.
    /// </summary>
    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
        dgc.addCategory(Name);
        dgc.addString("This is a ghost button target", "dummyTxt", "").setReadOnly(true);
    }

    public override string GetTypeName()
    {
        return s_GetTypeName();
    }

    public static string s_GetTypeName()
    {
        return "GHOSTBUTTONTARGETATTRIBUTE";
    }

    public override string GetMenuName()
    {
        return s_GetMenuName();
    }

    public static string s_GetMenuName()
    {
        return "Ghost button target";
    }

    private string dummyTxt = "";
}
