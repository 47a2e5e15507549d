namespace CaltaTec.Model3DStructure
{
    /// <summary>Reads one 3D model file format into nodes, materials and attributes.</summary>
    public interface IModel3DParser
    {
        ParsedInfo ParseFile(string filePath);
    }
}
