/*
 * Exposes a GridModel to the settings UI, the serializer and change hashing. The static methods
 * take the model as a parameter, so the XY view model can reuse them on its own GridModel. The
 * instance Serialize only forwards to them with Model.
 */
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model;

namespace NaviModel.MissionPlan.MissionItems.MobulaMissionItems.ViewModel;

public class GridViewModel : ESerializable
{
    public GridModel Model { get; set; }

    public GridViewModel()
    {
        Model = new GridModel();
    }

    public static void GetLocalSettings(Handler v, GridModel model)
    {
        v.Check2("Use Polygon", () => model.UsePolygon, o => model.UsePolygon = o);
        // Number of Sides is shown only while Use Polygon is set.
        if (model.UsePolygon)
        {
            v.Int("Number of Sides", () => model.NoOfSides, o => model.NoOfSides = o);
        }

        v.Slider("Heading First Line (deg)", () => model.Heading_deg, o => model.Heading_deg = o, 0, 360);

        v.JekDoubleXY("Leg Length", () => model.SurveyedLegLength, o => model.SurveyedLegLength = o);
        // Only a negative step width gets a message, and the value is still stored.
        v.JekDoubleXY("Step Width", () => model.StepWidth, o => model.StepWidth = o,
            model.StepWidth < 0 ? "Must be positive" : null);
        v.Int("Number of Legs", () => model.NoOfLegs, o => model.NoOfLegs = o);
        v.Check2("Port Direction", () => model.PortDirection, o => model.PortDirection = o);
    }

    public void Serialize(ESerializer ser)
    {
        Serialize(ser, Model);
    }

    public static void Serialize(ESerializer ser, GridModel model)
    {
        // The last argument is the default given to the serializer. For heading it is the current
        // value, while the other fields use fixed values: 15, 5, 2, true, false and 3.
        ser.SerializeDouble(() => model.Heading_deg, o => model.Heading_deg = o, "Heading", model.Heading_deg);
        ser.SerializeDouble(() => model.SurveyedLegLength, o => model.SurveyedLegLength = o,
            nameof(model.SurveyedLegLength), 15);
        ser.SerializeDouble(() => model.StepWidth, o => model.StepWidth = o, nameof(model.StepWidth), 5);
        ser.SerializeInt(() => model.NoOfLegs, o => model.NoOfLegs = o, nameof(model.NoOfLegs), 2);
        ser.SerializeBool(() => model.PortDirection, o => model.PortDirection = o, nameof(model.PortDirection), true);
        ser.SerializeBool(() => model.UsePolygon, o => model.UsePolygon = o, "usePolygon", false);
        ser.SerializeInt(() => model.NoOfSides, o => model.NoOfSides = o, nameof(model.NoOfSides), 3);
    }

    public static Hash GetHash(GridModel model)
    {
        // Every GridModel field is added, so changing any of them changes the hash. A new field
        // must be added here as well.
        var hash = new Hash();
        hash.add(model.NoOfLegs);
        hash.add(model.StepWidth);
        hash.add(model.SurveyedLegLength);
        hash.add(model.PortDirection);
        hash.add(model.Heading_deg);
        hash.add(model.NoOfSides);
        hash.add(model.UsePolygon);
        return hash;
    }

    public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
    {
    }

    public string GetTypeName()
    {
        return "GridModelViewModel";
    }
}
