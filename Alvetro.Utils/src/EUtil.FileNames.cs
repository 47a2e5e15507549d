using System.IO;
using System.Linq;

namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        /// <summary>The name with the characters a file name can't hold left out ("a/b:c" gives "abc").</summary>
        public static string NameWithoutIllegalCharacters(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? "").Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
