/*
 * Command codes 129 to 138 (128 plus 1 to 10), naming service actions such as restart, pause,
 * settings reload and project or master changes.
 */
namespace JaldaZa
{
    public class ServiceUtils
    {
        public enum ServiceCommands
        {
            Remote = 128 + 1,
            Master = 128 + 2,
            Local = 128 + 3,
            Restart = 128 + 4,
            Pause = 128 + 5,
            Start = 128 + 6,
            Continue = 128 + 7,
            ReadSettings = 128 + 8,
            ProjectChanged = 128 + 9,
            MasterChanged = 128 + 10
        }
    }
}
