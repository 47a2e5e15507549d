/*
 * Builds line settings on ToppingBase, so they inherit its m_sFile string and the Base identity;
 * m_GetZFrom picks one of the three GetZOptions values, and m_GetZDist is a distance kept beside
 * it.
 */
using System;
using Alvetro.Common.Model.Topping;

namespace Alvetro.Common.Model.Line
{
    public enum GetZOptions { LineZ, InterpolateZ, PipetrackerZ}

    public class DigitizedLine : ToppingBase
    {
        public Boolean drapeFlags { get; set; }
        public String m_UserDefinedFlagName { get; set; }
        public Boolean drawLegend { get; set; }
        public GetZOptions m_GetZFrom { get; set; }
        public double m_GetZDist { get; set; }
        public Double _diameter { get; set; }
        public string burialMode { get; set; }
        public string wrapImagesFolder { get; set; }
    }

}
