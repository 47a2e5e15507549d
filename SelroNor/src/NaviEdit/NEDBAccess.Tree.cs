using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SelroNor
{
    /// <summary>How a NaviEdit database login authenticates (the connect dialog's choice).</summary>
    public enum DatabaseAuthentication
    {
        /// <summary>The Windows user (integrated security).</summary>
        Windows,
        /// <summary>A SQL Server login: user name and password.</summary>
        SQLServerUserPassword,
        /// <summary>A SQL Server login (user name and password) of a database whose extended properties name its users.</summary>
        SQLServerExtendedPropertiesUserPassword,
        /// <summary>The Windows connection, with the NaviEdit user name the database's extended properties list.</summary>
        NaviEditExtendedPropertiesUserPassword,
    }

    public partial class NEDBAccess
    {
        public partial class DbLogin
        {
            public DatabaseAuthentication auth;
            public string userName;
            public string passWord;

            /// <summary>True where the connection logs in with user name and password instead of the Windows user.</summary>
            internal bool SqlServerLogin => auth == DatabaseAuthentication.SQLServerUserPassword || auth == DatabaseAuthentication.SQLServerExtendedPropertiesUserPassword;
        }

        /// <summary>Closes the connection; the next use opens a new one.</summary>
        public void ResetConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public static NaviEditFolder rootFolder(string server, string database) => rootFolder(new DbLogin { SQLServerName = server, SQLDataBase = database });

        /// <summary>A folder of the database with its sub folders and blocks, all loaded at once.</summary>
        public class loadTree
        {
            public NaviEditFolder folder;
            /// <summary>The parent folder's ID; -1 for the root.</summary>
            public int parentID = -1;
            public List<loadTree> subFolders = new List<loadTree>();
            public List<NaviEditBlock> blocks = new List<NaviEditBlock>();

            public string name => folder?.name;
        }

        /// <summary>
        /// The whole folder tree of the database with every block, read in two queries: the root is
        /// the folder without parent (as rootFolder), each folder under its parent, each block under its folder.
        /// </summary>
        public static loadTree loadEverything(NEDBAccess db)
        {
            var nodes = new Dictionary<int, loadTree>();
            var parents = new List<KeyValuePair<loadTree, int>>();
            using (SqlCommand cmd = db.Command("SELECT ID, ParentID, Name FROM Folder ORDER BY Name", -1))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                {
                    int parent = rd.IsDBNull(1) ? 0 : Convert.ToInt32(rd[1]);
                    var t = new loadTree { folder = new NaviEditFolder { db = db, ID = rd.GetInt32(0), name = rd.GetString(2) }, parentID = parent == 0 ? -1 : parent };
                    nodes[t.folder.ID] = t;
                    parents.Add(new KeyValuePair<loadTree, int>(t, t.parentID));
                }
            loadTree root = null;
            foreach (var p in parents)
            {
                loadTree parent;
                if (p.Value != -1 && nodes.TryGetValue(p.Value, out parent))
                    parent.subFolders.Add(p.Key);
                else if (root == null || p.Key.folder.ID < root.folder.ID)
                    root = p.Key;
            }
            if (root == null)
                return new loadTree();
            foreach (NaviEditBlock b in db.Blocks("1 = 1", -1))
            {
                loadTree folder;
                if (nodes.TryGetValue(b.folderID, out folder))
                    folder.blocks.Add(b);
            }
            return root;
        }
    }

    public partial class NaviEditBlock
    {
        /// <summary>The folder the block is in.</summary>
        public int folderID;
    }
}
