/*
 * Delegates for an error-message callback and for fetching a cell's number or string at y, x.
 */
namespace Alvetro.Common.Utils.Calculator
{
    // errors
    public delegate void onErrorDelegate(string msg);
    // events
    public delegate double onCellEvaluateDelegate(int y, int x);
    public delegate string onCellStringEvaluateDelegate(int y, int x);
}
