/*
 * Passes texture building unchanged to a host object, so a color mode can be rendered by code that
 * only implements IHost.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_RelayDisplayer : ColorMapDisplayer
    {
        /// <summary>
        /// The host contract has the same signature as CreateTextureMap, and the host must assign
        /// both out values.
        /// </summary>
        public interface IHost
        {
            void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc);

        }

        IHost host;
        public ColMode_RelayDisplayer(IHost h)
        {
            host = h;
        }

        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            host.CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc);

        }
    }
}
