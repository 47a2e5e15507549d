/*
 * Handles one type of group action, reporting that type and returning a bool from Handle.
 */
using NaviModel.Perio.Group_Information.Actions;
using System;

namespace NaviModel.Perio.Group_Information.Handlers
{
    interface IActionHandler
    {
        Type GetSupportedActionType();
        bool Handle(GroupAction groupAction, GroupUtility utility);
    }
}
