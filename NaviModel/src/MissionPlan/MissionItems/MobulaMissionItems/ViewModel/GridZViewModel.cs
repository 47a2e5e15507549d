/*
 * Lets a vertical grid be edited, saved, hashed and turned into a path, using a shared grid model
 * plus a depth model. Settings, serialization and hashing each run the shared grid logic first and
 * then add the height. GetPath hands both models to GridZBusinessLogic, which lowers the start
 * point by the height and stacks the legs upward from there.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using static SelroNor.AutoControl;
using CaltaTec;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.BusinessLogic;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.ViewModel;

public class GridZViewModel : ESerializable
{
    /// <summary>
    /// Only the two-model constructor replaces this, so the other constructors keep a fresh
    /// GridZModel with its default height.
    /// </summary>
    private GridZModel model { get; set; } = new GridZModel();
    public GridModel gModel = new GridModel();

    public GridZViewModel()
    {
    }

    public GridZViewModel(GridModel model)
    {
        gModel = model;
    }

    public GridZViewModel(GridZModel model, GridModel gm)
    {
        this.model = model;
        this.gModel = gm;
    }

    public static void GetLocalSettings(Handler v, GridModel gModel, GridZModel model)
    {
        // Depth Offset is shown before the shared grid settings.
        v.DoubleWithZUnit("Depth Offset", () => model.Height, o => model.Height = o);
        GridViewModel.GetLocalSettings(v, gModel);
    }

    public static void Serialize(ESerializer ser, GridModel gModel, GridZModel model)
    {
        GridViewModel.Serialize(ser, gModel);
        // The height is stored after the shared grid fields and has no explicit default.
        ser.SerializeDouble(() => model.Height, o => model.Height = o, nameof(model.Height), model.Height);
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
        return "GridZModel";
    }

    public static Hash GetHash(GridModel gModel, GridZModel model)
    {
        var hash = GridViewModel.GetHash(gModel);
        // The height is added after the shared grid fields so depth changes alter the hash.
        hash.add(model.Height);
        return hash;
    }

    /// <summary>
    /// A null p0 returns the EPolyline3D(1) that GridZBusinessLogic gives for a missing start
    /// point.
    /// </summary>
    public EPolyline3D GetPath(EVector3D p0)
    {
        return GridZBusinessLogic.GetPath(p0, gModel, model);
    }
}
