using Alvetro.Utils.BumbleBeeGoby.HelperClasses;

namespace Alvetro.Utils.BumbleBeeGoby.Computation
{
    /// <summary>
    /// TaskID is an int, so a FunctionID value can be cast and passed in.
    /// </summary>
    public interface IComputation
    {

        /// <summary>
        /// Computes the Data and returns the result
        /// </summary>
        /// <param name="TaskID">ID defining the task, FunctionID can be parsed to an int and put inside as usefull ID</param>
        /// <param name="Data">the data to compute</param>
        TaskResult GetCompute(int TaskID, byte[] Data);



    }
}
