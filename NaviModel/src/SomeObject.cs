namespace NaviModel
{
    /// <summary>
    /// The settings window's test object (debug menu): a length kept in metres and a text, as a host of
    /// JSettingsForm shows and edits them.
    /// </summary>
    public class SomeObject : JSettingsForm.Host
    {
        private double m_dLength_m = 1.23;
        private string m_sString = "Some string";

        public void getSettings(JSettingsForm.SettingsList v)
        {
            v.Length("Length", ref m_dLength_m, "m");
            v.String("String", ref m_sString);
        }
    }
}
