namespace NaviModel.ROV_Protocols.Control_Allocation
{
    /// <summary>
    /// Update called with a key and its values: the updateables read these as one object[]
    /// ({ "showframe", true }, { "acc", value }, ...).
    /// </summary>
    internal static class UpdateableExtensions
    {
        public static object Update(this IUpdateable target, object key, params object[] values)
        {
            var updates = new object[values.Length + 1];
            updates[0] = key;
            values.CopyTo(updates, 1);
            return target.Update(updates);
        }
    }
}
