/*
 * Wraps an edit entry as a selectable model item, exposing the server and database names from the
 * entry's login. It also checks whether editors may open by matching a database and server against
 * the active one.
 */
using SelroNor;
using System;

namespace NaviModel
{
    public abstract class NEEntry : ENMSelectable
    {
        protected NaviEditEntry _entry = null;
        /// <summary>
        /// Reads through _entry on every access, so these getters need a non-null entry.
        /// </summary>
        public string ServerName { get { return _entry.db.dbLogin.SQLServerName; } }
        public string DatabaseName { get { return _entry.db.dbLogin.SQLDataBase; } }
        public NaviEditEntry entry { get { return _entry; } }
        public NEEntry(string name, NaviEditEntry val) : base(name)
        {
            _entry = val;
        }
        public NaviEditExternalPath getPath()
        {
            return new NaviEditExternalPath(_entry.getExternalPath());
        }

        public bool isEqual(NaviEditEntry ent)
        {
            return _entry.Equals(ent);
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            // Turns off the visible and name flags that the base reports for this item.
            pf.hasVisible = false;
            pf.hasName = false;
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }
        /// <summary>
        /// Uses only its arguments, not this entry's own names; true only when the database is
        /// active and on the given server.
        /// </summary>
        public bool CanLoadHeaderEditorOrDataEditor(string databaseName, string databaseServer)
        {
            string activeServerName;

            if (NEDBAccess.DbLogin.IsActiveNaviEditDatabase(databaseName, out activeServerName) == false)
            {
                return false;
            }

            // Case-insensitive, so an active "SRV1" matches a requested "srv1".
            if (string.Compare(activeServerName, databaseServer, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }
    }
}
