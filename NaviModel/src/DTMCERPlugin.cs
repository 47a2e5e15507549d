using System.Windows.Forms;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.DTM;
using static Alvetro.Utils.Command;
using CaltaTec;
using Models3D;
using Alvetro.Common.Utils;

namespace NaviModel
{
   using surface = DBSurvey.surface;
   using iCalDifferenceSurface = DBSurvey.iCalDifferenceSurface;
}
