/*
 * Project property holding a string value that can be read and set.
 */
namespace NaviModel
{
    public interface IProjectString : IProjectProperty
    {
        string getValue();
        void setValue(string d);
    }
}
