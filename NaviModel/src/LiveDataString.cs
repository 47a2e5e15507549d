/*
 * Keeps a string that is either typed by the user or linked by weak reference to a named live-data
 * item of a provider, and offers it to serialization and to a property grid. A linked value is
 * read from the live-data handler, shown as "-" when offline or empty, and split at its first '{'
 * into text and attributes. Saving writes a "LINKED," key=value record, and loading registers the
 * weak reference with a reference manager that fills in the provider later. LinkedStringEditor
 * lets the grid pick a string source modally or type a plain value; typing removes any link.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;

namespace NaviModel
{
    /*For serialization and gui of string linked to livedata*/
    internal class LinkedString
    {
        public string Dataname { get; private set; }
        /// <summary>
        /// A link needs both a data name and a provider that is still alive; if the provider has
        /// been collected, the string falls back to its user value.
        /// </summary>
        public ENMSelectable Provider
        {
            get
            {
                return Dataname != null ? wRef.Target as ENMSelectable : null;
            }
        }
        private string userValue = "";
        private WeakReference wRef = new WeakReference(null);

        public LinkedString()
        { }

        /// <summary>
        /// Setting a value always removes the link, so typed text and a live link cannot both be
        /// active.
        /// </summary>
        public string str
        {
            get
            {
                string a; string b;
                getStringAndAttributes(out a, out b);
                return a;
            }
            set
            {
                userValue = value;
                this.Dataname = null;
                this.wRef.Target = null;
            }
        }
        /// <summary>
        /// Unlinked strings always count as valid, and linked ones are valid only while their
        /// source is online.
        /// </summary>
        public bool valid
        {
            get
            {
                if ((Provider == null) || (Dataname == null)) return true;
                return GlobalSingleton.LiveDataHandler.isOnline(Provider, Dataname);
            }
        }

        /// <summary>
        /// Splits at the first '{', so "abc{x=1}" gives val "abc" and att "{x=1}", and a string
        /// without '{' gives an empty att.
        /// </summary>
        internal void getStringAndAttributes(out string val, out string att)
        {
            if ((Provider == null) || (Dataname == null))
            {
                val = userValue;
                att = "";
                return;
            }

            if (!GlobalSingleton.LiveDataHandler.isOnline(Provider, Dataname)) { val = "-"; att = ""; return; }

            var s = GlobalSingleton.LiveDataHandler.Last<string>(Provider, Dataname)?.Data;
            if (s == null) { val = "-"; att = ""; return; }
            var attind = s.IndexOf('{');
            if (attind == -1) { val = s; att = ""; return; }
            val = s.Substring(0, attind);
            att = s.Substring(attind);
        }

        /// <summary>
        /// Saves and loads through a single string slot; loading rebuilds the link or the user
        /// value from that string.
        /// </summary>
        public void doSerialize(ESerializer ser, string name, string defaultValue)
        {
            //Save
            string t = null;
            if (ser.IsSaving())
                t = getSaveString();
            ser.SerializeString(ref t, name, "");
            if (ser.IsLoading())
            {
                initFromSaveString(t, defaultValue);
            }
        }

        /// <summary>
        /// Resets to an unlinked default first, so any early return leaves a plain string equal to
        /// defaultValue.
        /// </summary>
        public void initFromSaveString(string s, string defaultValue)
        {
            Dataname = null;
            this.wRef.Target = null;
            userValue = defaultValue;
            if (s.StartsWith("LINKED,") == true)
            {
                // Linked records can only be restored while a reference manager is available from
                // Temp; without it the link is dropped.
                var m = Alvetro.Common.Utils.Temp.get("refmanager") as ENMSelectable.RefManager;
                if (m == null) return;
                var tmp_a = s.Split(',');
                if (tmp_a.Length < 4) return;

                Guid guid = Guid.Empty;
                bool ok = true;

                // REF_ID is tried as an integer first. If that fails, for example with "REF_ID="
                // followed by a GUID, it is read again as a string and parsed as a GUID.
                var id = getInt(tmp_a, "REF_ID", ref ok);


                if (!ok)
                {
                    ok = true;
                    var refid = getString(tmp_a, "REF_ID", ref ok);
                    if (ok)
                    {
                        ok = Guid.TryParse(refid, out guid);
                    }
                }

                var dataname = getString(tmp_a, "DATANAME", ref ok);
                var val = getString(tmp_a, "VAL", ref ok);
                // DATANAME and VAL are required, and a failed REF_ID parse also ends here without
                // linking.
                if (!ok) return;
                dataname = dataname.Replace(" [deg]", "");
                this.Dataname = dataname;
                this.userValue = val;
                // The weak reference is handed to the manager under the GUID or the integer id;
                // Provider stays null until the manager sets its target.
                if(guid != Guid.Empty)
                {
                    m.add(this.wRef, guid);
                }
                else
                {
                    m.add(this.wRef, id);
                }
                
                //Remember to resolve in deserialize
            }
            else
            {
                if (string.IsNullOrEmpty(s))
                {
                    userValue = defaultValue;
                }
                else
                    userValue = s;
            }
        }

        /// <summary>
        /// A link is written only when the provider is alive and a reference manager exists;
        /// otherwise the user value is saved and the link is lost.
        /// </summary>
        public string getSaveString()
        {
            var p = this.Provider;
            string t = null;
            if ((p != null) && (Alvetro.Common.Utils.Temp.get("refmanager") as ENMSelectable.RefManager != null))
            {
                // VAL stores the current value as it reads now, which may be "-", and '=' is
                // swapped for '¤' so the record still splits into key and value. For example,
                // "a=b" is saved as "VAL=a¤b".
                var v = this.str.ToString(CultureInfo.InvariantCulture);
                v = v.Replace('=', '¤');
                t = $"LINKED,REF_ID={p.GUID},DATANAME={this.Dataname},VAL={v}";
            }
            if (t == null)
            {
                t = userValue.ToString(CultureInfo.InvariantCulture);
            }
            return t;
        }

        public string getLinkString()
        {
            var p = this.Provider;
            if (p != null)
                return p.GetLabel() + ": " + this.Dataname;
            return null;
        }

        /// <summary>
        /// Key matching ignores case and surrounding spaces; a missing key or a non-integer value
        /// sets ok to false and returns 0.
        /// </summary>
        private static int getInt(string[] keyvaltable, string name, ref bool ok)
        {
            foreach (var entry in keyvaltable)
            {
                var keyval = entry.Split('=');
                if (keyval.Length == 2 && keyval[0].Trim().ToLower() == name.Trim().ToLower())
                {
                    int result = 0;
                    ok = int.TryParse(keyval[1], out result);
                    return result;
                }
            }
            ok = false;
            return 0;
        }

        /// <summary>
        /// Reverses the '¤' swap from getSaveString, so "a¤b" reads back as "a=b".
        /// </summary>
        private static string getString(string[] keyvaltable, string name, ref bool ok)
        {
            foreach (var entry in keyvaltable)
            {
                var keyval = entry.Split('=');
                if (keyval.Length == 2 && keyval[0].Trim().ToLower() == name.Trim().ToLower())
                {
                    return keyval[1].Trim().Replace("¤", "=");
                }
            }
            ok = false;
            return null;
        }

        /// <summary>
        /// Setting a link keeps userValue, which is shown again if the link is later lost.
        /// </summary>
        public void setLink(ENMSelectable dataProvider, string dataName)
        { this.wRef.Target = dataProvider; this.Dataname = dataName; }
    }
    /*For editing LinkedString in the ZoneTable*/
    internal static class LinkedStringExtensions
    {
        #region LinkedString
        public static LinkedStringEditor AddStringLiveDataLinked(this dynamicGridContent dgc, string name, LinkedString ls, string desc)
        {
            var de = new LinkedStringEditor(name, ls, desc);
            dgc.add(de);
            return de;
        }
        public static void LinkedString(this ESerializer ser, LinkedString ls, string name, string sDefaultValue)
        {
            ls.doSerialize(ser, name, sDefaultValue);
        }
        #endregion
    }
    /// <summary>
    /// Grid entry for a LinkedString whose cell shows the link description when linked, or the
    /// string itself, and whose "..." button picks a string source.
    /// </summary>
    internal class LinkedStringEditor : dynamicEntry
    {
        public class Editor : UITypeEditor
        {
            public Action onClick;
            public Func<string> getDisplayValue;
            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
                return UITypeEditorEditStyle.Modal;
            }

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                this.onClick();
                return this.getDisplayValue();
            }
        }
        public Editor editor;
        LinkedString ls;

        public LinkedStringEditor(string Name, LinkedString ls, string description)
            : base(Name, null, description)
        {
            editor = new Editor();
            editor.getDisplayValue = getDisplayString;
            editor.onClick = onClick;
            this.ls = ls;
        }
        private string getDisplayString()
        {
            var linkstr = ls.getLinkString();
            if (linkstr != null) return linkstr;
            return ls.str;
        }

        /// <summary>
        /// Cancelling the picker returns before onChanged, so only a chosen source counts as a
        /// change.
        /// </summary>
        private void onClick()
        {
            var ret = GlobalSingleton.LiveDataHandler.SelectLiveDataType<string>();
            if (ret == null) return;

            ls.setLink(ret.DataProvider as ENMSelectable, ret.DataName);
            if (onChanged != null)
                onChanged();
        }

        public override object GetEditor(System.Type editorBaseType)
        {
            return editor;
        }

        public override object val
        {
            get
            {
                return getDisplayString();
            }
            // A null, empty or non-string value clears the text, and any assignment removes the
            // link through ls.str before onChanged fires.
            set
            {
                var strVal = value as string;
                if (string.IsNullOrEmpty(strVal))
                {
                    ls.str = "";
                    if (onChanged != null)
                        onChanged();
                }
                else
                {
                    ls.str = strVal;
                    if (onChanged != null)
                        onChanged();
                }
            }
        }
    }
}
