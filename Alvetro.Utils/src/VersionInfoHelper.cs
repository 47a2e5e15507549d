/*
 * Reads descriptive attributes and the name of the running program's entry assembly, and turns its
 * two version strings into numbers. Every attribute lookup goes through GetAssemblyInfo, and each
 * string getter uses only the first attribute found, falling back to an empty string. The product
 * and file versions follow the same path: a raw string getter feeds a parser that splits on dots
 * into four integers, and a format overload joins some of them back with dots. IsBeta and
 * IsInternal test the raw informational text, not the parsed numbers. Nothing is cached, so every
 * call reads the attributes again.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Alvetro.Utils
{
    /// <summary>
    /// Reads version and descriptive attributes from the entry assembly, returning an empty string
    /// when an attribute is missing.
    /// </summary>
    public class VersionInfoHelper
    {

        /// <summary>
        /// Chooses how many leading numbers of the four-number version the format overloads join;
        /// for {1,2,3,4}, Major gives "1", MajorMinor "1.2" and MajorMinorBuild "1.2.3".
        /// </summary>
        public enum VersionFormat { All, Major, MajorMinor, MajorMinorBuild}

        /// <summary>
        /// Replaces each match of the pattern with the still-empty result string; text with no
        /// match comes back unchanged and goes straight to int.TryParse.
        /// </summary>
        private static string CleanVersionNumber(string inputStr)
        {
            string result = string.Empty;
            Regex regex = new Regex(@"/[^A-Za-z\s]+/gi");
            result = regex.Replace(inputStr, result);

            return result;
        }

        /// <summary>
        /// Inherited attributes are not requested, and an absent attribute gives an empty array,
        /// which is what every caller's length check handles.
        /// </summary>
        private static object[] GetAssemblyInfo(Type assemblyAttributeType)
        {
            // The entry assembly is the running program's main executable, not the library holding
            // this class.
            Assembly assemblyInfo = Assembly.GetEntryAssembly();

            object[] attributes = assemblyInfo.GetCustomAttributes(assemblyAttributeType, false);
            return attributes;
        }

        public static string GetProductVersionString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyInformationalVersionAttribute));

            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // The informational version is free text and may carry letters besides the dotted
            // numbers.
            return (attributes[0] as AssemblyInformationalVersionAttribute).InformationalVersion;
        }

        /// <summary>
        /// Always returns four numbers; with fewer than four dot-separated parts all are 0, and a
        /// part that does not parse stays 0.
        /// </summary>
        public static int[] GetProductVersion()
        {
            // Splitting works on the raw informational text, so any suffix stays attached to the
            // part it follows.
            string productVersion = GetProductVersionString();

            int[] numbers = new int[4];
            string[] versionStrArr = productVersion.Split('.');
            // A string with fewer than four parts, such as "1.2.3" or an empty string, returns
            // {0,0,0,0}; parts after the fourth are ignored.
            if (versionStrArr.Length < 4)
                return numbers;

            int temp = 0;
            if (int.TryParse(CleanVersionNumber(versionStrArr[0]), out temp))
                numbers[0] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[1]), out temp))
                numbers[1] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[2]), out temp))
                numbers[2] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[3]), out temp))
                numbers[3] = temp;

            return numbers;
        }

        /// <summary>
        /// An unrecognized format gives an empty string.
        /// </summary>
        public static string GetProductVersionString(VersionFormat format)
        {
            int[] numbers = GetProductVersion();

            string versionStr = string.Empty;

            switch (format)
            {
                case VersionFormat.All:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString() + "." + numbers[2].ToString() + "." + numbers[3].ToString();
                    break;
                case VersionFormat.Major:
                    versionStr = numbers[0].ToString();
                    break;
                case VersionFormat.MajorMinor:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString();
                    break;
                case VersionFormat.MajorMinorBuild:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString() + "." + numbers[2].ToString();
                    break;
            }

            return versionStr;
        }
        
        public static string GetFileVersionString()
        {
            // The file version is read from its own attribute and is independent of the
            // informational version used above.
            object[] attributes = GetAssemblyInfo(typeof(AssemblyFileVersionAttribute));

            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            return (attributes[0] as AssemblyFileVersionAttribute).Version;
        }

        /// <summary>
        /// Same parsing rules as GetProductVersion, applied to the file version attribute.
        /// </summary>
        public static int[] GetFileVersion()
        {
            string fileVersion = GetFileVersionString();

            int[] numbers = new int[4];
            string[] versionStrArr = fileVersion.Split('.');
            if (versionStrArr.Length < 4)
                return numbers;

            int temp = 0;
            if (int.TryParse(CleanVersionNumber(versionStrArr[0]), out temp))
                numbers[0] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[1]), out temp))
                numbers[1] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[2]), out temp))
                numbers[2] = temp;
            if (int.TryParse(CleanVersionNumber(versionStrArr[3]), out temp))
                numbers[3] = temp;

            return numbers;
        }

        public static string GetFileVersionString(VersionFormat format)
        {
            int[] numbers = GetFileVersion();

            string versionStr = string.Empty;

            switch (format)
            {
                case VersionFormat.All:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString() + "." + numbers[2].ToString() + "." + numbers[3].ToString();
                    break;
                case VersionFormat.Major:
                    versionStr = numbers[0].ToString();
                    break;
                case VersionFormat.MajorMinor:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString();
                    break;
                case VersionFormat.MajorMinorBuild:
                    versionStr = numbers[0].ToString() + "." + numbers[1].ToString() + "." + numbers[2].ToString();
                    break;
            }

            return versionStr;
        }

        public static bool IsBeta()
        {
            // Any "b" anywhere in the informational version counts, case-insensitive.
            if (GetProductVersionString().ToLower().Contains("b"))
                return true;
            return false;
        }

        public static bool IsInternal()
        {
            // Any "i" anywhere in the informational version counts, case-insensitive.
            if (GetProductVersionString().ToLower().Contains("i"))
                return true;
            return false;
        }

        public static string GetDescriptionString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyDescriptionAttribute)); ;

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // The text is returned as written in the attribute, so an attribute declared with an
            // empty description also yields an empty string.
            return (attributes[0] as AssemblyDescriptionAttribute).Description;
        }

        public static string GetNameString()
        {
            // Takes the simple name from the assembly's identity rather than from an attribute, so
            // unlike the other getters it has no empty-string fallback.
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        public static string GetTitleString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyTitleAttribute)); ;

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // The title attribute is separate from the identity name returned by GetNameString,
            // and the two can differ.
            return (attributes[0] as AssemblyTitleAttribute).Title;
        }

        public static string GetProductNameString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyProductAttribute)); ;

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // The product attribute is likewise independent of the assembly name and of the title.
            return (attributes[0] as AssemblyProductAttribute).Product;
        }

        public static string GetTrademarkString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyTrademarkAttribute)); ;

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // Only the first trademark attribute is read, following the same pattern as the
            // getters above.
            return (attributes[0] as AssemblyTrademarkAttribute).Trademark;
        }

        public static string GetCopyrightString()
        {
           object[] attributes = GetAssemblyInfo(typeof(AssemblyCopyrightAttribute)); ;

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            return (attributes[0] as AssemblyCopyrightAttribute).Copyright;
        }

        public static string GetCompanyString()
        {
            object[] attributes = GetAssemblyInfo(typeof(AssemblyCompanyAttribute));

            //check that there is at least one attribute
            if (attributes.Length == 0)
                return string.Empty;

            if (attributes[0] == null)
                return string.Empty;

            // Only the first company attribute is read; if it is absent or null the method returns
            // an empty string.
            return (attributes[0] as AssemblyCompanyAttribute).Company;
        }
    }
}
