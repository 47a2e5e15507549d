/*
 * Gives elements a string attached Value property of its own, built on BaseAttachedProperty.
 */
namespace PrisaVex.WpfControlLibrary.AttachedProperties
{
    public class StringFormat : BaseAttachedProperty<StringFormat, string> { }
}
