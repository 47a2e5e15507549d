using System.Reflection;

namespace SelroNor
{
    /// <summary>
    /// One field or property of an object, named as in the code (public or not, declared on the
    /// object's type or a base type), read and written by reflection.
    /// </summary>
    public class Member
    {
        private readonly object owner;
        private readonly FieldInfo field;
        private readonly PropertyInfo prop;

        public Member(object owner, string name)
        {
            this.owner = owner;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = owner.GetType(); t != null && field == null && prop == null; t = t.BaseType)
            {
                field = t.GetField(name, all);
                prop = field == null ? t.GetProperty(name, all) : null;
            }
        }

        public object getValue() => field != null ? field.GetValue(owner) : prop.GetValue(owner);

        public void SetValue(object value)
        {
            if (field != null)
                field.SetValue(owner, value);
            else
                prop.SetValue(owner, value);
        }
    }
}
