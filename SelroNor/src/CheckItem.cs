namespace SelroNor
{
    /// <summary>An entry of a check list: its text, whether it is checked, and the object it stands for.</summary>
    public class CheckItem
    {
        public string Text;
        public bool Checked;
        public object Data;

        public CheckItem(string text, bool isChecked, object data)
        {
            Text = text;
            Checked = isChecked;
            Data = data;
        }

        public override string ToString() => Text;
    }
}
