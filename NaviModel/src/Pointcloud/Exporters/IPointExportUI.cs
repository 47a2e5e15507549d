/*
 * Export UI contract that returns the chosen IPointWriter and the format string, and persists its
 * settings.
 */
namespace NaviModel.Pointcloud.Exporters
{
    public interface IPointExportUI
    {
        IPointWriter GetSelectedExportWriter(bool updateWriterWithAttributeSelections);
        string GetFormatString();
        void PersistSettings();
    }
}
