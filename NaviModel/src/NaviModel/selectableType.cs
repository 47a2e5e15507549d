namespace NaviModel
{
    /// <summary>The kind of selected object a toolbar command is offered for (ToolStripTargetAttribute.ForType).</summary>
    public enum selectableType
    {
        Survey,
        PointCloud,
    }
}
