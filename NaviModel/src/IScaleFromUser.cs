/*
 * Internal contract that asks the user for import scale information.
 */
namespace NaviModel
{
    internal interface IScaleFromUser
    {
        SourceImportInfo GetUserImportInfo();
    }
}
