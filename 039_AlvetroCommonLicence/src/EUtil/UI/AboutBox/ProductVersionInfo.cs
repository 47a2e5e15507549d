using System.IO;
using System.Linq;

namespace Alvetro.Common.Licence.EUtil.UI.AboutBox
{
    /// <summary>
    /// Product name and version of the running program: from the version.$$$ file (lines "ProductName=...",
    /// "ProductVersion=...") in the program folder or a folder above it, else from the program itself.
    /// </summary>
    public class ProductVersionInfo
    {
        public static ProductVersionInfo Global { get; } = new ProductVersionInfo(System.Windows.Forms.Application.StartupPath);

        private string ProductName { get; set; }
        private string ProductVersion { get; set; }

        private ProductVersionInfo(string folder)
        {
            for (var dir = new DirectoryInfo(folder); dir != null; dir = dir.Parent)
            {
                var file = Path.Combine(dir.FullName, "version.$$$");
                if (!File.Exists(file))
                    continue;
                foreach (var words in File.ReadAllLines(file).Select(l => l.Split('=')).Where(w => w.Length > 1))
                {
                    if (words[0].Trim().ToLower() == "productname")
                        ProductName = words[1].Trim();
                    else if (words[0].Trim().ToLower() == "productversion")
                        ProductVersion = words[1].Trim();
                }
                break;
            }
            if (string.IsNullOrEmpty(ProductName))
                ProductName = System.Windows.Forms.Application.ProductName;
            if (string.IsNullOrEmpty(ProductVersion))
                ProductVersion = System.Windows.Forms.Application.ProductVersion;
        }

        /// <summary>Name and version without trailing ".0" parts, e.g. "NaviModel 4.6".</summary>
        public string getHumanReadableProductNameAndVersion()
        {
            var version = ProductVersion;
            while (version.Length > 2 && version.EndsWith(".0"))
                version = version.Substring(0, version.Length - 2);
            return ProductName + " " + version;
        }
    }
}
