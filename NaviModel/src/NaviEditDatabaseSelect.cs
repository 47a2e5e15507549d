/*
 * Lets the user pick a SQL Server, a database and login details for NaviEdit, starting from the
 * current NaviEdit login. The constructor starts a background scan for network servers, and the
 * database list is reloaded in the background whenever the server changes. Both lists are null
 * while loading. The "..." buttons wait up to about ten seconds for their list and then show a
 * pick menu. Picking a server from that menu starts a new database scan.
 */
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using static SelroNor.NEDBAccess;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;

namespace NaviModel
{
	public class NaviEditDatabaseSelect : Host
	{
		public string       server = "A";
		public string       database = "B";
		public string       username = "C";
		public string       password = "D";
		public DatabaseAuthentication auth;

		private class Server
		{
			public string serverName;
			public string instance;
			public string version;
			public string clustered;

			/// <summary>
			/// Gives "HOST\INST" when an instance is set and plain "HOST" when it is empty; this
			/// text is shown in the server menu and then copied into server.
			/// </summary>
			public string nameIncludingInstance => (string.IsNullOrEmpty(instance) ? serverName : serverName + "\\"+instance);
		}
		private class Database
		{
			public string name;
		}

		/// <summary>
		/// Null while a background scan is running and set when it finishes, so the click handlers
		/// can poll for it from the UI thread.
		/// </summary>
		private List<Server> serversAvailable;
		private List<Database> databasesAvailable;

		public void ExposeGui(SelroNor.AutoControl.Handler v)
		{
			// NaviEditExtendedPropertiesUserPassword asks for a username but no password; only the
			// two SQL Server user/password modes also show the password field.
			bool needUsername = (auth == DatabaseAuthentication.SQLServerUserPassword) ||
								(auth == DatabaseAuthentication.SQLServerExtendedPropertiesUserPassword) ||
								(auth == DatabaseAuthentication.NaviEditExtendedPropertiesUserPassword);
			bool needPassword = (auth == DatabaseAuthentication.SQLServerUserPassword || auth == DatabaseAuthentication.SQLServerExtendedPropertiesUserPassword);

			v.Combo("Authentication type", ref auth, true, true,null,true);
			v.StringButton("SQL Server", ref server, "...", onServerClick);
			v.StringButton("Database", ref database, "...", onDatabaseClick);
			if (needUsername) {
				v.String("Username", ref username,null,true);
			}
			if (needPassword) {
				v.Password("Password", ref password);
			}
			updateLists();
		}

		void updateLists()
		{			
			// Reloads the database list only when DirtyCheck reports the server value as changed,
			// so repeated GUI passes with the same server start no new scans.
			if( DirtyCheck.begin(this, "server").add(server).isDirty() )
			{
				databasesAvailable = null;				
				Task.Factory.StartNew(updateDatabaseList);

			}
		}

		private void onDatabaseClick()
		{
			// Blocks the calling UI thread for up to about ten seconds while the background scan
			// finishes.
			if (!waitUntil(() => databasesAvailable != null))
			{
				EMessageBox.ShowWarning("Couldn't build list of databases, please enter database name manually", "Select database");
				return;
			}
			if (databasesAvailable.Count == 0)
			{
				EMessageBox.ShowError("No databases found", "Select database");;
			}

			ContextMenuStrip menu = new ContextMenuStrip();
			foreach (var db in databasesAvailable)
			{
				menu.Items.Add(db.name, null, onDatabaseClicked);
			}
			menu.Show(Cursor.Position);
		}

		private void onServerClick()
		{			
			if (!waitUntil(() => serversAvailable != null))
			{
				EMessageBox.ShowWarning("Couldn't build list of servers, please enter server name manually", "Select NaviEdit SQL Server");
				return;
			}
			ContextMenuStrip menu = new ContextMenuStrip();
			foreach(var serv in serversAvailable)
			{
				menu.Items.Add(serv.nameIncludingInstance, null, onServerClicked);
			}
			menu.Show(Cursor.Position);
		}

		private void onDatabaseClicked(object sender, EventArgs e)
		{			
			// sender is the clicked menu item; its ToString gives the item text, which is the
			// database name added in onDatabaseClick.
			database = sender.ToString();
		}
		
		private void onServerClicked(object sender, EventArgs e)
		{			
			server = sender.ToString();
			// A new server makes the old database list stale, so a fresh scan starts at once.
			startUpdateDatabaseList();
		}

		void startUpdateDatabaseList()
		{
			databasesAvailable = null;
			Task.Factory.StartNew(updateDatabaseList);
		}
		void updateDatabaseList()
		{
			try
			{
				// Connects with Windows integrated security whatever auth, username or password
				// hold, and reads database names from the "Databases" schema collection.
				SqlConnection myConnection = new SqlConnection(new SqlConnectionStringBuilder() { DataSource = server, IntegratedSecurity = true }.ToString());
				myConnection.Open();
				System.Data.DataTable databases = myConnection.GetSchema("Databases");
				myConnection.Close();
				List<Database> dbs = new List<Database>();
				foreach (DataRow row in databases.Rows)
				{
					Database db = new Database();
					db.name = row["database_name"].ToString();					
					dbs.Add(db);
				}
				dbs.Sort((a, b) => a.name.CompareTo(b.name));
				databasesAvailable = dbs;
			}
			catch (Exception)
			{
				// On any failure an empty list is published instead of null, so waitUntil returns
				// at once and the menu reports that no databases were found.
				databasesAvailable = new List<Database>();
				return;
			}
		}

		void startUpdateServerList()
		{
			serversAvailable = null;
			Task.Factory.StartNew(updateServerList);
		}
		void updateServerList()
		{
			List<Server> servers = new List<Server>();
			// If this call throws, serversAvailable stays null and onServerClick gives up after
			// its wait.
			System.Data.DataTable networkTable = SqlDataSourceEnumerator.Instance.GetDataSources();

			foreach (DataRow row in networkTable.Rows)
			{
				Server s = new Server();
				s.serverName = row["ServerName"].ToString();
				s.instance = row["InstanceName"].ToString();
				s.version = row["Version"].ToString();
				s.clustered = row["IsClustered"].ToString();
				servers.Add(s);
			}
			serversAvailable = servers;
		}

		/// <summary>
		/// Returns true if what() returns true before timeout
		/// </summary>
		bool waitUntil(Func<bool> what)
		{
			// Checks what() up to ten times and sleeps one second after each miss, so a false
			// result comes after about ten seconds.
			int timeout = 10; // seconds
			for (int i = 0; i < timeout; i++)
			{
				if (what())
				{
					return true;
				}
				Thread.Sleep(1000);
			}
			return false;
		}
		
		public NaviEditDatabaseSelect()
		{
			// The fields start from the current NaviEdit login; the server scan starts here, so it
			// may be done before the first click on the server button.
			DbLogin dbLogin = GetNaviEditCurrentDbLogin();
			auth = dbLogin.auth;
			server = dbLogin.SQLServerName;
			database = dbLogin.SQLDataBase;
			username = dbLogin.userName;
			password = dbLogin.passWord;
			startUpdateServerList();
		}

	}
}
