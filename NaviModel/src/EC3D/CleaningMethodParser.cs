/*
 * Saves and loads a list of cleaning methods with a vote count through ESerializer, and turns
 * per-method neighbour scores into per-point vote counts. Both save and load create a fresh
 * ENMSelectable.RefManager and put it under the "refmanager" key in Temp for the duration of the
 * serializer call. On load, the manager is applied only after the key is removed.
 * VotingBasedFilter is what DBCleanEC3D uses to decide which points a multi-method run deletes.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.EC3D
{
    public class CleaningMethodSerializeObject : ESerializable
    {
        public List<CleaningMethod> CleaningMethods;
        public int Votes;

        public void Serialize(ESerializer ser)
        {
            ser.SerializeList(ref CleaningMethods, "CleaningMethods");
            ser.SerializeInt(ref Votes, "Votes", 1);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            
        }

        public string GetTypeName()
        {
            return "CleaningMethodSerializeObject";
        }
    }

    public static class CleaningMethodIO
    {
        public static void Serialize(string path, CleaningMethodSerializeObject obj)
        {
            var refManager = new ENMSelectable.RefManager();
            Temp.set("refmanager", refManager);
            ESerializer.Save(path, obj, false);
            Temp.remove("refmanager");
        }

        public static CleaningMethodSerializeObject Deserialize(string path)
        {
            var obj = new CleaningMethodSerializeObject();
            var refManager = new ENMSelectable.RefManager();
            Temp.set("refmanager", refManager);
            ESerializer.Load(path, obj, GlobalSingleton.DataModel);
            Temp.remove("refmanager");
            // apply runs only after Load has returned, so it sees every entry the load put into
            // the manager.
            refManager.apply();
            return obj;
        }
    }

    public static class CleaningMethodHelper
    {
        /// <summary>
        /// Assumption: methods are sorted so absolute methods go first
        /// </summary>
        public static uint[] VotingBasedFilter(List<CleaningMethod> methods, uint votes)
        {
            // The point count comes from the first method's PreviewValues, so an empty list or a
            // first method without previews gives null, meaning no vote filter.
            var first = methods.FirstOrDefault();
            if (first?.PreviewValues == null || first.PreviewValues.Length < 1)
                return null;

            var numPts = first.PreviewValues.Length;
            var deleted = new uint[numPts];

            // Methods with null NeighborScores cast no votes at all.
            foreach (var cm in methods.Where(m => m.NeighborScores != null))
            {
                for(int i = 0; i < numPts; i++)
                {
                    var score = cm.NeighborScores[i];
                    // Despite its name, tooHigh is true when the score lies inside [MinThresshold,
                    // MaxThresshold]. A point gains votes only when its score falls outside that
                    // range.
                    var tooHigh = score >= cm.MinThresshold && score <= cm.MaxThresshold;
                    // An absolute method sets the count straight to votes, which deletes the point
                    // on its own. A relative method adds one per rejection. With votes = 2, a
                    // point rejected by two relative methods reaches 2. The assignment overwrites
                    // any count gathered before it, so absolute methods must come first.
                    if (cm.IsAbsoluteMethod)
                    {
                        if(!tooHigh)
                            deleted[i] = votes;
                    }
                    else if (!tooHigh)
                    {
                        deleted[i]++;
                    }
                }
            }

            return deleted;
        }
    }
}
