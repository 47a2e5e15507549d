using System;
using Drametix.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using System.Linq;
using System.Text.RegularExpressions;

namespace Drametix.SlimPos.Description
{
    /// <summary>
    ///   Specifies a scope in a description.
    /// </summary>
    /// <remarks>
    ///   An example is:
    ///   <c>typedef message MSG_REC00 { usrword(SYNC_WORD_HIGH;SYNC_WORD_LOW : 0xDEAD);};</c>
    /// </remarks>
    internal sealed class DefinitionScope : DefinitionPart, IEquatable<DefinitionScope>
    {
        /// <summary>
        ///   Character used to open a scope.
        /// </summary>
        public const char OpenCharacter = '{';

        /// <summary>
        ///   Character used to close a scope.
        /// </summary>
        public const char CloseCharacter = '}';

        /// <summary>
        ///   Character used to split elements in a scope.
        /// </summary>
        public const char Delimiter = ';';

        /// <summary>
        ///   Sequence of elements that make up the prefix of the scope.
        /// </summary>
        private readonly ImmutableList<DefinitionElement> m_Prefix;

        /// <summary>
        ///   Content string of the description.
        /// </summary>
        private readonly string m_Content;

        /// <summary>
        ///   List of elements.
        /// </summary>
        private readonly ImmutableList<DefinitionPart> m_Elements;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinitionScope" /> class.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="name">The name.</param>
        /// <param name="content">The content.</param>
        /// <param name="elements">The elements.</param>
        public DefinitionScope([NotNull] ImmutableList<DefinitionElement> prefix, [NotNull] string name, [NotNull] string content, [NotNull] IEnumerable<DefinitionPart> elements)
            : base(name, (string)prefix[0])
        {
            // The prefix must hold at least one element, since its first one is cast to string and
            // passed to the base before this body runs.
            m_Prefix = prefix;
            m_Content = content.NotNull("content");
            m_Elements = elements.ToImmutableList();
        }

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        [NotNull]
        public string Content
        {
            get { return m_Content; }
        }

        /// <summary>
        /// Gets the elements.
        /// </summary>
        /// <value>The elements.</value>
        [NotNull]
        public IEnumerable<DefinitionPart> Elements
        {
            get { return m_Elements; }
        }

        /// <summary>
        /// Gets the <see cref="ImmutableList{DefinitionElement}" /> for the prefix.
        /// </summary>
        [NotNull]
        public ImmutableList<DefinitionElement> Prefix
        {
            get { return m_Prefix; }
        }

        /// <summary>
        ///   Parses a message description from a string.
        /// </summary>
        /// <param name="data">String containing the description.</param>
        /// <returns>A <see cref="DefinitionPart" /> for the description.</returns>
        [CanBeNull]
        public static DefinitionPart Parse([NotNull] string data)
        {
            var index = 0;
            return Parse(data, ref index);
        }

        /// <summary>
        ///   Parses a description, starting at the given index.
        /// </summary>
        /// <param name="data">String containing the description.</param>
        /// <param name="startIndex">Index of the start.</param>
        /// <returns>A <see cref="DefinitionPart" /> for the description.</returns>
        [CanBeNull]
        public static DefinitionPart Parse([NotNull] string data, ref int startIndex)
        {
            // Starting and ending with this scope specific stuff. Note that the top definition could also be this scope, but this will
            // happen further outside the recursion.
            var openIndex = data.IndexOf(OpenCharacter, startIndex);
            if (openIndex == -1)
            {
                // Without an open character nothing is parsed, so text holding only elements gives
                // null.
                return null;
            }

            var delimiterIndex = data.IndexOf(Delimiter, startIndex);
            if (delimiterIndex != -1 && delimiterIndex < openIndex) // Indicates an element
            {
                // Text before a delimiter that precedes the open character is an element, so Parse
                // can also return a DefinitionLine.
                return CreateElement(data, ref startIndex, delimiterIndex);
            }

            var prefix = CleanWhiteSpaces(data.Substring(startIndex, openIndex - startIndex));

            // From this point, we're looking past the open character to find elements.
            var elements = new Collection<DefinitionPart>();
            var current = openIndex + 1;
            // This first close may belong to a nested scope. It is searched again from current
            // after each nested parse, because current then lies past that scope.
            var closeIndex = data.IndexOf(CloseCharacter, current);

            // We keep finding elements while we can find closing tags. This parsing is far from optimal, since we're looking for
            // the closing tag at all elements, but this proves to be more stable than parsing the file without proper boundaries.
            while (closeIndex != -1)
            {
                // We've found the close of the parent scope, but without any child element. Hence a break.
                if (closeIndex == current)
                {
                    // Here current sits on this scope's own close, as for "{}" or an element
                    // followed directly by "}".
                    break;
                }
                
                delimiterIndex = data.IndexOf(Delimiter, current);
                var nextOpen = data.IndexOf(OpenCharacter, current);

                // The scope test runs before the element test so that a nested scope whose first
                // delimiter lies inside its braces is not cut at that delimiter as an element.
                // When no delimiter is left, delimiterIndex is -1 and this test fails.
                if (nextOpen >= 0 && nextOpen < delimiterIndex && nextOpen < closeIndex) // We've encountered a new scope element.
                {
                    // Create new scope, add it and set new values for the close tag index.
                    var element = Parse(data, ref current);
                    if (element == null)
                    {
                        break;
                    }

                    elements.Add(element);
                    closeIndex = data.IndexOf(CloseCharacter, current);
                    continue;
                }

                if (delimiterIndex > 0 && delimiterIndex < closeIndex) // We've encountered an element.
                {
                    var element = CreateElement(data, ref current, delimiterIndex);
                    if (element == null)
                    {
                        // An empty element adds nothing, and collection goes on with the elements
                        // after it.
                        continue;
                    }

                    elements.Add(element);
                    // closeIndex stays valid, because the delimiter lay before it and current has
                    // not passed it.
                    continue;
                }

                // As a safety check, we see if we found an open tag between the current bounds. If so, we've found a child
                // element with the same parent close tag, which we would like to skip.
                var safetyCheck = data.IndexOf(OpenCharacter, current);
                // Whitespace between the last element and the close also ends up here. The next
                // delimiter lies past the close, so the loop stops.
                if (safetyCheck <= 0 || safetyCheck >= closeIndex) // Every else has been checked, so abort here.
                {
                    break;
                }
                else // We did found another open tag. Since this is probably an injected child with a non-existing close, we skip it.
                {
                    var allowedElement = Parse(data, ref current);
                    if (allowedElement == null)
                    {
                        break;
                    }

                    elements.Add(allowedElement);
                    closeIndex = data.IndexOf(CloseCharacter, current);
                    continue;
                }
            }


            // We cannot continue if we do not find the closing tag of the parent.
            var endCheck = current; // This is to ensure we have used current here.
            // Searched from current, after the last child, so this finds the scope's own close
            // rather than a child's.
            closeIndex = data.IndexOf(CloseCharacter, endCheck);
            if (closeIndex == -1)
            {
                return null;
            }

            // We have not found a content.
            var endCharacterIndex = data.IndexOf(Delimiter, closeIndex);
            // A scope must end with a delimiter after its close, and the trimmed text between the
            // two is the name. For "struct { u8 a; } Foo;" the prefix is "struct" and the name
            // "Foo". Since there is a child, the content is empty.
            if (endCharacterIndex == -1)
            {
                return null;
            }

            var endIndex = endCharacterIndex;

            // Leave content for now, since we do not do anything with typedefs anyway.
            var content = elements.Count == 0 ? CleanWhiteSpaces(data.Substring(openIndex + 1, closeIndex - openIndex - 1)) : string.Empty;

            // The name follows to the next delimitor.
            var name = CleanWhiteSpaces(data.Substring(closeIndex + 1, endCharacterIndex - closeIndex - 1));

            // String.Split always yields at least one entry, even for an empty prefix, so the
            // constructor's prefix[0] exists here. A leftover double space yields an empty word.
            var prefixElements = prefix.Split(' ').Select(DefinitionElement.Create).ToImmutableList();

            // Moves the caller past the terminating delimiter. The null returns in this method
            // leave startIndex unchanged, while the element path has already moved it inside
            // CreateElement.
            startIndex = endIndex + 1;
            return new DefinitionScope(prefixElements, name, content, elements);
        }

        /// <summary>
        /// Creates an element from the given data. This element should be in the form of
        ///   <c>u8 wordOptions 0b_ _ _ _ _ _ 1 hasMessageTypeCounter;</c>.
        /// </summary>
        /// <param name="data">The data to use for creation.</param>
        /// <param name="startIndex">Index of the start.</param>
        /// <param name="endIndex">Index of the end.</param>
        /// <returns>A <see cref="DefinitionLine"/> for the information found.</returns>
        [CanBeNull]
        public static DefinitionPart CreateElement([NotNull] string data, ref int startIndex, int endIndex)
        {
            var content = data.Substring(startIndex, endIndex - startIndex);
            // startIndex moves past the delimiter even when null is returned, so the caller does
            // not see the same element twice.
            startIndex = endIndex + 1;

            // We find in particular outdated crap, and replace it with small words that we have understanding of.
            content = content.Replace("timetype", "double purpose(MSG_PURPOSE_TIME_ANSI)").Replace("degrees", "double purpose(MSG_PURPOSE_ANGLE)");
            
            // Regex.Split keeps captured groups, so each token (a quoted string or a run of
            // non-space characters) comes back with empty strings between, which the filter drops.
            // For u8 a, "b c" the words are u8, a and "b c". The replacements above match plain
            // substrings, so they also hit longer words that contain them.
            var syncWords = Regex
                .Split(content, "\\s*(\"[^\"]+\"|[^\\s\"]+)")
                .Select(x => x.Replace(",", ""))
                .Select(x => x.Replace(";", ""))
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(DefinitionElement.Create)
                .ToImmutableList();

            if (syncWords.Count == 0)
            {
                // An element made only of whitespace, commas or delimiters gives no words.
                return null;
            }

            return new DefinitionLine(syncWords);
        }

        /// <summary>
        /// Cleans the white spaces from a string.
        /// </summary>
        /// <param name="value">The value to clean.</param>
        /// <returns>A clean version of the content.</returns>
        [NotNull]
        public static string CleanWhiteSpaces([NotNull] string value)
        {
            // Tabs and line breaks become spaces, and any run of spaces collapses to one.
            return Regex.Replace(value.Trim().Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '), " {2,}", " ").Trim();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Definition;
        }

        /// <summary>
        ///   Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            // Anything that is not a DefinitionScope becomes null and so compares unequal.
            return Equals(obj as DefinitionScope);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public override bool Equals(DefinitionPart other)
        {
            return Equals(other as DefinitionScope);
        }

        /// <summary>
        /// Returns true or false to indicate whether the specified <paramref name="other"/> is equal
        /// to the current instance.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionScope"/> to compare with.</param>
        /// <returns>True if the objects are equal, false otherwise.</returns>
        public bool Equals([CanBeNull] DefinitionScope other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals compares the content ordinally and case-sensitively.
            return base.Equals(other)
                && string.Equals(m_Content, other.m_Content)
                && EqualsHelper.EnumeratorEquals(m_Prefix, other.m_Prefix)
                && EqualsHelper.EnumeratorEquals(m_Elements, other.m_Elements);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplications wrap on overflow instead of throwing. Leaving
                // m_Prefix out only drops a field that Equals compares, so it does not break the
                // hash contract.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ m_Content.GetHashCode();
                hashCode = (hashCode * 397) ^ m_Elements.GetHashCode();
                return hashCode;
            }
        }
    }
}
