namespace Alvetro.Utils
{
    public static partial class Recent
    {
        /// <summary>The stored flag; false when the key was never set.</summary>
        public static bool getBool(string key) => getBool(key, false);
    }
}
