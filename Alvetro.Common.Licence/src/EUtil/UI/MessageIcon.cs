namespace Alvetro.Common.Licence.EUtil.UI
{
    /// <summary>
    /// Types of MessageBox icons.
    /// </summary>
    public enum MessageIcon
    {
        /// <summary>
        /// Selects type of message box icon based on the message text, one of information, warning, error.
        /// </summary>
        auto,
        /// <summary>
        /// auto is implicitly 0 and so the default; inserting a member renumbers all later ones.
        /// </summary>
        information,
        question,
        warning,
        error,
        check,
        locked,
        delete
    }
}
