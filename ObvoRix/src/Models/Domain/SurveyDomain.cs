namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// A survey (project) of the user; EPSG codes are given as text.
    /// </summary>
    public class SurveyDomain
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Private { get; set; }
        public string MainEPSG { get; set; }
        public string VerticalEPSG { get; set; }
    }
}
