using System;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// Node of a lazy dependency graph (WellPath): setting a root value marks every node computed
    /// from it as stale; a stale node recomputes on its next read.
    /// </summary>
    public abstract class observable_node
    {
        private readonly List<observable_node> dependents = new List<observable_node>();

        internal void addDependent(observable_node n)
        {
            dependents.Add(n);
        }

        protected void invalidateDependents()
        {
            foreach (var d in dependents)
                d.invalidate();
        }

        internal virtual void invalidate()
        {
            invalidateDependents();
        }
    }

    /// <summary>A value set from outside; setting it makes the nodes depending on it stale.</summary>
    public class root_observable<T> : observable_node
    {
        private T value;

        public T target
        {
            get { return value; }
            set
            {
                this.value = value;
                invalidateDependents();
            }
        }
    }

    /// <summary>A value computed by <c>update</c> from the nodes added with addDependency.</summary>
    public class observable<T> : observable_node
    {
        private readonly Func<T> update;
        private T value;
        private bool stale = true;

        public observable(Func<T> update)
        {
            this.update = update;
        }

        public void addDependency(observable_node source)
        {
            source.addDependent(this);
            invalidate();
        }

        internal override void invalidate()
        {
            stale = true;
            base.invalidate();
        }

        public T target
        {
            get
            {
                if (stale)
                {
                    value = update();
                    stale = false;
                }
                return value;
            }
        }
    }
}
