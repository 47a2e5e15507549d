using System.Collections;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;

namespace Drametix.Collections
{
  [CoverageExclude("Is only used for viewing in the debugger")]
  public sealed class EnumerableDebugView
  {
    // By storing a array of objects instead of an IEnumerable,
    // debugger will already have the items ready to present.
    private readonly object[] m_Items;

    public EnumerableDebugView([NotNull] IEnumerable items)
    {
      // The items are copied once, when the view is created, so the debugger shows a snapshot even
      // if the source changes later.
      m_Items = items.NotNull("items").Cast<object>().ToArray();
    }

    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    [NotNull]
    public object[] Items
    {
      // A new copy is returned on each read, so the debugger cannot change the stored array.
      get { return m_Items.ToArray(); }
    }
  }
}
