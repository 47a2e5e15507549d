namespace NaviModel.WPF
{
    /// <summary>
    /// One row of UserSelectionControl's lists: the text shown and its place in its list.
    /// </summary>
    public class ElementItem
    {
        public int Rank { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
