/*
 * Dispatches each GroupAction to the IActionHandler registered for its exact runtime type. At
 * construction it scans every loaded assembly for concrete action types and for handler types. It
 * creates one instance of each handler and maps it to the action type that handler reports as
 * supported. That single instance then serves every later action of that type.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Alvetro.Utils;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Logging;

namespace NaviModel.Perio.Group_Information.Handlers
{
    /// <summary>
    /// Handler for handling <see cref="GroupAction"/>s.
    /// </summary>
    internal class GroupActionHandler
    {
        /// <summary>
        /// Concurrent so lookups in Handle can run on several threads; entries are only added
        /// during construction.
        /// </summary>
        private readonly ConcurrentDictionary<Type, IActionHandler> handlers;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupActionHandler"/> class.
        /// </summary>
        public GroupActionHandler()
        {
            this.handlers = new ConcurrentDictionary<Type, IActionHandler>();

            this.InitializeHandlers();
        }

        private void InitializeHandlers()
        {
            Type[] actionTypes = this.GetActionTypes();
            Type[] handlerTypes = this.GetHandlerTypes();

            this.PopulateHandlers(actionTypes, handlerTypes);
        }

        /// <summary>
        /// Only assemblies already loaded when the constructor runs are scanned; types loaded later
        /// get no handler.
        /// </summary>
        private Type[] GetActionTypes()
        {
            Type actionType = typeof(GroupAction);
            return AppDomain
                .CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypesSafe())
                .Where(p => actionType.IsAssignableFrom(p) && !p.IsAbstract).ToArray();
        }

        private Type[] GetHandlerTypes()
        {
            Type handlerType = typeof(IActionHandler);
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypesSafe())
                .Where(p => handlerType.IsAssignableFrom(p) && !p.IsInterface).ToArray();
        }

        private void PopulateHandlers(Type[] actionTypes, Type[] handlerTypes)
        {
            foreach (Type h in handlerTypes)
            {
                // Each handler type needs a public parameterless constructor for
                // Activator.CreateInstance.
                IActionHandler actionHandler = (IActionHandler)Activator.CreateInstance(h);

                foreach (Type a in actionTypes)
                {
                    if (actionHandler.GetSupportedActionType().Equals(a))
                    {
                        // When two handlers report the same action type, the first one found keeps
                        // the entry, because TryAdd does not overwrite.
                        handlers.TryAdd(a, actionHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a given <see cref="GroupAction"/>.
        /// </summary>
        /// <param name="action">The action to be handled.</param>
        /// <param name="utility">The utility object containing information necessary for handling the action.</param>
        public void Handle(GroupAction action, GroupUtility utility)
        {
            PerioLogger.Log(nameof(GroupActionHandler) + "-" + nameof(Handle), "Starting to handle action: " + action.GetType().Name
                + " for group: " + action.GroupName);
            // Matching is by exact type, so a subclass of a handled action has no entry unless a
            // handler names it. A missing entry throws KeyNotFoundException, and the handler's
            // bool result is discarded.
            this.handlers[action.GetType()].Handle(action, utility);
        }
    }
}
