/*
 * Declares IDataSource, the contract NMOnlineConnection uses for data-source children it finds by
 * ID, queries for connectivity and disconnects.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils.AlvetroIO;
using NaviModel.NaviScan.Instruments;
using System.Net.Sockets;


using ESelectable = SelroNor.ESelectable;

namespace NaviModel.OnlineConnection
{
    public partial class NMOnlineConnection : IProjectPropertyOwner
    {
#region public Data Members

        #region Nested type: IDataSource

        /// <summary>
        /// wOnDataSource matches children on ID.
        /// </summary>
        public interface IDataSource
        {
            string ID { get; set; }
            string VERSION { get; set; }

            void Disconnect();
            bool IsConnected();
        }

#endregion

#endregion
    }
}
