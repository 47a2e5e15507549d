namespace NaviModel.Pointcloud.Memory
{
    /// <summary>A box placed to select the points inside it, given by its corner coordinates (EQuad.BoxContains).</summary>
    public class SelectionBox
    {
        private readonly EQuad corners;

        public SelectionBox(EQuad corners)
        {
            this.corners = corners;
        }

        public EQuad getCornerCoordinates() => corners;
    }
}
