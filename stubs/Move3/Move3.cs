// Stand-in for the MOVE3 managed adjustment kernel (the Move3.* namespaces). The engine is not
// available here: the program's network calculations go through the MOVE3 COM
// engine (015's COMFactory), which is not registered, so they take its not-available path. The
// program imports these kernel namespaces but calls none of their types; each namespace holds one
// internal marker type, which is what makes the namespace exist in this assembly.
namespace Move3.Estimation { internal static class NamespaceMarker { } }
namespace Move3.Kernel { internal static class NamespaceMarker { } }
namespace Move3.Kernel.Backend { internal static class NamespaceMarker { } }
namespace Move3.Kernel.GeneralObservations { internal static class NamespaceMarker { } }
namespace Move3.Kernel.Model { internal static class NamespaceMarker { } }
namespace Move3.GeneralObservations.ArrayCalibrationObservation { internal static class NamespaceMarker { } }
namespace Move3.GeneralObservations.AlvetroLblTravelTimeObservation { internal static class NamespaceMarker { } }
namespace Move3.GeneralObservations.AlvetroUsblPositionObservation { internal static class NamespaceMarker { } }
