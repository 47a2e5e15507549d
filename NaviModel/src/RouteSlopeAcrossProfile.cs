namespace NaviModel
{
    /// <summary>
    /// Route graph of the terrain's slope across the route, in degrees.
    /// </summary>
    class RouteSlopeAcrossProfile : RouteProfile
    {
        public static new string s_GetTypeName() { return "RouteSlopeAcrossProfile"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public RouteSlopeAcrossProfile()
        {
            EModel.Name = "Slope Across Profile [degrees]";
        }

        protected override bool getGraphDataInRange(GraphData gd, ResultData rd, out double ytop, out double ybottom)
        {
            return getSlopes(gd, rd, p => p.terrainSlopeAcross, null, out ytop, out ybottom);
        }
    }
}
