/*
 * Contract that draws one profile definition onto a GraphicsWrapper, with an identifyer object
 * passed alongside.
 */
using Alvetro.Common.Model;
using Alvetro.Utils;

namespace NaviModel.Profiles
{
    public interface IProfileDraw
    {
        void Draw(GraphicsWrapper g, EProfile.profileDefinition profile, object identifyer);
    }
}
