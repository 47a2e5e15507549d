using System.Windows.Forms;

using Alvetro.Utils;
using Alvetro.EUtils;
using Alvetro.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.DataIO;
using Alvetro.CCommon.Model;
using Alvetro.Common.DTM.DBTree;
using Alvetro.Utils.Command;
using AlvetroCom;
using Alvetro.ECommon.Database;
using DataIO.Export;
using CaltaTec;
using Models3D;
using DataIO.Import;
using Alvetro.Common.Utils;

namespace NaviModel
{
   using surface = DBSurvey.surface;
   using iCalDifferenceSurface = DBSurvey.iCalDifferenceSurface;
}
