using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>A message to add to the survey database's report, with the initials of who adds it.</summary>
        private class ReportMessageSettings : AutoForm.Host
        {
            public string message = "";
            public string initials = "";

            public void ExposeGui(Handler v)
            {
                v.String("Message", ref message);
                v.String("Initials", ref initials);
            }
        }
    }
}
