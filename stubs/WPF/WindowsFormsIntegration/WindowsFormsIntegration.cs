// Type shells of WindowsFormsIntegration for Mono, which has no WPF (see stubs/WPF/README.md; the program compiles against the real WPF).
namespace System.Windows.Forms.Integration
{
    public class ElementHost : global::System.Windows.Forms.Control { }
}
