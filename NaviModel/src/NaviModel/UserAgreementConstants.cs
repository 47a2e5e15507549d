namespace NaviModel
{
    public static class UserAgreementConstants
    {
        /// <summary>The user agreement screens that come with a command (CheckIconLicenseAttribute.Screen).</summary>
        public enum Screens
        {
            NEW_PROJECT_FROM_TEMPLATE_PERIO,
            NEW_EXCAVATOR_PROJECT,
        }
    }
}
