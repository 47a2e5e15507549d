using System;

namespace Alvetro.Utils {
	/// <summary>Progress of a zip job: the entry being packed or unpacked.</summary>
	public class ZipEventArgs : EventArgs {
	}

	/// <summary>End of a zip job.</summary>
	public class ZipEndEventArgs : EventArgs {
	}
}
