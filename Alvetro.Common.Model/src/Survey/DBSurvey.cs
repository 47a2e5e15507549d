/*
 * Extends BaseSurvey with a dbpath string, an externalFile flag, a profile point color and a dot
 * size.
 */
using System;
using System.Drawing;

namespace Alvetro.Common.Model.Survey
{
    public class DBSurvey : BaseSurvey
    {
        public String dbpath { get; set; }
        public Boolean externalFile { get; set; }
        public Color m_ProfilePointsColor {get;set;}
        public Double profile_dot_size_px { get; set; }
    }
}
