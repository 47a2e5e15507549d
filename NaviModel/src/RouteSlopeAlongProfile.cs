namespace NaviModel
{
    /// <summary>
    /// Route graph of the slope along the route, in degrees: the terrain's slope, and the cable's
    /// as second line.
    /// </summary>
    class RouteSlopeAlongProfile : RouteProfile
    {
        public static new string s_GetTypeName() { return "RouteSlopeAlongProfile"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public RouteSlopeAlongProfile()
        {
            EModel.Name = "Slope Along Profile [degrees]";
        }

        protected override bool getGraphDataInRange(GraphData gd, ResultData rd, out double ytop, out double ybottom)
        {
            return getSlopes(gd, rd, p => p.terrainSlopeAlong, p => p.cableSlopeAlong, out ytop, out ybottom);
        }
    }
}
