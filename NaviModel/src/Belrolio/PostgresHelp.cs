using SelroNor;
using Alvetro.Postgres;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.Belrolio
{
	/**
	 * 
	 * Help with Postgres Stuff.
	 * 	
	 * 
	 */
	class PostgresHelp
	{
		public static void s_onPostgresDTM()
		{
			var frm = AutoForm.getFromUser<PostgresConnectionForm>("Connection to Postgres Server");
			// A null form ends the command before any connection to the server is made.
			if (frm == null)
			{
				return;
			}
			var host = frm.pci;

			var dbs = new List<string>();
			dbs.Add("Name");
			dbs.Add("Size");
			var rows = PostgresUtils.getAllDatabases(host.host, host.login, host.password);
			// The two strings are the column headers of the selection list. Each selected index
			// points into rows, whose first column is the database name.
			var selrows = EUtil.listSelectMultiple(dbs, rows, "Select DTM's");
			if (selrows == null) return;

			foreach (var rowindex in selrows)
			{
				string server = host.host;
				string login = host.login;
				string password = host.password;
				string dbname = rows[rowindex][0];
				// The survey's file name is the database name with _postGres appended.
				string fn = dbname + "_postGres";
				var db = new DBSurvey();
				db.SetDB(new NaviModelDBPostgresZOrder(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(), server, login, password, dbname, fn));
				SurveysManager manager = GlobalSingleton.DataModel.GetManager<SurveysManager>(true);
				manager.AddChild(db);
			}
		}

		public class PostgresConnectionInfo
		{
			public string host = "10.7.14.203";
			public string login = "postgres";
			public string password = "<password>";
		}

		public class PostgresDBInfo
		{
			public bool overwrite = true;
		}

		public class PostgresConnectionForm : AutoForm.Host
		{
			public PostgresConnectionInfo pci = new PostgresConnectionInfo();
			public void ExposeGui(AutoControl.Handler v)
			{
				// The third argument is ERROR only while the field is null; otherwise it is null.
				v.String("Server", ref pci.host, pci.host == null ? "ERROR" : null);
				v.String("Login", ref pci.login, pci.login == null ? "ERROR" : null);
				v.String("Password", ref pci.password, pci.password == null ? "ERROR" : null);
			}
		}

		public class PostgresCreateDBConnectionForm : AutoForm.Host
		{
			public PostgresConnectionInfo pci = new PostgresConnectionInfo();
			public PostgresDBInfo dbi = new PostgresDBInfo();
			public void ExposeGui(AutoControl.Handler v)
			{
				v.String("Server", ref pci.host, pci.host == null ? "ERROR" : null);
				v.String("Login", ref pci.login, pci.login == null ? "ERROR" : null);
				v.String("Password", ref pci.password, pci.password == null ? "ERROR" : null);
				v.Check("Overwrite", ref dbi.overwrite);
			}
		}
	}
}
