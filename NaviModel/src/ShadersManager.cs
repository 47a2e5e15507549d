/*
 * Keeps the point-cloud and model shaders in shared static fields. Each Load method fills its
 * field by name. ResetShaders calls Reset on whichever is loaded and then nulls it, so a later
 * Load starts from an empty slot.
 */
using CaltaTec;
using CaltaTec.Shaders;

namespace NaviModel
{
    static class ShadersManager
    {
        public static CaltaTec.Shaders.Shader pointCloudShader;
        public static Shader modelShader;
                
        internal static void ResetShaders()
        {
            if (pointCloudShader != null)
            {
                pointCloudShader.Reset();
                pointCloudShader = null;
            }
            if (modelShader != null)
            {
                modelShader.Reset();
                modelShader = null;
            }
        }

        internal static void LoadPointcloudShader()
        {
            pointCloudShader = Shader.Load("pointcloud");
        }

        internal static void LoadModels3DShader()
        {
            modelShader = Shader.Load("model");
        }
    }
}
