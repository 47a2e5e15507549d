using System;
using System.Linq;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;

namespace NaviModel
{
    /// <summary>
    /// The menu of mission behaviours a user can put into a mission next to (or under) the anchor
    /// node: one item per behaviour class of a family, named after the class without its "Rov",
    /// making a new behaviour with default settings and handing it to add.
    /// </summary>
    internal abstract class BehaviorMenu
    {
        protected readonly ENMSelectable anchor;

        protected BehaviorMenu(ENMSelectable anchor)
        {
            this.anchor = anchor;
        }

        public abstract void add(RovMission.MissionBehavior newBehavior);

        /// <summary>The vehicle's own behaviours (IAlvetroRovBehavior).</summary>
        public void getMenu(ActionCollection ac)
        {
            AddItems(ac.AddSubMenu("Behaviors"), typeof(IAlvetroRovBehavior));
        }

        /// <summary>The behaviours a Spice mission file can hold (ISpiceBehavior).</summary>
        public void GetSpiceMenu(ActionCollection ac)
        {
            AddItems(ac.AddSubMenu("Spice behaviors"), typeof(ISpiceBehavior));
        }

        private void AddItems(ActionCollection menu, Type family)
        {
            var types = typeof(BehaviorMenu).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && family.IsAssignableFrom(t) && typeof(RovMission.MissionBehavior).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name);
            foreach (Type t in types)
            {
                string name = t.Name.StartsWith("Rov") ? t.Name.Substring(3) : t.Name;
                menu.Add(name, () => add((RovMission.MissionBehavior)Activator.CreateInstance(t)));
            }
        }
    }
}
