using System;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public interface ITransformationCalculation
    {
        ///<summary> This sets up the transformation included the 
        /// method that is being set, and uses the default POSC
        /// transformation procedure - the one that is given in the
        /// EPSG tables</summary>
        MethodCode Method { get; set; }

        /// <summary>
        /// geodetic (2D) input
        /// </summary>
        EVector2D ForwardTransformation_deg(EVector2D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (2D) input, for reverse transformation
        /// </summary>
        EVector2D ReverseTransformation_deg(EVector2D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (3D) input
        /// </summary>
        EVector3D ForwardTransformation_deg(EVector3D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (3D) input, for reverse transformation
        /// </summary>
        EVector3D ReverseTransformation_deg(EVector3D lonlat, ref Int32 status);

        /// <summary>
        /// geodetic (2D) input
        /// </summary>
        EVector2D ForwardTransformation(EVector2D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (2D) input, for reverse transformation
        /// </summary>
        EVector2D ReverseTransformation(EVector2D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (3D) input
        /// </summary>
        EVector3D ForwardTransformation(EVector3D lonlat, ref Int32 status);
        
        /// <summary>
        /// geodetic (3D) input, for reverse transformation
        /// </summary>
        EVector3D ReverseTransformation(EVector3D lonlat, ref Int32 status);
    }
}
