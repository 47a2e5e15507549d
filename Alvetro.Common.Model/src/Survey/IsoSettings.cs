/*
 * Holds the settings used for Contours.Majors and Minors (name, enabled flag, color, interval and
 * thickness_px), with its own Id instead of deriving from Base.
 */
using System;
using System.Drawing;

namespace Alvetro.Common.Model.Survey
{
    public class IsoSettings
    {
        public Guid Id { get; set; }
        public String name { get; set; }
        public Boolean enabled { get; set; }
        public Color color { get; set; }
        public Double interval { get; set; }
        public Double thickness_px { get; set; }
    }


}
