/*
 * Describes the layout of a point's attributes: X, Y and Z are three double attributes held apart,
 * and the others are kept in insertion order in a list plus a name-keyed dictionary. Each added
 * attribute gets an index within its own type, which addresses the typed arrays of
 * AttributesBuffer, and a byte offset into a packed record that begins after the 24 bytes of X, Y
 * and Z. A name can be taken only once across all types. The list constructor maps loosely named
 * inputs onto X, Y and Z and lowercases the rest before adding them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace Alvetro.Common.BasicStructure
{
    /// <summary>
    ///  X,Y,Z are stored separeted from the attributes
    /// </summary>
    public class AttributesInfo
    {
        #region Default attributes
        /// <summary>
        /// Reserved lowercase names; x, y and z are matched against names by FindAndDelete,
        /// AddRange and GetOffSet.
        /// </summary>
        public static readonly string x = "x";
        public static readonly string y = "y";
        public static readonly string z = "z";

        public static readonly string red = "red";
        public static readonly string green = "green";
        public static readonly string blue = "blue";
        public static readonly string intensity = "intensity";
        public static readonly string backscatter = "backscatter";
        public static readonly string quality = "quality";
        public static readonly string range_sec = "range";
        public static readonly string angle_deg = "angle";
        public static readonly string deleted = "deleted";

        public static readonly string filtered = "filtered";

        public static readonly string sourceIndex = "source_index";
        public static readonly string beamIndex = "beam_index";
        public static readonly string scanIndex = "scan_index";
        #endregion

        public static readonly int Version_1 = 1;

        /// <summary>
        /// X, Y and Z lead every packed record, so GetOffSet adds these 24 bytes to each other
        /// attribute's offset.
        /// </summary>
        const int XYZByteSize = sizeof(double) +  //x: bytes 0-7
                                sizeof(double) +  //y: bytes 8-15
                                sizeof(double);   //z: bytes 16-23

        /// <summary>
        /// Size of one packed record: 24 bytes of X, Y and Z plus the sizes of all other
        /// attributes, summed as they were added.
        /// </summary>
        public int Bytes
        {
            get { return XYZByteSize + AttributesByteSize; }
        }

        /// <summary>
        /// Per-type counts; each equals the next BufferIndex its type will hand out and, times
        /// Capacity, the length of the matching AttributesBuffer array.
        /// </summary>
        public int NumberOfDoubleAttribute { get; private set; }

        public int NumberOfByteAttribute { get; private set; }

        public int NumberOfIntAttribute { get; private set; }

        public int NumberOfFloatAttribute { get; private set; }
 
        public List<EAttribute> Attributes_Excl_XYZ { get; private set; }

        /// <summary>
        /// Name lookup for the non-XYZ attributes; the dictionary instance is also the outer lock
        /// for every change.
        /// </summary>
        ConcurrentDictionary<string, EAttribute> AttributesDictionary { get; set; }

        public int AttributesByteSize {get; private set; }

        public EAttributeDouble AttributeX { get; private set; }

        public EAttributeDouble AttributeY { get; private set; }

        public EAttributeDouble AttributeZ { get; private set; }

        /// <summary>
        /// Builds a new list on every read, with X, Y and Z first; adding to the returned list
        /// changes nothing here.
        /// </summary>
        public List<EAttribute> Attributes_Incl_XYZ { get { return (new List<EAttribute>() { AttributeX, AttributeY, AttributeZ }).Concat(Attributes_Excl_XYZ).ToList(); } }

        public AttributesInfo()
        {
            Attributes_Excl_XYZ = new List<EAttribute>();
            AttributesDictionary = new ConcurrentDictionary<string, EAttribute>();

            AttributeX = new EAttributeDouble(x);
            AttributeY = new EAttributeDouble(y);
            AttributeZ = new EAttributeDouble(z);
        }

        /// <summary>
        /// Copies the attributeInfo
        /// </summary>
        /// <param name="attributes"></param>
        public AttributesInfo(AttributesInfo attributes)
        {
            // Shallow copy: the new list and dictionary hold the same attribute objects as the
            // source, so their indices, offsets and min/max are shared; only X, Y and Z are
            // duplicated.
            Attributes_Excl_XYZ = new List<EAttribute>(attributes.Attributes_Excl_XYZ);
            AttributesDictionary = new ConcurrentDictionary<string, EAttribute>(attributes.AttributesDictionary);

            AttributesByteSize = attributes.AttributesByteSize;
            // Counts and byte size are copied, not recomputed, so they keep matching the shared
            // attributes' indices.
            NumberOfDoubleAttribute = attributes.NumberOfDoubleAttribute;
            NumberOfByteAttribute = attributes.NumberOfByteAttribute;
            NumberOfIntAttribute = attributes.NumberOfIntAttribute;
            NumberOfFloatAttribute = attributes.NumberOfFloatAttribute;

            AttributeX = attributes.AttributeX.Copy() as EAttributeDouble;
            AttributeY = attributes.AttributeY.Copy() as EAttributeDouble;
            AttributeZ = attributes.AttributeZ.Copy() as EAttributeDouble;
        }


        /// <summary>
        /// The method not only copies the structure, it also takes ownership of the attributes objects themselves.
        /// Do not reuse the AttribuetesInfo instances that were passed into this constructor to avoid problems
        /// </summary>
        /// <param name="attributes"></param>
        public AttributesInfo(List<EAttribute> attributes)
        {
            Attributes_Excl_XYZ = new List<EAttribute>();
            AttributesDictionary = new ConcurrentDictionary<string, EAttribute>();


            // For each axis, an attribute with that exact name (any case) and double type is taken
            // out of the list; otherwise a double named easting, then longitude, for X (northing
            // then latitude for Y, depth then height for Z) is renamed and used; failing that, a
            // new attribute is made.
            var attrX = FindAndDelete(attributes, x);
            if(attrX is null) // We weren't able to find it, but we might be able to find something with the name easting
            {
                // Prioritize Easting
                var eastOrLat = attributes.Where(x => x.name.ToLower() == "easting" && x is EAttributeDouble).FirstOrDefault();
                if (eastOrLat is null) eastOrLat = attributes.Where(x => x.name.ToLower() == "longitude" && x is EAttributeDouble).FirstOrDefault();

                if(!(eastOrLat is null)) // Found an attribute that we will use as X
                {
                    // The renamed attribute stays in the list; AddRange skips it because its name
                    // is now x.
                    eastOrLat.name = x;
                    AttributeX = eastOrLat as EAttributeDouble;
                } else
                {
                    AttributeX = new EAttributeDouble(x);
                }
            } else
            {
                AttributeX = attrX as EAttributeDouble;
            }

            var attrY = FindAndDelete(attributes, y);
            if (attrY is null) // We weren't able to find it, but we might be able to find something with the name northing
            {
                // Prioritize Northing
                var nortOrLon = attributes.Where(x => x.name.ToLower() == "northing" && x is EAttributeDouble).FirstOrDefault();
                if (nortOrLon is null) nortOrLon = attributes.Where(x => x.name.ToLower() == "latitude" && x is EAttributeDouble).FirstOrDefault();

                if (!(nortOrLon is null)) // Found an attribute that we will use as Y
                {
                    nortOrLon.name = y;
                    AttributeY = nortOrLon as EAttributeDouble;
                }
                else
                {
                    AttributeY = new EAttributeDouble(y);
                }
            }
            else
            {
                AttributeY = attrY as EAttributeDouble;
            }

            var attrZ = FindAndDelete(attributes, z);
            if (attrZ is null) // We weren't able to find it, but we might be able to find something with the name depth or height
            {
                // Prioritize depth
                var depthOrHeight = attributes.Where(x => x.name.ToLower() == "depth" && x is EAttributeDouble).FirstOrDefault();
                if (depthOrHeight is null) depthOrHeight = attributes.Where(x => x.name.ToLower() == "height" && x is EAttributeDouble).FirstOrDefault();

                if (!(depthOrHeight is null)) // Found an attribute that we will use as Z
                {
                    depthOrHeight.name = z;
                    AttributeZ = depthOrHeight as EAttributeDouble;
                }
                else
                {
                    AttributeZ = new EAttributeDouble(z);
                }
            }
            else
            {
                AttributeZ = attrZ as EAttributeDouble;
            }

            // What remains is lowercased and added in list order, so the indices and offsets of
            // each type follow that order.
            AddRange(attributes);
        }


        /// <summary>
        /// Adds only when no attribute of any type holds the name yet; on a duplicate it returns
        /// false and puts the existing attribute, unchanged, in attr. The name is looked up as
        /// given, without lowering.
        /// </summary>
        public bool PushAttribute(EAttributeInt attribute, out EAttribute attr)
        {
            lock (AttributesDictionary)
            {
                if (!AttributesDictionary.TryGetValue(attribute.name, out attr))
                {
                    AddIntAttribute(attribute);
                    attr = attribute;
                    return true;

                }
                return false;
            }
        }

        public bool PushAttribute(EAttributeFloat attribute, out EAttribute attr)
        {
            lock (AttributesDictionary)
            {
                if (!AttributesDictionary.TryGetValue(attribute.name, out attr))
                {
                    AddFloatAttribute(attribute);
                    attr = attribute;
                    return true;

                }
                return false;
            }
        }

        public bool PushAttribute(EAttributeDouble attribute, out EAttribute attr)
        {
            lock (AttributesDictionary)
            {
                if (!AttributesDictionary.TryGetValue(attribute.name, out attr))
                {
                    AddDoubleAttribute(attribute);
                    attr = attribute;
                    return true;

                }
                return false;
            }
        }

        public bool PushAttribute(EAttributeByte attribute, out EAttribute attr)
        {
            lock (AttributesDictionary)
            {
                if (!AttributesDictionary.TryGetValue(attribute.name, out attr))
                {
                    AddByteAttribute(attribute);
                    attr = attribute;
                    return true;

                }
                return false;
            }
        }
        /// <summary>
        /// Type switch for callers that hold a base-typed attribute; a type other than the four
        /// listed throws before anything is added.
        /// </summary>
        public bool PushAttribute(EAttribute attribute, out EAttribute attr)
        {
            lock (AttributesDictionary)
            {
                if (!AttributesDictionary.TryGetValue(attribute.name, out attr))
                {
                    //Lets find out what type the attribute is 
                    if(attribute is EAttributeInt)
                    {
                        AddIntAttribute(attribute);
                    } else if(attribute is EAttributeFloat)
                    {
                        AddFloatAttribute(attribute);
                    } else if (attribute is EAttributeDouble)
                    {
                        AddDoubleAttribute(attribute);
                    } else if (attribute is EAttributeByte)
                    {
                        AddByteAttribute(attribute);
                    } else
                    {
                        throw new ArgumentException("Unsupported attribute type");
                    }
                    
                    attr = attribute;
                    return true;

                }
                return false;
            }
        }

        private void Add(EAttribute attribute, int attributeIndex)
        {
            // Locks are taken dictionary first, then list, here and in each typed Add method, and
            // Monitor locks are reentrant, so the nested calls from PushAttribute do not block
            // their own thread.
            lock (AttributesDictionary)
            lock (Attributes_Excl_XYZ)
            {
                // BufferIndex is the count of this type before the caller increments it;
                // BufferByteOffset is the running byte size. Example: after an int of size 4 and a
                // float, a second int gets BufferIndex 1 and offset 4 plus the float's size.
                attribute.BufferIndex = attributeIndex;
                attribute.BufferByteOffset = AttributesByteSize;
                Attributes_Excl_XYZ.Add(attribute);
                AttributesDictionary.TryAdd(attribute.name, attribute);
                AttributesByteSize += attribute.size;
            }

        }

        private void AddByteAttribute(EAttribute attribute)
        {
            lock (AttributesDictionary)
            lock (Attributes_Excl_XYZ)
            {
                // The index is taken before the count is raised, so the first byte attribute gets
                // 0.
                Add(attribute, NumberOfByteAttribute);
                NumberOfByteAttribute++;
            }
        }

        private void AddDoubleAttribute(EAttribute attribute)
        {
            lock (AttributesDictionary)
            lock (Attributes_Excl_XYZ)
            {
                Add(attribute, NumberOfDoubleAttribute);
                NumberOfDoubleAttribute++;
            }
        }

        private void AddFloatAttribute(EAttribute attribute)
        {
            lock (AttributesDictionary)
            lock (Attributes_Excl_XYZ)
            {
                Add(attribute, NumberOfFloatAttribute);
                NumberOfFloatAttribute++;
            }
        }

        private void AddIntAttribute(EAttribute attribute)
        {
            lock (AttributesDictionary)
            lock (Attributes_Excl_XYZ)
            {
                Add(attribute, NumberOfIntAttribute);
                NumberOfIntAttribute++;
            }
        }

        /// <summary>
        /// Compares each list name, lowered, against name, so name must be lowercase. A match named
        /// x, y or z that is not a double stays in the list and null is returned, which sends the
        /// caller to its fallback names.
        /// </summary>
        private static EAttribute FindAndDelete(List<EAttribute> list, string name)
        {
            // Look for a predictate in name (ignore case)
            var index = list.FindIndex(n => n.name.ToLower() == name);

            // Did we find it?
            if (index != -1)
            {
                var res = list[index];
                // Is it one of the reserved names and not double type?
                if ((name == x ||
                    name == y ||
                    name == z) && !(res is EAttributeDouble))
                {
                    return null; // We found it, but the type was wrong
                }

                // Delete it
                list.RemoveAt(index);
                // Return it, it was found and it had the right type
                return res;
            }

            // We didn't find it
            return null;
        }

        private void AddRange(List<EAttribute> attributes)
        {
            
            // Make sure that the attribute names are lower-cased
            foreach (var attribute in attributes)
            {
                // Lowercasing changes the caller's attribute objects in place.
                attribute.name = attribute.name.ToLower();

                // Reached by attributes that the constructor's fallbacks renamed to x, y or z, and
                // by non-double attributes with those names, which FindAndDelete leaves in the
                // list.
                if (attribute.name == x || 
                    attribute.name == y ||
                    attribute.name == z) //We did everything wrong, lets just ignore it... probably a bug
                    continue;


                PushAttribute(attribute, out _);
            }
        }

        /// <summary>
        /// Offset from the start of the buffer, including the 24 bytes of x, y and z
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int GetOffSet(string name)
        {
            // Example: an attribute with BufferByteOffset 4 gives 28; x, y and z give 0, 8 and 16,
            // and an unknown name gives -1. The x, y, z fallback compares the name as passed, so
            // only lowercase matches it.
            if(AttributesDictionary.TryGetValue(name.ToLower(), out var attr))
            {
                return XYZByteSize + attr.BufferByteOffset;
            }

            //If we didn't find the name, then let try the default ones
            if (name == x) return 0;
            if (name == y) return sizeof(double);
            if (name == z) return sizeof(double) * 2;

            return -1;
        }

        /// <summary>
        /// Offset from the start of the buffer, including the 24 bytes of x, y and z
        /// </summary>
        /// <param name="atttribute"></param>
        /// <returns></returns>
        public int GetOffSet(EAttribute atttribute)
        {
            return GetOffSet(atttribute.name);
        }

        /// <summary>
        /// Get an attribute with a specific name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public bool GetAttribute(string name, out EAttribute attribute)
        {
            // A null name gives false rather than an exception.
            if(name is null)
            {
                attribute = null;
                return false;
            }

            var lower = name.ToLower();
            if (AttributesDictionary.TryGetValue(lower, out attribute))
            {
                return true;
            }

            //If we didn't find the name, then let try the default ones
            switch (lower)
            {
                // The dictionary is checked first, so an attribute pushed under the name x would
                // win over AttributeX.
                case "x":
                    attribute = AttributeX;
                    return true;
                case "y":
                    attribute = AttributeY;
                    return true;
                case "z":
                    attribute = AttributeZ;
                    return true;
                default:
                    break;
            }


            attribute = null;
            return false;
        }


        public EAttribute GetOrCreateAttributeInt(string name)
        {
            // Looks up the name as given, not lowered; when an attribute of another type holds the
            // name, that attribute is returned as it is.
            if (!AttributesDictionary.TryGetValue(name, out var attr))
            {
                PushAttribute(new EAttributeInt(name), out attr);
            }
            return attr;
        }

        public EAttribute GetOrCreateAttributeFloat(string name)
        {
            if (!AttributesDictionary.TryGetValue(name, out var attr))
            {
                PushAttribute(new EAttributeFloat(name), out attr);
            }
            return attr;
        }

        public EAttribute GetOrCreateAttributeDouble(string name)
        {
            if (!AttributesDictionary.TryGetValue(name, out var attr))
            {
                PushAttribute(new EAttributeDouble(name), out attr);
            }
            return attr;
        }

        public EAttribute GetOrCreateAttributeByte(string name)
        {
            if (!AttributesDictionary.TryGetValue(name, out var attr))
            {
                PushAttribute(new EAttributeByte(name), out attr);
            }
            return attr;
        }


        public bool MergeAttributesInfo(AttributesInfo sourceAttInfo)
        {
            // Merges only when both sides hold the same number of non-XYZ attributes with equal
            // names in the same order; otherwise it returns false and changes nothing.
            if (AreDifferentSets(this, sourceAttInfo)) return false;

            var count = this.Attributes_Excl_XYZ.Count;
            for (int i = 0; i < count; i++)
            {
                var attribute = this.Attributes_Excl_XYZ[i];
                var sourceAttribute = sourceAttInfo.Attributes_Excl_XYZ[i];
                
                // Widens this side's min/max to cover the source; the source is not modified, and
                // the X, Y and Z ranges are not merged.
                if (sourceAttribute.min < attribute.min) attribute.min = sourceAttribute.min;
                if (sourceAttribute.max > attribute.max) attribute.max = sourceAttribute.max;
            }

            return true;
        }

        private static bool AreDifferentSets(AttributesInfo pc1AttInfo, AttributesInfo pc2AttInfo)
        {
            if (pc1AttInfo.Attributes_Excl_XYZ.Count != pc2AttInfo.Attributes_Excl_XYZ.Count) return true;

            var count = pc1AttInfo.Attributes_Excl_XYZ.Count;
            for (int i = 0; i < count; i++)
            {
                var pc1Att = pc1AttInfo.Attributes_Excl_XYZ[i];
                var pc2Att = pc2AttInfo.Attributes_Excl_XYZ[i];

                // Names are compared exactly and by position, so the same set in another order
                // counts as different.
                if (pc1Att.name != pc2Att.name) return true;
            }

            return false;
        }


        public static AttributesInfo CopyWithDefaultMinMax(AttributesInfo attributesInfo)
        {
            // Only the non-XYZ attributes are copied; the list constructor then picks X, Y and Z
            // from them by its fallback names or makes new ones, and assigns indices in the
            // source's order.
            var newAttributes = new List<EAttribute>();

            foreach (var attribute in attributesInfo.Attributes_Excl_XYZ)
            {
                newAttributes.Add(EAttribute.CopyAttributeWithDefaultMinMax(attribute));
            }

            return new AttributesInfo(newAttributes);
        }
    }
}
