/*
 * On/off command where On is 0, so the default value is On.
 */
namespace NaviModel
{
    public enum OnOffControl
    {
        On = 0,
        Off = 1,
    }
}
