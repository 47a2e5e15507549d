namespace CaltaTec
{
    /// <summary>
    /// The shadow an IShadowObject casts on the seabed: centre (cm), footprint size (cm), heading, and the texture
    /// drawn there (tname; none: a plain rectangle).
    /// </summary>
    public class EShadow
    {
        public double dE_cm, dN_cm;
        public double dSizex_cm, dSizey_cm;
        /// <summary>Heading of the footprint (degrees; the name is the code's).</summary>
        public double dHeading_cm;
        public eGl.GlTextureMap tname;
    }
}
