/*
 * View side of the EC3D view and presenter pair; the view only receives its presenter, through a
 * write-only property.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using static SelroNor.AutoControl;
using SelroNor;
using static NaviModel.EC3D.EC3DSource;
using Alvetro.Common.MGeometry;
using Alvetro.GDAL;
using Alvetro.Common.BasicStructure;
using Alvetro.DBIO;

namespace NaviModel.EC3D
{
    public interface IEC3DView
    {
        EC3DPresenter Presenter { set; }
    }
}
