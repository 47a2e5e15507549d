/*
 * Implements an intrusive doubly linked list, where each Element carries its own Next, Prev and
 * owning List, so adding at either end, removing and dequeuing only relink references and take
 * constant time. Each operation updates First, Last and the count together. The element's List is
 * set when it is added and cleared when it is removed, which lets Attached report membership.
 */
namespace Alvetro.Common.MGeometry
{
    public class LinkList
    {
        public Element First;
        public Element Last;
        protected int _Count;

        public int Count
        {
            get
            {
                return _Count;
            }
        }

        /// <summary>
        /// The element must not be in any list, because its old links are overwritten rather than
        /// unlinked from their neighbours.
        /// </summary>
        public void AddFirst(Element element)
        {
            element.Prev = null;
            element.Next = First;
            if (First != null)
                First.Prev = element;
            if (Last == null)
                Last = element;
            First = element;
            _Count += 1;
            element.List = this;
        }

        public void AddLast(Element element)
        {
            element.Next = null;
            element.Prev = Last;
            if (Last != null)
                Last.Next = element;
            if (First == null)
                First = element;
            Last = element;
            _Count += 1;
            element.List = this;
        }

        /// <summary>
        /// The element must belong to this list, because a null Prev is taken to mean it is First
        /// and a null Next that it is Last; both ends are then reassigned.
        /// </summary>
        public void Remove(Element element)
        {
            element.List = null;

            if (element.Prev != null)
            {
                element.Prev.Next = element.Next;
            } else
            {
                First = element.Next;
            }

            if (element.Next != null)
            {
                element.Next.Prev = element.Prev;
            } else
            {
                Last = element.Prev;
            }
            element.Next = element.Prev = null;
            _Count -= 1;
        }

        /// <summary>
        /// Removes the first element and returns it. If empty, returns null.
        /// O(1).
        /// </summary>
        public Element DequeueFirst()
        {
            if (First == null)
                return null;

            Element first = First;
            First = First.Next;
            if (First != null)
                First.Prev = null;
            else
                Last = null;
            // Clearing the links leaves the returned element with no references into the list.
            first.Prev = first.Next = null;
            _Count -= 1;

            first.List = null;
            return first;
        }

        /// <summary>
        /// Removes the las element and returns it. If empty, returns null.
        /// O(1)
        /// </summary>
        public Element DequeueLast()
        {
            if (Last == null)
                return null;

            Element last = Last;
            Last = Last.Prev;
            if (Last != null)
                Last.Next = null;
            else
                First = null;
            // Same as DequeueFirst, mirrored: Last moves back, and First is cleared when the list
            // becomes empty.
            last.Prev = last.Next = null;
            _Count -= 1;

            last.List = null;
            return last;
        }

        /// <summary>
        /// List is the only membership record; it is set by AddFirst and AddLast and cleared by
        /// Remove and the dequeue methods.
        /// </summary>
        public class Element
        {
            public Element Next;
            public Element Prev;
            public LinkList List;

            /// <summary>
            /// Whether the element is contained in a list
            /// </summary>
            public bool Attached()
            {
                return List != null;
            }

            public Element()
            {
                List = null;
                Next = Prev = null;
            }
		
        }
    }
}
