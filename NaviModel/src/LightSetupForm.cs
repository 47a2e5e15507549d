using CaltaTec;

namespace NaviModel
{
    /// <summary>The light setup of a 3D view: its ambient, diffuse and specular light sliders.</summary>
    public static class LightSetupForm
    {
        public static void OpenInstance(GLParameters glp)
        {
            glp.openLightSliders(GlobalSingleton.MF);
        }
    }
}
