namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Common name/code pair shared by all EPSG objects. Code 0 marks objects not taken from a
    /// dataset.
    /// </summary>
    public class GeodesyObject : AdditionalInformation, IGeodesyObject
    {
        /// <summary>
        /// Provide the name of this object as specified in code factory
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Return the code of the object as specitfie with code factory
        /// </summary>
        public int Code { get; set; }
    }
}
