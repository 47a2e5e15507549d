namespace Alvetro.Utils
{
    public partial class ESettingsFile
    {
        /// <summary>Boolean with the variable's present value as the default (a missing key leaves it as it is).</summary>
        public void Boolean(ref bool b, string sName) => Boolean(ref b, sName, b);
    }
}
