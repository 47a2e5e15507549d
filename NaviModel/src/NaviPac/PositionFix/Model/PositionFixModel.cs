/*
 * Holds every position fix in a concurrent dictionary keyed by its id, and saves and loads them as
 * one list named "PositionFixList".
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using System;


namespace NaviModel.NaviPac.PositionFix.Model
{
    public class PositionFixModel : ESerializable
    {
        protected ConcurrentDictionary<Guid,IPositionFix> _positionFixes = new ConcurrentDictionary<Guid, IPositionFix>();

        public ConcurrentDictionary<Guid,IPositionFix> PositionFixes => _positionFixes;
        
        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "PositionFixModel";
        }
        #region ESerializable
        public void Serialize(ESerializer ser)
        {
            List<PositionFix> positionFixes = new List<PositionFix>();
            if (ser.IsSaving())
            {
                // Only concrete PositionFix instances are written; other IPositionFix
                // implementations in the dictionary are skipped.
                foreach (var x in _positionFixes.Values)
                {                    
                    if (x is PositionFix set)
                    {                        
                        positionFixes.Add(set);
                    }                    
                }
            }
            ser.SerializeList<PositionFix>(ref positionFixes, "PositionFixList");

            // On load, each fix is added or replaces the entry with the same id. Entries already
            // present but absent from the stored list stay, and when the list holds duplicate ids
            // the later one wins.
            if (ser.IsLoading())
            {
                foreach (var positionFix in positionFixes)
                {
                    _positionFixes.AddOrUpdate(positionFix.id, positionFix, (key, oldValue) => positionFix);
                }
            }
        }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        #endregion
    }
}
