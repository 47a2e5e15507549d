/*
 * Serves three fixed test profiles from memory. The constructor builds them once, and every query
 * returns that same list or a filtered view of it. Only the list-level Filter of each selection
 * filter is applied; the profiles themselves are not filtered. Connect always succeeds, and no
 * linked IDs exist.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.SVProfiles.DataSources
{
    public class SVPDataSourceStub: ISVPDataSource
    {
        /// <summary>
        /// Built once in the constructor and returned as is, so callers share this list instance.
        /// </summary>
        private List<ISVProfile> profileList;

        public SVPDataSourceStub()
        {
            profileList = new List<ISVProfile>() { CreateProfile1(), CreateProfile2(), CreateProfile3() };
        }


        public string SourceName
        {
            get
            {
                return "Three test profiles datasource";
            }
        }

        public bool Connect()
        {
            return true;
        }


        public IEnumerable<ISVProfile> GetSvProfiles()
        {
            return profileList;
        }

        public IEnumerable<ISVProfile> GetSvProfiles(List<ISVPSelectionFilter> filterList)
        {
            // A null filter list returns everything. An empty list skips the loop and gives the
            // same result.
            if (filterList == null)
            {
                return profileList;
            }
            IEnumerable<ISVProfile> retVal = profileList;
            foreach (var filterStrategy in filterList)
            {
                retVal = filterStrategy.Filter(retVal);
            }
            return retVal;
        }

        public HashSet<int> GetLinkedProfileIDList(int fileID)
        {
            return new HashSet<int>();
        }

        /// <summary>
        /// Yields at most one profile: the break stops the search after the first match.
        /// </summary>
        public IEnumerable<ISVProfile> GetSvProfiles(int fileID)
        {
            foreach (ISVProfile profile in profileList)
            {
                if (profile.Id == fileID)
                {
                    yield return profile;
                    break;
                }
            }
        }



        private ISVProfile CreateProfile1()
        {

            // ToUniversalTime treats this unspecified-kind time as local, so the UTC stamp depends
            // on the machine's time zone.
            SVProfile testProfile = new SVProfile("Profile1", 1, new EVector3D(1000, 1000, 0), new DateTime(2025, 1, 1, 10, 0, 0).ToUniversalTime());

            // Builds 51 samples from 0 m to 100 m in 2 m steps, with speed rising 0.1 per step.
            // For example, i = 50 gives 1505.
            for (int i = 0; i <= 50; i++)
            {
                double depth = i * 2.0;
                double soundSpeed = 1500.0 + (i * 0.1);
                testProfile.AddSVPSample(depth, new SVPSamplesAtDepth(soundSpeed));
            }
           return testProfile;
           
        }

        private ISVProfile CreateProfile2()
        {
            SVProfile testProfile = new SVProfile("Profile2", 2, new EVector3D(1000, 2000, 0), new DateTime(2025, 1, 1, 15, 0, 0).ToUniversalTime());

            for (int i = 0; i <= 50; i++)
            {
                double depth = i * 2.0;
                // Mirrors the first profile with speed falling instead. For example, i = 50 gives
                // 1495.
                double soundSpeed = 1500.0 - (i * 0.1);
                testProfile.AddSVPSample(depth, new SVPSamplesAtDepth(soundSpeed));
            }
           return testProfile;
            
        }

        private ISVProfile CreateProfile3()
        {
            SVProfile testProfile = new SVProfile("Profile3", 3, new EVector3D(2000, 1000, 0), new DateTime(2025, 1, 1, 20, 0, 0).ToUniversalTime());

            double sign = -1.0;

            for (int i = 0; i <= 50; i++)
            {
                // The sign flips before it is used, so i = 0 gets +1. This gives 1500, then 1499.9
                // at i = 1 and 1500.2 at i = 2, zigzagging around 1500 with a growing swing.
                sign*= -1.0;
                double depth = i * 2.0;
                double soundSpeed = 1500.0+ sign * (i * 0.1);
                testProfile.AddSVPSample(depth, new SVPSamplesAtDepth((soundSpeed)));
            }
            return testProfile;
            
        }
    }
}
