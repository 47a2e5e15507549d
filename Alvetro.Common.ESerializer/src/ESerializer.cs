/*
 * Reads and writes a tree of objects as an XML document, with one Serialize routine per object
 * that runs unchanged in both directions: each object calls back into this serializer, and
 * m_bSaving decides whether a call writes a value or reads it. A stack of XElements holds the
 * current parent. Saving creates a child under Peek(), loading looks that child up by name under
 * Peek(), and nested objects are pushed before their Serialize call and popped after it. Values
 * are stored as element text in invariant culture, and loading starts from the caller's default,
 * replacing it only when a stored element is found and parses. Lists and options of serializable
 * objects are stored under their type names and recreated through the IObjectFactory that Load or
 * LoadFromNode installs, so one of those must run before such members are read. Many value methods
 * accept names with '|'-separated alternatives: saving writes the first one and loading accepts
 * any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.ESerializer
{
	public class ESerializer : IESerializer
	{
		/// <summary>
		/// Written to the root's VERSION attribute on save and replaced by that attribute on load;
		/// the LoadingVersion methods parse it with System.Version, so it needs at least a major
		/// and a minor part.
		/// </summary>
		public string m_sVersion = "1.0.0.0";
		public bool _ignoreChildren;
		/// <summary>
		/// When set, SerializeGuid neither writes nor reads, so the caller's Guid stays as it was;
		/// the static Save sets it from ignoreReferences.
		/// </summary>
		public bool _ignoreGUID;
		/// <summary>
		/// NotifyProblems does nothing unless this is set.
		/// </summary>
		public bool m_bNotifyProblems;
		/// <summary>
		/// A non-empty path takes precedence over m_Stream for both reading and writing, and it is
		/// also the base for relative file paths.
		/// </summary>
		public string m_sFile = string.Empty;
		public Exception m_eLastSerializeException;
		/// <summary>
		/// Current parent element; every Push in this class is matched by a Pop around the nested
		/// Serialize call.
		/// </summary>
		private Stack<XElement> m_Stack = new Stack<XElement>();
		/// <summary>
		/// Direction flag: Load and LoadFromNode clear it, Save sets it, and the two-argument file
		/// constructor can preset it.
		/// </summary>
		private bool m_bSaving;
		private Stream m_Stream;
		private IObjectFactory m_ObjectFactory;
		/// <summary>
		/// Null means no document is available; load paths that check it, directly or through
		/// getElement, then keep the caller's defaults.
		/// </summary>
		private XDocument m_Doc;
		/// <summary>
		/// Invariant culture makes the text independent of the machine's locale, so 1.5 is always
		/// written and read as "1.5", never "1,5".
		/// </summary>
		private CultureInfo m_CultureInfo = CultureInfo.InvariantCulture;
		/// <summary>
		/// Exact text of double.MaxValue in invariant culture; the load methods compare against it
		/// and map it straight back to the constant without going through number parsing.
		/// </summary>
		private static string _doubleMaxValue = double.MaxValue.ToString(CultureInfo.InvariantCulture);

		private static string _doubleMinValue = double.MinValue.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// LikeHtml makes paths relative to a folder beside the file that is named like the file
		/// without its extension; File makes them relative to the file's own directory. For m_sFile
		/// "C:\p\proj.xml" the base is "C:\p\proj" or "C:\p" respectively.
		/// </summary>
		public ESerializer.RelativePathSaveStrategy relativePathSaveStrategy = ESerializer.RelativePathSaveStrategy.LikeHtml;
		/// <summary>
		/// Caller-attached objects looked up by type; see SetTag and GetTag.
		/// </summary>
		private List<object> _tagList = new List<object>();
		/// <summary>
		/// Optional; when set, both factory-based list loaders pass the stored item elements
		/// through it, so it decides the order in which items are created and added.
		/// </summary>
		public ESerializer.NodeSorter nodeSorter;
		/// <summary>
		/// Created lazily by RegisterProblem; null means nothing has been registered.
		/// </summary>
		private List<string> m_vProblems;

		/// <summary>
		/// The Get/Set delegate pairs serve the property-style overloads: each of them reads the
		/// current value through the getter, runs the matching ref overload, then calls the setter
		/// with the result, also when saving.
		/// </summary>
		public delegate bool GetBoolValueDelegate();

		public delegate void SetBoolValueDelegate(bool value);

		public delegate Color GetColorValueDelegate();

		public delegate void SetColorValueDelegate(Color value);

		public delegate T GetDateTimeValueDelegate<T>();

		public delegate void SetDateTimeValueDelegate<T>(T value);

		public delegate double GetDoubleValueDelegate();

		public delegate void SetDoubleValueDelegate(double value);

		public delegate EVector3D GetEVector3dDelegate();

		public delegate void SetEVector3dDelegate(EVector3D value);

		public delegate T GetEnumValueDelegate<T>();

		public delegate void SetEnumValueDelegate<T>(T value);

		public delegate Guid GetGuidValueDelegate();

		public delegate void SetGuidValueDelegate(Guid value);

		public delegate int GetIntValueDelegate();

		public delegate void SetIntValueDelegate(int value);

		public delegate List<T> GetListDelegate<T>();

		public delegate void SetListDelegate<T>(List<T> list);

		public delegate List<EVector3D> GetListEVector3dDelegate();

		public delegate void SetListEVector3dDelegate(List<EVector3D> value);

		public delegate string GetStringValueDelegate();

		public delegate void SetStringValueDelegate(string value);

		public enum RelativePathSaveStrategy
		{
			File,
			LikeHtml
		}

		/// <summary>
		/// Reorders, in place, the item elements of a stored list before the loaders create objects
		/// from them.
		/// </summary>
		public interface NodeSorter
		{
			void sortNodes(List<XElement> v);
		}

		/// <summary>
		/// Fills an existing root object from a file; the root element's name is not checked
		/// against the object's type.
		/// </summary>
		public static bool Load(string fn, ESerializable root, IObjectFactory factory)
		{
			ESerializer eSerializer = new ESerializer(fn);
			return eSerializer.Load(root, root.GetTypeName(), factory);
		}

		/// <summary>
		/// The root element takes the first '|' part of the root's type name; ignoreReferences
		/// turns off reading and writing of GUIDs.
		/// </summary>
		public static bool Save(string fn, ESerializable root, bool ignoreReferences = false)
		{
			ESerializer eSerializer = new ESerializer(fn);
			eSerializer._ignoreGUID = ignoreReferences;
			return eSerializer.Save(root, root.GetTypeName());
		}

		/// <summary>
		/// Null may be pushed; Peek then returns null and the value methods guarded against a null
		/// parent fall back to their defaults.
		/// </summary>
		public void Push(XElement e)
		{
			m_Stack.Push(e);
		}

		/// <summary>
		/// Stack&lt;T&gt;.Pop throws InvalidOperationException on an empty stack, so calls must
		/// stay paired with Push.
		/// </summary>
		public void Pop()
		{
			m_Stack.Pop();
		}

		/// <summary>
		/// Returns null on an empty stack rather than throwing, which the load paths rely on to
		/// detect a missing parent.
		/// </summary>
		public XElement Peek()
		{
			if (m_Stack.Count == 0)
			{
				return null;
			}
			return m_Stack.Peek();
		}

		/// <summary>
		/// Creates the root object from the factory, choosing its type by the root element's name.
		/// </summary>
		public static ESerializable Load(string fn, IObjectFactory factory)
		{
			ESerializer eSerializer = new ESerializer(fn);
			return eSerializer.Load(factory);
		}

		public ESerializer(string sFilename)
		{
			m_sFile = sFilename;
		}

		/// <summary>
		/// Only presets the direction; Load and Save overwrite it anyway.
		/// </summary>
		public ESerializer(string sFilename, bool isSaving)
		{
			m_sFile = sFilename;
			m_bSaving = isSaving;
		}

		/// <summary>
		/// Used when there is no file path; relative path handling then has no reference folder.
		/// </summary>
		public ESerializer(Stream stream)
		{
			m_Stream = stream;
		}

		/// <summary>
		/// Starts an in-memory document whose root has the given name and the current version, then
		/// pushes that root so following calls write into it. m_bSaving is not changed here, and
		/// the matching Pop is left to the caller.
		/// </summary>
		public void NMCLISetup(string name)
		{
			m_Doc = new XDocument(new XElement(name, new XAttribute("VERSION", m_sVersion)));
			Push(m_Doc.Root);
		}

		public bool LoadingVersionEarlierThan(string sNewVersion)
		{
			if (m_bSaving)
			{
				return false;
			}

			Version loadingVersion = new Version(m_sVersion);
			Version currentVersion = new Version(sNewVersion);
			if (loadingVersion.Major < currentVersion.Major)
			{
				return true;
			}
			if (loadingVersion.Major > currentVersion.Major)
			{
				return false;
			}
			if (loadingVersion.Minor < currentVersion.Minor)
			{
				return true;
			}
			_ = loadingVersion.Minor;
			_ = currentVersion.Minor;
			return false;
		}

		/// <summary>
		/// Unlike LoadingVersionEarlierThan this does not check the direction, so while saving it
		/// compares the version being written. Only major and minor count, and equal major and
		/// minor give false: "2.0" against "1.9" is true, "1.4.3" against "1.4.1" is false.
		/// </summary>
		public bool LoadingVersionNewerThan(string version)
		{
			if (m_sVersion == null)
			{
				return false;
			}
			if (version == null)
			{
				return false;
			}
			Version version1 = new Version(m_sVersion);
			Version version2 = new Version(version);
			return version1.Major > version2.Major ||
				version1.Major >= version2.Major && (version1.Minor > version2.Minor || version1.Minor >= version2.Minor && false);
		}

		/// <summary>
		/// Mirror of LoadingVersionNewerThan: a null on either side gives false, and equal major
		/// and minor give false, so "1.4.1" against "1.4.3" is false while "1.3" against "1.4" is
		/// true.
		/// </summary>
		public bool LoadingVersionOlderThan(string version)
		{
			if (m_sVersion == null)
			{
				return false;
			}
			if (version == null)
			{
				return false;
			}
			Version version1 = new Version(m_sVersion);
			Version version2 = new Version(version);
			return version1.Major < version2.Major ||
				version1.Major <= version2.Major && (version1.Minor < version2.Minor || version1.Minor <= version2.Minor && false);
		}

		public bool IsSaving()
		{
			return m_bSaving;
		}

		public bool IsLoading()
		{
			return !m_bSaving;
		}

		/// <summary>
		/// True before any document is loaded or created, and after Load failed to read the file,
		/// so values then come from the callers' defaults.
		/// </summary>
		public bool isUsingDefaults()
		{
			return m_Doc == null;
		}

		/// <summary>
		/// Set on a serializer that stores the project's model only (its structure, not the data
		/// objects); data objects such as image series then store nothing.
		/// </summary>
		public bool m_bModelOnly;

		public bool isModel()
		{
			return m_bModelOnly;
		}

		/// <summary>
		/// Any exception while reading the document is swallowed and m_Doc set to null;
		/// ser.Serialize still runs, and the value methods that check m_Doc or a null parent leave
		/// the defaults in place.
		/// </summary>
		public bool Load(ESerializable ser, string sProjectName, IObjectFactory of)
		{
			m_bSaving = false;
			m_ObjectFactory = of;
			XElement xelement = null;

			try
			{
				m_Doc = loaddoc();
				if (m_Doc != null)
				{
					xelement = m_Doc.Root;
				}
				if (xelement != null)
				{
					XAttribute xattribute = xelement.Attribute("VERSION");
					if (xattribute != null)
					{
						m_sVersion = xattribute.Value;
					}
				}
			}
			catch (Exception)
			{
				m_Doc = null;
			}
			// Pushed even when null so the Pop after Serialize stays balanced.
			Push(xelement);
			ser.Serialize(this);
			bool success = true;
			Pop();
			NotifyProblems();
			return success;
		}

		/// <summary>
		/// Creates the root object through the factory by the root element's name, with a null
		/// GUID.
		/// </summary>
		public ESerializable Load(IObjectFactory of)
		{
			m_bSaving = false;
			m_ObjectFactory = of;
			XElement xelement = null;
			ESerializable eserializable = null;

			try
			{
				m_Doc = loaddoc();
				// When loaddoc returns null because there is neither file nor stream, reading Root
				// throws; the catch leaves eserializable null, so the method returns null, as it
				// does for any read failure, a missing root or a name the factory does not know.
				if (m_Doc.Root == null)
				{
					return null;
				}
				xelement = m_Doc.Root;
				string name = xelement.Name.ToString();
				eserializable = of.CreateSerializable(name, null);
				if (eserializable == null)
				{
					return null;
				}
			}
			catch (Exception)
			{
				m_Doc = null;
			}
			if (eserializable == null)
			{
				return null;
			}
			Push(xelement);
			eserializable.Serialize(this);
			Pop();
			NotifyProblems();
			return eserializable;
		}

		/// <summary>
		/// File path wins over stream; with neither, null is returned.
		/// </summary>
		private XDocument loaddoc()
		{
			if (!string.IsNullOrEmpty(m_sFile))
			{
				return XDocument.Load(m_sFile);
			}
			if (m_Stream != null)
			{
				return XDocument.Load(m_Stream);
			}
			return null;
		}

		/// <summary>
		/// Loads one object from a given element of a document already in memory, using this
		/// serializer's settings.
		/// </summary>
		public bool LoadFromNode(ESerializable ser, XElement xmlNode, IObjectFactory of)
		{
			// While the version is still the initial value and a file is set, the whole file is
			// read once to pick up its VERSION and to set m_Doc, which the value methods need in
			// order to read anything.
			if (m_sVersion == "1.0.0.0" && !string.IsNullOrEmpty(m_sFile))
			{
				XDocument xdocument = XDocument.Load(m_sFile);
				m_sVersion = (string)xdocument.Root?.Attribute("VERSION") ?? "1.0.0.0";
				m_Doc = xdocument;
			}

			m_bSaving = false;
			m_ObjectFactory = of;
			Push(xmlNode);
			ser.Serialize(this);
			Pop();
			NotifyProblems();
			return false;
		}

		/// <summary>
		/// Returns early unless notification is on and at least one problem is registered; the text
		/// built lists the file name, then each problem numbered from 1.
		/// </summary>
		public void NotifyProblems()
		{
			if (!m_bNotifyProblems)
			{
				return;
			}
			if (m_vProblems == null)
			{
				return;
			}
			if (m_vProblems.Count == 0)
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(m_sFile);
			stringBuilder.AppendLine();
			for (int i = 0; i < m_vProblems.Count; i++)
			{
				stringBuilder.AppendLine((i + 1) + ": " + m_vProblems[i]);
			}
		}

		public bool Save(ESerializable ser, string sProjectName)
		{
			return Save(ser, sProjectName, null);
		}

		/// <summary>
		/// A null object returns false before anything is written.
		/// </summary>
		public bool Save(ESerializable ser, string sProjectName, string sVersion)
		{
			bool result = false;
			if (ser == null)
			{
				return result;
			}
			m_bSaving = true;
			m_Doc = new XDocument();
			// Only the first '|' part of the project name becomes the root element name, e.g.
			// "Project|OldProject" gives <Project>.
			XElement xelement = new XElement(sProjectName.Split('|')[0]);
			m_Doc.Add(xelement);
			if (sVersion != null)
			{
				m_sVersion = sVersion;
			}
			xelement.SetAttributeValue("VERSION", m_sVersion);
			Push(xelement);
			ser.Serialize(this);
			Pop();
			// The whole tree is built in memory first and written only now; a write failure
			// becomes a registered problem and a false result instead of an exception.
			try
			{
				if (!string.IsNullOrEmpty(m_sFile))
				{
					m_Doc.Save(m_sFile);
				}
				else
				{
					m_Doc.Save(m_Stream);
				}
				result = true;
			}
			catch (Exception ex)
			{
				RegisterProblem("[Serializer|save]" + ex.Message);
			}
			NotifyProblems();
			return result;
		}

		/// <summary>
		/// Reflection-based fallback that stores every public field and then every public property
		/// of val inside one element named sName. vNameToSave, when given, limits this to members
		/// whose names match exactly. A null val does nothing in either direction.
		/// </summary>
		public void SerializeClass(object val, string sName, bool bDontComplain = false, List<string> vNameToSave = null)
		{
			if (val == null)
			{
				return;
			}
			Type type = val.GetType();
			XElement classElement;
			// While saving, the new element is attached to its parent only after Pop, so Peek()
			// then refers to the parent again.
			if (m_bSaving)
			{
				classElement = new XElement(sName);
				Push(classElement);
			}
			else
			{
				// A missing element while loading leaves val untouched; the matching Pop is then
				// not needed because nothing was pushed.
				classElement = Peek().Element(sName);
				if (classElement == null)
				{
					return;
				}
				Push(classElement);
			}
			// Members are handled in reflection order, fields before properties, and each is read
			// and written back through SerializeVariable.
			foreach (FieldInfo fieldInfo in type.GetFields())
			{
				if (vNameToSave != null)
				{
					string memberName = fieldInfo.Name;
					if (!vNameToSave.Any(x => x.Equals(memberName)))
						continue;
				}
				object fieldValue = fieldInfo.GetValue(val);
				// Null members are not written, so on load they keep whatever value the object
				// already has.
				if (m_bSaving && fieldValue == null)
				{
					continue;
				}
				// Exceptions are swallowed per member, so one member that cannot be converted or
				// set does not stop the rest.
				try
				{
					fieldValue = SerializeVariable(classElement, fieldInfo, fieldValue, bDontComplain, fieldInfo.FieldType);
					fieldInfo.SetValue(val, fieldValue);
				}
				catch (Exception)
				{
				}
			}
			foreach (PropertyInfo propertyInfo in type.GetProperties())
			{
				if (vNameToSave != null)
				{
					string memberName = propertyInfo.Name;
					if (!vNameToSave.Any(x => x.Equals(memberName)))
						continue;
				}
				object propertyValue = propertyInfo.GetValue(val, null);
				if (!m_bSaving || propertyValue != null)
				{
					try
					{
						propertyValue = SerializeVariable(classElement, propertyInfo, propertyValue, bDontComplain, propertyInfo.PropertyType);
						// Read-only properties are still written on save but cannot be restored on
						// load.
						if (propertyInfo.CanWrite)
						{
							propertyInfo.SetValue(val, propertyValue, null);
						}
					}
					catch (Exception)
					{
					}
				}
			}

			Pop();
			if (m_bSaving)
			{
				Peek().Add(classElement);
			}
		}

		/// <summary>
		/// On load the fallback runs when the element is missing or does not parse; d is 0 at that
		/// point in both cases, and with no fallback the method returns false.
		/// </summary>
		public bool SerializeDouble(ref double d, string name, Func<ESerializer, double> onLoadFailure)
		{
			if (SerializeDouble(ref d, name, 0.0))
			{
				return true;
			}
			if (onLoadFailure == null)
			{
				return false;
			}
			d = onLoadFailure(this);
			return true;
		}

		/// <summary>
		/// Chooses the storage by the member's declared type, in this order: enum, int, bool,
		/// double, string, Color, DateTime, Type, then [Serializable] types through XmlSerializer.
		/// Types matching none of them are returned unchanged and not stored.
		/// </summary>
		private object SerializeVariable(XElement el, MemberInfo info, object o, bool bDontComplain,
			Type reflectedType)
		{
			Type objectType = reflectedType;
			// Enums, the primitive types and string all count as IsSerializable, so these specific
			// checks must come before the XmlSerializer branch to keep their plain text form.
			if (objectType.IsEnum)
			{
				if (m_bSaving)
				{
					XElement newElement = new XElement(info.Name);
					newElement.Value = o.ToString();
					el.Add(newElement);
				}
				else
				{
					XElement storedElement = Peek().Element(info.Name);
					if (storedElement != null)
					{
						try
						{
							o = Enum.Parse(objectType, storedElement.Value, true);
						}
						catch (ArgumentException)
						{
							if (bDontComplain)
							{
								return null;
							}
						}
					}
				}

				return o;
			}

			// On load each branch replaces the current value with the listed default when the
			// element is missing: an int field holding 5 with no <Name> element becomes 0.
			if (objectType == typeof(int))
			{
				int i = (int)o;
				SerializeInt(ref i, info.Name, 0);
				o = i;

				return o;
			}

			if (objectType == typeof(bool))
			{
				bool b = (bool)o;
				SerializeBool(ref b, info.Name, false);
				o = b;

				return o;
			}

			if (objectType == typeof(double))
			{
				double d = (double)o;
				SerializeDouble(ref d, info.Name, 0);
				o = d;

				return o;
			}

			if (objectType == typeof(string))
			{
				string s = (string)o;
				SerializeString(ref s, info.Name, "");
				o = s;

				return o;
			}

			if (objectType == typeof(Color))
			{
				Color color = (Color)o;
				SerializeColor(ref color, info.Name, Color.Empty);
				o = color;

				return o;
			}

			if (objectType == typeof(DateTime))
			{
				DateTime date = (DateTime)o;
				SerializeDateTime(ref date, info.Name, DateTime.MinValue);
				o = date;

				return o;
			}

			if (objectType == typeof(Type))
			{
				Type type = (Type)o;
				SerializeType(ref type, info.Name, typeof(object));
				o = type;

				return o;
			}

			// reflectedType, not the runtime type, is what the load side hands to XmlSerializer.
			if (objectType.IsSerializable)
			{
				object boxed = o;
				SerializeSerializable(ref boxed, info.Name, reflectedType);
				o = boxed;

				return o;
			}

			return o;
		}

		public void SerializeColor(GetColorValueDelegate getValue, SetColorValueDelegate setValue, string sName, Color defaultValue)
		{
			Color color = getValue();
			SerializeColor(ref color, sName, defaultValue);
			setValue(color);
		}

		/// <summary>
		/// Stores a packed 0xAARRGGBB int as four decimal bytes, alpha first: 0xFF102030 is written
		/// as "255 16 32 48". Reading needs a loaded document and does not accept '|' alternatives.
		/// </summary>
		public void SerializeColor(ref int nColor, string sName, int AARRGGBB)
		{
			if (m_bSaving)
			{
				// Shift binds tighter than &, so each line is (nColor >> n) & 255, which also
				// masks the sign bits an arithmetic shift brings in for negative values.
				int alpha = nColor >> 24 & 255;
				int red = nColor >> 16 & 255;
				int green = nColor >> 8 & 255;
				int blue = nColor & 255;
				string value = alpha.ToString() + " " + red + " " + green + " " + blue;
				XElement newElement = new XElement(sName);
				newElement.Value = value;
				Peek().Add(newElement);
				return;
			}
			nColor = AARRGGBB;
			if (m_Doc != null)
			{
				XElement storedElement = Peek().Element(sName);
				if (storedElement != null)
				{
					// Text with three parts is read as RGB with alpha 255 prepended, so "16 32 48"
					// becomes "255 16 32 48".
					string[] parts = storedElement.Value.Split(new char[] { ' ' });
					// Parts are shifted in order into argb, so "255 16 32 48" packs back to
					// 0xFF102030.
					if (parts.Length == 3)
					{
						List<string> list = new List<string>(4) { "255" };
						list.AddRange(parts);
						parts = list.ToArray();
					}
					if (parts.Length == 4)
					{
						int argb = 0;
						int parsedCount = 0;
						for (int i = 0; i < 4; i++)
						{
							int component;
							if (!int.TryParse(parts[i], NumberStyles.Integer, m_CultureInfo, out component))
							{
								break;
							}
							argb <<= 8;
							argb |= component;
							parsedCount++;
						}
						// A single unparsable part leaves the default in place instead of a partly
						// built colour.
						if (parsedCount == 4)
						{
							nColor = argb;
						}
					}
				}
			}
		}

		/// <summary>
		/// A null colour is stored as "DEFAULT", and a missing element also reads back as
		/// "DEFAULT", so both load as null.
		/// </summary>
		public void SerializeColor(ref Color? color, string sName)
		{
			if (IsSaving())
			{
				string value = "DEFAULT";
				if (color != null)
				{
					value = color.Value.A + " " + color.Value.R + " " + color.Value.G + " " + color.Value.B;
				}
				SerializeString(ref value, sName, null);
				return;
			}
			// Missing parts keep alpha 255 and red, green and blue 0: "128 255" gives A=128,
			// R=255, G=0, B=0.
			string stored = "";
			SerializeString(ref stored, sName, "DEFAULT");
			if (stored == "DEFAULT")
			{
				color = null;
				return;
			}
			string[] parts = stored.Split(new char[] { ' ' });
			byte alpha = byte.MaxValue;
			byte red = 0;
			byte green = 0;
			byte blue = 0;
			if (parts.Length != 0)
			{
				// byte.TryParse sets its output to 0 on failure, so an unreadable component
				// becomes 0, and an unreadable alpha overrides the 255 start value.
				byte.TryParse(parts[0], out alpha);
			}
			if (parts.Length > 1)
			{
				byte.TryParse(parts[1], out red);
			}
			if (parts.Length > 2)
			{
				byte.TryParse(parts[2], out green);
			}
			if (parts.Length > 3)
			{
				byte.TryParse(parts[3], out blue);
			}
			color = Color.FromArgb(alpha, red, green, blue);
		}

		/// <summary>
		/// Goes through the packed ARGB form, so a named or system colour comes back as a plain
		/// ARGB colour; Color.Empty as default loads as FromArgb(0), transparent black, which is
		/// not equal to Color.Empty.
		/// </summary>
		public void SerializeColor(ref Color color, string sName, Color defaultValue)
		{
			int argb = color.ToArgb();
			int nDefaultValue = defaultValue.ToArgb();
			SerializeColor(ref argb, sName, nDefaultValue);
			if (!m_bSaving)
			{
				// Only loading writes back; while saving, the caller's Color keeps its identity.
				color = Color.FromArgb(argb);
			}
		}

		public void SerializeInt(GetIntValueDelegate getValue, SetIntValueDelegate setValue, string name, int nDefaultValue)
		{
			int i = getValue();
			SerializeInt(ref i, name, nDefaultValue);
			setValue(i);
		}

		/// <summary>
		/// Loading keeps nDefaultValue when the element is missing, gives -1 when it exists but is
		/// empty, and gives 0 when its text does not parse, since TryParse clears the output on
		/// failure.
		/// </summary>
		public void SerializeInt(ref int i, string name, int nDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = i.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return;
			}

			i = nDefaultValue;
			XElement storedElement = this.getElement(name);
			if (storedElement == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(storedElement.Value))
			{
				i = -1;
				return;
			}

			int.TryParse(storedElement.Value, NumberStyles.Integer, m_CultureInfo, out i);
		}

		/// <summary>
		/// Reading goes through int, so text "-1" becomes 4294967295 and text beyond the int range
		/// loads as 0.
		/// </summary>
		public void SerializeUInt(ref uint i, string name, uint nDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = i.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return;
			}
			i = nDefaultValue;
			XElement storedElement = getElement(name);
			if (storedElement == null)
			{
				return;
			}
			int nValue = 0;
			int.TryParse(storedElement.Value, NumberStyles.Integer, m_CultureInfo, out nValue);
			i = (uint)nValue;
		}

		public void SerializeLong(ref long i, string name, long nDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = i.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return;
			}
			i = nDefaultValue;
			XElement storedElement = getElement(name);
			if (storedElement == null)
			{
				return;
			}
			long.TryParse(storedElement.Value, NumberStyles.Integer, m_CultureInfo, out i);
		}

		/// <summary>
		/// Unlike SerializeInt, the name is used as is, with no '|' alternatives, and reading needs
		/// a loaded document; text outside 0..255 loads as 0.
		/// </summary>
		public void SerializeByte(ref byte i, string sName, byte nDefaultValue)
		{
			if (m_bSaving)
			{
				XElement newElement = new XElement(sName);
				newElement.Value = i.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return;
			}
			i = nDefaultValue;
			if (m_Doc != null)
			{
				XElement storedElement = Peek().Element(sName);
				if (storedElement != null)
				{
					byte.TryParse(storedElement.Value, NumberStyles.Integer, m_CultureInfo, out i);
				}
			}
		}

		/// <summary>
		/// Stores all values as one space-separated string in invariant culture; saving needs a
		/// non-null array.
		/// </summary>
		public void SerializeDoubleArray(ref double[] d, string name)
		{
			if (m_bSaving)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < d.Length; i++)
				{
					if (i != 0)
					{
						stringBuilder.Append(" ");
					}
					stringBuilder.Append(d[i].ToString(m_CultureInfo));
				}
				string s = stringBuilder.ToString();
				SerializeString(ref s, name, "");
				return;
			}
			// A missing element or an empty saved array loads as a one-element array {0}, because
			// splitting "" yields one empty part, which fails to parse.
			string stored = "";
			SerializeString(ref stored, name, "");
			string[] parts = stored.Split(new char[] { ' ' });
			d = new double[parts.Length];
			for (int i = 0;  i < d.Length;  i++)
			{
				// The extreme values are matched by exact text and mapped back directly, like in
				// SerializeDouble.
				if (parts[i] == _doubleMaxValue)
				{
					d[i] = double.MaxValue;
				}
				else if (parts[i] == _doubleMinValue)
				{
					d[i] = double.MinValue;
				}
				else
				{
					double.TryParse(parts[i], NumberStyles.Any, m_CultureInfo, out d[i]);
				}
			}
		}

		public bool SerializeDouble(GetDoubleValueDelegate getValue, SetDoubleValueDelegate setValue, string name, double dDefaultValue)
		{
			double current = getValue();
			bool result = SerializeDouble(ref current, name, dDefaultValue);
			setValue(current);
			return result;
		}

		/// <summary>
		/// Returns true on every save; on load it returns false when the element is missing or its
		/// text does not parse.
		/// </summary>
		public bool SerializeDouble(ref double d, string name, double dDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = d.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return true;
			}
			d = dDefaultValue;
			XElement storedElement = getElement(name);
			if (storedElement == null)
			{
				return false;
			}

			// Exact-text match for the extremes maps them back without going through parsing.
			if (storedElement.Value == _doubleMaxValue)
			{
				d = double.MaxValue;
				return true;
			}
			else if (storedElement.Value == _doubleMinValue)
			{
				d = double.MinValue;
				return true;
			}
			// NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1e3" loads
			// as 1000; on failure d becomes 0 and the result is false.
			return double.TryParse(storedElement.Value, NumberStyles.Float, m_CultureInfo, out d);
		}

		public bool SerializeString(GetStringValueDelegate getValue, SetStringValueDelegate setValue, string name, string sDefaultValue)
		{
			string current = getValue();
			bool result = SerializeString(ref current, name, sDefaultValue);
			setValue(current);
			return result;
		}

		/// <summary>
		/// Returns false only when loading finds no element; d keeps the default then.
		/// </summary>
		public bool SerializeString(ref string s, string name, string sDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = ((s != null) ? s : "$NULL");
				// A lone space is encoded because whitespace-only text is not kept when XDocument
				// loads without preserving whitespace, so " " would come back as an empty string.
				if (s == " ")
				{
					newElement.Value = "$0X20";
				}
				Peek().Add(newElement);
			}
			else
			{
				s = sDefaultValue;
				XElement storedElement = getElement(name);
				if (storedElement == null)
				{
					return false;
				}
				// The literal texts "$NULL" and "$0X20" are reserved: a stored string that equals
				// one of them loads as null or as a single space.
				s = storedElement.Value;
				if (s == "$NULL")
				{
					s = null;
				}
				else if (s == "$0X20")
				{
					s = " ";
				}
			}
			return true;
		}

		/// <summary>
		/// Stores Type.ToString(), the namespace-qualified name without an assembly, so loading
		/// resolves it through Type.GetType and then through the assembly that defines EVector3D; a
		/// name found in neither gives null. defaultvalue must not be null because it is formatted
		/// in both directions.
		/// </summary>
		public void SerializeTypeForLiveData(ref Type type, string name, Type defaultvalue)
		{
			if (m_bSaving)
			{
				Type typeToEncode = defaultvalue;
				if (type != null)
				{
					typeToEncode = type;
				}
				string typeText = typeToEncode.ToString();
				SerializeString(ref typeText, name, defaultvalue.ToString());
				return;
			}
			string typeName = defaultvalue.ToString();
			SerializeString(ref typeName, name, defaultvalue.ToString());
			// Case-insensitive and without throwing, so an unknown name yields null rather than an
			// exception.
			type = Type.GetType(typeName, false, true);
			if (type == null)
			{
				// Type.GetType with a name that has no assembly part only looks in the calling
				// assembly and the core library, so the geometry assembly is tried explicitly.
				type = typeof(Alvetro.Common.MGeometry.EVector3D).Assembly.GetType(typeName, false, true);
			}
		}

		/// <summary>
		/// Stores the assembly-qualified name, so Type.GetType can load the type from any assembly
		/// it can resolve; an unresolvable name gives null, not the default.
		/// </summary>
		public void SerializeType(ref Type type, string name, Type defaultvalue)
		{
			if (m_bSaving)
			{
				Type typeToEncode = defaultvalue;
				if (type != null)
				{
					typeToEncode = type;
				}
				string typeText = typeToEncode.AssemblyQualifiedName;
				SerializeString(ref typeText, name, defaultvalue.AssemblyQualifiedName);
				return;
			}
			string typeName = defaultvalue.AssemblyQualifiedName;
			SerializeString(ref typeName, name, defaultvalue.AssemblyQualifiedName);
			type = Type.GetType(typeName, false, true);
		}

		public void SerializeGuid(GetGuidValueDelegate getValue, SetGuidValueDelegate setValue, string name, Guid defaultValue)
		{
			Guid guid = getValue();
			SerializeGuid(ref guid, name, defaultValue);
			setValue(guid);
		}

		/// <summary>
		/// Loading falls back to defaultValue when the element is missing or its text is not a
		/// GUID.
		/// </summary>
		public void SerializeGuid(ref Guid guid, string name, Guid defaultValue)
		{
			if (_ignoreGUID)
			{
				return;
			}
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement xelement = new XElement(name);
				// Guid.Empty is stored as an empty element, which getguid maps back to Guid.Empty.
				if (guid != Guid.Empty)
				{
					xelement.Value = guid.ToString();
				}
				Peek().Add(xelement);
				return;
			}
			if (!this.getguid(name, ref guid))
			{
				guid = defaultValue;
			}
		}

		/// <summary>
		/// Returns false only for a missing element or unparsable text; empty text is turned into
		/// the all-zero GUID text first because Guid.TryParse rejects "".
		/// </summary>
		private bool getguid(string name, ref Guid guid)
		{
			XElement xelement = this.getElement(name);
			if (xelement == null)
			{
				return false;
			}
			string guidText = xelement.Value;
			if (guidText == "")
			{
				guidText = Guid.Empty.ToString();
			}
			return Guid.TryParse(guidText, out guid);
		}

		public void SerializePalette(ref int[] colors, string name)
		{
			if (m_bSaving)
			{
				string value = EPaletteUtils.paletteToString(colors);
				SerializeString(ref value, name, "200 200 200");
				return;
			}
			string s = "";
			SerializeString(ref s, name, "200 200 200");
			colors = EPaletteUtils.paletteFromString(s);
		}

		/// <summary>
		/// Stored as "[address]:port"; the brackets keep the colons of an IPv6 address apart from
		/// the port separator.
		/// </summary>
		public void SerializeIPEndPoint(ref IPEndPoint ep, string name)
		{
			if (m_bSaving)
			{
				string value = "[" + ep.Address + "]:" + ep.Port;
				SerializeString(ref value, name, "");
				return;
			}
			string stored = "";
			SerializeString(ref stored, name, "[0.0.0.0]:0");
			// "[::1]:8080" splits on the brackets into "", "::1" and ":8080"; Substring(1) then
			// drops the colon before the port.
			string[] parts = stored.Split(new char[] { '[', ']' });
			if (parts.Length != 3)
			{
				return;
			}
			IPAddress address;
			if (!IPAddress.TryParse(parts[1], out address))
			{
				return;
			}
			int port;
			if (!int.TryParse(parts[2].Substring(1), out port))
			{
				return;
			}
			ep = new IPEndPoint(address, port);
		}

		public void SerializeIP(ref IPAddress ip, string name)
		{
			if (m_bSaving)
			{
				string value = ip.ToString();
				SerializeString(ref value, name, "0.0.0.0");
				return;
			}
			string s = "";
			SerializeString(ref s, name, "0.0.0.0");
			IPAddress.TryParse(s, out ip);
		}

		/// <summary>
		/// Files are stored relative to the reference folder and turned back into absolute paths on
		/// load. A null list on save writes an empty list element, and a missing element loads as
		/// an empty list.
		/// </summary>
		public void SerializeFileList(ref List<string> absFiles, string name)
		{
			List<string> relativePaths = new List<string>();
			if (IsSaving() && absFiles != null)
			{
				foreach (string abs in absFiles)
				{
					string relativePath = GetRelativePath(abs);
					relativePaths.Add(relativePath);
				}
			}
			SerializeStringList(ref relativePaths, name);
			if (IsLoading())
			{
				List<string> absolutePaths = new List<string>();
				if (relativePaths != null)
				{
					foreach (string rel in relativePaths)
					{
						string absolutePath = GetAbsolutePath(rel);
						absolutePaths.Add(absolutePath);
					}
				}
				absFiles = absolutePaths;
			}
		}

		public void SerializeStringList(string sName, Func<IEnumerable<string>> tostrings, Action<List<string>> fromstrings)
		{
			List<string> list = null;
			if (m_bSaving)
			{
				list = tostrings().ToList<string>();
			}
			SerializeStringList(ref list, sName);
			if (!m_bSaving)
			{
				fromstrings(list);
			}
		}

		/// <summary>
		/// A null list on save writes nothing. Loading always yields a list, empty when the element
		/// is missing, and reads every child element whatever its name, not only &lt;S&gt;.
		/// </summary>
		public void SerializeStringList(ref List<string> v, string sName)
		{
			if (m_bSaving)
			{
				if (v == null)
				{
					return;
				}
				sName = sName.Split(new char[] { '|' })[0];
				XElement listElement = new XElement(sName);
				foreach (string value in v)
				{
					XElement itemElement = new XElement("S");
					itemElement.Value = value;
					listElement.Add(itemElement);
				}
				Peek().Add(listElement);
				return;
			}
			v = new List<string>();
			XElement storedListElement = this.getElement(sName);
			if (storedListElement == null)
			{
				return;
			}
			foreach (XElement storedItemElement in storedListElement.Elements())
			{
				v.Add(storedItemElement.Value);
			}
		}

		/// <summary>
		/// Enums are stored by name; on load, parsing ignores case and also accepts the numeric
		/// value as text. Returns true on save and on a successful load, false when the document or
		/// element is missing or the text matches no member, in which case var keeps the default.
		/// The name is used as is, with no '|' alternatives.
		/// </summary>
		public bool SerializeEnum<T>(ref T var, string name, T eDefaultValue) where T : struct
		{
			if (m_bSaving)
			{
				XElement newElement = new XElement(name);
				newElement.Value = var.ToString();
				Peek().Add(newElement);
				return true;
			}
			var = eDefaultValue;
			try
			{
				if (m_Doc != null)
				{
					XElement storedElement = Peek().Element(name);
					if (storedElement != null)
					{
						var = (T)Enum.Parse(typeof(T), storedElement.Value, true);
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		public void SerializeEnum<T>(GetEnumValueDelegate<T> getValue, SetEnumValueDelegate<T> setValue, string name, T eDefaultValue) where T : struct
		{
			T var = getValue();
			SerializeEnum(ref var, name, eDefaultValue);
			setValue(var);
		}

		/// <summary>
		/// The alternative is asked only when loading finds nothing usable; without one, var keeps
		/// default(T).
		/// </summary>
		public void SerializeEnum<T>(ref T var, string name, Func<ESerializer, T> alternatively) where T : struct
		{
			if (SerializeEnum(ref var, name, default(T)))
			{
				return;
			}
			if (alternatively != null)
			{
				var = alternatively(this);
			}
		}

		public bool SerializeBool(GetBoolValueDelegate getValue, SetBoolValueDelegate setValue, string name, bool bDefaultValue)
		{
			bool b = getValue();
			bool result = SerializeBool(ref b, name, bDefaultValue);
			setValue(b);
			return result;
		}

		/// <summary>
		/// The fallback runs only when loading finds no element; a saved or stored value always
		/// wins.
		/// </summary>
		public bool SerializeBool(ref bool b, string name, Func<ESerializer, bool> alternative)
		{
			if (SerializeBool(ref b, name, false))
			{
				return true;
			}
			if (alternative == null)
			{
				return false;
			}
			b = alternative(this);
			return true;
		}

		/// <summary>
		/// Returns false only when loading finds no element.
		/// </summary>
		public bool SerializeBool(ref bool b, string name, bool bDefaultValue)
		{
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				newElement.Value = (b ? "TRUE" : "FALSE");
				Peek().Add(newElement);
			}
			else
			{
				b = bDefaultValue;
				XElement storedElement = getElement(name);
				if (storedElement == null)
				{
					return false;
				}
				// Any casing of "true" loads as true; every other text, including "1", loads as
				// false.
				b = (storedElement.Value.ToLower() == "true");
			}
			return true;
		}

		/// <summary>
		/// A value equal to the default is not written; loading then misses the element and
		/// restores that same default, so the round trip holds.
		/// </summary>
		public bool SerializeBoolWithoutSavingDefault(ref bool b, string name, bool default_value)
		{
			if (IsSaving() && b == default_value)
			{
				return true;
			}
			return this.SerializeBool(ref b, name, default_value);
		}

		public void SerializeDateTime(GetDateTimeValueDelegate<DateTime> getValue, SetDateTimeValueDelegate<DateTime> setValue, string name, DateTime bDefaultValue)
		{
			DateTime date = getValue();
			SerializeDateTime(ref date, name, bDefaultValue);
			setValue(date);
		}

		/// <summary>
		/// Stored as "yyyy-MM-dd HH:mm:ss.fff" with millisecond precision; DateTimeKind is not
		/// kept.
		/// </summary>
		public void SerializeDateTime(ref DateTime date, string name, DateTime defaultValue)
		{
			string format = "yyyy-MM-dd HH':'mm':'ss.fff";
			if (this.m_bSaving)
			{
				string value = date.ToString(format);
				this.SerializeString(ref value, name, null);
				return;
			}
			date = defaultValue;
			string stored = "";
			this.SerializeString(ref stored, name, "");
			if (stored == "")
			{
				return;
			}
			// Text whose length is not 23 or whose separators are not at positions 4 and 7 (dash),
			// 10 (space), 13 and 16 (colon) and 19 (dot) keeps the default without parsing.
			if (stored.Length != 23)
			{
				return;
			}
			if (stored[4] != '-' || stored[7] != '-' || stored[10] != ' ' || stored[13] != ':' || stored[16] != ':' || stored[19] != '.')
			{
				return;
			}
			DateTime dateTime = ParsingTool.parseTime(stored, format);
			// A MinValue result from the parser counts as failure and keeps the default.
			if (dateTime == DateTime.MinValue)
			{
				return;
			}
			date = dateTime;
		}

		/// <summary>
		/// Stored as total milliseconds, so 1.5 seconds is written as "1500"; loading an unparsable
		/// value yields 0 and thus TimeSpan.Zero.
		/// </summary>
		public void SerializeTimeSpan(ref TimeSpan timespan, string name, TimeSpan defaultValue)
		{
			double milliseconds = double.NaN;
			if (m_bSaving)
			{
				// The null function is cast only to select the SerializeDouble overload taking a
				// load fallback.
				milliseconds = timespan.TotalMilliseconds;
				SerializeDouble(ref milliseconds, name, (Func<ESerializer, double>)null);
				return;
			}
			double defaultCalb = defaultValue.TotalMilliseconds;
			// milliseconds starts as NaN but is replaced by the default or the stored value, since
			// SerializeDouble sets it first when loading.
			SerializeDouble(ref milliseconds, name, defaultCalb);
			timespan = TimeSpan.FromMilliseconds(milliseconds);
		}

		/// <summary>
		/// Stores TimeZoneInfo.ToSerializedString(). A null zone is replaced by the default before
		/// saving, and the caller's variable changes to it.
		/// </summary>
		public void SerializeTimeZoneInfo(ref TimeZoneInfo timeZoneInfo, string name, TimeZoneInfo defaultValue)
		{
			if (m_bSaving)
			{
				if (timeZoneInfo == null)
				{
					timeZoneInfo = defaultValue;
				}
				string value = timeZoneInfo.ToSerializedString();
				SerializeString(ref value, name, null);
				return;
			}
			timeZoneInfo = defaultValue;
			string stored = "";
			SerializeString(ref stored, name, "");
			if (stored == "")
			{
				return;
			}
			// The stored zone replaces the default only when it equals one of the system time
			// zones, so a zone unknown to this machine loads as defaultValue.
			List<TimeZoneInfo> list = TimeZoneInfo.GetSystemTimeZones().Cast<TimeZoneInfo>().ToList<TimeZoneInfo>();
			TimeZoneInfo fromSerializedString = TimeZoneInfo.FromSerializedString(stored);
			using (List<TimeZoneInfo>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (fromSerializedString.Equals(enumerator.Current))
					{
						timeZoneInfo = fromSerializedString;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Array form of the object list; loading always yields an array, empty when nothing is
		/// stored.
		/// </summary>
		public void SerializeList<T>(ref T[] list, string sName) where T : ESerializable
		{
			if (m_bSaving)
			{
				List<T> t = new List<T>(list);
				SerializeList(ref t, sName);
				return;
			}
			List<T> items = new List<T>();
			SerializeList(ref items, sName);
			list = items.ToArray();
		}

		/// <summary>
		/// Each point is written as its ToString(';') text inside an element named ControlPoints,
		/// whatever name is passed; on load, entries that EVector3D.FromString rejects are dropped.
		/// </summary>
		public void SerializeList(ref List<EVector3D> vv, string name)
		{
			List<string> list = null;
			if (IsSaving())
			{
				list = getStringList(ref vv);
			}
			SerializeStringList(ref list, "ControlPoints");
			if (IsLoading())
			{
				vv = fromStringList(list);
			}
		}

		public void SerializeList(GetListEVector3dDelegate getPropertyValue, SetListEVector3dDelegate setPropertyValue, string name)
		{
			List<EVector3D> list = getPropertyValue();
			SerializeList(ref list, name);
			setPropertyValue(list);
		}

		/// <summary>
		/// A count element and one string list per inner list: name "Path" with two lists gives
		/// PathCount = 2, PathControlPoints0 and PathControlPoints1. Loading reads the count first,
		/// and a missing count gives an empty outer list.
		/// </summary>
		public void SerializeList(ref List<List<EVector3D>> vv, string name)
		{
			int listCount = 0;
			if (IsSaving())
			{
				listCount = vv.Count;
				SerializeInt(ref listCount, name + "Count", 0);
				for (int i = 0; i < vv.Count; i++)
				{
					List<string> pointStrings = null;
					List<EVector3D> points = vv[i];
					pointStrings = getStringList(ref points);
					SerializeStringList(ref pointStrings, string.Format("{0}ControlPoints{1}", name, i));
				}
			}
			if (IsLoading())
			{
				SerializeInt(ref listCount, name + "Count", 0);
				vv = new List<List<EVector3D>>();
				for (int j = 0; j < listCount; j++)
				{
					List<string> loadedStrings = null;
					SerializeStringList(ref loadedStrings, string.Format("{0}ControlPoints{1}", name, j));
					List<EVector3D> item = fromStringList(loadedStrings);
					vv.Add(item);
				}
			}
		}

		private static List<string> getStringList(ref List<EVector3D> v)
		{
			return v.Select(k => k.ToString(';')).ToList<string>();
		}

		private static List<EVector3D> fromStringList(List<string> v)
		{
			// Null results from FromString are filtered out, so malformed entries shrink the list
			// rather than adding nulls.
			return v.Select(k => EVector3D.FromString(k)).Where(k => k != null).ToList<EVector3D>();
		}

		/// <summary>
		/// Serializes with XmlSerializer into text, parses it back and wraps it in an element named
		/// parentName.
		/// </summary>
		private XElement SerializeToXElement<T>(T instance, string parentName)
		{
			var serializer = new XmlSerializer(typeof(T));
			var emptyNamespaces = new XmlSerializerNamespaces();
			// An empty prefix-to-namespace mapping keeps XmlSerializer from adding xmlns:xsi and
			// xmlns:xsd attributes to the root.
			emptyNamespaces.Add("", "");

			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, instance, emptyNamespaces);

				XElement result = XElement.Parse(writer.ToString());
				return new XElement(parentName, result);
			}
		}

		private T DeserializeFromXElement<T>(XElement xmlElement)
		{
			var serializer = new XmlSerializer(typeof(T));

			// The serializer reads from the first child, which is the root written inside the
			// wrapper.
			using (var reader = new StringReader(xmlElement.Elements().First().ToString()))
			{
				return (T)serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Stores any XmlSerializer-compatible object inside an element named sName under the
		/// current parent. Nothing happens without a current element, a missing element on load
		/// leaves obj unchanged, and a wrapper with no child is not added.
		/// </summary>
		public void SerializeObjectPropertiesOnly<T>(ref T obj, string sName)
		{
			XElement peerNode = Peek();
			if (peerNode == null)
			{
				return;
			}
			if (m_bSaving)
			{
				XElement listXml = SerializeToXElement(obj, sName);
				if (listXml.Elements().Any())
				{
					peerNode.Add(listXml);
					return;
				}
			}
			else
			{
				XElement xmlElement = peerNode.Element(sName);
				if (xmlElement == null)
				{
					return;
				}

				obj = DeserializeFromXElement<T>(xmlElement);
			}
		}

		/// <summary>
		/// Writes each item as an element named after T's simple type name, holding one child per
		/// readable and writable property, public or not; XElement turns each value into text, so
		/// for example a bool becomes "true".
		/// </summary>
		private XElement SerializeList<T>(List<T> myList, string listName)
		{
			XElement xmlList = new XElement(listName);

			foreach (var item in myList)
			{
				var itemElement = new XElement(typeof(T).Name);
				var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic).Where(property => property.CanRead && property.CanWrite);
				foreach (var property in properties)
				{
					object memberValue = property.GetValue(item);
					itemElement.Add(new XElement(property.Name, memberValue));
				}

				xmlList.Add(itemElement);
			}

			return xmlList;
		}

		/// <summary>
		/// Saving an empty list adds no element; loading a missing element leaves list as it was
		/// rather than clearing it.
		/// </summary>
		public void SerializeListPropertiesOnly<T>(ref List<T> list, string sName)
		{
			XElement peerNode = Peek();
			if (peerNode == null)
			{
				return;
			}
			if (m_bSaving)
			{
				XElement listXml = SerializeList(list, sName);
				if (listXml.Elements().Any())
				{
					peerNode.Add(listXml);
					return;
				}
			}
			else
			{
				XElement xmlElement = peerNode.Element(sName);
				if (xmlElement == null)
				{
					return;
				}

				list = DeserializeList<T>(xmlElement);
			}
		}

		public void SerializeListPropertiesOnly<T>(GetListDelegate<T> getList, SetListDelegate<T> setList, string sName)
		{
			List<T> list = getList();
			SerializeListPropertiesOnly(ref list, sName);
			setList(list);
		}

		/// <summary>
		/// Only child elements named after T's simple type name are read, and properties without a
		/// stored element keep their constructed value.
		/// </summary>
		private List<T> DeserializeList<T>(XElement xmlElement)
		{
			List<T> list = new List<T>();

			foreach (var itemXml in xmlElement.Elements(typeof(T).Name))
			{
				// T needs a public parameterless constructor.
				T instance = Activator.CreateInstance<T>();
				var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic).Where(property => property.CanRead && property.CanWrite);
				foreach (var property in properties)
				{
					string value = itemXml.Element(property.Name)?.Value;
					if (value != null)
					{
						Type type = property.PropertyType;
						// Convert.ChangeType converts from string only to IConvertible types such
						// as int, double, bool or string; other property types throw here.
						property.SetValue(instance, System.Convert.ChangeType(value, type));
					}
				}

				list.Add(instance);
			}

			return list;
		}

		/// <summary>
		/// Saving writes each non-null item as an element named by the first '|' part of its type
		/// name and runs its Serialize inside it. Loading rebuilds the list through the factory,
		/// passing each item's element name and its GUID child text.
		/// </summary>
		public void SerializeList<T>(ref List<T> list, string sName) where T : ESerializable
		{
			if (m_bSaving)
			{
				if (list != null)
				{
					XElement listElement = new XElement(sName);
					foreach (T t in list)
					{
						// Items without a type name are reported through RegisterProblem and
						// skipped instead of being written.
						ESerializable itemToSave = t;
						if (itemToSave != null)
						{
							string typeName = itemToSave.GetTypeName();
							if (typeName == null)
							{
								RegisterProblem(((t != null) ? t.GetType().ToString() : null) + " did not implement GetTypeName(), and was not saved");
							}
							else
							{
								typeName = typeName.Split(new char[] { '|' })[0];
								XElement itemElement = new XElement(typeName);
								listElement.Add(itemElement);
								Push(itemElement);
								itemToSave.Serialize(this);
								Pop();
							}
						}
					}
					// The list element is added only when at least one item was written, so an
					// empty list leaves no trace and loads back empty.
					if (listElement.Elements().Any<XElement>())
					{
						Peek().Add(listElement);
					}
				}
			}
			else
			{
				// An existing list is cleared in place, so other holders of the same instance see
				// the loaded items.
				if (list == null)
				{
					list = new List<T>();
				}
				else
				{
					list.Clear();
				}
				XElement parentElement = Peek();
				if (parentElement == null)
				{
					return;
				}
				XElement storedListElement = parentElement.Element(sName);
				if (storedListElement == null)
				{
					return;
				}
				// Copied into a separate list so the node sorter can reorder items without
				// touching the document.
				List<XElement> itemNodes = new List<XElement>(storedListElement.Elements().Count<XElement>());
				foreach (XElement item in storedListElement.Elements())
				{
					itemNodes.Add(item);
				}
				if (nodeSorter != null)
				{
					nodeSorter.sortNodes(itemNodes);
				}
				foreach (XElement itemNode in itemNodes)
				{
					// The GUID child text, or null when absent, goes to the factory so it can
					// match the stored identity.
					string guid = itemNode.Element("GUID")?.Value;
					ESerializable createdItem = m_ObjectFactory.CreateSerializable(itemNode.Name.LocalName, guid);
					if (createdItem != null)
					{
						Push(itemNode);
						createdItem.Serialize(this);
						Pop();
						list.Add((T)((object)createdItem));
					}
				}
			}
		}

		/// <summary>
		/// The owner supplies the items to save through SerializeList(name, items, true), and after
		/// loading receives the created items through SerializeList(name, items, false); on load
		/// the owner is called even when nothing was stored, with an empty list.
		/// </summary>
		public void SerializeList(ESerializable owner, string sName)
		{
			List<ESerializable> items = new List<ESerializable>();
			if (m_bSaving)
			{
				owner.SerializeList(sName, items, true);

				if (items.Count > 0)
				{
					XElement listElement = new XElement(sName);
					foreach (ESerializable itemToSave in items)
					{
						string typeName = itemToSave.GetTypeName();
						if (typeName == null)
						{
							RegisterProblem(((itemToSave != null) ? itemToSave.GetType().ToString() : null) +
							                " did not implement GetTypeName(), and was not saved");
						}
						else
						{
							typeName = typeName.Split(new char[] { '|' })[0];
							XElement itemElement = new XElement(typeName);
							listElement.Add(itemElement);
							Push(itemElement);
							itemToSave.Serialize(this);
							Pop();
						}
					}
					if (listElement.Elements().Any<XElement>())
					{
						Peek().Add(listElement);
					}
				}
			}
			else
			{
				XElement parentElement = Peek();
				if (parentElement != null)
				{
					XElement storedListElement = parentElement.Element(sName);
					if (storedListElement != null)
					{
						List<XElement> itemNodes = new List<XElement>();
						foreach (XElement childElement in storedListElement.Elements())
						{
							if (childElement != null)
							{
								itemNodes.Add(childElement);
							}
						}
						if (nodeSorter != null)
						{
							nodeSorter.sortNodes(itemNodes);
						}
						foreach (XElement itemNode in itemNodes)
						{
							string guid = itemNode.Element("GUID")?.Value;
							ESerializable createdItem = m_ObjectFactory.CreateSerializable(itemNode.Name.LocalName, guid);
							if (createdItem != null)
							{
								Push(itemNode);
								createdItem.Serialize(this);
								Pop();
								items.Add(createdItem);
							}
						}
					}
				}
				// Called after all items are created, so the owner receives the complete list at
				// once.
				owner.SerializeList(sName, items, false);
			}
		}

		public void RegisterProblem(string sProblem)
		{
			if (m_vProblems == null)
			{
				m_vProblems = new List<string>();
			}
			m_vProblems.Add(sProblem);
		}

		/// <summary>
		/// A null object is skipped in both directions. On load, a missing element runs the
		/// optional fallback instead.
		/// </summary>
		public void SerializeSerializable(ESerializable ser, string name, Action<ESerializer> alternatively = null)
		{
			if (ser == null)
			{
				return;
			}
			if (m_bSaving)
			{
				name = name.Split(new char[] { '|' })[0];
				XElement newElement = new XElement(name);
				Push(newElement);
				ser.Serialize(this);
				Pop();
				// The element is attached after Pop so it lands under the parent, not under
				// itself.
				Peek().Add(newElement);
				return;
			}
			// Loading with a document reads the named element; without one, ser.Serialize runs
			// against the current parent, where its reads find no document and keep the defaults.
			if (m_Doc != null)
			{
				XElement storedElement = this.getElement(name);
				if (storedElement == null)
				{
					if (alternatively != null)
					{
						alternatively(this);
					}
					return;
				}
				Push(storedElement);
				ser.Serialize(this);
				Pop();
				return;
			}
			ser.Serialize(this);
		}

		/// <summary>
		/// Stores an object through XmlSerializer inside an element named name. Returns false when
		/// objType is not [Serializable] or the element is missing on load; otherwise true,
		/// including a load with no document, which leaves obj unchanged.
		/// </summary>
		public bool SerializeSerializable(ref object obj, string name, Type objType)
		{
			if (!objType.IsSerializable)
			{
				return false;
			}
			if (m_bSaving)
			{
				XElement newElement = new XElement(name);
				XDocument xdocument = new XDocument();
				using (XmlWriter xmlWriter = xdocument.CreateWriter())
				{
					// The writer is disposed before the root is read, which flushes the serialized
					// content into xdocument.
					new XmlSerializer(obj.GetType()).Serialize(xmlWriter, obj);
				}
				if (xdocument != null && xdocument.Root != null)
				{
					newElement.Add(xdocument.Root);
				}
				Peek().Add(newElement);
			}
			else if (m_Doc != null)
			{
				XElement storedElement = this.getElement(name);
				if (storedElement == null)
				{
					return false;
				}
				XmlSerializer xmlSerializer = new XmlSerializer(objType);
				// The reader starts at the inner root that was written inside the wrapper element.
				obj = xmlSerializer.Deserialize(storedElement.Elements().First().CreateReader());
			}
			return true;
		}

		/// <summary>
		/// A null object writes nothing, and a missing element loads as null. The element name
		/// doubles as the type name given to the factory, so it must be a name the factory
		/// recognizes.
		/// </summary>
		public void NullableSerializeSerializable<T>(ref T ser, string name) where T : class, ESerializable
		{
			if (m_bSaving)
			{
				if (ser == null)
				{
					return;
				}
				XElement newElement = new XElement(name);
				Push(newElement);
				ser.Serialize(this);
				Pop();
				Peek().Add(newElement);
				return;
			}
			else
			{
				if (m_Doc != null)
				{
					XElement storedElement = Peek().Element(name);
					if (storedElement == null)
					{
						ser = default(T);
						return;
					}
					string guid = storedElement.Element("GUID")?.Value;
					// A non-null object must be returned by the factory here, since Serialize is
					// called on it next.
					ser = (T)((object)m_ObjectFactory.CreateSerializable(name, guid));
					Push(storedElement);
					ser.Serialize(this);
					Pop();
					return;
				}
				ser.Serialize(this);
				return;
			}
		}

		/// <summary>
		/// Like NullableSerializeSerializable, but the concrete type is stored in a Type attribute,
		/// so the element name is free and the stored type can differ from the current one. A
		/// missing element or a factory returning null leaves ser unchanged.
		/// </summary>
		public void SerializeOption<T>(ref T ser, string name) where T : class, ESerializable
		{
			if (m_bSaving)
			{
				if (ser == null)
				{
					return;
				}
				XElement newElement = new XElement(name);
				// The whole GetTypeName() text, including any '|' alternatives, goes into the
				// attribute.
				newElement.SetAttributeValue("Type", ser.GetTypeName());
				Push(newElement);
				ser.Serialize(this);
				Pop();
				Peek().Add(newElement);
				return;
			}
			else if (m_Doc != null)
			{
				XElement storedElement = Peek().Element(name);
				if (storedElement != null)
				{
					string typeName = (string)storedElement.Attribute("Type");
					string guid = storedElement.Element("GUID")?.Value;
					T t = (T)((object)m_ObjectFactory.CreateSerializable(typeName, guid));
					if (t != null)
					{
						ser = t;
						Push(storedElement);
						ser.Serialize(this);
						Pop();
					}
					return;
				}
			}
			else
			{
				ser.Serialize(this);
			}
		}

		/// <summary>
		/// A Size is stored through SerializePoint as "width;height".
		/// </summary>
		public void SerializeSize(ref Size size, string name, Size defaultValue)
		{
			Point p = new Point(defaultValue.Width, defaultValue.Height);
			if (IsSaving())
			{
				p = new Point(size.Width, size.Height);
			}
			this.SerializePoint(ref p, name, new Point(defaultValue.Width, defaultValue.Height));
			if (IsLoading())
			{
				size = new Size(p.X, p.Y);
			}
		}

		/// <summary>
		/// Stored as "X;Y", for example "640;480". Loading keeps the default unless the text has
		/// exactly two integer parts.
		/// </summary>
		public void SerializePoint(ref Point p, string name, Point defaultValue)
		{
			if (IsSaving())
			{
				string value = string.Format("{0};{1}", p.X, p.Y);
				SerializeString(ref value, name, string.Format("{0};{1}", defaultValue.X, defaultValue.Y));
			}

			if (IsLoading())
			{
				p = defaultValue;
				string s = string.Empty;
				SerializeString(ref s, name, string.Format("{0};{1}", defaultValue.X, defaultValue.Y));
				string[] parts = s.Split(new char[] { ';' });
				int x;
				int y;
				if (parts.Length == 2 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y))
				{
					p = new Point(x, y);
				}
			}
		}

		/// <summary>
		/// Loading always yields a list, empty when the element is missing, and skips entries that
		/// EVector3D.FromString rejects.
		/// </summary>
		public void SerializePoints(ref List<EVector3D> v, string sName)
		{
			if (m_bSaving)
			{
				if (v == null)
				{
					return;
				}
				sName = sName.Split(new char[] { '|' })[0];
				XElement listElement = new XElement(sName);
				// Each point element is named with the first letter of the list name, so "Points"
				// yields <P> children; loading reads children whatever their name.
				string childName = sName.Substring(0, 1);
				foreach (EVector3D savedPoint in v)
				{
					XElement pointElement = new XElement(childName);
					pointElement.Value = savedPoint.ToString(" ");
					listElement.Add(pointElement);
				}
				Peek().Add(listElement);
				return;
			}
			v = new List<EVector3D>();
			{
				XElement storedListElement = getElement(sName);
				if (storedListElement == null)
				{
					return;
				}
				using (IEnumerator<XElement> enumerator = storedListElement.Elements().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						XElement storedPointElement = enumerator.Current;
						EVector3D loadedPoint = EVector3D.FromString(storedPointElement.Value);
						if (loadedPoint != null)
						{
							v.Add(loadedPoint);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes width values per row into a string list. Width 3 and seven values give rows "a b
		/// c", "d e f" and "g". An empty array saves an empty list, and loading yields an empty
		/// array when nothing is stored.
		/// </summary>
		public void SerializeArray(ref float[] a, int width, string sName)
		{
			if (IsSaving())
			{
				if (a == null)
				{
					return;
				}
				List<string> rows = new List<string>();
				int pos = 0;
				StringBuilder stringBuilder = new StringBuilder(width * 20);
				// The do-while runs at least once; with an empty array the inner loop breaks at
				// once, no row is added and the loop ends.
				do
				{
					for (int i = 0; i < width; i++)
					{
						if (pos == a.Length)
						{
							break;
						}
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(' ');
						}
						stringBuilder.Append(a[pos++].ToString(CultureInfo.InvariantCulture));
					}
					if (stringBuilder.Length > 0)
					{
						rows.Add(stringBuilder.ToString());
						stringBuilder.Clear();
					}
				}
				while (pos != a.Length);
				SerializeStringList(ref rows, sName);
				return;
			}
			List<string> storedRows = null;
			SerializeStringList(ref storedRows, sName);
			List<float> values = new List<float>();
			for (int j = 0; j < storedRows.Count; j++)
			{
				foreach (double d in Geometry.parseLine(storedRows[j]))
				{
					values.Add((float)d);
				}
			}
			a = values.ToArray();
		}

		/// <summary>
		/// Same row layout as the float overload.
		/// </summary>
		public void SerializeArray(ref int[] a, int width, string sName)
		{
			if (IsSaving())
			{
				if (a == null)
				{
					return;
				}
				List<string> rows = new List<string>();
				int pos = 0;
				StringBuilder stringBuilder = new StringBuilder(width * 20);
				do
				{
					for (int i = 0; i < width; i++)
					{
						if (pos == a.Length)
						{
							break;
						}
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(' ');
						}
						stringBuilder.Append(a[pos++].ToString(CultureInfo.InvariantCulture));
					}
					if (stringBuilder.Length > 0)
					{
						rows.Add(stringBuilder.ToString());
						stringBuilder.Clear();
					}
				}
				while (pos != a.Length);
				SerializeStringList(ref rows, sName);
				return;
			}
			List<string> storedRows = null;
			SerializeStringList(ref storedRows, sName);
			List<int> values = new List<int>();
			for (int j = 0; j < storedRows.Count; j++)
			{
				foreach (double parsed in Geometry.parseLine(storedRows[j]))
				{
					// Values are parsed as doubles and cast, which truncates toward zero: "2.9"
					// loads as 2.
					values.Add((int)parsed);
				}
			}
			a = values.ToArray();
		}

		/// <summary>
		/// Saving writes vec's ToString text, or the default's text when vec is null; if both are
		/// null, "$NULL" is written and loads back as null.
		/// </summary>
		public bool SerializeVector(ref EVector3D vec, string name, EVector3D defaultValue)
		{
			if (IsSaving())
			{
				// Loading reads the default's text when the element is missing; text that
				// EVector3D.FromString rejects sets the default and returns false.
				string value = ((defaultValue == null) ? null : ((object)defaultValue).ToString());
				if (vec != null)
				{
					value = ((object)vec).ToString();
				}
				return SerializeString(ref value, name, (defaultValue == null) ? null : ((object)defaultValue).ToString());
			}
			if (IsLoading())
			{
				string value = (defaultValue == null) ? null : ((object)defaultValue).ToString();
				var result =
					SerializeString(ref value, name, (defaultValue == null) ? null : ((object)defaultValue).ToString());
				if (value == null)
				{
					vec = null;
					return result;
				}
				vec = EVector3D.FromString(value);
				if (vec == null)
				{
					vec = defaultValue;
					return false;
				}
				return result;
			}
			return false;
		}

		public void SerializeVector(string name, GetEVector3dDelegate getPropertyValue, SetEVector3dDelegate setPropertyValue, EVector3D defaultValue)
		{
			EVector3D vec = getPropertyValue();
			SerializeVector(ref vec, name, defaultValue);
			setPropertyValue(vec);
		}

		/// <summary>
		/// Stored as one invariant-culture string "x y z".
		/// </summary>
		public void SerializeVector(ref float x, ref float y, ref float z, string name, float defx, float defy, float defz)
		{
			string a = null;
			if (IsSaving())
			{
				a = x.ToString(m_CultureInfo) + " " + y.ToString(m_CultureInfo) + " " + z.ToString(m_CultureInfo);
			}
			SerializeString(ref a, name, null);
			if (IsLoading())
			{
				x = defx;
				y = defy;
				z = defz;
				if (a == null)
				{
					return;
				}
				// Missing trailing values keep their defaults: "1 2" gives x = 1, y = 2 and z =
				// defz.
				List<double> list = Geometry.parseLine(a);
				if (list.Count > 0)
				{
					x = (float)list[0];
				}
				if (list.Count > 1)
				{
					y = (float)list[1];
				}
				if (list.Count > 2)
				{
					z = (float)list[2];
				}
			}
		}

		/// <summary>
		/// The name is used as is, with no '|' alternatives, and reading needs a loaded document.
		/// </summary>
		public void SerializeFloat(ref float f, string name, float defaultValue)
		{
			if (m_bSaving)
			{
				XElement newElement = new XElement(name);
				newElement.Value = f.ToString(m_CultureInfo);
				Peek().Add(newElement);
				return;
			}
			f = defaultValue;
			if (m_Doc != null)
			{
				XElement storedElement = Peek().Element(name);
				if (storedElement != null)
				{
					// NumberStyles.Number accepts a sign, a decimal point and thousands separators
					// but no exponent; text that fails to parse leaves f at 0.
					float.TryParse(storedElement.Value, NumberStyles.Number, m_CultureInfo, out f);
				}
			}
		}

		/// <summary>
		/// Tries each '|' alternative in order under the current element and returns the first
		/// match: "Width|W" finds &lt;Width&gt; if present, otherwise &lt;W&gt;. Returns null
		/// without a document, a name or a current element.
		/// </summary>
		private XElement getElement(string typeName)
		{
			if (m_Doc == null)
			{
				return null;
			}
			if (typeName == null)
			{
				return null;
			}
			XElement currentElement = Peek();
			if (currentElement == null)
			{
				return null;
			}
			foreach (string name in typeName.Split(new char[] { '|' }))
			{
				XElement foundElement = currentElement.Element(name);
				if (foundElement != null)
				{
					return foundElement;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the children with the given name under the current element, possibly an empty
		/// list; null only without a document, a name or a current element.
		/// </summary>
		public List<XElement> getElements(string typeName)
		{
			if (m_Doc == null)
			{
				return null;
			}
			if (typeName == null)
			{
				return null;
			}
			XElement xelement = Peek();
			if (xelement == null)
			{
				return null;
			}
			foreach (string name in typeName.Split(new char[] { '|' }))
			{
				List<XElement> list = xelement.Elements(name).ToList<XElement>();
				if (list != null)
				{
					return list;
				}
			}
			return null;
		}

		/// <summary>
		/// List form of SerializeArray below; loading yields an empty list when nothing is stored.
		/// </summary>
		public void SerializeList<T>(ref List<T> list, string sName, Func<T, string> toString, Func<string, T> fromString, char seperator)
		{
			T[] items = null;
			if (IsSaving())
			{
				items = list.ToArray();
			}
			SerializeArray(ref items, sName, toString, fromString, seperator);
			if (IsLoading())
			{
				list = items.ToList<T>();
			}
		}

		/// <summary>
		/// Joins the items' text with the separator into a single string; no item's text may
		/// contain the separator, because loading splits on it.
		/// </summary>
		public void SerializeArray<T>(ref T[] array, string sName, Func<T, string> toString, Func<string, T> fromString, char seperator)
		{
			string joined = string.Empty;
			if (IsSaving())
			{
				if (array == null || array.Length == 0)
				{
					return;
				}
				// A null or empty array writes nothing, and loading the missing element reads "",
				// which gives an empty array.
				joined = string.Join(seperator.ToString(), array.Select(toString).ToArray<string>());
			}
			SerializeString(ref joined, sName, string.Empty);
			if (IsLoading())
			{
				if (joined == "")
				{
					array = new T[0];
					return;
				}
				array = joined.Split(new char[] { seperator }).Select(fromString).ToArray<T>();
			}
		}

		public void SerializeFile(GetStringValueDelegate getValue, SetStringValueDelegate setValue, string name, string sdefault)
		{
			string absFile = getValue();
			SerializeFile(ref absFile, name, sdefault);
			setValue(absFile);
		}

		/// <summary>
		/// Stores the path relative to the reference folder and turns it back into an absolute path
		/// on load; a missing element makes the default absolute the same way.
		/// </summary>
		public void SerializeFile(ref string absFile, string name, string sdefault)
		{
			string s = "";
			if (IsSaving())
			{
				s = GetRelativePath(absFile);
			}
			SerializeString(ref s, name, sdefault);
			if (IsLoading())
			{
				absFile = GetAbsolutePath(s);
			}
		}

		/// <summary>
		/// Folder from which relative paths are computed, as chosen by relativePathSaveStrategy.
		/// </summary>
		private string getReferenceFolder()
		{
			if (this.relativePathSaveStrategy == ESerializer.RelativePathSaveStrategy.LikeHtml)
			{
				string directoryName = Path.GetDirectoryName(this.m_sFile);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.m_sFile);
				return Path.Combine(directoryName, fileNameWithoutExtension);
			}
			return Path.GetDirectoryName(this.m_sFile);
		}

		/// <summary>
		/// Any exception, for example when there is no usable file path, returns the input path
		/// unchanged.
		/// </summary>
		public string GetRelativePath(string abs)
		{
			try
			{
				string referenceFolder = this.getReferenceFolder();
				return PathTool.getRelativePath(abs, referenceFolder);
			}
			catch (Exception)
			{
			}
			return abs;
		}

		/// <summary>
		/// Falls back to the relative text unchanged when the conversion throws.
		/// </summary>
		public string GetAbsolutePath(string rel)
		{
			try
			{
				return PathTool.getAbsolutePath(this.getReferenceFolder(), rel);
			}
			catch (Exception)
			{
			}
			return rel;
		}

		/// <summary>
		/// Stores the whole list as one Base64 text produced by ListConverter; a missing or empty
		/// element loads as an empty list.
		/// </summary>
		public void SerializeListBinary<T>(ref List<T> list, string listName)
		{
			if (m_bSaving)
			{
				string value = ListConverter.ToBase64String(list);
				XElement newElement = new XElement(listName);
				newElement.Value = value;
				Peek().Add(newElement);
				return;
			}

			list = new List<T>();
			if (m_Doc != null)
			{
				XElement storedElement = Peek().Element(listName);
				if (storedElement != null)
				{
					string encoded = storedElement.Value;
					if (!string.IsNullOrEmpty(encoded))
					{
						list = ListConverter.FromBase64String<T>(encoded);
					}
				}
			}
		}

		/// <summary>
		/// Round trip through the object list; items are written in the set's enumeration order,
		/// and loading builds a new set.
		/// </summary>
		public void SerializeHashSet<T>(ref HashSet<T> set, string sName) where T : ESerializable
		{
			List<T> list = null;
			if (IsSaving())
			{
				list = set.ToList();
			}
			SerializeList(ref list, sName);
			if (IsLoading())
			{
				set = new HashSet<T>(list);
			}
		}

		/// <summary>
		/// Stores which option is current by its type name, then every option's own data under its
		/// type name. When loading finds no stored name, the fallback's result is returned, or
		/// false, and no option is read. current must not be null in either direction.
		/// </summary>
		public bool SerializeOptions<T>(string name, ref T current, T[] options, Func<ESerializer, bool> alternatively = null) where T : ESerializable
		{
			string storedName = current.GetTypeName();
			if (!SerializeString(ref storedName, name, ""))
			{
				if (alternatively == null)
				{
					return false;
				}
				return alternatively(this);
			}
			for (int i = 0; i < options.Length; i++)
			{
				// Spaces in type names become underscores because XML element names cannot contain
				// spaces; '|' alternatives are cut off by SerializeSerializable.
				SerializeSerializable(options[i], options[i].GetTypeName().Replace(' ', '_'));
			}
			if (IsLoading())
			{
				// The stored name is matched against each '|' part of each option's type name; if
				// none matches, the first option becomes current.
				current = options.FirstOrDefault(x => hasTypeName(x, storedName));
				if (current == null)
				{
					current = options[0];
				}
			}
			return true;
		}

		/// <summary>
		/// True when s equals one of the '|'-separated parts of x's type name.
		/// </summary>
		private bool hasTypeName(ESerializable x, string s)
		{
			return x.GetTypeName().Split(new char[] { '|' }).Contains(s);
		}

		/// <summary>
		/// Removes every entry that is a T, subclasses included, before adding the new one;
		/// SetTag&lt;object&gt; therefore clears all tags.
		/// </summary>
		public void SetTag<T>(T tag)
		{
			foreach (T x in _tagList.OfType<T>().ToList<T>())
			{
				_tagList.Remove(x);
			}
			_tagList.Add(tag);
		}

		/// <summary>
		/// Returns the first entry assignable to T, or default(T) when none exists.
		/// </summary>
		public T GetTag<T>()
		{
			try
			{
				return _tagList.OfType<T>().FirstOrDefault<T>();
			}
			catch (Exception)
			{
			}
			return default(T);
		}
	}
}
