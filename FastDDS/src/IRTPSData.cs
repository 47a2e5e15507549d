namespace FastDDS {

/// <summary>
/// A generated message type whose sample lives in native memory; writers and readers pass the
/// handle to the native sample.
/// </summary>
public interface IRTPSData {
  global::System.IntPtr GetHandle();
}

}
