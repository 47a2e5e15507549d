namespace Alvetro.Utils
{
    /// <summary>The index of the button EMessageBox.Show returns for a "A|B|..." button list (0 = first).</summary>
    public enum MessageBoxResponse
    {
        Button0 = 0,
        Button1 = 1,
    }
}
