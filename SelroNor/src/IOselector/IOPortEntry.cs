using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Alvetro.Utils.AlvetroIO;
using SelroNor.IOselector;

namespace SelroNor
{
    public partial class dynamicGridContent
    {
        /// <summary>
        /// A row showing an input/output address; its button opens EIOPortSelect with the schemes allowed. The
        /// address object is changed in place (made when uri is null), so the caller's reference stays valid.
        /// </summary>
        public dynamicEntry addIOPort(string name, ref EUri uri, string description = "", EIOPortSelect.Schemes schemes = EIOPortSelect.Schemes.All)
        {
            if (uri == null)
                uri = new EUri();
            return add(new IOPortEntry(name, description, uri, schemes));
        }
    }

    /// <summary>A property grid row over an EUri, edited through EIOPortSelect.</summary>
    public class IOPortEntry : dynamicEntry
    {
        private readonly EUri uri;
        private readonly EIOPortSelect.Schemes schemes;

        public IOPortEntry(string name, string description, EUri uri, EIOPortSelect.Schemes schemes) : base(name, null, description)
        {
            this.uri = uri;
            this.schemes = schemes;
        }

        public override Type PropertyType => typeof(string);

        public override object GetEditor(Type editorBaseType) => editorBaseType == typeof(UITypeEditor) ? new Picker(this) : base.GetEditor(editorBaseType);

        /// <summary>The address as text; setting a text "scheme://..." (or an EUri) takes that address.</summary>
        public override object val
        {
            get { return uri.Scheme == null ? "" : uri.ToString(); }
            set
            {
                EUri n = value as EUri ?? new EUri((string)value);
                if (onPreChanged != null && !onPreChanged(uri, n))
                    return;
                uri.Scheme = n.Scheme;
                uri.Host = n.Host;
                uri.Port = n.Port;
                uri.File = n.File;
                uri.Parameters.Clear();
                foreach (var kv in n.Parameters)
                    uri.Parameters[kv.Key] = kv.Value;
                onChanged?.Invoke();
            }
        }

        private class Picker : UITypeEditor
        {
            private readonly IOPortEntry entry;

            public Picker(IOPortEntry entry)
            {
                this.entry = entry;
            }

            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                using (var d = new EIOPortSelect(entry.uri, entry.schemes))
                    return d.ShowDialog() == DialogResult.OK ? d.GetEUri().ToString() : value;
            }
        }
    }
}
