/*
 * Singleton holder: a Lazy<T> field builds the one instance on the first GetInstance call, and the
 * private constructor stops other code from creating more.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3.Helper
{
    public sealed class GlpHelperPlaylist
    {
        static readonly Lazy<GlpHelperPlaylist> _playListInstance =
            new Lazy<GlpHelperPlaylist>(() => new GlpHelperPlaylist());

        private GlpHelperPlaylist()
        {

        }

        public static GlpHelperPlaylist GetInstance()
        {
            return _playListInstance.Value;
        }
    }
}
