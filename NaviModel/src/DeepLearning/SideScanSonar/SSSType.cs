/*
 * Side-scan sonar classes with explicit codes 1 to 4, so Target is 1 and TypeNotSupported is 4.
 * The default value 0 matches no member.
 */
using Alvetro.Common.ESerializer;
using static SelroNor.AutoControl;
using SelroNor;
using static Alvetro.Utils.Extensions;
using Alvetro.Common.MGeometry;
using Alvetro.SVProfiles;
using static Alvetro.AlvetroLock;
using Alvetro.DBIO;
using Alvetro.Common.BasicStructure;

namespace NaviModel.DeepLearning.SideScanSonar
{
    public enum SSSType
    {
        Target = 1,
        Natural = 2,
        Unknown = 3,
        TypeNotSupported = 4
    }
}
