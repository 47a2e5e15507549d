using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public partial class EProfile
    {
        /// <summary>
        /// Adds the specified profile drawable to the profile. 
        /// </summary>
        /// <param name="drawable">The drawable.</param>
        public void AddProfileDrawable(NaviModel.Profiles.IProfileDraw drawable)
        {
            // Locked because callers may add or remove drawables from other threads.
            lock (m_ProfileDrawablesList)
            {
                m_ProfileDrawablesList.Add(drawable);
            }
        }

        /// <summary>
        /// Removes the specified profile drawable from the profile.
        /// </summary>
        /// <param name="drawable">The drawable.</param>
        public void RemoveProfileDrawable(NaviModel.Profiles.IProfileDraw drawable)
        {
            lock (m_ProfileDrawablesList)
            {
                m_ProfileDrawablesList.Remove(drawable);
            }
        }

        protected List<NaviModel.Profiles.IProfileDraw> m_ProfileDrawablesList = new List<Profiles.IProfileDraw>();
    }
}
