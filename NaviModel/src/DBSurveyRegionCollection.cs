/*
 * Groups survey regions into one child folder per region type name. addRegion gets that folder
 * from getFolder, then adds the region to it and refreshes it. getFolder either finds an existing
 * folder or creates and attaches a new one, and refreshes the collection when it does. Each folder
 * reports its polylines as read-only. When asked for polylines, it passes the request on to its
 * NMCleanedRegion children.
 */
using SelroNor;
using Alvetro.GeneralObject;

namespace NaviModel
{
    public class DBSurveyRegionCollection : ENMSelectable
    {
        public DBSurveyRegionCollection() : base("Regions")
        {
        }
        public void addRegion(DBSurveyRegion region)
        {
            var folder = getFolder(region.getRegionTypeName());
            if (folder == null)
            {
                return;
            }
            // The folder is refreshed after the child is added, so that the new region shows under
            // it.
            folder.AddChild(region);
            folder.Refresh();
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }

        private DBSurveyRegionType getFolder(string name)
        {
            // This is a linear scan of the folder children, matched on model name; if two folders
            // share a name, the first one wins.
            foreach (DBSurveyRegionType a in getSelectables<DBSurveyRegionType>())
            {
                if (a.EModel.Name == name)
                {
                    return a;
                }
            }
            // When no folder matches, one is created, attached with AddChildrenSafe and the
            // collection refreshed, so the next lookup for this name finds it.
            var result = new DBSurveyRegionType(name);
            this.AddChildrenSafe(result);
            Refresh();
            return result;
        }

        public class DBSurveyRegionType : ENMSelectable
        {
            public DBSurveyRegionType(string typeName)
                : base(typeName)
            {
            }

            public override bool CanRemoveChild(ESelectable sel)
            {
                return true;
            }

            /// <summary>
            /// The folder itself cannot be deleted, although CanRemoveChild lets any region be
            /// removed from it.
            /// </summary>
            public override bool canBeDeleted() { return false; }

            protected override void getPropertyFlags(PropertyFlags pf)
            {
                pf.hasVisible = false;
                pf.saveChildren = false;
            }

            public override bool getPolylineCollection(PolylineCollectionParameters pcp)
            {
                // The capabilities query reports that these polylines cannot be edited, cannot
                // change point count and are not a boundary.
                if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
                {
                    pcp.canApplyChanges = false;
                    pcp.canChangeNumberOfPoints = false;
                    pcp.isBoundary = false;
                    return true;
                }
                else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
                {
                    // Only NMCleanedRegion children contribute; each one adds its own polylines to
                    // the shared pcp.
                    foreach (NMCleanedRegion child in getSelectables<NMCleanedRegion>())
                    {
                        child.getPolylineCollection(pcp);
                    }
                    return true;
                }
                // Any other task is left unhandled and reported with false.
                return false;
            }
        }
    }
}
