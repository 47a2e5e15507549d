/*
 * Declares how an object is compared against a KP value, returning an int ordering.
 */
namespace Alvetro.GeneralObject
{
    public interface IKpComparable
    {
        #region Methods

        int CompareTo(double kp);

        #endregion
    }
}
