/*
 * Trims text to a maximum number of characters and turns null into an empty string, so callers
 * always get a string back.
 */
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    public static class StringFieldHelper
    {
        [NotNull]
        public static string Resize([CanBeNull] string value, int maximumLength)
        {
            if (value != null)
            {
                return value.Length > maximumLength ? value.Substring(0, maximumLength) : value;
            }

            return string.Empty;
        }

        [NotNull]
        public static string ResizeForNullTermination([CanBeNull]string value, int maximumLength)
        {
            ArgumentHelper.AssertPositive(maximumLength, "maximumLength");

            // One character is kept free, so a maximumLength of 8 yields at most 7 characters.
            return Resize(value, maximumLength - 1);
        }
    }
}
