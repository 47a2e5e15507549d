using NaviModel.Perio.Clustering;

namespace NaviModel.Perio
{
	public abstract class PerioState
    {
		public enum ServerState
		{
			Passive,
			BecomingActive,
			Active
		}

		/// <summary>
		/// Shared by every PerioState instance, since it is static. Only subclasses can change it.
		/// </summary>
		protected static ServerState state;

		public static ServerState Get()
		{
			return state;
		}

		protected PerioState() { }
	}
}
