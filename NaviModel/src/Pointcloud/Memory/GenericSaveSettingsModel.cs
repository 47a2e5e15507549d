using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>Settings of a plain export: only where and under which name each file is written.</summary>
    public class GenericSaveSettingsModel : Host
    {
        public ExportFileName nn = new ExportFileName();

        public void ExposeGui(Handler v)
        {
            nn.ExposeGui(v);
        }
    }
}
