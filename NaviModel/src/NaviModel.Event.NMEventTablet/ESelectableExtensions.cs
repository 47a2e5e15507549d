using Alvetro.Common.ESerializer;

namespace NaviModel.Event.NMEventTablet
{
    /// <summary>Reference helpers the eventing tablet's view models call on their references.</summary>
    public static class ESelectableExtensions
    {
        /// <summary>Saves or loads the reference under the name (the serializer's own reference form, called from the reference).</summary>
        public static void SerializeReference<T>(this NMReference<T> reference, ESerializer ser, string name) where T : ENMSelectable
        {
            ser.SerializeReference(reference, name);
        }
    }
}
