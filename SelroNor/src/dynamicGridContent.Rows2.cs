namespace SelroNor
{
    public partial class dynamicGridContent
    {
        public delegate void PropertyChangedDel(ref int index, dynamicEntry entry);

        /// <summary>Raised after the user changed a row, with the row's index.</summary>
        public event PropertyChangedDel onPropertyChanged;

        /// <summary>Set by the program: refreshes all its views; called after every change a user makes in a grid.</summary>
        public static System.Action RefreshAllViews;

        internal void RaisePropertyChanged(dynamicEntry e)
        {
            int index = entries.IndexOf(e);
            onPropertyChanged?.Invoke(ref index, e);
            RefreshAllViews?.Invoke();
        }

        /// <summary>Number of rows.</summary>
        public int Count => entries.Count;

        public dynamicEntry this[int index] => entries[index];

        /// <summary>A volume held in cubic metres.</summary>
        public dynamicEntry addDoubleWithVolumeUnit(string name, string property, string description = "") =>
            Member(name + Unit(AutoControl.VolumeUnit), currentClientObject, property, description);

        /// <summary>A volume held in cubic metres, shown as value * scale with decimals.</summary>
        public dynamicEntry addDoubleWithVolumeUnit(string name, object target, string property, double scale, int decimals, string description = "") =>
            Member(name + Unit(AutoControl.VolumeUnit), target, property, description, scale, decimals);
    }

    public partial class dynamicEntry
    {
        internal dynamicGridContent owner;
        private object overwrite;

        /// <summary>
        /// Shows value instead of the member's own (019 shows the value its children share, or a
        /// "differs" text); edits still go to the member. Null shows the member again.
        /// </summary>
        public dynamicEntry DoOverwrite(object value)
        {
            overwrite = value;
            return this;
        }
    }
}
