/*
 * Exposes the grid and lawn-mower settings for an XY grid and produces its path. It wraps a
 * GridModel, passed in or created, together with its own GridXyModel. It reuses GridViewModel for
 * the shared settings, serialization and hash, and adds the lawn-mower settings to each. GetPath
 * forwards both models to GridXyBusinessLogic.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using CaltaTec;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.ViewModel;

public class GridXyViewModel : ESerializable
{
    private GridModel gModel = new GridModel();
    private GridXyModel model = new GridXyModel();

    public GridXyViewModel() : base()
    {
    }

    public GridXyViewModel(GridModel m)
    {
        // The passed model is kept by reference, so edits made here show in the caller's
        // GridModel.
        gModel = m;
    }

    public static void GetLocalSettings(Handler v, GridModel gModel, GridXyModel model)
    {
        v.Check2("Use Polygon", () => gModel.UsePolygon, o => gModel.UsePolygon = o);
        // Polygon mode shows its own side length, lawn-mower and heading controls. The other
        // branch uses the shared grid controls, which show Use Polygon again.
        if (gModel.UsePolygon)
        {
            v.Int("Number of Sides", () => gModel.NoOfSides, o => gModel.NoOfSides = o);
            v.JekDoubleXY("Side Length", () => gModel.SurveyedLegLength, o => gModel.SurveyedLegLength = o);

            LawnMowerModelView.ExposeGui(v, model.LawnMowerLineSettings);
            v.Double("Heading First Line (deg)", () => gModel.Heading_deg, o => gModel.Heading_deg = o, "deg", 1,
                gModel.Heading_deg < 0 ? "Must be Positive" : gModel.Heading_deg > 360 ? "Must be less than 360" : null);
        }
        else
        {
            GridViewModel.GetLocalSettings(v, gModel);
        }
    }

    public static void Serialize(ESerializer ser, GridModel gModel, GridXyModel model)
    {
        GridViewModel.Serialize(ser, gModel);
        // Lawn-mower settings are written after the grid settings in both modes.
        LawnMowerModelView.Serialize(ser, model.LawnMowerLineSettings);
    }

    public void Serialize(ESerializer ser)
    {
        Serialize(ser, gModel, model);
    }

    public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
    {
    }

    public string GetTypeName()
    {
        return "GridXYViewModel";
    }

    public static Hash GetHash(GridModel gModel, GridXyModel model)
    {
        var hash = GridViewModel.GetHash(gModel);
        // Adding the lawn-mower hash value means changing those settings also changes the combined
        // hash.
        hash.add(model.LawnMowerLineSettings.GetHash().val);
        return hash;
    }

    public EPolyline3D GetPath(EVector3D p0)
    {
        return GridXyBusinessLogic.GetPath(p0, gModel, model, model.LawnMowerLineSettings);
    }
}
