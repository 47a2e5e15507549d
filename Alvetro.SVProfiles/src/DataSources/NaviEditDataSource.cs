/*
 * Reads sound-velocity profiles from a NEDBAccess database, reached either by server and database
 * names or by a login object. Connect creates the NEDBAccess handle, and every query after it uses
 * that handle. GetSvProfiles finds the folders to search under the root folder, walks each one
 * depth-first, and turns each SOUND_VEL block into an SVProfile with its depth samples and linked
 * block IDs. The profile queries are lazy iterators, so the database is read only as the caller
 * enumerates the result.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvetro.SVProfiles.DataSources
{
    public class NaviEditDataSource : ISVPDataSource
    {
        private string _serverName;
        private string _databaseName;
        private string _folderName;
        private NEDBAccess _neDataBase;

        private NEDBAccess.DbLogin _login;

        public NaviEditDataSource(string serverName, string databaseName, string folderName)
        {
            _serverName = serverName;
            _databaseName = databaseName;
            _folderName = folderName;
            // A null _login tells Connect to use the server and database names instead.
            _login = null;
        }

        public NaviEditDataSource(object login, string folderName)
        {
            // `as` gives null both for a null argument and for any object that is not a DbLogin,
            // so both cases throw.
            _login = login as NEDBAccess.DbLogin;
            if (_login == null)
            {
                throw new ArgumentException("Invalid login credentials provided");
            }
            _serverName = _login.SQLServerName;
            _databaseName = _login.SQLDataBase;
            _folderName = folderName;
        }


        public string SourceName
        {
            get
            {
                // For example, database "Survey" with folder "Lines" gives "Survey\Lines". A null
                // or empty folder gives the database name alone.
                if (!String.IsNullOrEmpty(_folderName))
                {
                    return _databaseName + @"\" + _folderName;
                }
                return _databaseName;
            }
        }

        /// <summary>
        /// Must run before GetSvProfiles or GetLinkedProfileIDList, because _neDataBase is assigned
        /// only here. Returns true only when the connection reports Open.
        /// </summary>
        public bool Connect()
        {
            if (_login != null)
            {
                _neDataBase = new NEDBAccess(_login);
            }
            else
            {
                _neDataBase = new NEDBAccess(_serverName, _databaseName);
            }


            if (_neDataBase.GetConnection().State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }


        public IEnumerable<ISVProfile> GetSvProfiles()
        {
            // With no folder name this lists only the root's direct subfolders. Otherwise it lists
            // every folder at any depth whose name matches _folderName.
            List<NaviEditFolder> naviEditFolderListForFoldername = GetNaviEditFolderList(NEDBAccess.rootFolder(_neDataBase.dbLogin), _folderName);
            foreach (NaviEditFolder folder in naviEditFolderListForFoldername)
            {

                IEnumerable<ISVProfile> profileList = GetSvProfilesInFolder(folder);
                foreach (ISVProfile svpProfile in profileList)
                {
                    yield return svpProfile;
                }
            }
        }

        /// <summary>
        /// Recursive method to get all SVProfiles in a folder
        /// </summary>
        private static IEnumerable<ISVProfile> GetSvProfilesInFolder(NaviEditFolder neFolder)
        {
            // Subfolders are handled first, so profiles from nested folders are yielded before
            // this folder's own blocks.
            List<NaviEditFolder> subFolderList = GetNaviEditFolderList(neFolder, string.Empty);
            foreach (NaviEditFolder subFolder in subFolderList)
            {

                IEnumerable<ISVProfile> profileList = GetSvProfilesInFolder(subFolder);
                foreach (ISVProfile svpProfile in profileList)
                {
                    yield return svpProfile;
                }
            }

            List<NaviEditBlock> blockList = neFolder.getDataBlocks();

            foreach (NaviEditBlock block in blockList)
            {

                // Blocks of other types are skipped and produce no profile.
                if (block.blockType == NEDBAccess.blockTypes.SOUND_VEL)
                {
                    DateTime timeStamp = block.StartTime;
                    Common.MGeometry.EVector3D position = new Common.MGeometry.EVector3D(block.tideXReference, block.tideYReference, block.tideZOffset);
                    ISVProfile svpProfile = new SVProfile(block.name, block.ID, position, timeStamp);


                    (double, double, double, double, double, double, double)[] db_svParametersAtDepth;
                    // Each tuple is one depth row. The depth becomes the sample key, and the other
                    // six values form that depth's samples.
                    db_svParametersAtDepth = block.getSoundVelocityAndCTDProfileForBlock(block);

                    foreach (var (depth, soundVelocity, pressure, density, salinity, conductivity, temperature) in db_svParametersAtDepth)
                    {

                        SVPSamplesAtDepth svpsAtDepth = new SVPSamplesAtDepth(soundVelocity, pressure, density, salinity, conductivity, temperature);
                        svpProfile.AddSVPSample(depth, svpsAtDepth);
                    }


                    // Linked IDs are set only when the status is positive. Otherwise the profile
                    // keeps its initial LinkedIDs.
                    int status = block.getLinkedSurveyBlockIDListForSvpBlock(block, out var linkedIDs);
                    if (status > 0)
                    {
                        svpProfile.UpdateLinkedIDs(linkedIDs);
                    }
                    


                    yield return svpProfile;

                }
            }
        }


        /// <summary>
        /// Finds all folders with the specified name below the root folder
        /// </summary>
        private static List<NaviEditFolder> GetNaviEditFolderList(NaviEditFolder rootFolder, string folderName)
        {
            System.Collections.Generic.List<NaviEditFolder> naviEditFolders = new List<NaviEditFolder>();
            // A null root gives an empty list rather than an exception.
            if (rootFolder == null)
            {
                return naviEditFolders;
            }
            
            // Whitespace-only names also take this branch, so no search by name is done.
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return rootFolder.getSubFolders();
              
            }

            List<NaviEditFolder> retVal = new List<NaviEditFolder>();
            // An explicit stack visits the subfolders at every depth. Results come in pop order,
            // so the last subfolder pushed is examined first.
            Stack<NaviEditFolder> stack = new Stack<NaviEditFolder>();

            List<NaviEditFolder> subFolders = rootFolder.getSubFolders();
            for (int i = 0; i < subFolders.Count; i++)
            {
                stack.Push(subFolders[i]);
            }
            while (stack.Count > 0)
            {
                NaviEditFolder child = stack.Pop();
                // The comparison is culture-invariant and case-sensitive. A matching folder's
                // subfolders are still pushed and searched.
                if (string.Compare(child.name, folderName, StringComparison.InvariantCulture) == 0)
                {
                    retVal.Add(child);
                }
                List<NaviEditFolder> childSubFolders = child.getSubFolders();
                for (int j = 0; j < childSubFolders.Count; j++)
                {
                    stack.Push(childSubFolders[j]);
                }
            }
            return retVal;
        }

        public IEnumerable<ISVProfile> GetSvProfiles(List<ISVPSelectionFilter> filterList)
        {
            IEnumerable<ISVProfile> retVal = GetSvProfiles();

            // A null or empty filter list returns the lazy, unfiltered sequence.
            if (filterList == null)
            {
                return retVal;
            }

            if (filterList.Count == 0)
            {
                return retVal;
            }

            // Filters are chained in list order, with each one narrowing the previous one's
            // output.
            foreach (var filterStrategy in filterList)
            {
                retVal = filterStrategy.Filter(retVal);
            }
            
            // Apply the SVP profile internal filters
            List<ISVProfile> listOfSvpProfiles = new List<ISVProfile>(retVal);
            foreach (ISVProfile svp in listOfSvpProfiles)
            {
                foreach (var filter in filterList)
                {
                    svp.ApplySelectionFilter(filter);
                }
            }
            return listOfSvpProfiles;
        }

        public HashSet<int> GetLinkedProfileIDList(int fileID)
        {
            // Uses the handle from Connect, so Connect must have run first.
            return NEDBAccess.getLinkedBlockIdsForBlock(_neDataBase, fileID);
        }
    }
}
