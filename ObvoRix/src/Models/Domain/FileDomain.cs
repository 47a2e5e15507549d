namespace ObvoRix.Models.Domain
{
    /// <summary>
    /// A file or virtual folder of a survey; FilePath + Name is its full name there.
    /// </summary>
    public class FileDomain
    {
        public string Id { get; set; }
        public string SurveyId { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public long? FileSize { get; set; }
        public bool IsVirtualDir { get; set; }
        public string Status { get; set; }
    }
}
