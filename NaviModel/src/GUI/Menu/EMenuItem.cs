/*
 * Model classes for toolbar and menu entries that the converters turn into WinForms items.
 * EMenuItem carries a name, which is also what the debugger shows, and display text.
 * EMenuSeparator is a fixed, textless entry. EMenuSlider holds a value range, tick settings and
 * callbacks for a slider control.
 */
using System;

namespace NaviModel.GUI.Menu
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class EMenuItem
    {
        public string Name { get; protected set; }

        public string Text { get; protected set; }

        public EMenuItem(string name, string text)
        {
            this.Name = name;
            this.Text = text;

        }

        /// <summary>
        /// Does nothing here, and subclasses may override it.
        /// </summary>
        public virtual void UpdateButtonState() { }

    }

    public class EMenuSeparator : EMenuItem
    {
        /// <summary>
        /// Every separator has the name "Separator" and empty text.
        /// </summary>
        public EMenuSeparator() : base("Separator", string.Empty) { }

        public static EMenuSeparator Create()
        {
            return new EMenuSeparator();
        }
    }

    public class EMenuSlider : EMenuItem
    {
        public Action<int> SetSpeed { get; private set; }

        public Action<int> ValueChanged;

        public int Minimum { get; private set; }

        public int Maximum { get; private set; }

        public int TickFrequency { get; private set; }

        public TickStyle Style { get; private set; }

        public EMenuSlider(string name, string text, Action<int> setSpeed, int minimum, int maximum, int tickFrequency, TickStyle style, Action<int> onValueChangedAction) : base(name, text)
        {
            SetSpeed = setSpeed;
            Minimum = minimum;
            Maximum = maximum;
            TickFrequency = tickFrequency;
            Style = style;
            this.ValueChanged = onValueChangedAction;
        }

        /// <summary>
        /// Passes the same onSlide callback as both SetSpeed and ValueChanged.
        /// </summary>
        public static EMenuSlider Create(string name, string text, int minimum, int maximum, int tickFrequency, TickStyle style, Action<int> onSlide)
        {
            return new EMenuSlider(name, text, onSlide, minimum, maximum, tickFrequency, style, onSlide);
        }

        /// <summary>
        /// Mapped one-to-one to the WinForms TickStyle by ToolbarConverter.GetSlider.
        /// </summary>
        public enum TickStyle
        {
            Both,
            BottomRight,
            None,
            TopLeft
        }
    }
}
