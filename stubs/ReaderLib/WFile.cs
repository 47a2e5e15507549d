// Stand-in for WReaderLib's file system: WFile is a survey file opened by the native reader library, which a
// point cloud read from it has as its model's parent. The library can't be had, so no WFile is ever made here.
namespace WReaderLib.FileSystem
{
    public class WFile
    {
    }
}
