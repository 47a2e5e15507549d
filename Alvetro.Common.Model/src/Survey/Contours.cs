/*
 * Pairs major and minor IsoSettings, each stored both as an object and as a Guid id; the class
 * does not derive from Base.
 */
using System;

namespace Alvetro.Common.Model.Survey
{
    public class Contours
    {
        public Guid Id { get; set; }
        public Guid MajorsId { get; set; }
        public IsoSettings Majors { get; set; }
        public Guid MinorsId { get; set; }
        public IsoSettings Minors { get; set; }
    }
}
