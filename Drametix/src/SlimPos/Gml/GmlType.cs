/*
 * Immutable pair linking an alias name to the type it was declared as; GmlTypes creates one for
 * each alias on a "define type" line.
 */
#region Using Directives

using System;
using JetBrains.Annotations;

#endregion

namespace Drametix.SlimPos.Gml
{
   internal sealed class GmlType : IImmutable
   {
      [NotNull]
      private readonly String m_Name;

      [NotNull]
      private readonly String m_TypeName;

      public GmlType([NotNull] String name, [NotNull] String typeName)
      {
         m_Name = name.NotNull("name");
         m_TypeName = typeName.NotNull("typeName");
      }

      [NotNull]
      public String Name { get { return m_Name; } }

      [NotNull]
      public String TypeName { get { return m_TypeName;} }
   }
}
