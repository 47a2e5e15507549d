using System;

namespace Alvetro.Common.DTM.System
{
    /// <summary>Log-window command markers.</summary>
    public static class LogManager
    {
        /// <summary>Marks a static s_on... method as a log-window command, with the caption it is listed under.</summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class logWindowManager : Attribute
        {
            public string Caption { get; }

            public logWindowManager(string caption)
            {
                Caption = caption;
            }
        }
    }
}
