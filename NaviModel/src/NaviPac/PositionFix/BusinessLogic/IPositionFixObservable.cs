/*
 * Observer pattern for position fixes: observers attach to and detach from an observable, and
 * receive Update calls naming what happened and the fix id.
 */
using System;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    public enum PositionFixUpdateType
    {
        PositionFixAdded,
        PositionFixRemoved,
        PositionFixAllRemoved,
        PositionFixSamplingComplete,
        PositionFixUpdated
    }

    public interface IPositionFixObserver
    {
        void Update(PositionFixUpdateType actionThatHappened, Guid positionFixId);
    }

    public interface IPositionFixObservable
    {
        void Attach(IPositionFixObserver observer);

        void Detach(IPositionFixObserver observer);
    }
}
