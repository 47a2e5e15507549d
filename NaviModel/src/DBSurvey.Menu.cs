namespace NaviModel
{
    public partial class DBSurvey
    {
        private void onExportGrid()
        {
            ExportGrid.onExportGrid(this);
        }

        /// <summary>Adds a colour mode to the survey's list (of the current view).</summary>
        internal void AddColor(NMColorMode mode)
        {
            getColorModes().Add(mode);
        }
    }
}
