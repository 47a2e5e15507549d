/*
 * Converts an object graph to a tree of simpleXMLTag nodes and back, using reflection over every
 * instance field. Each tag records its type's simple assembly name and full name. Array elements,
 * string content, fields or the hex bytes of a primitive go below or inside that tag.
 * doDeserialize reads the same layout in reverse: it loads each type by name and fills each field
 * from the child tag with the same name. The path list is the only shared state and exists only
 * while a Serialize call runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Alvetro.Utils {

  public class EXMLSerializer {
    /// <summary>
    /// Objects on the current recursion branch, pushed and popped around each class or struct and
    /// compared by reference so that a cycle ends instead of recursing forever.
    /// </summary>
    private readonly List<object> path = new List<object>();

    private void doSerializeClass(simpleXMLTag tag, object obj) {
      Type t = obj.GetType();
      while (t != null) {
        // Walking up through BaseType picks up the private fields declared in base classes, which
        // GetFields on the derived type leaves out.
        var fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        foreach (var f in fields) {
          var newchild = tag.addTag(f.Name);
          doSerialize(newchild, f.GetValue(obj));
        }
        t = t.BaseType;
      }
    }

    private void doSerializeString(simpleXMLTag tag, object obj) {
      tag.setContent((string)obj);
    }

    /// <summary>
    /// Writes Marshal.SizeOf bytes as two uppercase hex digits each, so a 4-byte value gives 8
    /// characters.
    /// </summary>
    private string stringFromPrimative(object obj) {
      int size = Marshal.SizeOf(obj.GetType());
      string res = "";
      for (int ii = 0; ii < size; ii++) {
        res += Marshal.ReadByte(obj, ii).ToString("X2");
      }
      return res;
    }

    /// <summary>
    /// Any character that is not a hex digit reads as 0 and does not throw; 'B' and 'b' both give
    /// 11.
    /// </summary>
    private byte bFromHexChar(char c) {
      if (c >= '0' && c <= '9')
        return (byte)(c - '0');
      if (c >= 'A' && c <= 'F')
        return (byte)(c - 'A' + 10);
      if (c >= 'a' && c <= 'f')
        return (byte)(c - 'a' + 10);
      return 0;
    }

    /// <summary>
    /// Reads two characters per byte, high nibble first, so "1F" gives 0x1F = 31. A string shorter
    /// than twice the size throws IndexOutOfRangeException.
    /// </summary>
    private void primateFromString(object obj, string s) {
      int size = Marshal.SizeOf(obj.GetType());
      int readpos = 0;
      for (int ii = 0; ii < size; ii++) {
        byte b = bFromHexChar(s[readpos++]);
        b <<= 4;
        b |= bFromHexChar(s[readpos++]);
        Marshal.WriteByte(obj, ii, b);
      }
    }


    private void doSerialize(simpleXMLTag tag, object obj) {
      // A null value, or an object already on path, leaves the tag with no params, and
      // doDeserialize reads such a tag back as null.
      if (obj == null)
        return;
      if (path.Exists(p => ReferenceEquals(p, obj)))
        return;

      Type t = obj.GetType();
      // Keeps only the simple assembly name before the first comma, so loading by name ignores the
      // version.
      tag.setParam("asm", t.Assembly.FullName.Split(',')[0]);
      tag.setParam("type", t.FullName);
      if (t.IsArray) {
        Array arr = (Array)obj;
        tag.setParam("len", arr.Length.ToString());
        string primativeContent = "";
        if (arr.Length > 0) {
          var first = arr.GetValue(0);
          var elType = first != null ? first.GetType() : null;
          // The first element alone decides the layout. A null or non-primitive first element
          // sends the whole array down the child-tag branch.
          if (elType != null && elType.IsPrimitive) {
            tag.setParam("primitiveType", elType.FullName);

            foreach (object o in arr) {
              // Each group of hex digits is followed by a comma, the last one included: two 4-byte
              // ints give two 8-digit groups and two commas.
              primativeContent += stringFromPrimative(o) + ",";
            }
            tag.setContent(primativeContent);
          } else {
            foreach (object o in arr) {
              var newchild = tag.addTag("child");
              doSerialize(newchild, o);
            }
          }
        }
        return;
      }

      if (t == typeof(string)) {
        doSerializeString(tag, obj);
        return;
      }

      // Arrays and strings have already returned, so this branch takes every other reference type
      // and every struct.
      if (t.IsClass || (t.IsValueType && !t.IsPrimitive)) {
        path.Add(obj);
        try {
          doSerializeClass(tag, obj);
        } finally {
          path.RemoveAt(path.Count - 1);
        }
        return;
      }

      if (t.IsPrimitive) {
        tag.setContent(stringFromPrimative(obj));
      }
    }

    public void Serialize(Stream target, object obj) {
      simpleXMLWriter w = new simpleXMLWriter();
      var ret = w.addTag("root");
      doSerialize(ret, obj);

      // The writer is flushed but not disposed, so the target stream stays open for the caller.
      StreamWriter sw = new StreamWriter(target);
      w.write(sw);
      sw.Flush();
    }


    private object doDeserialize(simpleXMLTag tag) {
      if (tag == null)
        return null;
      string asm = tag.getParam("asm");
      string typeName = tag.getParam("type");
      if (typeName == null)
        return null;
      Type t;
      if (asm != null) {
        // Assembly.Load takes the simple name written above. With no asm param, Type.GetType
        // searches only the calling assembly and the core library.
        var asmInfo = Assembly.Load(asm);
        t = asmInfo.GetType(typeName);
      } else {
        t = Type.GetType(typeName);
      }

      if (t.IsArray) {
        int len = int.Parse(tag.getParam("len"));
        Array a = (Array)Activator.CreateInstance(t, new object[] { len });
        string primitiveType = tag.getParam("primitiveType");

        if (primitiveType != null) {
          Type elementType = Type.GetType(primitiveType);
          // The trailing comma leaves an empty last piece, which the loop never reads because it
          // stops at len.
          string[] data = tag.getContent().Split(',');
          for (int ii = 0; ii < len; ii++) {
            object o = Activator.CreateInstance(elementType);
            primateFromString(o, data[ii]);
            a.SetValue(o, ii);
          }
        } else {
          // Children are read in document order. If there are fewer than len, the remaining slots
          // keep their default values.
          var child = tag.findChild("child");
          for (int ii = 0; ii < len; ii++) {
            if (child == null) {
              break;
            }
            a.SetValue(doDeserialize(child), ii);

            child = tag.findNextChild(child, "child");
          }
        }
        return a;
      }

      if (t == typeof(string)) {
        return tag.getContent();
      }

      if (t.IsClass || (t.IsValueType && !t.IsPrimitive)) {
        // Requires a parameterless constructor, or a struct. A field with no matching tag is set
        // from doDeserialize(null), which returns null.
        object o = Activator.CreateInstance(t);

        Type curType = t;
        while (curType != null) {
          var fields = curType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
          foreach (var f in fields) {
            var cTag = tag.findChild(f.Name);
            f.SetValue(o, doDeserialize(cTag));
          }
          curType = curType.BaseType;
        }
        return o;
      }

      if (t.IsPrimitive) {
        object o = Activator.CreateInstance(t);
        primateFromString(o, tag.getContent());
        return o;
      }

      return null;
    }

    public object deSerialize(Stream source) {
      simpleXMLReader s = new simpleXMLReader(source, false);
      // The reader object itself is passed in as the top tag.
      return doDeserialize(s);
    }
  }
}
