/*
 * Observable store of position fixes keyed by Guid. Adding a fix returns its id, and
 * NotifyListeners carries an update type and a fix id.
 */
using NaviModel.NaviPac.PositionFix.Model;
using System;
using System.Collections.Generic;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    public interface IPositionFixManager : IPositionFixObservable
    {
        Guid AddPositionalFix(PositionalFixDataContainer data);

        void RemovePositionalFix(Guid positionFixId);

        IPositionFix GetPositionFix(Guid positionFixId);

        List<IPositionFix> GetAllPositionFixes();

        void NotifyListeners(PositionFixUpdateType actionThatHappened, Guid positionFixId);
    }
}
