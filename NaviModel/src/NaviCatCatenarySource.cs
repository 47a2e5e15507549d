/*
 * Receives catenary line packages from a CatenaryReader connected to a scene server and mirrors
 * them as child line containers in the model tree. AttachEvents builds the endpoint, subscribes to
 * the connection's disconnect event, creates the reader and hooks its OnData. OnData routes each
 * package by type: segments go to a container found or created by GUID, and single or full clears
 * remove children, after which the package's update time is recorded. Every change to m_Children
 * runs through GlobalSingleton.MF_Invoke. Stop, Disconnect and the disconnect event halt the
 * reader and unhook events, and ResetConnection replaces the reader for a new connection.
 */
using static SelroNor.dynamicGridContent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Alvetro.NaviCat.Online;
using SelroNor;
using Alvetro.Common.ESerializer;
using NaviModel.OnlineConnection;
using NaviModel.NaviCat;
using static NaviModel.NaviCat.NaviCatOnline;
using Alvetro.Utils;

namespace NaviModel
{
    class NaviCatCatenarySource : ENMSelectable, NMOnlineConnection.IDataSource
    {
        /// <summary>
        /// Wraps the lambdas handed to GlobalSingleton.MF_Invoke.
        /// </summary>
        private delegate void simpleDel();

        private IPEndPoint remote = null;
        private NMOnlineConnection onlineConn;
        private CatenaryReader reader;
        private int port = -1;
        private AddressFamily addressFamily = AddressFamily.InterNetwork;
        private string _ID = string.Empty;
        private string readerVersion = string.Empty;
        private DateTime m_lastUpdateTime = DateTime.MinValue;
        private string _Version = string.Empty;
        private string TYPE = string.Empty;

        /// <summary>
        /// The base name "NaviCat Catenary" is the label passed to ENMSelectable, and every
        /// connection field starts empty, so no reader exists until AttachEvents runs.
        /// </summary>
        public NaviCatCatenarySource()
            : base("NaviCat Catenary")
        {
           port = -1;
           remote = null;
           addressFamily = AddressFamily.InterNetwork;
           _ID = string.Empty;
           readerVersion = string.Empty;
           onlineConn = null;
           reader = null;
        }

        /// <summary>
        /// Chains to the empty constructor and then overwrites the fields; AttachEvents must come
        /// last because getURI and the CatenaryReader read port, remote, addressFamily and
        /// readerVersion.
        /// </summary>
        public NaviCatCatenarySource(NMOnlineConnection onlineConn, AddressFamily addressFamily, int port, IPEndPoint remote, string id, string version): this()
        {
            this.port = port;
            this.remote = remote;
            this.addressFamily = addressFamily;
            this._ID = id;
            this.readerVersion = version;
            AttachEvents(onlineConn);
        }

        #region Serialization

        public static string s_GetTypeName()
        {
            return "NaviCatCatenarySource";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // These key strings name the stored values, so they must stay unchanged for saved data
            // to load; a missing port reads back as 5555.
            ser.SerializeEnum<AddressFamily>(ref this.addressFamily, "AdressFamily", AddressFamily.InterNetwork);
            ser.SerializeInt(ref this.port, "Port", 5555);
            ser.SerializeString(ref this._ID, "ID", string.Empty);
            ser.SerializeString(ref this.readerVersion, "Version", string.Empty);
            ser.SerializeDateTime(ref this.m_lastUpdateTime, "LastUpdateTime", DateTime.MinValue);
        }
        #endregion

        #region BinarySourceInterface

        /// <summary>
        /// Handler for the connection's OnDisconnecting event, hooked in AttachEvents.
        /// </summary>
        public void OnDisconnecting(object obj)
        {
            Stop();
        }

        /// <summary>
        /// When remote is null it is built from conn.remoteIP, so conn must be non-null in that
        /// case; the null check below only guards the event subscription.
        /// </summary>
        void AttachEvents(NMOnlineConnection conn)
        {
            this.onlineConn = conn;
            if (this.remote == null)
            {
                this.remote = new IPEndPoint(conn.remoteIP, port);
            }

            if (this.onlineConn != null)
            {
                this.onlineConn.OnDisconnecting += OnDisconnecting;
            }
            this.reader = new CatenaryReader(getURI(), addressFamily, readerVersion); this.reader.OnData += OnData;
        }
        /// <summary>
        /// Unhooks both handlers but neither stops nor clears the reader.
        /// </summary>
        void DetachEvents()
        {
            if (this.reader != null)
            {
                this.reader.OnData -= OnData;
            }
            if (this.onlineConn != null)
            {
                this.onlineConn.OnDisconnecting -= OnDisconnecting;
            }
        }

        /// <summary>
        /// The reader is stopped before the handlers are unhooked.
        /// </summary>
        void Stop()
        {
            if (this.reader != null)
            {
                this.reader.stop();
            }
            DetachEvents();
        }

        /// <summary>
        /// The old reader is stopped and dropped before a new one is made; remote stays set from
        /// the first attach, so the new connection's remoteIP is used only if remote was never set.
        /// </summary>
        public void ResetConnection(NMOnlineConnection onlineConnection)
        {
            if (this.reader != null)
            {
                this.reader.stop();
                this.reader = null;
            }
            this.AttachEvents(onlineConnection);
        }

        #endregion

        #region Socket Events

        /// <summary>
        /// NaviCat package name for a container is the name of object
        /// </summary>
        /// <param name="ncPck"></param>
        private void OnData(Alvetro.NaviCat.Online.CatenaryPackage ncPck)
        {
            // Package types not listed here are ignored, but the update time is still recorded.
            switch (ncPck.packageType)
            {
                case CatenaryPackageTypes.LineSegment:
                    processLines(ncPck);
                    break;

                case CatenaryPackageTypes.LineClear:
                    clearLine(ncPck.GUID);
                    break;

                case CatenaryPackageTypes.LineClearAll:
                    clearAllLines();
                    break;
            }
            // Runs only after dispatch, so a package whose processing throws leaves the previous
            // update time.
            lastUpdateTime = ncPck.UpdateTime;
        }

        void clearAllLines()
        {
            // Removes every child, not only line containers.
            GlobalSingleton.MF_Invoke(new simpleDel(() =>
            {
                m_Children.Clear();
                this.Refresh(this);
            }
            ));
        }

        void clearLine(string guid)
        {
            GlobalSingleton.MF_Invoke(new simpleDel(() =>
            {
                // The search runs from the last child backward, removes only the first container
                // matching the GUID under ordinal comparison, refreshes, and stops.
                if (m_Children.Count <= 0)
                    return;
                lock (m_Children)
                {
                    for (int i = m_Children.Count - 1; i >= 0; i--)
                    {
                        var q = m_Children[i];
                        if (q is OnlineCatenaryLineCntr && string.Compare(((OnlineCatenaryLineCntr)q).LineContainerGUID, guid, StringComparison.Ordinal) == 0)
                        {
                            m_Children.Remove(q);
                            this.Refresh(this);
                            return;
                        }
                    }
                }
            }
            ));


        }

        void sortLines()
        {
            GlobalSingleton.MF_Invoke(new simpleDel(() =>
            {
                if (m_Children.Count <= 0)
                    return;
                // Sorting happens under the same lock on m_Children that clearLine uses.
                lock (m_Children)
                {
                    this.sortChildren();
                    this.Refresh(this);
                }
            }
            ));
        }

        #endregion

        #region ContextMenu
        //------------------------------
        //CONTEXT MENUS METHODS
        //------------------------------
        public override bool HasContextMenu()
        {
            return true;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            items.Add("Clear All Lines");
            items.Add("Sort Lines");
            items.Add("Export All Lines as Wavefront OBJ");
        }


        public override int OnContextMenuCommand(int nIndex)
        {
            // Each test decrements nIndex, so items 0, 1 and 2 map to clear, sort and export and
            // the result is the index shifted by three: 1 gives -2 (handled), 5 gives 2 for later
            // items.
            if (nIndex-- == 0)
                OnLineClearAll();
            if (nIndex-- == 0)
                OnLineSort();
            if (nIndex-- == 0)
                OnSaveAsOBJ();
            return nIndex;
        }

        public void OnSaveAsOBJ()
        {
            var pps = new List<PolylineCollectionParameters>();
            try
            {
                // Each child is cast to OnlineCatenaryLineCntr; a child of another type throws,
                // the error is shown, and the export goes on with the polylines collected so far.
                foreach (OnlineCatenaryLineCntr osw in this.m_Children)
                    pps.Add(osw.getPolylines(null));
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError(ex.Message, "An error has occured");
            }
            // The export goes through this object's own getPolylines result with the collected
            // list.
            getPolylines(null).onSaveAsObj(pps);
        }

        public void OnLineClearAll()
        {
            clearAllLines();
            // Refreshes again after the invoked clear.
            this.Refresh(this);
        }

        public void OnLineSort()
        {
            sortLines();
            this.Refresh(this);
        }
        #endregion


        void processLines(Alvetro.NaviCat.Online.CatenaryPackage ncPck)
        {
            // The lookup and the creation both run through MF_Invoke; the second invoke uses
            // lineCntr, which the first delegate assigns, so the creation must have run before it.
            OnlineCatenaryLineCntr lineCntr = wGetOnlineCatenaryLineCntrObject(ncPck.GUID);
            if (lineCntr == null)
            {
                GlobalSingleton.MF_Invoke(new simpleDel(() =>
                {
                    // New containers are always the V2 type, keyed by the package GUID and
                    // labelled with its name.
                    OnlineCatenaryLineCntr x = new OnlineCatenaryLineCntrV2(ncPck.GUID, ncPck.Name);
                    AddChild(x);
                    this.Refresh(this);
                    lineCntr = x;
                }
                ));
            }
            try
            {
                GlobalSingleton.MF_Invoke(new simpleDel(() =>
                {
                    lineCntr.processPackage(ncPck);
                }));
            }
            catch (NaviCatOnlineException ex)
            {
                // The failing package's name and GUID are logged before the exception is rethrown
                // to OnData's caller.
                GlobalSingleton.LogMessage("Error processing catenary package" + ncPck.Name + " (" + ncPck.GUID + "): " + ex.Message);
                throw ex;
            } 
        }

        /// <summary>
        /// Linear search over the children on the invoked thread; res is filled inside the delegate
        /// and is null when no container has that GUID.
        /// </summary>
        private OnlineCatenaryLineCntr wGetOnlineCatenaryLineCntrObject(string id)
        {
            OnlineCatenaryLineCntr res = null;
            GlobalSingleton.MF_Invoke(new simpleDel(() =>
            {
                foreach (ESelectable es in m_Children)
                {
                    if (es is OnlineCatenaryLineCntr)
                    {
                        OnlineCatenaryLineCntr olcl = (OnlineCatenaryLineCntr)es;
                        if (olcl.LineContainerGUID.CompareTo(id) == 0)
                        {
                            res = olcl;
                            break;
                        }
                    }
                }
            }
            ));
            return res;
        }

        private string getURI()
        {
            // The port field is used, not remote.Port, so the two can differ.
            return "sceneserver://" + remote.Address?.ToString() + ":" + port.ToString();
        }

        #region DATA Members
        public DateTime lastUpdateTime
        {
            get
            {
                return this.m_lastUpdateTime;
            }
            set
            {
                this.m_lastUpdateTime = value;
            }
        }

        /// <summary>
        /// The grid row "Update Time" binds to this property by name, so renaming it breaks that
        /// row; the format gives, e.g., "2020/01/31 14:05:09".
        /// </summary>
        public string LastUpdateTimeStr
        {
            get
            {
                return this.m_lastUpdateTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        public string ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                this._ID = value;
            }
        }

        public string VERSION
        {
            get
            {
                return this._Version;
            }
            set
            {
                this._Version = value;
            }
        }
        #endregion
        #region IDataSource

        public void Disconnect()
        {
            Stop();
        }

        public bool IsConnected()
        {
            // Counts as connected whenever the parent is not an NMOnlineConnection; otherwise it
            // mirrors the parent's state.
            return !(this.m_Parent is NMOnlineConnection) || ((NMOnlineConnection)this.m_Parent).IsConnected;
        }
        #endregion


        /// <summary>
        /// Stops the reader when the node is removed; the event handlers stay attached.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            if (reader != null)
            {
                reader.stop();
            }
        }

        /// <summary>
        /// Lets the user delete individual line containers.
        /// </summary>
        protected override bool canRemoveChildren()
        {
            return true;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addDateTime("Update Time", "LastUpdateTimeStr").setReadOnly(true).setCategory("Online", -1);
        }

    }
}
