/*
 * Builds and runs an ordered chain of coordinate operations that carries points from a source
 * reference system to a destination reference system. Each step pairs a CoordinateOperation with
 * the method object that does the maths, plus a flag for running it in reverse. create reads a
 * chain from WKT, saveConversion writes one back, and both pass the running "current system" from
 * step to step. convert runs the steps in order and convertBackwards runs them last to first.
 * Meridian convergence and point scale are taken from the last step only.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.MGeodesy.Definitions
{
    public class CoordinateOperationChain
    {
        /// <summary>
        /// One step of a chain: the operation, the systems it links, and whether it is run against
        /// the operation's own direction.
        /// </summary>
        public class ChainedOperationMethod
        {
            /// <summary>
            /// Built once in the constructor. Chain conversion calls only this object, never the
            /// operation itself.
            /// </summary>
            public CoordinateOperationMethod method;
            public CoordinateOperation operation;
            /// <summary>
            /// These can be null when the WKT gave no system for a step. Equals compares them, and
            /// saveConversion uses destinationSystem to advance the running system.
            /// </summary>
            internal ReferenceSystem sourceSystem, destinationSystem;
            public bool reverse;

            public CoordinateOperation Operation
            {
                get { return operation; }
            }

            /// <summary>
            /// A reverse step asks the operation for its reverse conversion using the destination
            /// system's datum. A forward step asks for its conversion using the source system's
            /// datum. The system that is used must therefore be non-null.
            /// </summary>
            public ChainedOperationMethod(CoordinateOperation operation, ReferenceSystem sourceSystem, ReferenceSystem destinationSystem, bool reverse)
            {
                this.sourceSystem = sourceSystem;
                this.destinationSystem = destinationSystem;
                this.operation = operation;
                this.reverse = reverse;
                if (reverse)
                {
                    method = operation.getReverseConversion(destinationSystem.datum);
                }
                else
                {
                    method = operation.getConversion(sourceSystem.datum);
                }
            }
            
            public override string ToString()
            {
                return operation.ToString();
            }

            /// <summary>
            /// in_out_system is the system the previous step ended in. It is read to decide whether
            /// a SRC child is redundant, and it is moved on to this step's destination so the
            /// caller can pass it to the next step.
            /// </summary>
            internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount, ref ReferenceSystem in_out_system)
            {
                Geodesy.WKT conversion = operation.saveConversion(amount);
                if (reverse) conversion.addChild("OPTION", "Reverse").addOptions("true");
                // Reduced output keeps only the operation and the reverse option, with no SRC or
                // DST children.
                if (amount != Geodesy.saveAmount.Reduced)
                {

                    if (conversion.getChild("SRC") == null && Operation.source != null)
                    {
                        // The source is written only when it differs from where the previous step
                        // ended, or when Full output asks for everything. This avoids repeating a
                        // system that the chain already implies.
                        if (Operation.source != in_out_system || amount == Geodesy.saveAmount.Full)
                        {
                            Geodesy.WKT source = Operation.source.saveConversion(amount);
                            source.type = "SRC";
                            conversion.addChild(source);
                        }

                    }

                    if (conversion.getChild("DST") == null && operation.destination != null)
                    {
                        Geodesy.WKT destination = operation.destination.saveConversion(amount);
                        destination.type = "DST";
                        conversion.addChild(destination);
                    }
                }

                // When a step has no destination system, the running system stays the same. The
                // next step's SRC is then compared against the older system.
                if (destinationSystem != null) in_out_system = destinationSystem;
                return conversion;
            }


            public override int GetHashCode()
            {
                return base.GetHashCode();
            }


            public override bool Equals(object obj)
            {
                ChainedOperationMethod other = obj as ChainedOperationMethod;
                if (other == null) return false;
                // A null source or destination system matches only a null one on the other step.
                if (!object.Equals(sourceSystem, other.sourceSystem)) return false;
                if (!object.Equals(destinationSystem, other.destinationSystem)) return false;
                if (reverse != other.reverse) return false;
                return (operation.Equals(other.operation));
            }
        }
        

        private ReferenceSystem source, destination;
        /// <summary>
        /// Steps in run order. Step 0 takes input in the source system and the last step produces
        /// output in the destination system.
        /// </summary>
        private List<ChainedOperationMethod> methods = new List<ChainedOperationMethod>();
        /// <summary>
        /// Returns null for an empty chain rather than throwing.
        /// </summary>
        internal CoordinateOperation lastOperation()
        {
            if (methods.Count == 0) return null;
            return methods[methods.Count - 1].operation;
        }

        internal CoordinateOperation firstOperation()
        {
            if (methods.Count == 0) return null;
            return methods[0].operation;
        }

        public List<ChainedOperationMethod> Methods
        {
            get
            {
                return methods;
            }

            set
            {
                // Replaces the whole list. Source and destination are not updated to match.
                methods = value;
            }
        }

        /// <summary>
        /// Returns every step whose operation type is anything other than "conversion". This is a
        /// new list on each call, so each of the properties below filters again.
        /// </summary>
        public List<ChainedOperationMethod> TransMethods
        {
            get
            {
                return methods.Where(x => x.operation.type != "conversion").ToList();
            }
        }

        /// <summary>
        /// The first non-conversion step's operation ID, or -1 when the chain holds conversions
        /// only.
        /// </summary>
        public int TransformationId
        {
            get
            {
                if (TransMethods.Count == 0) return -1;
                return TransMethods.First().Operation.ID;
            }
        }

        public string TransformationName
        {
            get
            {
                if (TransMethods.Count == 0) return "No transformation";
                return TransMethods.First().Operation.name;
            }
        }

        public string TransformationArea
        {
            get
            {
                Geodesy.Area foundArea;
                // Looks up the first transformation's area code in the shared area table. When
                // there is no transformation or the code is unknown, the same fallback text is
                // returned.
                if (TransMethods.Count > 0 && Geodesy.Area.areas.TryGetValue(TransMethods.First().Operation.area, out foundArea))
                {
                    return foundArea.ToString();
                }
                return "Area not found";
            }
        }

        public string HumanReadableInfo
        {
            get
            {
                string res = String.Empty;
                foreach (ChainedOperationMethod m in Methods)
                {
                    res += m.ToString();
                    // Adds newlines only between steps, so the text has no trailing newline.
                    if (Methods.IndexOf(m) < Methods.Count - 1) res += "\n";
                }
                return res;
            }
        }

        public CoordinateOperationChain(ReferenceSystem source, ReferenceSystem destination)
        {
            this.source = source;
            this.destination = destination;
        }

        /// <summary>
        /// The copy has its own list, but that list holds the same step objects as m.
        /// </summary>
        public CoordinateOperationChain(CoordinateOperationChain m)
        {
            source = m.source;
            destination = m.destination;
            Add(m);
        }

        /// <summary>
        /// Step operation IDs joined by " | ". An empty chain gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string res = "";
            foreach (ChainedOperationMethod m in methods)
            {
                if (res != "") res += " | ";
                res += m.operation.ID.ToString();
            }
            return res;
        }

        /// <summary>
        /// Returns null when SRC or DST is missing or cannot be resolved. A chain with no CONVERT
        /// element is returned with no steps.
        /// </summary>
        internal static CoordinateOperationChain create(Geodesy.WKT data, Geodesy.CustumLoadIDs cl)
        {
            if (data == null) return null;
            Geodesy.WKT WKT_source = data.getChild("SRC");
            if (WKT_source == null) return null;
            Geodesy.WKT WKT_dest = data.getChild("DST");
            if (WKT_dest == null) return null;
            Geodesy.WKT WKT_conv = data.getChild("CONVERT");

            ReferenceSystem src = ReferenceSystem.create(WKT_source, cl);
            if (src == null) return null;
            ReferenceSystem dst = ReferenceSystem.create(WKT_dest, cl);
            if (dst == null) return null;
            CoordinateOperationChain cop = new CoordinateOperationChain(src, dst);
            if (WKT_conv != null)
            {
                // src holds the system the chain has reached so far. Each TF step starts there
                // unless its own data names another source.
                foreach(Geodesy.WKT child in WKT_conv.childs)
                {
                    // Only TF children become steps, and other children are skipped.
                    if (child.type != "TF") continue;
                    CoordinateOperation conv = CoordinateOperation.create(child, cl);
                    ReferenceSystem subSource = null, subDest = null;
                    Geodesy.WKT sub;
                    bool reverse = false;
                    sub = child.getChild("SRC");
                    if (sub != null) subSource = ReferenceSystem.create(sub, cl);
                    sub = child.getChild("DST");
                    if (sub != null) subDest = ReferenceSystem.create(sub, cl);
                    sub = child.getChild("OPTION");
                    if (sub != null && sub.name == "Reverse")
                    {
                        reverse = true;
                    }

                    // For a reverse step the roles swap. The step starts at the TF's DST,
                    // overridden by the operation's own destination if it has one. It ends at the
                    // TF's SRC, falling back to the operation's source.
                    if (reverse)
                    {
                        if (subDest != null) src = subDest;
                        if (conv.destination != null) src = conv.destination;
                        subDest = subSource;
                        if (subDest == null) subDest = conv.source;
                        cop.Add(conv, src, subDest, reverse);
                    }
                    else
                    {
                        // For a forward step, the operation's own source takes precedence over the
                        // TF's SRC. The destination falls back to the operation's destination.
                        if (subSource != null) src = subSource;
                        if (conv.source != null) src = conv.source;
                        if (subDest == null) subDest = conv.destination;
                        // If the operation is the very object used as the destination system's
                        // projection, the step is taken to end in dst.
                        if (subDest == null && (object)dst.projection == conv) subDest = dst;
                        cop.Add(conv, src, subDest, reverse);
                    }

                    // The next step starts where this one ended. For steps A to B and then B to C,
                    // src is C after the loop and must equal dst.
                    src = subDest;
                }
                // A chain whose last step does not end in the declared destination is rejected
                // with null, even though the steps were read.
                if (src != dst)
                {
                    return null;//the chain does not fit to destinition... chain is corrupt.          
                }

            }
            return cop;
        }

        public ReferenceSystem getSource()
        {
            return source;
        }

        public ReferenceSystem getDestination()
        {
            return destination;
        }

        internal ReferenceSystem getTargetSystem()
        {
            return destination;
        }

        internal ReferenceSystem getSourceSystem()
        {
            return source;
        }

        /// <summary>
        /// Builds a PROJCS-style WKT from the chain. It returns null for an empty chain.
        /// </summary>
        internal Geodesy.WKT saveAsPrj()
        {
            Geodesy.WKT prjWKT;
            Geodesy.WKT PROJCS = null, GEOCS = null;

            if (methods.Count == 0) return PROJCS;
            ReferenceSystem code = source;
            foreach (CoordinateOperationChain.ChainedOperationMethod m in methods)
            {
                // Each step overwrites PROJCS, so only the last step's WKT is kept. code follows
                // the running system through all steps.
                PROJCS = m.saveConversion(Geodesy.saveAmount.Full, ref code);
                GEOCS = PROJCS.getChild("SRC");
                // When the step wrote no SRC, the geographic part is taken from the root of the
                // destination system's baseSystem links.
                if (GEOCS == null && m.destinationSystem != null)
                {
                    var package = m.destinationSystem;
                    ///Find original system ....
                    while (package.baseSystem != null) package = package.baseSystem;
                    GEOCS = package.saveConversion(Geodesy.saveAmount.Full);
                    PROJCS.addChild(GEOCS);
                }
                if (GEOCS != null) GEOCS.type = "GEOGCS";
            }

            PROJCS.type = "PROJCS";
            PROJCS.removeChild("DST");
            prjWKT = PROJCS.getChild("METHOD");
            prjWKT.type = "PROJECTION";

            ///Get destinition geodetic system
            prjWKT = code.saveConversion(Geodesy.saveAmount.Full);
            // The final name and AUTHORITY come from the system that the chain ended in, not from
            // the last operation.
            PROJCS.name = prjWKT.name;

            PROJCS.removeChild("AUTHORITY");
            PROJCS.addChild(prjWKT.getChild("AUTHORITY"));
            PROJCS.save(false);
            return PROJCS;
        }

        /// <summary>
        /// Writes SRC, DST and a CONVERT element holding one child per step. Steps are saved in
        /// order, sharing one running system so that each can leave out a SRC its predecessor
        /// already implies.
        /// </summary>
        internal Geodesy.WKT saveConversion(Geodesy.saveAmount amount)
        {
            Geodesy.WKT res = new Geodesy.WKT();
            Geodesy.WKT transWKT = new Geodesy.WKT();
            transWKT = source.saveConversion(amount);
            transWKT.type = "SRC";
            res.addChild(transWKT);
            transWKT = destination.saveConversion(amount);
            transWKT.type = "DST";
            res.addChild(transWKT);
            transWKT = res.addChild("CONVERT", "");
            ReferenceSystem inOutSystem = source;
            foreach (var m in methods)
            {
                transWKT.addChild(m.saveConversion(amount, ref inOutSystem));
            }
            return res;
        }

        internal void Add(CoordinateOperation source, ReferenceSystem sourceSystem, ReferenceSystem destinationSystem, bool reverse)
        {
            methods.Add(new ChainedOperationMethod(source, sourceSystem, destinationSystem, reverse));
        }

        /// <summary>
        /// Appends the other chain's step objects after this chain's steps, without copying them or
        /// changing source and destination.
        /// </summary>
        internal void Add(CoordinateOperationChain src)
        {
            foreach (ChainedOperationMethod m in src.methods)
            {
                methods.Add(m);
            }
        }
        public EVector3D convert(EVector3D eVector3D)
        {
            // Steps run in list order, and each output feeds the next step.
            if (methods == null) return new EVector3D();
            foreach (var m in methods)
            {
                eVector3D = m.method.projectForward(eVector3D);
            }
            return eVector3D;
        }

        /// <summary>
        /// Walks the steps from last to first and calls projectBackward on each. This undoes
        /// convert for a chain whose steps can all be inverted.
        /// </summary>
        public EVector3D convertBackwards(EVector3D vec)
        {
            for (var i = methods.Count - 1; i >= 0; i--)
            {
                var m = methods[i];
                vec = m.method.projectBackward(vec);
            }
            return vec;
        }

        /// <summary>
        /// Reverses only the step order. Each step keeps its own reverse flag and method.
        /// </summary>
        internal void ReverseOrder()
        {
            methods.Reverse();
        }

        /// <summary>
        /// ENz is in destination coordinates; it is taken back through the last step to that
        /// step's input before the last step is asked for its convergence.
        /// </summary>
        internal double MeridianConvergence(EVector3D ENz)
        {
            EVector3D LonLat = lastStepInput(ENz);
            return MeridianConvergenceLL(LonLat);
        }

        /// <summary>
        /// With no steps, the point is returned unchanged.
        /// </summary>
        private EVector3D lastStepInput(EVector3D ENz)
        {
            if (methods.Count == 0) return ENz;
            return methods[methods.Count - 1].method.projectBackward(ENz);
        }

        /// <summary>
        /// Returns 0 for an empty chain. Otherwise the last step's method gives the value, and the
        /// base method returns 0.
        /// </summary>
        internal double MeridianConvergenceLL(EVector3D LonLat_deg)
        {
            if (methods.Count > 0)
            {
                return methods[methods.Count-1].method.MeridianConvergence(LonLat_deg);

            }
            else return 0;

        }

        internal double pointScale(EVector3D ENz)
        {
            EVector3D LonLat = lastStepInput(ENz);
            return pointScaleLL(LonLat);
        }

        /// <summary>
        /// Returns 0 for an empty chain, although the base method's own default is 1.
        /// </summary>
        internal double pointScaleLL(EVector3D LonLat_deg)
        {
            if (methods.Count > 0)
            {
                return methods[methods.Count - 1].method.PointScaleFactor(LonLat_deg);
            }
            return 0;

        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Chains are equal when their source, destination and step-by-step contents match in the
        /// same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            CoordinateOperationChain other = obj as CoordinateOperationChain;
            if (other == null) return false;
            if (!object.Equals(source, other.source)) return false;
            if (!object.Equals(destination, other.destination)) return false;
            if (methods.Count != other.methods.Count) return false;
            for (int i = 0; i < methods.Count; i++) if (!methods[i].Equals(other.methods[i])) return false;
            return true;
        }

        /// <summary>
        /// An empty chain counts as supported. A step fails when it has no operation, when its
        /// operation reports itself unsupported, or when no method could be built for it.
        /// </summary>
        internal bool isSupported()
        {
            foreach (ChainedOperationMethod m in methods)
            {
                if (m.operation == null) return false;
                if (!m.operation.supported()) return false;
                if (m.method == null) return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the Helmert 3 and 7 parameter steps (9603, 9606) and keeps the remaining steps in
        /// order. Returns null if nothing is left.
        /// </summary>
        internal CoordinateOperationChain withoutTransformation()
        {
            List<ChainedOperationMethod> methods = new List<ChainedOperationMethod>();
            foreach(ChainedOperationMethod m in this.methods)
            {
                if (m.operation.opMethod == 9603) continue;
                if (m.operation.opMethod == 9606) continue;
                methods.Add(m);
            }
            if (methods.Count == 0) return null;
            // The new chain's ends come from the kept steps' own systems, and it shares the step
            // objects with this chain.
            return new CoordinateOperationChain(methods[0].sourceSystem, methods[methods.Count-1].destinationSystem) { methods = methods };
        }
    }
}
