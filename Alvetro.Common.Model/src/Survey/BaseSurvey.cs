/*
 * Serves as the base for survey models, adding a profile color, a pen width and a ProfileDrawMode
 * to the Base identity; DBSurvey extends it.
 */
using System;
using System.Drawing;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.Model.Survey
{
    public enum ProfileDrawMode { Line, Solid, Invisible }
    public class BaseSurvey : Base
    {
        public Color m_ProfileDTMColor { get; set; }
        public Double m_dProfilePenWidth { get; set; }
        public ProfileDrawMode profileDrawMode { get; set; }
    }
}
