using System;
using System.Net;

using Alvetro.Utils.AlvetroIO;

namespace NaviModel
{
  

    public class EOnlineSceneServerConnection
    {
        /// <summary>
        /// String identifyer for uri, also this
        /// should never be changed since some 
        /// software allready has been released to
        /// understand this
        /// </summary>
        public static string SceneServerProtocolIdentifyer = "sceneserver://";
        private IPEndPoint m_oRemoteIPEndPoint = null; // the sceneserver to connect to
        private string m_serverURLStr = string.Empty; // string of the uri used which was given to us
        private string m_oRemoteIPEndPointLogicName = string.Empty; // it might not allways be we know the ip adress 

        /// <summary>
        /// A bad address is swallowed here, leaving the endpoint null until a valid URL is set.
        /// </summary>
        public EOnlineSceneServerConnection(string sceneserver)
        {
            try
            {
                parseSSURL(sceneserver);
            }
            catch
            {
            }
        }
        public string SceneServerURL
        {
            get { return m_serverURLStr; }
            set
            {
                try
                {
                    // The stored string changes only when parsing yields an endpoint; a failed
                    // parse can still have replaced the endpoint and logic name.
                    if (parseSSURL(value))
                        m_serverURLStr = value;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Throws if no address has been parsed yet, since the endpoint is then null.
        /// </summary>
        public IPAddress SceneServerIPAddress { get { return m_oRemoteIPEndPoint.Address; } }
        public int SceneServerPort { get { return m_oRemoteIPEndPoint.Port; } }
        public string SceneServerLogicName { get { return m_oRemoteIPEndPointLogicName; } }

        /// <summary>
        /// Parse uri in variable to update the IPEndpoint and the logic name,
        /// also this can throw exception but is not wrapped inside a try catch sentens 
        /// so please handle exceptions when using this function in the future
        /// </summary>
        private bool parseSSURL(string ssConn)
        {
            // The identifier only has to appear somewhere, but the first identifier-length
            // characters are removed regardless of where it occurs.
            if (!ssConn.Contains(EOnlineSceneServerConnection.SceneServerProtocolIdentifyer))
                throw new InvalidOperationException("Unable to parse SceneServer IP number: " + ssConn + " protokol specification must follow syntax: sceneserver://<IP Number>:<Port>");

            //remove the Online Protocol Definition
            string[] logkeys = ssConn.Remove(0, EOnlineSceneServerConnection.SceneServerProtocolIdentifyer.Length).Split('/');

            string endpoint = string.Empty;
            string logicName = string.Empty;
            if (logkeys.Length > 0)
                endpoint = logkeys[0];
            if (logkeys.Length > 1)
                logicName = logkeys[1];


            m_oRemoteIPEndPoint = AlvetroSocket.parseEndpoint(endpoint);
            this.m_oRemoteIPEndPointLogicName = logicName;

            // False means the endpoint part could not be turned into an address, and the old
            // endpoint has already been overwritten with null.
            return m_oRemoteIPEndPoint != null;
        }
        /// <summary>
        /// This function returns the results bye searching for our desired search on the network for a scene server. 
        /// It wont do anything if we are not online, so we need to keep track insted whether a bool value if not connected to the server
        /// </summary>
        /// <returns></returns>
        public AlvetroOnline.searchResult toIPEndPointSearchResult()
        {
            try
            {
                // Disposed after the search, including on an early return from inside the loop.
                using (AlvetroOnline sc = new AlvetroOnline())
                {
                    foreach (AlvetroOnline.searchResult r in sc.SearchServers())
                    {
                        // Address and port must both match before the logic name is even
                        // considered.
                        if (((IPEndPoint)r).Address.Equals(this.SceneServerIPAddress))
                        {
                            if (((IPEndPoint)r).Port.Equals(this.SceneServerPort))
                            {
                                // we found a match, determin whether to return now or wait for match of logical name
                                if (string.Compare(this.SceneServerLogicName, string.Empty, StringComparison.Ordinal) == 0)
                                {
                                    //we have no logic name specified
                                    Alvetro.Utils.ECrashLog.sLogMessage("IPEndpoint Search, No logical Name specified. Using first match on IP and Port number: " +
                                        r);
                                    // With no logic name, the first server on that address and
                                    // port wins, in the order the search returns them.
                                    return r;
                                }
                                else
                                {
                                    //we have logic name, with this specified we need to match logic name 
                                    if (string.Compare(this.SceneServerLogicName, r.logicName, StringComparison.Ordinal) == 0)
                                    {
                                        //if both df on logical name, ip and port number we have a match secure
                                        Alvetro.Utils.ECrashLog.sLogMessage("IPEndpoint Search, Logical Name specified. Using first match on Logic Name, IP and Port number: " +
                                          r);
                                        // Ordinal, case-sensitive comparison, so names differing
                                        // only in case do not match.
                                        return r;
                                    }
                                }
                            }
                        }
                    }
                    // Null means no match; it also covers a missing endpoint, which throws and is
                    // caught below.
                    return null;
                }
            }
            catch (Exception)
            {

                return null;
            }

        }
    }
}
