/*
 * Keeps a file of navigational static objects as children, together with a list of remote mirrors
 * that record whether each host holds the file. After loading, saving or serialization, each child
 * that implements the navigatable static object interface gets the file's path relative to the
 * data model, and serialization then asks the sync root for details from the master. CompareFiles
 * pairs STATICOBJECT elements by position in two XML files and builds a text report of their
 * differences, skipping inner elements whose names contain "visible" or "color". On master or
 * supervisor nodes, a timer dirty check over the child count raises a flag asking for the project
 * to be saved.
 */
using System;
using System.Linq;
using System.Xml.Linq;
#pragma warning disable 659

namespace NaviModel
{
    public class NaviPacStaticObjectFile : ETopping
    {
        /// <summary>
        /// Starts as an empty mirror list; the setter replaces the whole object, not its entries.
        /// </summary>
        private RemoteMirrors remotes = new RemoteMirrors();

        public RemoteMirrors Remotes
        {
            get => remotes;
            set => remotes = value;
        }

        public string Name => EModel.Name;

        public virtual bool Reload()
        {
            return Load();
        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Download From Master");
            items.Add("Refresh");
        }
        /// <summary>
        /// The base consumes its own menu items and returns the index relative to the items added
        /// here, so 0 means "Download From Master" and 1 means "Refresh", matching the order in
        /// GetContextMenuItems. For example, 1 fails the first test and becomes 0, then runs
        /// Reload; the value returned is shifted by two for any subclass items.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) DownloadFromMaster();
            if (nIndex-- == 0) Reload();

            return nIndex;
        }

        public virtual void SaveFile()
        {
            OnFinishedLoadingOrSaving();
        }
        /// <summary>
        /// The order matters: base serialization fills the children before their relative paths are
        /// set, and only then are master details requested.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            OnFinishedLoadingOrSaving();

            SyncRoot.GetDetailsFromMaster();
        }

        /// <summary>
        /// The relative path comes from selFileInfo.filepath each time; children that do not
        /// implement the interface are left untouched.
        /// </summary>
        protected virtual void OnFinishedLoadingOrSaving()
        {
            for (int i = 0; i < m_Children.Count; ++i)
            {
                NaviPacStaticObjects.INavigatableStaticObject naviStatic = m_Children[i] as NaviPacStaticObjects.INavigatableStaticObject;
                if (naviStatic != null)
                {
                    naviStatic.SetRelativePath(GlobalSingleton.DataModel.getRelativePath(selFileInfo.filepath));
                }
            }
        }

        /// <summary>
        /// f1 is treated as the remote file and f2 as the master, since CompareXElement reports a
        /// missing second argument as "not in Master file". Any exception, such as a file that
        /// fails to load, gives a fixed error string instead of a partial report.
        /// </summary>
        protected override string CompareFiles(string f1, string f2)
        {
            string ErrorData = "";
            try
            {
                XDocument xmlFileOne = XDocument.Load(f1);
                XDocument xmlFileTwo = XDocument.Load(f2);
                var ListFileOne = xmlFileOne.Descendants("STATICOBJECT").ToList();
                var ListFileTwo = xmlFileTwo.Descendants("STATICOBJECT").ToList();
                // The larger STATICOBJECT count drives the loop, so extra objects in either
                // file are reported.
                for (int i = 0; i < Math.Max(ListFileOne.Count, ListFileTwo.Count); i++)
                {
                    XElement newOutsideElement = null;
                    if (ListFileOne != null && i >= 0 && ListFileOne.Count > i)
                    {
                        newOutsideElement = ListFileOne[i];
                    }
                    XElement masterOutsideElement = null;
                    if (ListFileTwo != null && i >= 0 && ListFileTwo.Count > i)
                    {
                        masterOutsideElement = ListFileTwo[i];
                    }
                    if (masterOutsideElement == null && newOutsideElement == null)
                    {
                        return ErrorData;
                    }

                    // With property set to false, a missing object is reported as "Waypoint", and
                    // two present but different outer elements add nothing here; their differences
                    // come from the inner comparison below.
                    ErrorData = CompareXElement(masterOutsideElement, newOutsideElement, ErrorData, false);


                    //compare insides
                    var ListNewInside = newOutsideElement?.Descendants().ToList();
                    var ListMasInside = masterOutsideElement?.Descendants().ToList();
                    // Inner elements are compared only when both files have this object; a
                    // one-sided object was already reported above.
                    if (ListMasInside != null && ListNewInside != null)
                    {

                        // The loop runs over the remote object's descendants at every depth, so
                        // inner elements that exist only in the master are not reported.
                        for (int j = 0; j < ListNewInside.Count(); j++)
                        {
                            XElement newInsideElement = null;
                            if (ListNewInside != null && j >= 0 && ListNewInside.Count > j)//in case of corruption
                            {
                                newInsideElement = ListNewInside[j];//avoid Null pointer exception finding file
                            }
                            else
                            {
                                return ErrorData; //in case of corruption
                            }
                            // The match is a lower-cased substring test, so any name containing
                            // these words, not only exact ones, is skipped.
                            if (newInsideElement.Name.ToString().ToLower().Contains("visible") || newInsideElement.Name.ToString().ToLower().Contains("color"))
                            {
                                continue;
                                //dont check if it is visability value
                                //dont check if it is color value
                                //These need to be ignored as they are editable for minesite use
                            }
                            // The inner element is matched by name and by its occurrence among
                            // elements of that name, so repeated names pair up in order.
                            int occurrence = ListNewInside.Take(j).Count(e => e.Name == newInsideElement.Name);
                            // For example, if the remote object has Point, Point, Name, then at j
                            // = 1 the occurrence is 1 and the second master Point is chosen; when
                            // the master has fewer, ElementAtOrDefault gives null and the element
                            // is reported as not in the master.
                            XElement masterInsideElement = masterOutsideElement != null ? masterOutsideElement.Descendants(ListNewInside[j].Name).ElementAtOrDefault(occurrence) : null;//avoid Null pointer exception finding file
                            if (newInsideElement != null || masterInsideElement != null)
                            {
                                ErrorData = CompareXElement(masterInsideElement, newInsideElement, ErrorData);//inside element
                            }
                        }
                    }
                }

                // An empty result means no differences were found.
                if (string.IsNullOrEmpty(ErrorData))
                {
                    ErrorData = "Files Match" +
                        "(Ignoring Visible, and Color properties)";
                }
                return ErrorData;
            }
            catch
            {
                return "Error, Could not compare files";
            }

        }
        /// <summary>
        /// element2 is the master side and element1 the remote side; the report accumulated so far
        /// comes in as error and is returned with any new lines appended.
        /// </summary>
        private static string CompareXElement(XElement element2, XElement element1, string error, bool property = true)
        {
            //return Property does not match
            if (element2 == null)
            {
                var tempp = property ? element1?.ToString() : "Waypoint";
                error += tempp + "\t\tnot in Master file" + "\n";
                return error;
            }

            if (element1 == null)
            {
                var temprr = property ? element2?.ToString() : "Waypoint";
                error += temprr +
                     "\t\tnot in Remote file" + "\n";
                return error;
            }

            // Both elements are compared by their full XML text, including attributes and
            // descendants, so any textual difference counts as a mismatch.
            if (element1.ToString().Equals(element2.ToString()))
            {
                return error;
            }
            // A differing property is reported as the value of the first Name element under its
            // parent, followed by the remote XML and then the master XML.
            if (property)
            {
                error += "\n";
                error += element1.Parent?.Descendants("Name").FirstOrDefault()?.Value;
                error += element1 + "\n";
                error += element2 + "\n";
            }
            return error;
        }

        public virtual void OnMetadataChanged()
        {

        }
        /// <summary>
        /// Nodes that are neither master nor supervisor return the base result without the dirty
        /// check.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool apply = base.OnTimer(ticks);
            if (!SyncRoot.IsMaster() &&
                !SyncRoot.IsSupervisor())
                return apply;

            // The check is skipped while a project is loading; a detected change only sets a flag
            // for the save to be picked up elsewhere.
            if (!DataModel.loadingProject && Alvetro.Common.Utils.DirtyCheck.begin(this, "AA").add(m_Children.Count).isDirty())
            {
                Alvetro.Common.Utils.Temp.setBool("SaveProjectDueToRevisionNumberIncrement", true);
            }

            return apply;
        }

        public override bool Equals(object obj)
        {
            var o = obj as NaviPacStaticObjectFile;
            if (o == null)
            {
                return false;
            }
            // RemoteMirrors defines no == operator, so Remotes is compared by reference here.
            return FilePath == o.FilePath && Name == o.Name && Remotes == o.Remotes;
        }

        protected bool Equals(NaviPacStaticObjectFile other)
        {
            return string.Equals(selFileInfo.filepath, other.selFileInfo.filepath) && Equals(GUID, other.GUID) &&
                   Equals(remotes, other.remotes);
        }

        /// <summary>
        /// Combines the file path, GUID and mirror list with the multiplier 397; a null path or
        /// list contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = selFileInfo.filepath != null ? selFileInfo.filepath.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ GUID.GetHashCode();
            hashCode = (hashCode * 397) ^ (remotes != null ? remotes.GetHashCode() : 0);
            return hashCode;
        }

        /// <summary>
        /// Sets the revision number on the remote-controlled HMD to zero.
        /// </summary>
        public void ResetRevisionNumber()
        {
            SetRevisionNumberOnRemoteControlledHMD(0);
        }

        /// <summary>
        /// Holds one entry per host name, merged by Add.
        /// </summary>
        public class RemoteMirrors
        {
            private System.Collections.Generic.List<RemoteMirror> remotes = new System.Collections.Generic.List<RemoteMirror>();

            /// <summary>
            /// Gets or sets the remotes.
            /// </summary>
            /// <value>
            /// The remotes.
            /// </value>
            public System.Collections.Generic.List<RemoteMirror> Remotes
            {
                get => remotes;
                set => remotes = value;
            }

            /// <summary>
            /// A mirror is added only if no entry has a matching HostName. Otherwise the entry found by a
            /// case-insensitive HostName match gets its SeenAt and HasFile updated.
            /// </summary>
            public void Add(RemoteMirror remote)
            {
                // A new instance with the same host name, ignoring case, is merged, not appended.
                var index = Remotes.FindIndex(r => r != null && remote != null && string.Equals(r.HostName, remote.HostName, StringComparison.OrdinalIgnoreCase));
                // A null remote matches no entry, so it is appended.
                if (index < 0)
                {
                    Remotes.Add(remote);
                    return;
                }

                // update existing remote
                if (remote.HostName != null && Remotes[index] != null)
                {
                    Remotes[index].SeenAt = remote.SeenAt;
                    Remotes[index].HasFile = remote.HasFile;
                }
            }

            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            /// <summary>
            /// List&lt;T&gt; does not override Equals, so this compares list references.
            /// </summary>
            protected bool Equals(RemoteMirrors other)
            {
                return Equals(remotes, other.remotes);
            }

            public override int GetHashCode()
            {
                // Uses the list's reference hash, not a hash of its entries.
                return remotes == null ? 0 : remotes.GetHashCode();
            }

            public class RemoteMirror
            {
                public RemoteMirror(string hostName, DateTime seenAt, bool hasFile)
                {
                    HostName = hostName;
                    SeenAt = seenAt;
                    HasFile = hasFile;
                }

                public string HostName { get; set; }
                public DateTime SeenAt { get; set; }
                public bool HasFile { get; set; }

                public override bool Equals(object obj)
                {
                    return base.Equals(obj);
                }

                public override int GetHashCode()
                {
                    return HostName == null ? 0 : HostName.GetHashCode();
                }

                /// <summary>
                /// Host names match ignoring case; other must not be null.
                /// </summary>
                public bool Equals(RemoteMirror other)
                {
                    return string.Equals(HostName, other.HostName, StringComparison.OrdinalIgnoreCase);
                }

                public override string ToString()
                {
                    return HostName;
                }
            }
        }
    }
}
