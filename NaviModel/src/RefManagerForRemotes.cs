/*
 * Repeatedly tries to resolve pending weak references by GUID. StartTimer registers OnTick with
 * the global timer using an interval argument of 10000. Each tick looks up each entry's targetGuid
 * among selectables, then among events, and points the reference at whatever it finds. Resolved
 * entries leave MissingWeakReference, and unresolved ones stay for the next tick.
 */
using System.Collections.Generic;
using static NaviModel.ENMSelectable.RefManager;


namespace NaviModel
{
    public class RefManagerForRemotes
    {
        public void StartTimer()
        {
            Alvetro.Utils.GlobalTimer.addTimerTarget(OnTick, 10000);
        }
        public void RemoveTimer()
        {
            Alvetro.Utils.GlobalTimer.removeTimerTarget(this);
        }


        private void OnTick()
        {
            // Resolved entries are removed only after the loop, because removing from a List while
            // enumerating it with foreach throws InvalidOperationException.
            List<RefEntry> removeRefEntries = new List<RefEntry>();
            foreach (var refEntry in MissingWeakReference)
            {

                ENMSelectable vObject = GlobalSingleton.DataModel.GetSelectableByGUID(refEntry.targetGuid);
                if(vObject != null)
                {
                    refEntry.reference.Target = vObject; 
                    removeRefEntries.Add(refEntry);
                }

                // The event lookup runs only when the selectable lookup found nothing, so each
                // entry is queued for removal at most once.
                if(vObject == null)
                {
                    vObject = GlobalSingleton.DataModel.GetEventByGUID(refEntry.targetGuid);
                    if (vObject != null)
                    {
                        refEntry.reference.Target = vObject;
                        removeRefEntries.Add(refEntry);
                    }
                }
            }

            foreach (var removeEntry in removeRefEntries)
            {
                MissingWeakReference.Remove(removeEntry);
            }

        }

        public List<RefEntry> MissingWeakReference = new List<RefEntry>();
    }
}
