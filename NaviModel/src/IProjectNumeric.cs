/*
 * Numeric project property with a unit and min and max bounds.
 */
namespace NaviModel
{
    public interface IProjectNumeric : IProjectProperty
    {
        double getValue();
        string getUnit();
        void setValue(double d);
        double getMin();
        double getMax();
    }
}
