/*
 * Turns a text file of C-style struct declarations into C# class source and writes it to a second
 * text file. Each trimmed line is split on single spaces. A two-token "struct Name" line opens a
 * new class, and a two-token "type name;" line whose type is in the Types table adds a field to
 * the open class. For each class it emits public fields and a constructor that reads every field
 * from a BitGrabber in declaration order. Every output line gets one extra leading tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using System.IO;
using SelroNor;

namespace NaviModel.Watercolumn.Lormemex
{
    public class StructConverter
    {
        /// <summary>
        /// Wrapper that runs the conversion and discards any exception, so a missing input file or
        /// a bad line ends it silently.
        /// </summary>
        public static void s_onConvertClass()
        {
            try {
                onConvertClass();
            }
            catch (Exception) { }
        }

        public static void onConvertClass()
        {
            string[] lines = System.IO.File.ReadAllLines(@"c:\temp\kmall_template\class.txt");
            List<SomeClass> all = new List<SomeClass>();
            Types types = new Types();
            SomeClass active = null;
            for (int i = 0; i < lines.Length; i++)
            {
                // Splitting on single spaces turns runs of spaces into empty tokens, so "uint32_t
                // x;" with two spaces yields three tokens and is ignored.
                string[] a = lines[i].Trim().Split(' ');
                if (a.Length == 2)
                {
                    if (a[0] == "struct")
                    {
                        active = new SomeClass(a[1]);
                        all.Add(active);
                    }
                    else
                    {
                        Field f = types.getField(a);
                        if (f != null)
                        {
                            active.fields.Add(f);
                        }
                    }
                }
            }
            List<string> res = new List<string>();
            foreach (var item in all)
            {
                var name = item.name;
                var fields = item.fields;
                res.Add("public class "+name);
                res.Add("{");
                for (int i = 0; i < fields.Count; i++)
                {
                    var type = fields[i].type;
                    // newtype strings are padded to equal width, so field names line up after the
                    // type.
                    res.Add("\tpublic " + types.type(type).newtype + fields[i].name + ";");
                }
                int longest = 0;
                if (fields.Any())
                {
                    // Length of the longest field name, passed to leftAlign for the constructor
                    // lines; 0 for a struct with no fields.
                    longest = fields.Max(k => k.name.Length);
                }
                res.Add("\tpublic " + name + "(BitGrabber bg)");
                res.Add("\t{");
                for (int i = 0; i < fields.Count; i++)
                {
                    var type = fields[i].type;
                    // lineend supplies the matching BitGrabber read, producing a line like "count
                    // = bg.getUInt();".
                    res.Add("\t\t" + fields[i].name.leftAlign(longest) + types.type(type).lineend);
                }
                res.Add("\t}");
                res.Add("}");
            }
            for (int i = 0; i < res.Count; i++)
            {
                res[i] = "\t" + res[i];
            }
            System.IO.File.WriteAllLines(@"c:\temp\kmall_template\result.txt", res.ToArray());
        }

        class Field
        {
            /// <summary>
            /// Position of the field's type in Types.typetable, not a type code.
            /// </summary>
            public int type;
            public string name;

            public Field(int type, string name)
            {
                this.type = type;
                this.name = name;
            }
        }

        class Types
        {
            /// <summary>
            /// Maps each C integer or float type name to a padded C# type and the BitGrabber call
            /// that reads it; types not listed here are dropped.
            /// </summary>
            public TT[] typetable = new TT[]
            {
                new TT("uint32_t",  "uint   ", " = bg.getUInt();"),
                new TT("uint16_t",  "ushort ", " = bg.getUShort();"),
                new TT("uint8_t",   "byte   ", " = bg.getByte();"),
                new TT("int32_t",   "int    ", " = bg.getInt();"),
                new TT("int16_t",   "short  ", " = bg.getShort();"),
                new TT("int8_t",    "sbyte  ", " = bg.getSByte();"),
                new TT("float",     "float  ", " = bg.getFloat();"),
                new TT("double",    "double ", " = bg.getDouble();"),
            };
            
            public class TT
            {
                public string oldtype, newtype, lineend;
                public TT(string a, string b, string c)
                {
                    oldtype = a;
                    newtype = b;
                    lineend = c;
                }
            }
            public Types()
            {

            }

            public Field getField(string[] tokens)
            {
                if (tokens.Length != 2) return null;
                // A field line must end in ';'; the semicolon is stripped to get the name.
                if (!tokens[1].EndsWith(";")) return null;
                string e = tokens[0];
                string fieldname = tokens[1].TrimEnd(';');
                for (int i = 0; i < typetable.Length; i++)
                {
                    var oldtype = typetable[i].oldtype;
                    var newtype = typetable[i].newtype;
                    var lineend = typetable[i].lineend;
                    if (e == oldtype)
                    {
                        return new Field(i, fieldname);
                    }
                }
                return null;
            }

            internal TT type(int i)
            {
                return typetable[i];
            }
        }

        class SomeClass
        {
            public string name;
            public List<Field> fields = new List<Field>();
            public SomeClass(string name)
            {
                this.name = name;
            }
        }


    }
}
