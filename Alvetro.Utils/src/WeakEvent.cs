/*
 * Keeps each handler as a weak reference to its target plus its method, so subscribing does not
 * keep the subscriber alive. invoke calls each live handler with pars through reflection and drops
 * handlers whose target has been collected.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Alvetro.Utils {
  public class WeakEvent<T> where T : class {
    List<internalDelegate> targets = new List<internalDelegate>();
    public WeakEvent() { }

    public void invoke(params object[] pars) {
      for(int ii = 0;ii < targets.Count; ii++) {
        object obj = targets[ii].targetObj.Target;
        // Static handlers have a null target yet are kept; after a removal ii is stepped back so
        // the next entry is not skipped.
        if (obj == null && !targets[ii].method.IsStatic) {
          targets.RemoveAt(ii);
          ii--;
        } else {
          targets[ii].method.Invoke(obj, pars);
        }
      }
    }

    public void add(T t) {
      var del = t as Delegate;
      targets.Add(new internalDelegate(del.Method, del.Target));
    }

    public void clear() {
      foreach (var item in targets) {
        item.kill();
      }
      targets.Clear();
    }

    private class internalDelegate {
      public WeakReference targetObj;
      public MethodInfo method;

      public internalDelegate(MethodInfo mi, object obj) {
        targetObj = new WeakReference(obj);
        method = mi;
      }

      internal void kill() {
        targetObj = null;
        method = null;
      }
    }
  }
}
