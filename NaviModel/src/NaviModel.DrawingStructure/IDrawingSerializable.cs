namespace NaviModel.DrawingStructure
{
    /// <summary>
    /// Marks the drawing data contracts (DrawingUtilities.SerializableInfo / FolderSerializableInfo)
    /// that DrawingUtilities writes and reads as BSON.
    /// </summary>
    public interface IDrawingSerializable
    {
    }
}
