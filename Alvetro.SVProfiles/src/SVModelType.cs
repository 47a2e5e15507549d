/*
 * Names the kinds of sound-velocity model; one kind is defined.
 */
namespace Alvetro.SVProfiles
{
    public enum SVModelType
    {
        SoundVelocityNaviEdit = 0
    }
}
