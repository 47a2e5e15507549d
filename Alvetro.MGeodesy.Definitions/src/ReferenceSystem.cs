/*
 * Holds the catalogue of coordinate reference systems in a static table keyed by ID, fills it from
 * SQL dump rows, database records, WKT trees or copies, and writes entries back to WKT. Each entry
 * stores integer codes rather than object links, and its properties resolve those codes on every
 * read against other static tables: datums, coordinate operations, coordinate systems, areas and
 * this table for the base system. Derived systems point to a base through source_gcrs_code, and
 * the datum is inherited along that chain. convertTo walks these base links outward from both the
 * source and the target and joins the two searches, optionally through one catalogue operation,
 * into chains of coordinate operations. The table must be loaded before most members are used,
 * because only the name and datum searches call Geodesy.init themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;

using Alvetro.Common.MGeometry;
using System.Data.Common;

namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// One catalogue entry; because datum, projection, base system and coordinate system are stored
    /// as codes, changing a code field changes what those properties return at once.
    /// </summary>
    public class ReferenceSystem
    {
        /// <summary>
        /// Values are bit flags so a set of wanted types can be combined, with Any as zero.
        /// </summary>
        public enum refSystemTypes { Any = 0, Geographic2D = 1, Geographic3D = 2, Projected = 4 , Geocentric = 8 , Vertical =16, Compound = 32,Engineering =64  };
        /// <summary>
        /// These shortcuts throw if the catalogue is not loaded or the code is missing.
        /// </summary>
        public static ReferenceSystem WGS84
        { get { return referenceSystems[4326]; } }
        public static ReferenceSystem ED50
        { get { return referenceSystems[4230]; } }

        public static ReferenceSystem WGS84_UTM32N
        { get { return referenceSystems[32632]; } }
        public static ReferenceSystem WGS84_UTM31N
        { get { return referenceSystems[32631]; } }


        public static ReferenceSystem ED50_UTM32N
        { get { return referenceSystems[23032]; } }


        /// <summary>
        /// Returns the first system whose lower-cased name contains every space-separated word, in
        /// dictionary order; the hint is not used.
        /// </summary>
        public static ReferenceSystem find(string name, EVector2D llHint_deg = null)
        {
            // Called before the table is read, unlike FromEPSG and the static shortcuts.
            Geodesy.init();
            // Splitting on single spaces turns a double space into an empty word, and Contains("")
            // is always true, so empty words match any name; for example "utm  32n" needs only
            // "utm" and "32n".
            string[] words = name.ToLower().Split(new char[] { ' ' });
            foreach (var rs in referenceSystems)
            {
                string cur = rs.Value.name.ToLower();
                // i stops early at the first word missing from the name, so it equals words.Length
                // only when every word was found.
                int i = 0;
                for (; i < words.Length; i++)
                    if (!cur.Contains(words[i]))
                        break;
                if (i == words.Length)
                    return rs.Value;
            }
            // Null when no name contains all the words, including when the table is empty.
            return null;
        }
        /// <summary>
        /// A null projection matches every system on the datum; systems are compared by reference.
        /// </summary>
        public static List<ReferenceSystem> find(Projection proj,Datum datum)
        {
            Geodesy.init();
            List<ReferenceSystem> lst = new List<ReferenceSystem>();
            foreach (var rs in referenceSystems)
            {
                // The datum compared here is the resolved one, so a derived system without its own
                // datum matches through its base, and a null datum argument matches systems whose
                // datum cannot be resolved.
                if (rs.Value.datum == datum)
                { 
                    if (proj != null )
                    {
                        if (rs.Value.projection == proj)
                            lst.Add(rs.Value);
                    }
                    else lst.Add(rs.Value);
                }
            }
            return lst;
        }

        /// <summary>
        /// Null until loaded, so the shortcuts, FromEPSG and baseSystem throw a
        /// NullReferenceException before that; entries are added with Add, so a second entry with
        /// an existing ID throws an ArgumentException.
        /// </summary>
        public static Dictionary<int, ReferenceSystem> referenceSystems = null;
        /// <summary>
        /// AddRecentlyUsed appends without checking for duplicates, so the same system can appear
        /// several times in this list.
        /// </summary>
        public static List<ReferenceSystem> RecentlyUsedSystems = new List<ReferenceSystem>();

        public int ID { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Each ". " becomes ".\n", putting every sentence on its own line; remarks "A. B" with
        /// scope "C" gives "Remarks:\nA.\nB\n\nScope:\nC", and the blank line appears only when
        /// both are present.
        /// </summary>
        public string Info
        {
            get
            {
                string s = "";
                if (!string.IsNullOrEmpty(remarks))
                    s += "Remarks:\n" + remarks.Replace(". ", ".\n");
                if (!string.IsNullOrEmpty(remarks) && !string.IsNullOrEmpty(scope))
                    s += "\n\n";
                if (!string.IsNullOrEmpty(scope))
                    s+="Scope:\n"+scope.Replace(". ", ".\n");
                return s;    
            }
        }
        /// <summary>
        /// Key into Geodesy.Area.areas, used by AreaString.
        /// </summary>
        public int area { get; set; }
        public string AreaString
        {
            get
            {
                // Any exception, such as a missing area key, gives an empty string, so the
                // description never fails on a bad area code.
                try
                {
                    return Geodesy.Area.areas[area].ToString();
                }
                catch (Exception )
                {
                }
                return "";
            }
        }
        public string HumanReadableDescription
        {
            get
            {
                // A system with ID 4326 yields three lines: "ID: 4326", "Name: " plus the name,
                // and "Area: " plus AreaString, which may be empty.
                return "ID: " + ID.ToString()+"\n"+
                       "Name: "+name+"\n"+
                       "Area: "+AreaString;
            }
        }
        /// <summary>
        /// IDs from 32768 upward are treated as user-defined.
        /// </summary>
        public bool IsUserGernerated
        {
            get { return ID >= 32768; }
        }

        /// <summary>
        /// Same layout as Info, but built from the resolved datum, which may belong to a base
        /// system; empty when no datum resolves.
        /// </summary>
        public string DatumToolTip
        {
            get
            {
                string s = "";
                if (this.datum != null)
                {
                    if (!string.IsNullOrEmpty(this.datum.remarks))
                        s += "Remarks:\n" + this.datum.remarks.Replace(". ", ".\n");
                    if (!string.IsNullOrEmpty(this.datum.remarks) && !string.IsNullOrEmpty(this.datum.scope))
                        s += "\n\n";
                    if (!string.IsNullOrEmpty(this.datum.scope))
                        s += "Scope:\n" + this.datum.scope.Replace(". ", ".\n");
                }
                return s;         
            }
        }
        public bool DatumUserDefined
        {
            get
            {
                // Tests only this entry's own datum_id, so a derived system with datum_id 0
                // reports false even when the datum it inherits has a user ID.
                return this.datum_id >= 32768;
            }
        }
        public string HumanReadableDatumDescription
        {
            get
            {
                // Empty when no datum resolves; the ellipsoid lines are added only when the datum
                // has an ellipsoid.
                string s = "";
                if (this.datum != null)
                {
                    s += "ID: " + this.datum.ID.ToString() + "\n";
                    s += "Datum: " + this.datum.name + "\n";
                    if (this.datum.ellipsoid != null)
                    {
                        s += "Ellipsoid: " + this.datum.ellipsoid.name + "\n" +
                            "Semi Major: " + this.datum.ellipsoid.semiMajor.ToString() + "\n" +
                            "Semi Minor: " + this.datum.ellipsoid.semiMinor.ToString() + "\n" +
                            "Inverse Flatening: " + this.datum.ellipsoid.invFlat.ToString() + "\n";
                    }  
                }
                return s;
            }
        }
        public bool ProjectionUserDefined
        {
            get
            {
                // Uses the same 32768 threshold as IsUserGernerated, applied to the projection
                // code.
                return projection_code >= 32768;
            }
        }
        public CoordinateOperation projection
        {
            get
            {
                CoordinateOperation proj = null;
                // TryGetValue leaves proj null for an unknown code, so a code of 0, as read from a
                // NULL column, yields null unless an operation with ID 0 exists.
                CoordinateOperation.coordinateOperations.TryGetValue(projection_code, out proj);
                return proj;
            }
        }
        public ReferenceSystem baseSystem
        {
            get
            {
                ReferenceSystem refSystem = null;
                // Null for systems whose source code is not in the table, which ends the base
                // chain for datum, isSupported and the chain search.
                referenceSystems.TryGetValue(source_gcrs_code, out refSystem);
                return refSystem;
            }
        }
        public Datum datum
        {
            get
            {
                Datum datum;
                // A system without its own datum takes the one of its base system, following the
                // chain until one is found or a base is missing.
                if (Datum.datums.TryGetValue(datum_id, out datum))
                    return datum;
                // The recursion ends only when some system in the base chain has a known datum or
                // no base, so the base links must end.
                ReferenceSystem baseSystem = this.baseSystem;
                if (baseSystem != null)
                    return baseSystem.datum;
                else return null;
            }
        }
        public CoordinateSystem coordinateSystem
        {
            get
            {
                CoordinateSystem cs = null;
                // Looked up on each read, with null for an unknown code.
                CoordinateSystem.systems.TryGetValue(coord_sys_code, out cs);
                return cs;
            }
        }

        /// <summary>
        /// The SQL row constructor can set this and scope to null, because it maps the text Null to
        /// null; Info and the tooltip check with IsNullOrEmpty, so both forms print nothing.
        /// </summary>
        public string remarks="";
        public string scope="";
        public int coord_sys_code;
        public int datum_id;
        public int source_gcrs_code;
        public int projection_code;
        public bool deprecated;
        /// <summary>
        /// Holds one value per entry; combining flags only makes sense for the search filters.
        /// </summary>
        public refSystemTypes refSystemType;



        /// <summary>
        /// Does not call Geodesy.init, so it throws if the table is still null and returns null for
        /// an unknown code.
        /// </summary>
        public static ReferenceSystem FromEPSG(int epsg)
        {
            ReferenceSystem rs;
            if (referenceSystems.TryGetValue(epsg, out rs))
                return rs;
            return null;
        }

        /// <summary>
        /// The copy shares datum, base, coordinate system and projection with the original because
        /// only the codes are copied.
        /// </summary>
        public ReferenceSystem(ReferenceSystem other)
        {
            // Copies get a fresh user ID and register themselves in the global table at once.
            ID = Geodesy.GetNextUserId();
            name = other.name;
            area = other.area;
            refSystemType = other.refSystemType;
            coord_sys_code = other.coord_sys_code;
            datum_id = other.datum_id;
            source_gcrs_code = other.source_gcrs_code;
            projection_code= other.projection_code;
            scope = other.scope;
            remarks = other.remarks;
            deprecated = other.deprecated;
            // Add throws if the new ID is already in the table.
            referenceSystems.Add(ID, this);
        }

        /// <summary>
        /// Column positions follow the dump's reference system table; an unknown type string leaves
        /// the type as Any.
        /// </summary>
        internal ReferenceSystem(SimpleSQLReader.SQLRow dr)
        {
            // Columns 8, 9 and 12 to 16 of the dump row are not read.
            ID=dr.getColumn_int(0);
            name=dr.getColumn_string(1);
            area=dr.getColumn_int(2);
            switch (dr.getColumn_string(3))
            {
                case "geographic 2D": refSystemType = refSystemTypes.Geographic2D; break;
                case "geographic 3D": refSystemType = refSystemTypes.Geographic3D; break;
                case "projected": refSystemType = refSystemTypes.Projected; break;
                case "geocentric": refSystemType = refSystemTypes.Geocentric; break;
                case "compound": refSystemType = refSystemTypes.Compound; break;
                case "vertical": refSystemType = refSystemTypes.Vertical; break;
                case "engineering": refSystemType = refSystemTypes.Engineering; break;
            }
            coord_sys_code = dr.getColumn_int(4);
            datum_id =dr.getColumn_int(5);
            source_gcrs_code = dr.getColumn_int(6);
            projection_code = dr.getColumn_int(7);
            // getColumn_string returns null for the text Null, so these may be null here.
            scope= dr.getColumn_string(10);
            remarks= dr.getColumn_string(11);
            // A value that does not parse as an integer reads as 0, which gives false.
            deprecated= dr.getColumn_int(17) != 0;
        }

        /// <summary>
        /// Columns here follow the saved user table layout, with scope and remarks at 8 and 9; null
        /// codes become 0.
        /// </summary>
        internal ReferenceSystem(DbDataReader record)
        {
            // Only columns 4 to 9 are checked for DBNull, so columns 0 to 3 must hold values.
            ID = record.GetInt32(0);
            name = record.GetString(1);
            area = record.GetInt32(2);
            switch (record.GetString(3))
            {
                case "geographic 2D": refSystemType = refSystemTypes.Geographic2D; break;
                case "geographic 3D": refSystemType = refSystemTypes.Geographic3D; break;
                case "projected": refSystemType = refSystemTypes.Projected; break;
                case "geocentric": refSystemType = refSystemTypes.Geocentric; break;
                case "compound": refSystemType = refSystemTypes.Compound; break;
                case "vertical": refSystemType = refSystemTypes.Vertical; break;
                case "engineering": refSystemType = refSystemTypes.Engineering; break;
            }
            coord_sys_code = record.IsDBNull(4) ? 0 : record.GetInt32(4);
            datum_id = record.IsDBNull(5) ? 0 : record.GetInt32(5);
            source_gcrs_code = record.IsDBNull(6) ? 0 : record.GetInt32(6);
            projection_code = record.IsDBNull(7) ? 0 : record.GetInt32(7);
            scope = record.IsDBNull(8) ? "" : record.GetString(8);
            remarks = record.IsDBNull(9) ? "" : record.GetString(9);
            // Entries from the saved user table are never marked deprecated.
            deprecated = false;
        }

        /// <summary>
        /// Used only when creating from WKT; registering before the fields are filled means a
        /// failed create leaves a partial entry in the table.
        /// </summary>
        private ReferenceSystem() 
        {
            ID = Geodesy.GetNextUserId();
            referenceSystems.Add(ID, this);    
        }

        /// <summary>
        /// The WKT authority code is mapped through the load IDs so a system read twice in one load
        /// resolves to the same object.
        /// </summary>
        internal static ReferenceSystem create(Geodesy.WKT src, Geodesy.CustumLoadIDs cl)
        {
            // Without an AUTHORITY child, or with a code that is not an integer, nothing is
            // created and null is returned.
            Geodesy.WKT authority = src.getChild("AUTHORITY");
            if (authority != null)
            {
                int epsg;
                if (Int32.TryParse(authority.getParameter(0, "A"), out epsg))
                {
                    ReferenceSystem res;
                    // The code from the WKT is translated through the load IDs before the table
                    // lookup, so the code in a file need not equal the ID of the matching entry.
                    int existing = cl.getID(typeof(ReferenceSystem), epsg);
                    if (referenceSystems.TryGetValue(existing, out res))
                    {
                        return res;
                    }
                    else
                    {
                        res = new ReferenceSystem();
                        // The mapping is recorded before the datum, coordinate system, base and
                        // projection are read, and it is not removed when one of the later steps
                        // returns null.
                        cl.add(typeof(ReferenceSystem), epsg, res.ID);
                        res.name = src.name;
                        Datum datum = Datum.create(src.getChild("DATUM"));
                        if (datum == null)
                            return null;
                        res.datum_id = datum.ID;
                        // The coordinate system and base codes come from AUTHORITY children nested
                        // under CSYSTEM and SOURCE, the layout saveConversion writes.
                        if (!Int32.TryParse(src.getChild("CSYSTEM").getChild("AUTHORITY").getParameter(0, "A"), out epsg))
                            return null;
                        res.coord_sys_code = epsg;
                        if (!Int32.TryParse(src.getChild("SOURCE").getChild("AUTHORITY").getParameter(0, "A"), out epsg))
                            return null;
                        res.source_gcrs_code = epsg;
                        // PROJECTION is optional; without it projection_code stays 0 and
                        // projection resolves to null.
                        Geodesy.WKT proj = src.getChild("PROJECTION");
                        if (proj != null)
                        {
                            CoordinateOperation projc = CoordinateOperation.create(proj, cl);
                            res.projection_code = projc.ID;
                        }
                        return res;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a REFSYS node whose children match what create reads: DATUM, AUTHORITY, CSYSTEM,
        /// SOURCE and PROJECTION.
        /// </summary>
        internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount)
        {
            Geodesy.WKT main = new Geodesy.WKT();
            main.type = "REFSYS";
            // The name is written only for the default save amount.
            if (amount == default(Geodesy.saveAmount))
            {
                main.name = name;
            }
            
            if (datum != null)
            {
                // The Reduced amount leaves the datum out, so create cannot rebuild a new system
                // from such output, though it can still find an existing one by its authority
                // code.
                if (amount != Geodesy.saveAmount.Reduced)
                    main.addChild(datum.saveConversion(amount));
            }
            // The AUTHORITY child is always written, and create returns null without it.
            main.addChild("AUTHORITY","EPSG").addOptions(new string[] { ID.ToString() });

            // Coordinate system, base system and projection are written only for IDs in this
            // range, so built-in systems are saved by reference alone.
            if (ID > 32757 && ID < 65536)
            {
                main.addChild("CSYSTEM","").addChild("AUTHORITY", "EPSG").addOptions(new string[] { coord_sys_code.ToString() });
                main.addChild("SOURCE", "").addChild("AUTHORITY", "EPSG").addOptions(new string[] { source_gcrs_code.ToString() });
                if (projection != null)
                {
                    Geodesy.WKT proj = projection.saveConversion(amount);
                    // The projection's own node is retyped so that create finds it under the
                    // PROJECTION child name.
                    proj.type = "PROJECTION";
                    main.addChild(proj);
                }
            }
            return main;
        }

        /// <summary>
        /// Supported when the base chain is supported, otherwise only when the own projection is
        /// supported or absent.
        /// </summary>
        public bool isSupported()
        {
            // A supported base returns true at once, so a system whose base is supported counts as
            // supported even if its own projection is not.
            ReferenceSystem refSystem = baseSystem;
            if (refSystem != null)
            {
                if (refSystem.isSupported())
                    return true; 
            }
            CoordinateOperation proj = projection;
            if (proj != null)
            {
                 if (!proj.supported())
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Only this entry's own projection decides the "[Unsupported]" suffix, so an unsupported
        /// projection on ID 32632 prints "(32632) " plus the name plus " [Unsupported]", even when
        /// isSupported returns true through the base.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            CoordinateOperation proj = projection;
            if (proj != null)
            {
                if (!proj.supported())
                    s = " [Unsupported]";
            }
            return "(" + ID.ToString() + ") " + name+s;
        }


        /// <summary>
        /// Breadth-wise expansion from the start system over base-system links in both directions.
        /// Each system reached maps to the chain of projections leading to it; passes repeat until
        /// one adds nothing.
        /// </summary>
        Dictionary<ReferenceSystem, CoordinateOperationChain> convertReferenceSystem(ReferenceSystem sourceSystem, ReferenceSystem destSystem, bool reverse, bool includeUnsupported)
        {
            // Seeded with the start system mapped to a chain that holds no operations yet.
            Dictionary<ReferenceSystem, CoordinateOperationChain> succeded = new Dictionary<ReferenceSystem, CoordinateOperationChain>();
            succeded.Add(sourceSystem, new CoordinateOperationChain(sourceSystem, destSystem));
            bool found = true;
            while (found)
            {
                found = false;
                // Every pass scans the whole table, so the number of passes grows with the depth
                // of the base chains reached.
                foreach (var rs in referenceSystems)
                {
                    ReferenceSystem tranferSystem = rs.Value;
                    ReferenceSystem startSystem = tranferSystem.baseSystem;
                    if (startSystem != null)
                    {
                        CoordinateOperationChain chain = null;
                        ReferenceSystem addSystem = startSystem;
                        bool rev = reverse;
                        // Start known: step from base to derived. Only the derived known: step
                        // from it back to its base, flipping the direction.
                        if (succeded.TryGetValue(startSystem, out chain))
                        {
                            addSystem = tranferSystem;
                            // Systems already reached are skipped, so each system is added once at
                            // most and the loop ends when a pass adds nothing.
                            if (succeded.ContainsKey(tranferSystem))
                                continue;
                        }
                        else if(!succeded.TryGetValue(tranferSystem, out chain))
                             continue;
                        else
                        {
                            rev = !rev;
                        }
                        // A derived system without a projection is a dead end: neither side of its
                        // link can be reached through it.
                        if (tranferSystem.projection != null)
                        {
                            if (tranferSystem.projection.supported() || includeUnsupported)
                            {
                                CoordinateOperationChain newChain;
                                if (rev)
                                {
                                    // In the reversed direction the chain runs from the derived
                                    // system to its base and the projection is added with the
                                    // inverse flag set.
                                    newChain = new CoordinateOperationChain(tranferSystem, startSystem);
                                    newChain.Add(chain);
                                    newChain.Add(tranferSystem.projection, tranferSystem, startSystem, rev);
                                }
                                else
                                {
                                    newChain = new CoordinateOperationChain(startSystem, tranferSystem);
                                    newChain.Add(chain);
                                    newChain.Add(tranferSystem.projection, startSystem, tranferSystem, rev);
                                }
                                // addSystem is the derived system when stepping down from a known
                                // base, and the base when stepping up from a known derived system.
                                succeded.Add(addSystem, newChain);
                                found = true;
                            }
                        }

                    }
                }                
            }

            // For the search from the target the chains were built towards it, so they are
            // reversed to run from the meeting point.
            if (reverse)
            {
                foreach (var item in succeded)
                    item.Value.ReverseOrder();
            }
            return succeded;
        }

        /// <summary>
        /// Chains are found by meeting two searches, one from each end, in a common system,
        /// optionally joined by one catalogue operation between the two sides. They are
        /// deduplicated by their string form.
        /// </summary>
        public List<CoordinateOperationChain> convertTo(ReferenceSystem referenceSystem,bool includeUnsupported=false)
        {
            Dictionary<string, CoordinateOperationChain> listOfChains = new Dictionary<string, CoordinateOperationChain>();

            // Only the same object counts as identical; a copy with the same codes still goes
            // through the search.
            if (referenceSystem == this)
                return new List<CoordinateOperationChain>();

            // The forward search starts at this system, the backward one at the target, with the
            // reverse flag set.
            Dictionary<ReferenceSystem, CoordinateOperationChain> fchains = convertReferenceSystem(this, referenceSystem, false, includeUnsupported);
            Dictionary<ReferenceSystem, CoordinateOperationChain> bchains = convertReferenceSystem(referenceSystem, this, true, includeUnsupported);

            // Each system reached by both searches is a meeting point; the part reached from this
            // system comes first and the part reached from the target follows.
            foreach (var bchain in fchains)
            {
                CoordinateOperationChain frchain;
                if (bchains.TryGetValue(bchain.Key, out frchain))
                {
                    // Skipped when the same operation would run forward and straight back.
                    if (frchain.firstOperation() == bchain.Value.lastOperation())
                        continue;
                    // The joined chain runs from this system to the target, and its string form is
                    // the key that keeps identical chains found through different meeting points
                    // from appearing twice.
                    CoordinateOperationChain ch = new CoordinateOperationChain(this, referenceSystem);
                    ch.Add(bchain.Value);
                    ch.Add(frchain);
                    string key = ch.ToString();
                    if (!listOfChains.ContainsKey(key))
                        listOfChains.Add(key, ch);
                }
            }

            // Catalogue operations with both ends set can bridge the two searches when their
            // source and destination lie on opposite sides.
            foreach (var coord in CoordinateOperation.coordinateOperations)
            {
                if (coord.Value.source != null && coord.Value.destination != null)
                {
                    CoordinateOperationChain bchain;
                    CoordinateOperationChain fchain;
                    if (fchains.TryGetValue(coord.Value.source,out bchain) && bchains.TryGetValue(coord.Value.destination,out fchain))
                    {
                        // The same support test guards the inverted case below, so skipping to the
                        // next operation here loses no chain.
                        if (!coord.Value.supported() && !includeUnsupported)
                            continue;
                        CoordinateOperationChain chch = new CoordinateOperationChain(this, referenceSystem);
                        chch.Add(bchain);
                        chch.Add(coord.Value,coord.Value.source,coord.Value.destination,false);
                        chch.Add(fchain);
                        string key = chch.ToString();
                        if (listOfChains.ContainsKey(key))
                            continue;
                        listOfChains.Add(key, chch);
                    }
                    // Here the operation's source was reached from the target and its destination
                    // from this system, so the bridge is crossed against its own direction.
                    if (bchains.TryGetValue(coord.Value.source, out bchain) && fchains.TryGetValue(coord.Value.destination, out fchain))
                    {
                        if (!coord.Value.supported() && !includeUnsupported)
                            continue;
                        CoordinateOperationChain chch = new CoordinateOperationChain(this, referenceSystem);
                        chch.Add(fchain);
                        // The operation is applied inverted because it runs from its destination
                        // to its source here.
                        chch.Add(coord.Value, coord.Value.destination, coord.Value.source, true);
                        chch.Add(bchain);
                        string key = chch.ToString();
                        if (!listOfChains.ContainsKey(key))
                            listOfChains.Add(key, chch);
                    }
                }
            }

            List<CoordinateOperationChain> result = new List<CoordinateOperationChain>();
            foreach (var ch in listOfChains)
            {
                bool add = true;
                // Chains applying one operation twice in a row are dropped.
                for (int i = 0; i < ch.Value.Methods.Count - 1; i++)
                {
                    // Two neighbouring steps with one operation ID, such as a projection applied
                    // and then undone, mark a chain as a detour.
                    if(ch.Value.Methods[i].operation.ID == ch.Value.Methods[i+1].operation.ID)
                    {
                        add = false;
                        break;
                    }
                }
                if (add)
                    result.Add(ch.Value);
            }
            return result;
        }
        /// <summary>
        /// Composes several methods into one: projectForward feeds each method's output into the
        /// next, and Name is the label ToString shows.
        /// </summary>
        class chainedMethod : CoordinateOperationMethod
        {
            public List<CoordinateOperationMethod> methods = new List<CoordinateOperationMethod>();
            public string Name = "";

            public chainedMethod() { }
            public chainedMethod(chainedMethod m)
            {
                // A new list is made so that adding to the copy leaves the original's list
                // unchanged, while the method objects themselves are shared.
                methods = new List<CoordinateOperationMethod>(m.methods);
                Name = m.Name;
            }
            /// <summary>
            /// Applies the contained methods in order.
            /// </summary>
            public override EVector3D projectForward(EVector3D lonLat_deg)
            {
                foreach (var m in methods)
                    lonLat_deg = m.projectForward(lonLat_deg);
                return lonLat_deg;
            }

            public override EVector3D projectBackward(EVector3D v)
            {
                return null;
            }
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Appends even when the system is already in the list, so repeated use adds repeated
        /// entries.
        /// </summary>
        public static void AddRecentlyUsed(ReferenceSystem referenceSystem)
        {
            ReferenceSystem.RecentlyUsedSystems.Add(referenceSystem);
        }

    }

}
