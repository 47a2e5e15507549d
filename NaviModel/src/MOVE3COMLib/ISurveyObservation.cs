// MOVE3COMLib observation interfaces the embedded copies beside this file do not hold (see
// ISurveyDataObject.cs). ITPSTotalStation extends ITPSObservation.
namespace MOVE3COMLib
{
    /// <summary>
    /// An observation of the survey data collection; SurveyObservation keeps the engine object
    /// under this interface and casts it to the observation kind it was created as.
    /// </summary>
    public interface ISurveyObservation : ISurveyDataObject
    {
    }

    /// <summary>
    /// A total station (TPS) observation; the total station set is ITPSTotalStation.
    /// </summary>
    public interface ITPSObservation : ISurveyObservation
    {
    }
}
