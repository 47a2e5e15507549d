namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the UKOOA P5 pipes (EUkooaP5Pipe), saved under "P5Pipes" with the extension ".p5pipe"
    /// (the program's own pipe file, which EUkooaP5Pipe recognises on a drop and the open dialog lists).
    /// </summary>
    public class P5PipesManager : ProjectTreeManager
    {
        public static string savefolder = "P5Pipes";
        public static string fileExtension = ".p5pipe";

        public P5PipesManager() : base(savefolder) { }

        public static string s_GetTypeName()
        {
            return "P5Pipes";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
