namespace Alvetro.Common.MGeometry.TestTools
{
    /// <summary>
    /// Lets the test runner compare a result with its reference within a tolerance.
    /// </summary>
    public interface ITestItemComparer
    {
        bool TestItemAreEqual(object equalTo, double presision);
    }
}
