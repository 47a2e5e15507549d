/*
 * Process-wide scratch storage with two independent stores. Named values sit in a concurrent
 * dictionary created on first use; typed getters fall back to a default when a name is missing or
 * holds another type, and pop variants read and then remove. A second store keys argument arrays
 * by owner, held through weak references, and purges collected owners before each push or pop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Alvetro.Common.Utils
{
public class Temp
{
	public static TimeSpan ts1 = new TimeSpan(0);
    public static TimeSpan ts2 = new TimeSpan(0);

    static ConcurrentDictionary<string, object> s_map;
    static ConcurrentDictionary<string, object> map
    {
        get
        {
            if (s_map == null)
                s_map = new ConcurrentDictionary<string, object>();
            return s_map;
        }
    }
    public static void set(string name, object o) { map[name] = o; }
    public static object get(string name, bool remove = false)
    {
        object value;
        if (remove)
            map.TryRemove(name, out value);
        else
            map.TryGetValue(name, out value);
        return value;
    }
    public static bool remove(string name)
    {
        object value;
        return map.TryRemove(name, out value);
    }

    /// <summary>
    /// Dropping the dictionary discards every named value; the next access creates an empty one.
    /// </summary>
    public static void clear() { s_map = null; }
    public static void setBool(string name, bool value) { set(name, value); }
    public static int timesEncountered(string name)
    {
        // The first call for a name stores and returns 0, later calls return 1, 2 and so on; a
        // name holding a non-int value throws on the cast.
        return (int)map.AddOrUpdate(name, 0, (key, value) => (int)value + 1);
    }
    public static void timesEncounteredReset(string name)
    {
        object value;
        map.TryRemove(name, out value);
    }
    
    public static bool getBool(string name, bool defaultValue)
    {
        try
        {
            var o = get(name);
            if (o == null)
                return defaultValue;
            return (bool)o;
        }
        catch (Exception)
        {
        }
        return defaultValue;
    }
    public static void setInt(string name, int value) { set(name, value); }
    public static int getInt(string name, int defaultValue)
    {
        try
        {
            var o = get(name);
            if (o == null)
                return defaultValue;
            return (int)o;
        }
        catch (Exception)
        {
        }
        return defaultValue;
    }
    public static void setDouble(string name, double value) { set(name, value); }
    public static double getDouble(string name, double defaultValue)
    {
        try
        {
            var o = get(name);
            if (o == null)
                return defaultValue;
            // A boxed value of another type fails the unboxing cast and is caught, so after
            // setInt("a", 3), getDouble("a", 1.5) returns 1.5.
            return (double)o;
        }
        catch (Exception)
        {
        }
        return defaultValue;
    }
    public static double popDouble(string name, double defaultValue)
    {
        // Read and removal are separate calls, so on a type mismatch the default is returned and
        // the name is still removed.
        double value = getDouble(name, defaultValue);
        remove(name);
        return value;
    }
    public static bool popBool(string name, bool defaultValue)
    {
        bool value = getBool(name, defaultValue);
        remove(name);
        return value;
    }
    private class PrivateInfo
    {
        public WeakReference owner;
        public Dictionary<string, object[]> args = new Dictionary<string, object[]>();
    }
    static List<PrivateInfo> pilist = new List<PrivateInfo>();
    public static void push(object owner, string name, params object[] args)
    {
        cleanOwnersList();
        for (int i = 0; i < pilist.Count; i++)
        {
            // Owners are matched by reference, and a repeated name for the same owner replaces its
            // earlier arguments.
            if (pilist[i].owner.Target == owner)
            {
                pilist[i].args[name] = args;
                return;
            }
        }
        var pi = new PrivateInfo();
        pi.owner = new WeakReference(owner);
        pi.args[name] = args;
        pilist.Add(pi);
    }
    public static object[] pop(object owner, string name)
    {
        // Returns null when the owner has no entry or the name is absent.
        cleanOwnersList();
        for (int i = 0; i < pilist.Count; i++)
        {
            if (pilist[i].owner.Target == owner)
            {
                var pi = pilist[i];
                // pop removes only the given name; the owner's entry goes once no names remain.
                object[] value;
                pi.args.TryGetValue(name, out value);
                pi.args.Remove(name);
                if (pi.args.Count == 0)
                    pilist.RemoveAt(i);
                return value;
            }
        }
        return null;
    }
    public static object popSingle(object owner, string name)
    {
        var v = pop(owner, name);
        if (v == null) return null;
        // Only a single stored argument is returned; push(owner, "n") with no arguments stores an
        // empty array, so popSingle then gives null.
        if (v.Length != 1) return null;
        return v[0];
    }
    private static void cleanOwnersList()
    {
        for (int i = 0; i < pilist.Count; i++)
        {
            if (pilist[i].owner.Target == null)
                pilist.RemoveAt(i--);
        }
    }
}
}
