/*
 * CheckFile_cpp takes each .cpp path found by the directory walk and logs no issues.
 */
namespace NaviModel.SourceCodeChecking
{
    class File_cpp
    {
        public static void CheckFile_cpp(string fn, IssueRepo errors)
        {
        }
    }
}
