/*
 * Holds one coordinate transformation record: code, name, method, source and target CRS,
 * parameters, accuracy, and reversible and deprecated flags. The data source is kept privately and
 * exposed only through its description.
 */
using System.Collections.Generic;
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public class Transformation : GeodesyObject
    { 
        private Source _dataSource;
        public string Source
        {
            // The parameterless constructor leaves _dataSource null, so Source is then null.
            get => _dataSource == null ? null : _dataSource.Description;

        }
        public MethodCode Method { get; set; }
        public CoordinateReferenceSystem SourceCRS { get; set; }
        public CoordinateReferenceSystem TargetCRS { set; get; }
        public List<TransformationParameter> Parameters { get; set; }
        public double Accuracy { get; set; }
        public bool Reversible { get; set; }
        public bool Deprecated { get; set; }

        /// <summary>
        /// Only Method and Code are set here, so Parameters stays null until assigned.
        /// </summary>
        public Transformation()
        {
            Method = Definitions.MethodCode.NotFound;
            Code = 0;
        }

        /// <summary>
        /// Constructor for Transformation objects.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="source"></param>
        /// <param name="name"></param>
        /// <param name="method"></param>
        /// <param name="deprecated"></param>
        /// <param name="descriptions"></param>
        public Transformation(int code, Source source, string name, MethodCode method = MethodCode.NotFound, bool deprecated = false, Dictionary<GeodeticDescription, string> descriptions = null)
        {
            Code = code;
            _dataSource = source;
            Name = name;
            Method = method;
            // This constructor always starts with an empty parameter list and marks the
            // transformation as not reversible.
            Parameters = new List<TransformationParameter>();
            Reversible = false;
            Deprecated = deprecated;
            // Descriptions is assigned only when a dictionary is passed, so a null argument leaves
            // whatever the base class holds.
            if (descriptions != null)
                Descriptions = descriptions;
        }
    }
}
