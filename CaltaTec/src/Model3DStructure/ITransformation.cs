namespace CaltaTec.Model3DStructure
{
    /// <summary>
    /// A model's placement: scale along x, y, z, rotations about x, y, z in degrees and a translation (given in
    /// both centimetres and metres).
    /// </summary>
    public interface ITransformation
    {
        double ScaleX { get; }
        double ScaleY { get; }
        double ScaleZ { get; }
        double RotX_deg { get; }
        double RotY_deg { get; }
        double RotZ_deg { get; }
        double TransX_cm { get; }
        double TransY_cm { get; }
        double TransZ_cm { get; }
        double TransX_m { get; }
        double TransY_m { get; }
        double TransZ_m { get; }
    }
}
