/*
 * Reads all lines of the given config file and walks them by index; the loop body does nothing
 * with them.
 */
namespace NaviModel.SourceCodeChecking
{
    class File_config
    {
        public static void checkFile_config(string fn, IssueRepo errors)
        {
            string[] lines = System.IO.File.ReadAllLines(fn);

            for (int line = 0; line < lines.Length; line++)
            {
            }
        }
    }
}
