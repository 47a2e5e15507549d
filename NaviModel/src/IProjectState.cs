/*
 * Read-only project property exposing a value, attributes and a type as strings.
 */
namespace NaviModel
{
    public interface IProjectState : IProjectProperty
    {
        string getValue();
        string getAttributes();
        string getType();
    }
}
