/*
 * Abstract base for the per-source export settings, each of which draws its own form GUI.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel
{
    public abstract class SourceSettings : Host
    {
        public abstract void ExposeGui(Handler v);
    }
}
