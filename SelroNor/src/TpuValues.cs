namespace SelroNor
{
    /// <summary>One uncertainty contribution of a beam: its parameter and its two components (019's TPU calculation).</summary>
    public class UUU
    {
        public VesselSetup.TPEParameters type;
        public double x;
        public double y;

        public UUU(VesselSetup.TPEParameters type, double x, double y)
        {
            this.type = type;
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>A survey block by name and database ID, as TPU results are looked up.</summary>
    public class BlockNameAndID
    {
        public string Name;
        public int ID;

        public BlockNameAndID(string name, int ID)
        {
            Name = name;
            this.ID = ID;
        }
    }
}
