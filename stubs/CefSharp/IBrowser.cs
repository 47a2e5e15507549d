// Stands for CefSharp.IBrowser, the handle of a browser instance (here: the control itself).
namespace CefSharp
{
    public interface IBrowser
    {
        void Reload(bool ignoreCache);
    }
}
