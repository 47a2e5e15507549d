/*
 * Supplies the source checker's root folder and persists its issue count. The root is found two
 * levels above a bin_Debug install folder. The count is kept under "TotalIssues" in Recent
 * settings and read once into a static field.
 */
using System;

namespace NaviModel.SourceCodeChecking
{
    public class SccUtil
    {
        public static string getSourceRootFolder()
        {
            string installFolder = Alvetro.Utils.EUtil.GetInstallFolder();
            if (!installFolder.EndsWith(@"\bin_Debug"))
                return null;

            // Strips two levels, for example X:\a\b\bin_Debug gives X:\a.
            return System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(installFolder));
        }
    }

    public class SccProgress
    {
        public readonly int num;

        /// <summary>
        /// Read once when the class is initialised and updated by saveCount, so it mirrors the last
        /// saved value.
        /// </summary>
        static public int total = Alvetro.Utils.Recent.getInt( "TotalIssues", 0);

        public SccProgress(int num)
        {
            this.num = num;
        }
        public void saveCount()
        {
            total = num;
            Alvetro.Utils.Recent.setInt("TotalIssues", num);
        }
    }


}
