/*
 * Contract for extra WMS settings: configured with a refresh callback and grid content,
 * serialized, appended to request URLs and cache keys, and saved per WMS name.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;

namespace NaviModel.BackgroundMap
{
    public interface IExtraSettingsWMS
    {
        void SetSettings(Action refreshMethod, dynamicGridContent dgc, string wmsName);
        void SerializeSettings(ESerializer ser);
        /// <summary>
        /// Takes a URL and returns a string, so the extra settings reach the request through the
        /// returned value.
        /// </summary>
        string AppendExtraInfo(string url);
        string AppendExtraInfoForCaching();
        void SaveRecentExtraSettings(string wmsName);
        void LoadRecentExtraSettings(string wmsName);
    }
}
