using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using NaviModel;
using NaviModel.SVToolbox;
using SelroNor;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsO
{
    /// <summary>
    /// Steps of the J58/J61/N67/O68 job tests beside the main window's own: a peer on a port of 127.0.0.1 picked in the
    /// program's connect dialog, and the SV toolbox on a survey.
    /// </summary>
    static class Steps
    {
        /// <summary>
        /// Clicks a tree node's context item as MainWindow.Context does, but waiting on the window's thread, so that what the
        /// item raises comes back here (Mono keeps what a BeginInvoke'd call raises to itself).
        /// </summary>
        public static Exception ContextNow(ESelectable node, string item) => Record.Exception(() => W.Do(() => W.ContextItem(node, item).PerformClick()));

        /// <summary>What the connect dialog's OK does with the server picked: EOnline.ConnectToServer of its announcement.</summary>
        public static void Connect(int port, string protocol, string name)
        {
            var pkt = new AlvetroOnline.onlinePacket('A', 1);
            pkt.keyVal["PROTOCOL"] = protocol;
            pkt.keyVal["NAME"] = name;
            W.Do(() => DM.GetManager<EOnline>(true).ConnectToServer(new AlvetroOnline.searchResult(new IPEndPoint(IPAddress.Loopback, port), pkt)));
        }

        /// <summary>"svtoolbox", its two lists (the survey, then its blocks) answered with the named survey and its .xyz blocks; the toolbox.</summary>
        public static SVToolboxManagerUI Toolbox(string survey)
        {
            W.Answer();
            W.Form.BeginInvoke(new Action(() => DM.OnLogWindowUserCommand("svtoolbox")));
            for (int k = 0; k < 2; k++)
            {
                var list = W.Until(() => Application.OpenForms.OfType<ListSelectWindow>().FirstOrDefault(f => f.Visible));
                W.Do(() =>
                {
                    foreach (ListViewItem i in list.getListSelectControl().listView1.Items)
                        i.Checked = i.Text == survey || i.Text.EndsWith(".xyz");
                    ((Button)list.AcceptButton).PerformClick();
                });
                W.Wait(() => !list.Visible);
            }
            return W.Until(() => DM.getSelectable<SVToolboxManagerUI>());
        }
    }
}
