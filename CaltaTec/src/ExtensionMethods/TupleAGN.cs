/*
 * A mutable pair class whose two public fields are set by the constructor.
 */
namespace CaltaTec.ExtensionMethods
{
    public class TupleAGN<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;

        public TupleAGN(T1 item1, T2 item2)
        {
            this.Item1 = item1;
            this.Item2 = item2;
        }
    }
}
