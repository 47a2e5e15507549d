/*
 * Numbers task functions from 1. No member is 0, so default(FunctionID) has no name.
 */
namespace Alvetro.Utils.BumbleBeeGoby
{
    public enum FunctionID
    {
        StoreData = 1,
        DeleteStoredData = 2,
        EdgeDetect = 3,
        DemoFunction = 4
    }
}
