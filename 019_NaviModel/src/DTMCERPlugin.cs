using System.Windows.Forms;

using Alvetro.Utils;
using Alvetro.EUtils;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.CCommon.Model;
using Alvetro.Common.DTM.DBTree;
using static Alvetro.Utils.Command;
using Alvetro.ECommon.Database;
using CaltaTec;
using Models3D;
using Alvetro.Common.Utils;

namespace NaviModel
{
   using surface = DBSurvey.surface;
   using iCalDifferenceSurface = DBSurvey.iCalDifferenceSurface;
}
