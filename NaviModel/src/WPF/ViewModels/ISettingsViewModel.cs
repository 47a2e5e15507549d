/*
 * Defines status and state enums for settings items, plus an internal contract that exposes a
 * behavior action, its settings action and a label-with-image option.
 */
using NaviModel.ActionItems;

namespace NaviModel.WPF.ViewModels
{
    public enum ItemStatusType
    {
        On,
        Off,
        Accented,
        Warning,
        Disabled,
        Error
    }

    public enum ItemStateType
    {
        Disabled,
        Ok,
        Warning,
        Error
    }

    internal interface IBehaviorAction
    {
        ActionItem BehaviorAction { get; }
        ActionItem BehaviorSettingsAction { get; }

        bool ShowLabelWithImage();
    }
}
