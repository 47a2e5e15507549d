/*
 * Declares the contract for a two-way serialization scheme over XML elements. A class implementing
 * ESerializable writes one Serialize(ESerializer) method, and the same named calls either store
 * its values or read them back, as IsSaving or IsLoading reports. IESerializer drives whole files
 * through Load and Save and creates objects from stored type names with an IObjectFactory. It
 * keeps a stack of XElement nodes (Push, Pop, Peek) marking where values go. Its Serialize members
 * share one shape: a name, a ref variable or getter/setter delegate pair, and a constant default
 * or fallback function for values that cannot be read.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.ESerializer
{
  /// <summary>
  /// The basic interface for any class that wants to be able to serialize itself with MSerializer
  /// </summary>
  public interface ESerializable
  {
    /// <summary>
    /// This function will be called when serialization time occurs.
    /// Do not save/load it yourself in a different format.
    /// This structure allows for 'automatically' serializing many things.
    /// Even if you think it's easier not to do it that way, you are fooling yourself;
    /// its never worth to go another road.
    /// There are three additional serialization functions for exact properties of your class if you need definition by property.
    /// </summary>
    /// <param name="ser"></param>
    void Serialize(ESerializer ser);


    /// <summary>
    /// This must be here and serialize a list of objects of this class.	/// 
    /// 
    /// ESerializable ser = (ESerializable) this;
    /// ser.SerializeList(sListName, v, bSaving);
    /// return ser.SerializerList....
    /// 
    /// </summary>
    /// <param name="sListName"></param>
    /// <param name="v"></param>
    /// <param name="bSaving"></param>
    /// <returns></returns>
    void SerializeList(string sListName, List<ESerializable> v, bool bSaving);

    /// <summary>
    /// This must return the name under which the type is registered
    /// </summary>
    /// <returns></returns>
    string GetTypeName();
  }


  /// <summary>
  /// Each Serialize member is called the same way whether saving or loading, so one Serialize
  /// method per class serves both directions. The ref parameters let a load overwrite the caller's
  /// variable, or replace a whole reference such as a list, an IPAddress or a TimeZoneInfo. The
  /// overloads taking ESerializer Get/Set delegate pairs cover properties, because C# does not
  /// allow a property to be passed as a ref argument. Members returning bool give the caller a
  /// result to branch on; the void ones give none, so their outcome can only be seen through the
  /// variable, isUsingDefaults or registered problems.
  /// </summary>
  public interface IESerializer
  {
    /// <summary>
    /// Load the serialization-file sFilename utilizing the object factory 'of'
    /// 'ser' will then be initialized from that file
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="sFilename"></param>
    /// <param name="of"></param>
    /// <returns></returns>
    bool Load(ESerializable ser, string sProjectName, IObjectFactory of);

    /// <summary>
    /// Load the serialization into a by the object-factory specified class
    /// </summary>
    /// <param name="of"></param>
    /// <returns></returns>
    ESerializable Load(IObjectFactory of);

    /// <summary>
    /// Save the serialization-file sFilename utilizing the default version;
    /// 'ser' will then be serialized
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="sFileName"></param>
    /// <returns></returns>
    bool Save(ESerializable ser, string sProjectName);


    /// <summary>
    /// Save the serialization-file sFilename utilizing the version sVersion;
    /// 'ser' will then be serialized
    /// </summary>
    /// <param name="ser">serializable object</param>
    /// <returns></returns>
    bool Save(ESerializable ser, string sProjectName, string sVersion);

    /// <summary>
    /// Puts e on top of the element stack that Peek reads and that SetTag tags. Calls must nest:
    /// each Push is matched by exactly one Pop, in reverse order. Otherwise Peek, and any tag
    /// fetched afterwards, refers to an element other than the one the caller expects.
    /// </summary>
    void Push(XElement e);


    /// <summary>
    /// Removes the topmost element, so Peek returns the one beneath it again. With Push(A) then
    /// Push(B), the first Pop drops B and Peek yields A; the second drops A. Popping more often
    /// than pushing leaves nothing matching a Push for Peek to return.
    /// </summary>
    void Pop();

    /// <summary>
    /// Returns a reference to the topmost of the element-stack
    /// </summary>
    /// <returns></returns>
    XElement Peek();

    /// <summary>
    /// Set the serializer to be available in nMCommandLanguage as m_Set
    /// </summary>
    /// <param name="name"></param>
    void NMCLISetup(string name);

    /// <summary>
    /// Returns true if the version of the project file being loaded is older than the one specified
    /// </summary>
    /// <param name="sNewVersion"></param>
    /// <returns></returns>
    bool LoadingVersionEarlierThan(string sNewVersion);

    /// <summary>
    /// Checks whether the currently loaded configuration is older than the provided version.
    /// </summary>
    /// <param name="version">The version to compare against the current one.</param>
    /// <returns>True if the currently loaded version is earlier; otherwise, false.</returns>
    bool LoadingVersionOlderThan(string version);

    /// <summary>
    /// Checks whether the currently loaded configuration has a newer version than the provided version.
    /// </summary>
    /// <param name="version">The version to compare against the current one.</param>
    /// <returns>True if the currently loaded version is more recent; otherwise, false.</returns>
    bool LoadingVersionNewerThan(string version);

    /// <summary>
    /// Returns true if the object is being serialized in the save-mode
    /// </summary>
    /// <returns></returns>
    bool IsSaving();

    /// <summary>
    /// Returns true if the object is being serialized in the load-mode
    /// </summary>
    bool IsLoading();

    /// <summary>
    /// Returns whether the current serialization-project had to put in defaults in case of loading values
    /// </summary>
    /// <returns></returns>
    bool isUsingDefaults();

    /// <summary>
    /// Load ser (in loadmode) from a give xml node;
    /// you should not save this object (and of course, do not load it again),
    /// but only edit it.
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="xmlNode"></param>
    /// <param name="of"></param>
    /// <returns></returns>
    bool LoadFromNode(ESerializable ser, XElement xmlNode, IObjectFactory of);

    /// <summary>
    /// Notify the serializer that the the currently serialized settings/data are meaningless and it should notify (and than reset) the alrady given indications of problems.
    /// 
    /// This can be used (and is actually used in Nemo) when the user cancels the project load dialog or opens a project with invalid data which the user doesn't want to correct.
    /// 
    /// Ideally, this should notify the user about all settings/data (like license information or user settings and preferences) which were specified while loading this (invalid) project and 
    /// could not be applied because the operation was canceled.
    /// </summary>
    void NotifyProblems();

    /// <summary>
    /// val is passed by value, not by ref, so a load can only fill the instance the caller already
    /// holds and never swap in a new one. If val is a value type it is boxed at the call, and
    /// anything loaded lands in that box rather than in the caller's variable. Both trailing
    /// parameters are optional: omitting them passes false and null.
    /// </summary>
    void SerializeClass(object val, string sName, bool bDontComplain = false, List<string> vNameToSave = null);

    /// <summary>
    /// Serialize a double and use the specified function to generate a new value if the property cannot be read
    /// </summary>
    /// <param name="d"></param>
    /// <param name="name"></param>
    /// <param name="onLoadFailure">delegate that computes a value when called</param>
    /// <returns>true on success, false on error. true when writing</returns>
    bool SerializeDouble(ref double d, string name, Func<ESerializer, double> onLoadFailure);

    /// <summary>
    /// Serialize a double and use the specified function to generate a new value if the property cannot be read
    /// </summary>
    /// <param name="d"></param>
    /// <param name="name"></param>
    /// <param name="onLoadFailure">delegate that computes a value when called</param>
    /// <returns>true on success, false on error. true when writing</returns>
    bool SerializeDouble(ESerializer.GetDoubleValueDelegate getValue, ESerializer.SetDoubleValueDelegate setValue, string name, double dDefaultValue);


    /// <summary>
    /// Third double overload: the fallback is a constant instead of the Func used by the first
    /// overload. As an ordinary argument, dDefaultValue is evaluated at every call, even when the
    /// stored value is found. An expensive or order-dependent fallback therefore belongs in the
    /// Func overload, whose delegate receives the serializer when it runs.
    /// </summary>
    bool SerializeDouble(ref double d, string name, double dDefaultValue);

    /// <summary>
    /// Serializes a color specified as an ARGB hex (e.g. 0xFFFF0000 == RED) with alpha channel plus delegate for property
    /// </summary>
    /// <param name="getValue"></param>
    /// <param name="setValue"></param>
    /// <param name="sName"></param>
    /// <param name="defaultValue"></param>
    void SerializeColor(ESerializer.GetColorValueDelegate getValue, ESerializer.SetColorValueDelegate setValue, string sName, Color defaultValue);

    /// <summary>
    /// Serializes a color specified as an ARGB hex (e.g. 0xFFFF0000 == RED) with alpha channel (UNCHECKED!)
    /// </summary>
    /// <param name="nColor"></param>
    /// <param name="sName"></param>
    /// <param name="AARRGGBB"></param>
    void SerializeColor(ref int nColor, string sName, int AARRGGBB);


    /// <summary>
    /// Serializes a nullable color; a color that does not have to be there 
    /// </summary>
    /// <param name="nColor"></param>
    /// <param name="sName"></param>
    void SerializeColor(ref Nullable<Color> color, string sName);
   

    /// <summary>
    /// Serialize System.Drawing.Color type.
    /// </summary>
    /// <param name="nColor"></param>
    /// <param name="sName"></param>
    /// <param name="color"></param>
    void SerializeColor(ref Color color, string sName, Color defaultValue);
    

    /// <summary>
    /// Serialize an integer with properties
    /// </summary>
    /// <param name="getValue"></param>
    /// <param name="setValue"></param>
    /// <param name="name"></param>
    /// <param name="nDefaultValue"></param>
    void SerializeInt(ESerializer.GetIntValueDelegate getValue, ESerializer.SetIntValueDelegate setValue, string name, int nDefaultValue);


    /// <summary>
    /// Serialize an integer
    /// </summary>
    /// <param name="i"></param>
    /// <param name="name"></param>
    /// <param name="nDefaultValue"></param>
    void SerializeInt(ref int i, string name, int nDefaultValue);
    
    /// <summary>
    /// Serialize an unsigned integer
    /// </summary>
    /// <param name="i"></param>
    /// <param name="name"></param>
    /// <param name="nDefaultValue"></param>
    void SerializeUInt(ref uint i, string name, uint nDefaultValue);

    /// <summary>
    /// 64-bit counterpart of SerializeInt and SerializeUInt, covering values beyond the int range
    /// of about ±2.1 billion. For example, 5000000000 fits here but would overflow an int. The
    /// default is typed long as well, so an int literal passed for it widens implicitly.
    /// </summary>
    void SerializeLong(ref long i, string name, long nDefaultValue);

    /// <summary>
    /// Serialize a byte :D
    /// </summary>
    /// <param name="s"></param>
    /// <param name="sDefaultValue"></param>
    void SerializeByte(ref byte i, string sName, byte nDefaultValue);

  
    /// <summary>
    /// Serialize some doubles, has to be an tuple (n>0) 
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="d"></param>
    /// <param name="name"></param>
    void SerializeDoubleArray(ref double[] d, string name);
    

    /// <summary>
    /// Serialize a string and use the specified property for it
    /// </summary>
    /// <param name="s"></param>
    /// <param name="name"></param>
    /// <param name="sDefaultValue"></param>
    /// <returns></returns>
    bool SerializeString(ESerializer.GetStringValueDelegate getValue, ESerializer.SetStringValueDelegate setValue, string name, string sDefaultValue);
      

    /// <summary>
    /// Serialize a string
    /// </summary>
    /// <param name="s"></param>
    /// <param name="name"></param>
    /// <param name="sDefaultValue"></param>
    /// <returns></returns>
    bool SerializeString(ref string s, string name, string sDefaultValue);


    // WARNING warning WARNING
    // serialization of types is NOT reliable because
    // when you are linking and renaming and removing a class,
    // it could happen that you remove (and later default to void, which is NOT
    // called nMicroDrill but something isntead) the plugin
    // so give either an alternative type for when there's no plugin or just never rename
    /// <summary>
    /// Serialize a Type for live data applications.
    /// 
    /// VERY WARNING:
    /// The way Live Data is planned to work at the moment is intransparent.
    /// It implies the possibility of changes in future.
    /// The current realisation does not promise backwards compatibility.
    /// Do not rely on this function.
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="type"></param>
    /// <param name="name"></param>
    /// <param name="defaultvalue"></param>
    void SerializeTypeForLiveData(ref Type type, string name, Type defaultvalue);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="type"></param>
    /// <param name="name"></param>
    /// <param name="defaultvalue"></param>
    void SerializeType(ref Type type, string name, Type defaultvalue);


    /// <summary>
    /// Serialize a guid
    /// </summary>
    /// <param name="getValue"></param>
    /// <param name="setValue"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    void SerializeGuid(ESerializer.GetGuidValueDelegate getValue, ESerializer.SetGuidValueDelegate setValue, string name, Guid defaultValue);
      

    /// <summary>
    /// Serialize a guid
    /// </summary>
    /// <param name="guid"></param>
    /// <param name="name"></param>
    void SerializeGuid(ref Guid guid, string name, Guid defaultValue);


    /// <summary>
    /// Serializes a bitmap palette as Int32
    /// </summary>
    /// <param name="colors"></param>
    /// <param name="name"></param>
    void SerializePalette(ref int[] colors, string name);


    /// <summary>
    /// Serializes an IPEndPoint (IP, port)
    /// </summary>
    /// <param name="name"></param>
    /// <param name="ip"></param>
    void SerializeIPEndPoint(ref IPEndPoint ep, string name);


    /// <summary>
    /// Serializes an ip
    /// </summary>
    /// <param name="name"></param>
    /// <param name="ip"></param>
    void SerializeIP(ref IPAddress ip, string name);


    /// <summary>
    /// Serialize a list of absolute file names (also good for dirs)
    /// 
    /// WARNING: values are never saved relativly
    /// 
    /// </summary>
    /// <param name="absFile"></param>
    /// <param name="name"></param>
    void SerializeFileList(ref List<string> absFiles, string name);


    /// <summary>
    /// Serialize a string list conversion from/to the specifed string type
    /// </summary>
    /// <param name="sName"></param>
    /// <param name="tostrings"></param>
    /// <param name="fromstrings"></param>
    void SerializeStringList(string sName, Func<IEnumerable<string>> tostrings, Action<List<string>> fromstrings);


    /// <summary>
    /// Serialize a string list
    /// </summary>
    /// <param name="v"></param>
    /// <param name="sName"></param>
    void SerializeStringList(ref List<string> v, string sName);

    /// <summary>
    /// Serialize an enumeration and use the default value of the type if the value cannot be read.
    /// </summary>
    /// <param name="var"></param>
    /// <param name="name"></param>
    /// <param name="eDefaultValue"></param>
    /// <returns></returns>
    bool SerializeEnum<T>(ref T @var, string name, T eDefaultValue) where T : struct;

    /// <summary>
    /// Property form of SerializeEnum: getValue supplies the value to store and setValue receives
    /// the loaded one. It returns nothing, unlike the ref overload with a constant default, which
    /// returns bool. The constraint is only struct, so the compiler accepts any non-nullable value
    /// type for T, not just enums; keeping T an enum rests with the caller.
    /// </summary>
    void SerializeEnum<T>(ESerializer.GetEnumValueDelegate<T> getValue, ESerializer.SetEnumValueDelegate<T> setValue, string name, T eDefaultValue) where T : struct;

    /// <summary>
    /// Serialize an enumeration and use the provided function to generate a value if the property cannot be read.
    /// </summary>
    /// <param name="val"></param>
    /// <param name="name"></param>
    /// <param name="alternatively"></param>
    void SerializeEnum<T>(ref T @var, string name, Func<ESerializer, T> alternatively) where T : struct;


    /// <summary>
    /// Property form of SerializeBool taking getter and setter delegates. Unlike SerializeInt's
    /// delegate overload it returns bool, so a caller can branch on the outcome while the value
    /// itself still travels through the delegates.
    /// </summary>
    bool SerializeBool(ESerializer.GetBoolValueDelegate getValue, ESerializer.SetBoolValueDelegate setValue, string name, bool bDefaultValue);
    

    /// <summary>
    /// The fallback is a Func that receives the serializer, so it can compute the value from other
    /// state on that serializer. For instance, it can call LoadingVersionEarlierThan and return one
    /// value for older files and another for newer ones. Because it is a delegate, none of that
    /// work happens at the call site; it happens only when the implementation invokes it.
    /// </summary>
    bool SerializeBool(ref bool b, string name, Func<ESerializer, bool> alternative);
    
    /// <summary>
    /// Serialize a boolean
    /// 
    /// WARNING: THIS WILL COMPLETELY REWRITE THE IF FILEs SINCE 2012/11/13!
    /// 
    /// </summary>
    /// <param name="b"></param>
    /// <param name="name"></param>
    /// <param name="bDefaultValue"></param>
    bool SerializeBool(ref bool b, string name, bool bDefaultValue);
    

    /// <summary>
    /// Serialize a boolean and do not save the default value in the files. This function throws an exception in the save mode... since this would
    /// be a problem for loading! Useful for new values with defaults
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="b"></param>
    /// <param name="name"></param>
    /// <param name="default_value"></param>
    /// <returns></returns>
    bool SerializeBoolWithoutSavingDefault(ref bool b, string name, bool default_value);


    /// <summary>
    /// Property form of SerializeDateTime. The delegate types are generic, and are closed here over
    /// DateTime. The last parameter is named bDefaultValue but is a DateTime, holding the value
    /// used as the default.
    /// </summary>
    void SerializeDateTime(ESerializer.GetDateTimeValueDelegate<DateTime> getValue, ESerializer.SetDateTimeValueDelegate<DateTime> setValue, string name, DateTime bDefaultValue);


    /// <summary>
    /// ref form of SerializeDateTime. DateTime is a value type, so loading overwrites the caller's
    /// variable directly, and defaultValue is a full DateTime rather than a function.
    /// </summary>
    void SerializeDateTime(ref DateTime date, string name, DateTime defaultValue);

    /// <summary>
    /// ref form for TimeSpan, a value type like DateTime. A load overwrites the caller's variable
    /// and defaultValue supplies the fallback duration, for example TimeSpan.Zero or
    /// TimeSpan.FromSeconds(30).
    /// </summary>
    void SerializeTimeSpan(ref TimeSpan timespan, string name, TimeSpan defaultValue);
    
    /// <summary>
    /// TimeZoneInfo is an immutable reference type, so loading cannot edit the caller's instance.
    /// The ref parameter lets the implementation replace it outright, with the loaded zone or with
    /// defaultValue. Since TimeZoneInfo is a class, defaultValue may also be null.
    /// </summary>
    void SerializeTimeZoneInfo(ref TimeZoneInfo timeZoneInfo, string name, TimeZoneInfo defaultValue);
      

    /// <summary>
    /// Seralize a fixed-length list of object that are instances of ESerializable
    /// Note: all objects of the array must be non-null and an instance of ESerializable
    /// </summary>
    /// <param name="v"></param>
    /// <param name="num"></param>
    /// <param name="sName"></param>
    /// <param name="bCanSkipBadElements"></param>
    void SerializeList<T>(ref T[] list, string sName) where T : ESerializable;


    /// <summary>
    /// Dedicated overload for a list of EVector3D, outside the ESerializable constraint of
    /// SerializeList&lt;T&gt;. For a List&lt;EVector3D&gt; argument, C# overload resolution picks
    /// this non-generic member, and ref lets a load replace the whole list instance.
    /// </summary>
    void SerializeList(ref List<EVector3D> vv, string name);
    /// <summary>
    /// Property form of the EVector3D list overload. The list reaches the serializer through
    /// getPropertyValue and comes back through setPropertyValue, so it works where the list is
    /// exposed only as a property and cannot be passed by ref.
    /// </summary>
    void SerializeList(ESerializer.GetListEVector3dDelegate getPropertyValue, ESerializer.SetListEVector3dDelegate setPropertyValue, string name);
    

    /// <summary>
    /// Nested form: a list of EVector3D lists, such as several polylines kept under one name. ref
    /// lets a load replace the outer list, and with it every inner list.
    /// </summary>
    void SerializeList(ref List<List<EVector3D>> vv, string name);
    
    /// <summary>
    /// Serialize a list of objects that are instances of ESerializable
    /// Note: all objects of the list must be non-null and an instance of ESerializable
    /// </summary>
    /// <param name="v"></param>
    /// <param name="sName"></param>
    /// <param name="bCanSkipBadElements"></param>
    void SerializeList<T>(ref List<T> list, string sName) where T : ESerializable;
    
    /// <summary>
    /// Serialize a list of subclasses
    /// </summary>
    /// <param name="v"></param>
    /// <param name="sName"></param>
    /// <param name="bCanSkipBadElements"></param>
    void SerializeList(ESerializable owner, string sName);
    

    /// <summary>
    /// Serialize a list of objects by utilizing the provided function objects to convert it to a string and back
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="sName"></param>
    /// <param name="toString"></param>
    /// <param name="fromString"></param>
    /// <param name="seperator"></param>
    void SerializeList<T>(ref List<T> list, string sName, Func<T, string> toString, Func<string, T> fromString, char seperator);

    /// <summary>
    /// Serialize all properties of an object at once.
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="name"></param>
    void SerializeObjectPropertiesOnly<T>(ref T obj, string sName); 
      
    
    /// <summary>
    /// Serialize a list of objects that are instances of ESerializable
    /// Note: all objects of the list must be non-null and an instance of ESerializable
    /// </summary>
    /// <param name="v"></param>
    /// <param name="sName"></param>
    /// <param name="bCanSkipBadElements"></param>
    void SerializeListPropertiesOnly<T>(ref List<T> list, string sName);

    /// <summary>
    /// Property form of SerializeListPropertiesOnly. Like the ref form it has no constraint on T,
    /// unlike SerializeList&lt;T&gt;, which requires ESerializable. getList supplies the list and
    /// setList receives the loaded one.
    /// </summary>
    void SerializeListPropertiesOnly<T>(ESerializer.GetListDelegate<T> getList, ESerializer.SetListDelegate<T> setList, string sName);
    

    /// <summary>
    /// Register a string as a serialization problem internally which
    /// is then displayed when the user clicks on the notification.
    /// </summary>
    /// <param name="sProblem"></param>
    void RegisterProblem(string sProblem);


    /// <summary>
    /// Serialize a serializable object
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="name"></param>
    void SerializeSerializable(ESerializable ser, string name, Action<ESerializer> alternatively = null);


    /// <summary>
    /// Serialize some object assuming that it is an instance of the provided type. 
    /// If the provided object is null, it will be deserialize to or set to the new instance
    /// otherwise the object properties will be serialized into the provided instance (obj).
    /// In case of loading, the current object's properties are accessed for loading and
    /// there is no way around it (unlike other functions like SerializeSerializable).
    /// 
    /// IMPORTANT: your type must either provide a standard constructor (no arguments) or a 
    /// constructor with guid as a string as the single argument. If you only have the latter, you have to either
    /// create a different serialization function where the object is serialized with an alternative method or you
    /// add a standard constructor in addition (I know, I know...).
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="name"></param>
    /// <param name="objType"></param>
    /// <returns></returns>
    bool SerializeSerializable(ref object obj, string name, Type objType);


    /// <summary>
    /// Serialize a serializable object that may or may not be present now
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="name"></param>
    /// <typeparam name="T"></typeparam>
    void NullableSerializeSerializable<T>(ref T ser, string name) where T : class, ESerializable;


    /// <summary>
    /// Serialize an optional thing described by a class that implements ESerializable.
    /// This throws information if something is serialized on that. if not information is
    /// given back using the overloaded HasOption(string) function
    /// </summary>
    /// <param name="val"></param>
    /// <param name="name"></param>
    /// <typeparam name="T"></typeparam>
    void SerializeOption<T>(ref T ser, string name) where T : class, ESerializable;
      

    /// <summary>
    /// Serialize a size consisting of width and height with default values;
    /// if a height/width is not given, the default value replaces
    /// </summary>
    /// <param name="size"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    void SerializeSize(ref Size size, string name, Size defaultValue);


    /// <summary>
    /// Serialize a 2D point consisting of x,y-coordinates with default values;
    /// if a x/y component is not given, the default value replaces
    /// 
    /// NOT TO BE CONFUSED with SerializePoints!
    /// </summary>
    /// <param name="p"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    void SerializePoint(ref Point p, string name, Point defaultValue);


    /// <summary>
    /// Serialize a vector of points by appending x,y,z WITH HALF RESOLUTION
    /// 
    /// NOT TO BE CONFUSED WITH SerializePoint!
    /// </summary>
    /// <param name="p"></param>
    /// <param name="name"></param>
    void SerializePoints(ref List<EVector3D> v, string sName);


    /// <summary>
    /// Serialize an array of floats by appending/reading 1/4 of width
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="a"></param>
    /// <param name="width"></param>
    /// <param name="sName"></param>
    void SerializeArray(ref float[] a, int width, string sName);

    /// <summary>
    /// Serialize an array of floats by appending/reading 1/4 of width
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="a"></param>
    /// <param name="width"></param>
    /// <param name="sName"></param>
    void SerializeArray(ref int[] a, int width, string sName);
    

    /// <summary>
    /// Serialize an array by utilizing the provided function objects to convert it to a string and back
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="array"></param>
    /// <param name="sName"></param>
    /// <param name="toString"></param>
    /// <param name="fromString"></param>
    /// <param name="seperator"></param>
    void SerializeArray<T>(ref T[] array, string sName, Func<T, string> toString, Func<string, T> fromString, char seperator);


    /// <summary>
    /// Serialize a EVector3D by appending/reading x,y,z; if a component
    ///is not present, 0 is subsituted
    /// 
    /// bReturnValue: Was a defined variable found?
    /// </summary>
    /// <param name="vec"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    bool SerializeVector(ref EVector3D vec, string name, EVector3D defaultValue);


    /// <summary>
    /// Serialize a EVector3D by utilizing get/set property functions
    /// </summary>
    /// <param name="getPropertyValue"></param>
    /// <param name="setPropertyValue"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    void SerializeVector(string name, ESerializer.GetEVector3dDelegate getPropertyValue, ESerializer.SetEVector3dDelegate setPropertyValue, EVector3D defaultValue);


    /// <summary>
    /// Serialize three float variables at once as three different properties.
    /// 
    /// Use this instead of MSerializer::SerializeArray to serialize euler rotations.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="z"></param>
    /// <param name="name"></param>
    /// <param name="defx"></param>
    /// <param name="defy"></param>
    /// <param name="defz"></param>
    void SerializeVector(ref float x, ref float y, ref float z, string name, float defx, float defy, float defz);


    /// <summary>
    /// Serializes a float
    /// </summary>
    /// <param name="f"></param>
    /// <param name="name"></param>
    /// <param name="defaultValue"></param>
    void SerializeFloat(ref float f, string name, float defaultValue);



    /// <summary>
    /// Returns a list of xml elements of the given name.
    /// </summary>
    /// <param name="typeName"></param>
    /// <returns></returns>
    List<XElement> getElements(string typeName);


    /// <summary>
    /// Serialize a filename with a property callback functor
    /// </summary>
    /// <param name="getValue"></param>
    /// <param name="setValue"></param>
    /// <param name="ser"></param>
    /// <param name="name"></param>
    /// <param name="sdefault"></param>
    void SerializeFile(ESerializer.GetStringValueDelegate getValue, ESerializer.SetStringValueDelegate setValue, string name, string sdefault);

    /// <summary>
    /// Serialize a filename; this stores the filename RELATIVE
    /// to the MPF-file
    /// </summary>
    /// <param name="absFile"></param>
    /// <param name="name"></param>
    void SerializeFile(ref string absFile, string name, string sdefault);

    /// <summary>
    /// compute a relative path to the mpf file name; if the file can be expressed
    /// that way, it is and is returned; if not, the original filename is returned
    /// 
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="abs"></param>
    /// <returns></returns>
    string GetRelativePath(string abs);

    /// <summary>
    /// compute an absolute path to the mpf file name; if the path is
    /// already absolute, it is returned
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="abs"></param>
    /// <returns></returns>
    string GetAbsolutePath(string rel);


    /// <summary>
    /// Serialize this list binary
    /// </summary>
    /// <param name="ser"></param>
    /// <param name="list"></param>
    /// <param name="listName"></param>
    void SerializeListBinary<T>(ref List<T> list, string listName);
    
    /// <summary>
    /// Serializes a HashSet of ESerializable elements. A HashSet never holds two elements that are
    /// equal under T's Equals and GetHashCode, and it defines no element order. ref lets a load
    /// replace the set instance as a whole.
    /// </summary>
    void SerializeHashSet<T>(ref HashSet<T> set, string sName) where T : ESerializable;
   
    /// <summary>
    /// Given a list of options described by objects implementing ESerializable, serialize that property
    /// by trying to match for the serialized option utilizing the callback 'alternatively';
    /// if nothing is found for 'name', we try to deduce the option from the currently set object 'current'
    /// (if current is not specified; any other attempts to achieve reasonable values for "current" are unknown to me)
    /// and finally we use the callback.
    /// 
    /// If alternatively == null, exactly one option is assumed to be specified.
    /// 
    /// The callback 'alternatively' must not be null (as the 3rd fallback above).
    /// </summary>
    /// <param name="name"></param>
    /// <param name="current"></param>
    /// <param name="options"></param>
    /// <param name="alternatively"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns>true when found; false when alternatively was used</returns>
    bool SerializeOptions<T>(string name, ref T current, T[] options, Func<ESerializer, bool> alternatively = null) where T : ESerializable;


    /// <summary>
    /// Set a tag. This is like fetching information from a "view" perspective. Last in first out.
    /// 
    /// Note that tags are stored in a stack and are ignored if no information is fetched when the code is processed.
    /// 
    /// You can only tag the topmost element of the internal stack.
    /// </summary>
    /// <param name="tag"></param>
    void SetTag<T>(T tag);
    

    /// <summary>
    /// Fetch a tag. This works like a "view". It is implicitly in last-in-first-out-order.
    /// 
    /// See the SetTag function.
    /// </summary>
    /// <param name="tag"></param>
    T GetTag<T>();
  }
}
