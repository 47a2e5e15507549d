namespace CaltaTec
{
    /// <summary>
    /// An object the mouse can touch in a view; it gives the status text shown for a touch on it.
    /// </summary>
    public interface ITouchable
    {
        string getTouchInfoText(TouchedObject to);
    }
}
