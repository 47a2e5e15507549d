using System;
using System.Globalization;

namespace NaviModel
{
    /// <summary>
    /// Makes a chart's name from a pattern. The placeholders are the program's own: {MinKp} and {MaxKp} (the
    /// chart's first and last chainage, in metres), {Pipeline}, {Survey}, {Previous} (the name the chart had)
    /// and {Date} (yyyy-MM-dd); the rest of the pattern is kept as it is.
    /// </summary>
    public class NameConverter
    {
        public int m_nMinKp_m;
        public int m_nMaxKp_m;
        public string m_sPipelineName = "";
        public string m_sSurveyID = "";
        public string m_sPreviousName = "";
        public DateTime m_CurrentDate = DateTime.Now;

        public NameConverter()
        {
        }

        public NameConverter(int minKp_m, int maxKp_m, string pipelineName, string surveyID, string previousName, DateTime date)
        {
            m_nMinKp_m = minKp_m;
            m_nMaxKp_m = maxKp_m;
            m_sPipelineName = pipelineName;
            m_sSurveyID = surveyID;
            m_sPreviousName = previousName;
            m_CurrentDate = date;
        }

        public string Convert(string pattern)
        {
            return (pattern ?? "")
                .Replace("{MinKp}", m_nMinKp_m.ToString(CultureInfo.InvariantCulture))
                .Replace("{MaxKp}", m_nMaxKp_m.ToString(CultureInfo.InvariantCulture))
                .Replace("{Pipeline}", m_sPipelineName ?? "")
                .Replace("{Survey}", m_sSurveyID ?? "")
                .Replace("{Previous}", m_sPreviousName ?? "")
                .Replace("{Date}", m_CurrentDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }
}
