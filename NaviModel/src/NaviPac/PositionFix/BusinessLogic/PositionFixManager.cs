/*
 * Keeps the position fixes in the model, keyed by id, and tells observers about each change.
 * Observers are a multicast delegate built through Attach and Detach. Every add or remove is
 * followed by a notification, and NotifyListeners lets callers such as the recorder send further
 * events, for example sampling complete.
 */
using System;
using System.Collections.Generic;
using NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator;
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic
{
    public class PositionFixManager : IPositionFixManager, IPositionFixObservable
    {
        public delegate void PositionFixUpdated(PositionFixUpdateType actionThatHappened, Guid positionFixId);

        private PositionFixModel _positionFixModel;
        protected IPositionFixFactory _positionFixFactory;
        protected IPositionFixCalculator _positionFixCalculator;
        protected PositionFixUpdated _positionFixObservers;

        /// <summary>
        /// Null when the factory supplied a calculator of another type.
        /// </summary>
        public PositionFixCalculator PositionFixCalculator => _positionFixCalculator as PositionFixCalculator;

        public PositionFixManager(PositionFixModel model, IPositionFixFactory positionFixFactory)
        {
            _positionFixModel = model;
            _positionFixFactory = positionFixFactory;
            // The calculator is fetched once, when the manager is built.
            _positionFixCalculator = _positionFixFactory.CreateCalculatorInstance();
        }

        public Guid AddPositionalFix(PositionalFixDataContainer data)
        {
            var positionFix = _positionFixFactory.CreatePositionFixInstance(data);
            // A fix with an id already present replaces the stored one, and observers still get
            // PositionFixAdded.
            _positionFixModel.PositionFixes.AddOrUpdate(positionFix.id, positionFix, (key, oldValue) => positionFix);

            Notify(PositionFixUpdateType.PositionFixAdded, positionFix.id);

            return positionFix.id;
        }

        public void RemovePositionalFix(Guid positionFixId)
        {
            // Observers are notified even when no fix with that id existed.
            _positionFixModel.PositionFixes.TryRemove(positionFixId, out _);

            Notify(PositionFixUpdateType.PositionFixRemoved, positionFixId);
        }

        public void RemoveAllPositionalFixes()
        {
            _positionFixModel.PositionFixes.Clear();

            // Guid.Empty stands for "all fixes" in this notification.
            Notify(PositionFixUpdateType.PositionFixAllRemoved, Guid.Empty);
        }

        public IPositionFix GetPositionFix(Guid positionFixId)
        {
            if (_positionFixModel.PositionFixes.TryGetValue(positionFixId, out var positionFix))
            {
                return positionFix;
            }

            return null;
        }
        
        public List<IPositionFix> GetAllPositionFixes()
        {
            // Returns a new list, so callers can change it without touching the model's
            // collection.
            return new List<IPositionFix>(_positionFixModel.PositionFixes.Values);
        }

        public void Attach(IPositionFixObserver observer)
        {
            // Delegates combine, so attaching the same observer twice makes it run twice; each
            // Detach removes one subscription.
            _positionFixObservers += observer.Update;
        }

        public void Detach(IPositionFixObserver observer)
        {
            _positionFixObservers -= observer.Update;
        }

        public void NotifyListeners(PositionFixUpdateType actionThatHappened, Guid positionFixId)
        {
            Notify(actionThatHappened, positionFixId);
        }

        protected void Notify(PositionFixUpdateType actionThatHappened, Guid positionFixId)
        {
            // Observers run synchronously on the calling thread. Null means nobody is attached.
            _positionFixObservers?.Invoke(actionThatHappened, positionFixId);
        }
    }
}
