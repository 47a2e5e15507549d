// MOVE3COMLib types the program uses that the embedded interop copies beside this file do not hold
// (the adjustment engine's COM type library). Declared as the program's own interfaces: their COM
// identities (Guids, DispIds) are not in the tree, so they carry no ComImport/TypeIdentifier.
namespace MOVE3COMLib
{
    /// <summary>
    /// Any object of the engine's survey data collection (points, observations, test summaries).
    /// Items are handed to ISurveyDataObjectCollection.Add and cast to their own interface when read.
    /// </summary>
    public interface ISurveyDataObject
    {
    }

    /// <summary>
    /// The engine's survey data object class; the point and observation wrappers cast their engine
    /// object to it before adding it to the project's collection.
    /// </summary>
    public interface SurveyDataObject : ISurveyDataObject
    {
    }
}
