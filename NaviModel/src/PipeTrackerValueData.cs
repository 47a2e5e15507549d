/*
 * Pairs a label with its value for display; ToString gives "Text: Data", or an empty string when
 * the label is null or empty.
 */
namespace NaviModel
{
    public class PipeTrackerValueData
    {
        public string Text { get; private set; }
        public string Data { get; private set; }

        public PipeTrackerValueData(string text, string data)
        {
            Text = text;
            Data = data;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }

            return string.Format("{0}: {1}", Text, Data);
        }
    }
}
