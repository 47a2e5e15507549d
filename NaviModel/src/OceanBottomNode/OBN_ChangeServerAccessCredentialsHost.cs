/*
 * Lets a user enter new credentials for the OBN dataset server at a given address and port, checks
 * them by connecting, then stores them. ShowDialog records the address and opens the form, and
 * ExposeGui binds the user and password fields and the Submit button. Submit connects, reloads
 * saved credentials and adds the new entry. It sets Success and closes only if every step passes.
 */
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.OceanBottomNode.ServerAccessStorage;
using System;
using System.Net;
using System.Windows.Forms;

namespace NaviModel.OceanBottomNode
{
    public class OBN_ChangeServerAccessCredentialsHost : SelroNor.AutoForm.Host
    {
        public int Port = 0;
        public string ObnServerUser = string.Empty;
        public string ObnServerPassword = string.Empty;
        public IPAddress IPAddress = IPAddress.Any;
        public bool Success = false;
        SynefenDatabaseClient obnClient = new SynefenDatabaseClient();
        SelroNor.AutoForm form;

        public int ShowDialog(IPAddress ip, int port)
        {
            IPAddress = ip;
            Port = port;
            // Kept in a field so the submit handler can close the dialog once the credentials are
            // saved.
            this.form = new SelroNor.AutoForm(this, "Change OBN server credentials", 300, false, null, null, 600);
            return this.form.ShowDialog("", null);
        }
        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            v.String("Server address", IPAddress.ToString() + ":" + Port.ToString());
            // Bound by ref, so typed text lands in the fields the submit handler reads.
            v.String("Username", ref ObnServerUser, null, true, null, true);
            v.String("Password", ref ObnServerPassword, null, true, null, true);
            v.Button("Submit", OnObnChangeCredentials);
        }
        void OnObnChangeCredentials()
        {
            var toShow = string.Empty;
            Cursor.Current = Cursors.WaitCursor;
            // Connecting first means credentials the server rejects are never saved.
            var OK = this.obnClient.Connect(IPAddress.ToString(), this.Port, ObnServerUser, ObnServerPassword, out toShow);
            if (!OK)
            {
                EMessageBox.Show(toShow, "Failed to connect to OBN dataset server", MessageIcon.Error);
                Cursor.Current = Cursors.Default;
                return;
            }
            // Loads the saved credentials to make sure they are not changed by something else while we were entering the new credentials
            if (!ServerAccessInfoService.Instance.Load(out toShow))
            {
                EMessageBox.Show(toShow, "Failed to load existing OBN dataset server credentials", MessageIcon.Error);
                Cursor.Current = Cursors.Default;
                return;
            }
            var newServerAccessInfo = new ServerAccessInfo() { ServerAddress = this.IPAddress, Port = this.Port, User = this.ObnServerUser, Password = this.ObnServerPassword };
            if (!ServerAccessInfoService.Instance.AddServerAccessInfo(newServerAccessInfo, out toShow, true))
            {
                // A save failure keeps the dialog open with Success still false, although the
                // connection worked.
                EMessageBox.Show("The changed credentials might not be remembered for net time.\nDetailed errro: " + toShow, "Failed to save OBN dataset server credentials", MessageIcon.Warning);
                Cursor.Current = Cursors.Default;
                return;
            }
            Cursor.Current = Cursors.Default;
            // Set only after a successful save, so the caller can check it after ShowDialog
            // returns.
            Success = true;
            ((Form)this.form).Close();
        }
    }
}
