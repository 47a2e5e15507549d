/*
 * Broadcasts a named event with one argument object to registered listeners, holding each only
 * through a WeakReference so registering does not keep it alive. fire calls live listeners in the
 * order they were added and drops entries whose target has been collected.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    /// <summary>
    /// Sends events to "Anything".
    /// Add arguments as needed.
    /// </summary>
    public class EventSender
    {
        List<WeakReference> eventListeners = new List<WeakReference>();

        public void addListener(Listener h)
        {
            foreach (var lis in eventListeners)
            {
                // Reference comparison, so the same instance is added at most once; collected
                // entries are pruned only in fire.
                if (lis.Target == h)
                {
                    // already there
                    return;
                }
            }
            eventListeners.Add(new WeakReference(h));
        }

        public void fire(string name, object args)
        {
            for (int i = 0; i < eventListeners.Count; ++i)
            {
                var h = eventListeners[i].Target as Listener;
                if (h == null)
                {
                    // The post-decrement keeps the index on the slot the next entry shifts into,
                    // so that entry is not skipped.
                    eventListeners.RemoveAt(i--);
                }
                else
                {
                    h.OnEvent(name, args);
                }
            }
        }

        public interface Listener
        {
            void OnEvent(string name, object args);
        }
    }
}
