/*
 * Loads a definitions text embedded as an assembly resource and indexes it for lookup, once per
 * process through a lazy singleton. The constructor splits the text into top-level parts with
 * DefinitionScope.Parse. It then scans single-line parts for type aliases and global constants,
 * and multi-line parts for struct layouts. Results go into an alias list and three dictionaries,
 * which the public getters read, answering null for an unknown name. Integer constants may refer
 * to earlier ones by name, so the order of lines in the resource matters.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Drametix.SlimPos.Description;
using JetBrains.Annotations;

#endregion

namespace Drametix.SlimPos.Gml
{
   internal sealed class GmlTypes
   {
      /// <summary>
      /// Lazy defers the resource parse until Instance is first read, and its default mode runs the
      /// constructor only once, even with concurrent callers.
      /// </summary>
      private static readonly Lazy<GmlTypes> s_Instance = new Lazy<GmlTypes>(() => new GmlTypes());

      [NotNull]
      public static GmlTypes Instance { get { return s_Instance.Value; } }

      /// <summary>
      /// A list rather than a dictionary, so duplicate alias names are all kept; GetTypeName
      /// returns the first one added.
      /// </summary>
      [NotNull]
      private readonly IList<GmlType> m_KnownTypes = new List<GmlType>();

      [NotNull]
      private readonly IDictionary<String, GmlConstant> m_Constants = new Dictionary<String, GmlConstant>();

      [NotNull]
      private readonly IDictionary<String, GmlConstantInteger> m_Integers = new Dictionary<String, GmlConstantInteger>();

      [NotNull]
      private readonly IDictionary<String, IEnumerable<DefinitionPart>> m_Structures = new Dictionary<String, IEnumerable<DefinitionPart>>();

      public GmlTypes()
      {
         Stream resource = GetType().Assembly.GetManifestResourceStream("Drametix.SlimPos.Gml.GML.types");
         if (resource == null)
         {
            // A missing resource is fatal, since every lookup depends on its contents.
            throw new InvalidOperationException();
         }
         IList<DefinitionPart> scopes = new List<DefinitionPart>();
         using (var stream = new StreamReader(resource))
         {
            String contents = stream.ReadToEnd();
            Int32 index = 0;
            DefinitionPart scope;
            // Parse moves index past each part it consumes; the loop ends when it returns null or
            // the text is used up.
            do
            {
               scope = DefinitionScope.Parse(contents, ref index);
               if (scope != null)
               {
                  scopes.Add(scope);
               }
            }
            while (scope != null && index < contents.Length);
         }
         // Single-line definitions are handled first and in resource order, so an integer constant
         // can only resolve a name defined on an earlier line.
         FindSingleLineDefinition(scopes);
         FindMultilineDefinitions(scopes);
      }

      [CanBeNull]
      public IEnumerable<DefinitionPart> GetStructure([NotNull] String name)
      {
         IEnumerable<DefinitionPart> formatDefinition;
         if (m_Structures.TryGetValue(name, out formatDefinition))
         {
            return formatDefinition;
         }
         return null;
      }
      
      [CanBeNull]
      public Int32? GetConstantInteger([NotNull] String name)
      {
         GmlConstantInteger integer;
         if (m_Integers.TryGetValue(name, out integer))
         {
            return integer.Value;
         }
         return null;
      }

      [CanBeNull]
      public GmlConstant GetConstant([NotNull] String name)
      {
         GmlConstant constant;
         m_Constants.TryGetValue(name, out constant);
         return constant;
      }

      [CanBeNull]
      public String GetTypeName([NotNull] String definedType)
      {
         return m_KnownTypes.Where(x => x.Name == definedType).Select(x => x.TypeName).FirstOrDefault();
      }

      private void FindSingleLineDefinition([NotNull]  IEnumerable<DefinitionPart> scopes)
      {
         // Only lines whose first element is "define" are used, and each is passed to both
         // matchers, which test different second elements.
         foreach (DefinitionLine line in scopes.OfType<DefinitionLine>().Where(x => (String)x.Elements[0] == "define"))
         {
            FindTypeDefinition(line);
            FindConstantDefinition(line);
         }
      }

      private void FindMultilineDefinitions([NotNull] IEnumerable<DefinitionPart> scopes)
      {
         foreach (DefinitionScope scope in scopes.OfType<DefinitionScope>())
         {
            FindStructure(scope);
         }
      }

      private void FindStructure([NotNull] DefinitionScope scope)
      {
         // Only scopes prefixed "define type struct" are accepted. The scope's own name and any
         // further prefix names all map to the same element list, and a repeated name replaces the
         // earlier entry.
         if (scope.Prefix.Count < 3 || scope.Prefix[0] != DefinitionElement.Define || scope.Prefix[1] != DefinitionElement.Type || scope.Prefix[2] != DefinitionElement.Struct)
         {
            return;
         }
         if (!String.IsNullOrEmpty(scope.Name))
         {
            m_Structures[scope.Name] = scope.Elements;
         }
         if (scope.Prefix.Count > 3)
         {
            foreach (DefinitionElement element in scope.Prefix.Skip(3))
            {
               m_Structures[element.Name] = scope.Elements;
            }
         }
         
      }
      
      private void FindTypeDefinition([NotNull] DefinitionLine definitionLine)
      {
         // For "define type int count *ptr const" this records count and ptr as aliases of int.
         // The third element is the target, "const" is skipped and a leading '*' is dropped.
         // Struct types are left to FindStructure.
         if ((String)definitionLine.Elements[1] == "type" && (String)definitionLine.Elements[2] != "struct")
         {
            foreach (DefinitionElement element in definitionLine.Elements.Skip(3))
            {
               if (element.Name == "const")
               {
                  continue;
               }
               var type = new GmlType(element.Name.TrimStart('*'), (String)definitionLine.Elements[2]);
               m_KnownTypes.Add(type);
            }
         }
      }

      private void FindConstantDefinition([NotNull] DefinitionLine definitionLine)
      {
         // Matches only the seven-element shape "define global TYPE const NAME = VALUE"; any other
         // line is ignored here.
         if (definitionLine.Elements.Count == 7 && (String)definitionLine.Elements[1] == "global" && (String)definitionLine.Elements[3] == "const" && (String)definitionLine.Elements[5] == "=")
         {
            String constantType = (String)definitionLine.Elements[2];
            String constantName = (String)definitionLine.Elements[4];
            String constantValue = (String)definitionLine.Elements[6];

            // Every match is stored as text; a later definition with the same name replaces the
            // earlier one.
            m_Constants[constantName] = new GmlConstant(constantType, constantName, constantValue);
            if (constantType == "int")
            {
               Int32 value;
               // NumberStyles.Any also accepts signs, surrounding whitespace and group separators,
               // read in the invariant culture.
               if (Int32.TryParse(constantValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
               {
                  m_Integers[constantName] = new GmlConstantInteger(constantName, value);
               }
               else if (m_Integers.ContainsKey(constantValue))
               {
                  // Here VALUE names an integer constant seen earlier: after "define global int
                  // const A = 4", a line ending "= A" stores 4. An unknown name leaves the
                  // constant out of m_Integers.
                  m_Integers[constantName] = new GmlConstantInteger(constantName, m_Integers[constantValue].Value);
               }
            }
         }
      }
   }
}
