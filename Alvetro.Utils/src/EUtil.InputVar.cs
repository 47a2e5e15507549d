namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        public partial class InputVar
        {
            /// <summary>An input with an empty default.</summary>
            public InputVar(string sDescription) : this(sDescription, "") { }
        }
    }
}
