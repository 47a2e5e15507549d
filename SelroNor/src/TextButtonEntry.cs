namespace SelroNor
{
    /// <summary>
    /// A property grid row that shows a text and has a "..." button: a derived row says what it
    /// shows (getDisplayValue), what the button does (onClick) and what typed text does (setValue).
    /// 019's reference rows (a boundary, a line, an object of a type) derive it.
    /// </summary>
    public abstract class TextButtonEntry : dynamicEntry
    {
        protected TextButtonEntry(string name, string description) : base(name, "", description)
        {
            onButton = onClick;
        }

        public abstract void onClick();

        public abstract string getDisplayValue();

        public abstract void setValue(string s);

        public override object val
        {
            get { return getDisplayValue(); }
            set { setValue(value as string ?? ""); }
        }
    }
}
