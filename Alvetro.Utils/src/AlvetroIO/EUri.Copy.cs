namespace Alvetro.Utils.AlvetroIO
{
    public partial class EUri
    {
        /// <summary>A copy of the address (parsed again from its text form).</summary>
        public EUri(EUri other) : this(other.ToString()) { }

        public void setPort(int port) { Port = port; }
    }
}
