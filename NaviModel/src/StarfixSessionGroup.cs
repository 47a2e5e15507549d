/*
 * Models a group whose children are sessions: each createChild overload builds a StarfixSession,
 * taking its directory from this group or from the caller.
 */
namespace NaviModel
{
    public class StarfixSessionGroup : StarfixBaseNode
    {
        public StarfixSessionGroup(string directoryName, string name) :
            base(directoryName, name)
        {
        }

        /// <summary>
        /// Ignores isSession, so every child is a session.
        /// </summary>
        protected override StarfixBaseNode createChild(string name, bool isSession = true)
        {
            return new StarfixSession(directoryName, name);
        }

        protected override StarfixBaseNode createChild(string name, string directory, bool isSession = true)
        {
            return new StarfixSession(directory, name);
        }

    }
}
