namespace SelroNor
{
    /// <summary>An AutoControl for the forms designer: made empty, given its host later.</summary>
    public class AutoFormControl : AutoControl
    {
        private AutoForm.Host autoFormHost;

        public void SetAutoFormHost(AutoForm.Host host)
        {
            autoFormHost = host;
            setHost(host);
        }

        /// <summary>The host set, as a T (null when it is none or another kind).</summary>
        public T GetAutoFormHost<T>() where T : class, AutoForm.Host => autoFormHost as T;
    }
}
