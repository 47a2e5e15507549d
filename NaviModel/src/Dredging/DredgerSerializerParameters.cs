/*
 * Carries a single public boolean field and no behaviour.
 */
namespace NaviModel.Dredging
{
    public class DredgerSerializerParameters
    {
        public bool IsSetupSelectorSerialization;
    }
}
