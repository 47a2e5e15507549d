/*
 * Runs a text macro one statement per call to tick(), driving the application's menus, open forms,
 * model objects, mouse and a set of system actions. Each non-comment line is either a function
 * definition, a return, a call to a defined function, or a "->" separated path that is resolved
 * step by step through a tree of baseHandler nodes rooted at rootNamespace. Whatever follows ':'
 * or '=' becomes the parameter list for the run() of the node the path ends on. Calls save the
 * caller's line and parameter context on callStack, and return/endfunction restores it. A Retry
 * result moves the line pointer back so the same line runs again on the next tick, so the caller
 * must keep calling tick() until it gets End or Failed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Alvetro.Utils;
using SelroNor;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Common.MGeometry;


using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;

namespace NaviModel {
    /// <summary>
    /// Interpreter state kept across ticks: the trimmed lines, the next line index, the registered
    /// functions and the call stack with the active function's formal and actual parameters.
    /// </summary>
    public class NMMacro {
        /// <summary>
        /// Every line is stored trimmed, so indentation never affects the prefix checks in tick().
        /// </summary>
        List<string> macroLines;
        /// <summary>
        /// Zero-based index of the next line to run; tick() increments it before running, so
        /// nextLine - 1 is the current line while a statement is handled.
        /// </summary>
        int nextLine;
        /// <summary>
        /// DateTime.MinValue means "not started"; runtime() uses this as its sentinel.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
        DateTime endTime = DateTime.MinValue;
        string fn;
        string lastError;
        /// <summary>
        /// The whole file is read and trimmed up front; nothing is parsed until tick() reaches each
        /// line.
        /// </summary>
        public NMMacro(string sFile) {
            fn = sFile;
            macroLines = new List<string>();
            string[] lines = EFile.ReadAllLines(sFile);
            foreach (var item in lines) macroLines.Add(item.Trim());
        }
        public string fileName {
            get { return fn; }
        }
        /// <summary>
        /// Only the line pointer and timing are reset; registered functions, the call stack and the
        /// current function context are kept.
        /// </summary>
        public void restart() {
            nextLine = 0;
            startTime = endTime = DateTime.MinValue;
        }
        /// <summary>
        /// Prefixes lastError with the calling line of each active function call. Copying callStack
        /// reverses it, so the outermost frame pops first and is prepended first; with calls A then
        /// B the result reads lineB, lineA, lastError. returnPtr - 1 is the call line because
        /// returnPtr was taken after the pointer advanced.
        /// </summary>
        public string getError() {
            string error = lastError;
            Stack<stackEntry> st = new Stack<stackEntry>(callStack);
            while (st.Count > 0) {
                stackEntry entry = st.Pop();
                error = macroLines[entry.returnPtr - 1] + "\n" + error;
            }
            return error;

        }
        /// <summary>
        /// Zero before the first tick, elapsed wall time while endTime is unset, and the fixed span
        /// once endTime is set.
        /// </summary>
        public TimeSpan runtime() {
            if (startTime == DateTime.MinValue) return TimeSpan.Zero;
            if (endTime == DateTime.MinValue) return DateTime.Now - startTime;
            return endTime - startTime;
        }
        /// <summary>
        /// start is the index of the first body line, just after the definition line; pars holds
        /// the formal parameter names in order.
        /// </summary>
        class functionDef {
            public int start;
            public string name;
            public List<string> pars = new List<string>();
        }
        /// <summary>
        /// Caller context saved on a call: where to resume and which function and actual arguments
        /// were active there, so nested calls restore correctly.
        /// </summary>
        class stackEntry {
            public int returnPtr;
            public functionDef returnFnc;
            public string[] functionPars;
        }
        /// <summary>
        /// Keyed by lowercased function name. A function is registered only when its definition
        /// line is executed, so a call placed before the definition is looked up as a namespace
        /// path instead.
        /// </summary>
        Dictionary<string, functionDef> functions = new Dictionary<string, functionDef>();
        /// <summary>
        /// Extracts the name and comma-separated formal list from a definition, e.g. "function
        /// Load(a, b)" gives name "load", pars ["a","b"] and start = lineNumber + 1. A second
        /// definition with an already registered name is ignored, so the first one wins.
        /// </summary>
        void addFunction(string def, int lineNumber) {

            functionDef fnc = new functionDef();
            // The name is the run of characters other than '(' and space after "function"; the
            // parameter text is everything between the parentheses.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"function *([^( ]*) *[(]([^)]*)[)]");
            System.Text.RegularExpressions.Match m = r.Match(def);
            string name = m.Groups[1].Value.ToLower();
            string pars = m.Groups[2].Value;
            if (functions.ContainsKey(name)) return;
            fnc.start = lineNumber + 1;
            fnc.name = name;
            // Parameter names are trimmed and empty entries dropped, so "function f()" gets no
            // formals.
            foreach (var item in pars.Split(',')) {
                string itm = item.Trim();
                if (itm.Length == 0) continue;
                fnc.pars.Add(itm);
            }
            functions.Add(name, fnc);
        }
        /// <summary>
        /// Each match is either an unquoted token (optional leading comma, then text up to the next
        /// comma or quote) or a quoted string without inner quotes. For a, "b c", d this yields a,
        /// b c and d; an unquoted token keeps trailing spaces, so "a ,b" yields "a " and "b".
        /// </summary>
        static System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@" *[,]? *([^,"" ][^"",]*)|(""([^""]+)"") *");
        /// <summary>
        /// Splits a statement's parameter text and, inside a function, substitutes actual arguments
        /// for formal names. Empty input gives an empty array, which handlers check by Length.
        /// </summary>
        string[] parseParameters(string extra) {
            List<string> idx = new List<string>();

            Match m = r.Match(extra);
            while (m.Success) {
                string p = "";
                // Group 3 holds the text inside quotes; when it is empty the unquoted group 1 is
                // used.
                if (m.Groups[3].Value.Length != 0) p = m.Groups[3].Value;
                else p = m.Groups[1].Value;
                // Substitution is a plain substring replace of the first formal name found in the
                // token, e.g. formal "dir" with argument "c:\x" turns "dir\out" into "c:\x\out".
                // At most one formal is replaced per token, and a formal with no matching argument
                // stops the search without replacing.
                if (currentFunction != null && currentFunctionPars != null) {
                    for (int i = 0; i < currentFunction.pars.Count; i++) {
                        if (p.Contains(currentFunction.pars[i])) {
                            if (i >= currentFunctionPars.Length) break;
                            p = p.Replace(currentFunction.pars[i], currentFunctionPars[i]);
                            break;
                        }
                    }
                }
                idx.Add(p);
                m = m.NextMatch();
            }
            return idx.ToArray();
        }
        /// <summary>
        /// Function whose body is running and its actual argument values; both are null at top
        /// level, which disables substitution.
        /// </summary>
        functionDef currentFunction;
        string[] currentFunctionPars;
        Stack<stackEntry> callStack = new Stack<stackEntry>();
        /// <summary>
        /// OK means continue, End means the pointer passed the last line, Failed means stop and
        /// read getError().
        /// </summary>
        public enum tickResult { OK, End, Failed };
        /// <summary>
        /// Root of the lookup tree; its children are rebuilt on every lookup, so paths always see
        /// the current UI state.
        /// </summary>
        baseHandler root = new rootNamespace();
        /// <summary>
        /// Handles one statement, except that a function definition consumes its whole body in one
        /// call. Errors set lastError and return Failed; lines prefixed with '?' turn lookup and
        /// handler failures into OK.
        /// </summary>
        public tickResult tick() {
            if (nextLine >= macroLines.Count) {
                lastError = "END";
                return tickResult.End;
            }
            // Timing starts when the first line is executed.
            if (nextLine == 0) startTime = DateTime.Now;
            lastError = "OK";
            // Post-increment keeps nextLine pointing past the current line, which function calls
            // use as their return address.
            string txtExtra, txt = macroLines[nextLine++];

            bool noException = false;
            // Lines shorter than two characters and lines starting with ';', '#' or '/' are
            // treated as blank or comments.
            if (txt.Length < 2) return tickResult.OK;
            if (txt[0] == ';') return tickResult.OK;
            if (txt[0] == '#') return tickResult.OK;
            if (txt[0] == '/') return tickResult.OK;
            if (txt[0] == '?') {
                noException = true;
                txt = txt.Substring(1);
            }
            // The keyword is matched case-sensitively here, while endfunction and return are
            // matched after lowercasing. The definition ends at the first following line beginning
            // with endfunction or return, and that line is skipped as well.
            if (txt.StartsWith("function ")) {
                addFunction(txt, nextLine - 1);
                for ( ; ; ) {
                    // A definition with no terminator runs into the end of the file; the recursive
                    // call then reports End.
                    if (nextLine == macroLines.Count) return tick();  //just in case we are at the end of the file. We cant return from a function at the end of a file, then there is no function
                    if (macroLines[nextLine].ToLower().StartsWith("endfunction")) break;
                    if (macroLines[nextLine].ToLower().StartsWith("return")) break;
                    nextLine++;
                }
                nextLine++;
                return tickResult.OK;
            }
            // Pops the caller's frame, restores its function context and resumes after the call
            // line. With no frame, such as a return at top level, the macro fails.
            if (txt.ToLower().StartsWith("endfunction") || txt.ToLower().StartsWith("return")) {
                if (callStack.Count == 0) return tickResult.Failed;
                stackEntry entry = callStack.Pop();
                currentFunction = entry.returnFnc;
                currentFunctionPars = entry.functionPars;
                nextLine = entry.returnPtr;
                return tickResult.OK;
            }

            // A null path means the line didn't match the statement pattern and is skipped as OK.
            string[] path = baseHandler.parse(txt, out txtExtra);
            if (path == null) return tickResult.OK;
            // Only the first path segment is compared with function names; both are lowercase
            // because parse() lowercases the path.
            foreach (var item in functions) {
                if (path[0] == item.Key) {
                    stackEntry entry = new stackEntry();
                    // nextLine already points past the call line, so returning resumes with the
                    // next statement.
                    entry.returnPtr = nextLine;
                    entry.functionPars = currentFunctionPars;
                    entry.returnFnc = currentFunction;
                    callStack.Push(entry);
                    nextLine = item.Value.start;
                    // The arguments are parsed while the caller's function context is still
                    // active, so a nested call's arguments are substituted with the caller's
                    // actual values before the new context is set.
                    currentFunctionPars = parseParameters(txtExtra);
                    currentFunction = item.Value; //don't move line above
                    return tickResult.OK;
                }
            }
            // Walks the path one segment at a time: each segment picks the first child whose name
            // starts with it, or, if it contains '*', the first child matching it as a wildcard.
            baseHandler base_cur = root;
            for (int i = 0; i < path.Length; i++) {
                List<baseHandler> ns = base_cur.getSubNamespaces();
                // getSubNamespaces returns null for leaf nodes, so a path that continues past a
                // leaf fails here.
                if (ns == null) {
                    if (noException) return tickResult.OK;
                    lastError = "Unable to find sub namespaces from " + base_cur.name + " (line " + (nextLine - 1) + ")";
                    return tickResult.Failed;
                }
                int j;
                if (path[i].Contains("*")) {
                    // '.' is made literal and '*' becomes ".*"; the pattern is unanchored, so
                    // "ex*t" matches any name containing "ex" followed later by "t".
                    Regex rr = new Regex(path[i].Replace(".", "[.]").Replace("*", ".*"));
                    for (j = 0; j < ns.Count; j++) {
                        Match m = rr.Match(ns[j].name);
                        if (m != null && m.Success) {
                            base_cur = ns[j];
                            break;
                        }
                    }
                } else {
                    for (j = 0; j < ns.Count; j++) {
                        if (ns[j].name.StartsWith(path[i])) {
                            base_cur = ns[j];
                            break;
                        }
                    }
                }
                // Both loops exit by break on a match, leaving j below ns.Count, so j == ns.Count
                // means no child matched. The error then lists every valid child name.
                if (j == ns.Count) {
                    //unable to find it
                    string err = "";
                    for (j = 0; j < ns.Count; j++) err += "\n" + ns[j].name;
                    if (noException) return tickResult.OK;
                    lastError = "Error on line " + (nextLine - 1) + " : " + txt + "\n" + "Unable to find:" + path[i] + "\nvalid values are:\n" + err;
                    return tickResult.Failed;
                }

            }
            if (base_cur != null) {
                // The node the path ends on is run with freshly parsed parameters; nodes that only
                // group children keep the default run(), which fails.
                baseHandler.runResults results = base_cur.run(parseParameters(txtExtra));
                // Retry steps the pointer back so the same line is executed again on the next
                // tick; wait-style handlers poll this way without blocking.
                if (results == baseHandler.runResults.Retry) nextLine--;
                if (results == baseHandler.runResults.Failed) {
                    if (noException) return tickResult.OK;
                    lastError = base_cur.failReason;
                    return tickResult.Failed;
                }
            }

            return tickResult.OK;
        }
        /// <summary>
        /// Node of the lookup tree: name is matched against path segments, getSubNamespaces lists
        /// children, run performs the action. failReason is read by tick() when run returns Failed.
        /// </summary>
        abstract class baseHandler {
            public enum runResults { OK, Failed, Retry };
            public abstract string name {
                get;
            }
            public string failReason = "UNKNOWN";
            public override string ToString() {
                return name + " " + GetType().ToString();
            }
            /// <summary>
            /// Group 1 is the path up to the first ':' or '=', ending on a non-blank character, and
            /// group 3 is the text after the separator. "system-&gt;wait: 2" gives path
            /// "system-&gt;wait" and extra "2"; a line with no separator gives an empty extra.
            /// </summary>
            static Regex r = new Regex(@"[ \t]*([^:=]+[^ \t])[ \t]*([:=][ \t]*(.*))?$");
            public static string[] parse(string txt, out string extra) {
                Match m = r.Match(txt);
                extra = null;
                if (!m.Success) return null;
                extra = m.Groups[3].Value;
                // The path is lowercased and split on "->", e.g. ["system","wait"]; handler names
                // are lowercased too, so matching ignores case.
                return m.Groups[1].Value.ToLower().Split(new string[] { "->" }, StringSplitOptions.None);
            }
            public virtual List<baseHandler> getSubNamespaces() {
                return null;
            }
            public virtual runResults run(string[] extra) {
                return runResults.Failed;
            }
        }
        /// <summary>
        /// Its children are rebuilt on every lookup: the first main-menu item, the active form, the
        /// system commands, the model tree and the mouse.
        /// </summary>
        class rootNamespace : baseHandler {
            public override string name {
                get { return ""; }
            }
            public override List<baseHandler> getSubNamespaces() {
                return new List<baseHandler>(new baseHandler[] {
                new toolstripHandler(GlobalSingleton.MF.m_MainFormMenu.Items[0]),
                new FormHandler(),
                new systemHandler(),
                new selectableHandler(),
                new mouseHandler()
                    });
            }
        }
        /// <summary>
        /// Synthetic mouse input routed to the data model's current input listener.
        /// </summary>
        class mouseHandler : baseHandler {
            public override string name {
                get { return "mouse"; }
            }
            public override List<baseHandler> getSubNamespaces() {
                return new List<baseHandler>(new baseHandler[] {
                    new mouseClick()
                });
            }
            class mouseClick : baseHandler {
                public override string name {
                    get { return "click"; }
                }
                /// <summary>
                /// Expects one parameter parsed as a 3D vector, which is scaled by 100 and
                /// projected to screen pixels; a left-button down and up are then sent at that
                /// point. Without an input listener it fails without setting failReason, so the
                /// reported reason stays "UNKNOWN".
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    ENMSelectable eNM = GlobalSingleton.DataModel.getInputListener();
                    if (eNM == null) return runResults.Failed;
                    var glpWnd = GlobalSingleton.glp;
                    EVector3D v3d = EVector3D.FromString(extra[0]);
                    EVector2D v2d = glpWnd.Camera.ProjectToScreen(v3d*100);

                    MouseEventArgs ea = new MouseEventArgs(MouseButtons.Left, 1, (int)v2d.x, (int)v2d.y, 0); ;
                    glpWnd.m_bClicked = true;
                    eNM.OnMouseDown(glpWnd, ea);
                    eNM.OnMouseUp(glpWnd, ea);
                    return runResults.OK;
                }
            }

        }
        /// <summary>
        /// Wraps a model object: the data model itself is named "project", and any other object
        /// uses its model's lowercased name.
        /// </summary>
        class selectableHandler: baseHandler {
            ENMSelectable sel;
            public selectableHandler() {
                sel = GlobalSingleton.DataModel;
            }
            public selectableHandler(ENMSelectable sel) {
                this.sel = sel;
            }
            public override string name {
                get { 
                    if (sel is DataModel) return "project";
                    return sel.EModel.Name.ToLower();
                }
            }
            /// <summary>
            /// Children come in a fixed order: child objects, then context menu entries, then
            /// property values. A path segment matches the earliest child in this order, so a child
            /// object can shadow a menu entry or property with the same prefix.
            /// </summary>
            public override List<baseHandler> getSubNamespaces() {
                List<baseHandler> res = new List<baseHandler>();
                List<ENMSelectable> items = sel.getSelectables<ENMSelectable>();
                foreach (var item in items) {
                    selectableHandler sh = new selectableHandler(item);
                    res.Add(sh);
                }
                res.AddRange(contextMenuClick.getContextMenuHandlers(sel));
                res.AddRange(propertyValue.getPropertyValues(sel));
                return res;
            }
            /// <summary>
            /// Selecting an object is not an action by itself, so a path ending here fails.
            /// </summary>
            public override runResults run(string[] extra) {
                return runResults.Failed;
            }
            class contextMenuClick : baseHandler {
                /// <summary>
                /// Builds a throwaway context menu, lets the object fill it, and maps each
                /// non-separator top-level entry to a handler carrying its index. Separators don't
                /// advance the index but entries with empty text do, so for [Open, -, Delete] Open
                /// gets 0 and Delete gets 1. Submenu entries get handlers that click the item
                /// directly.
                /// </summary>
                static public List<baseHandler> getContextMenuHandlers(ENMSelectable sel) {
                    List<baseHandler> res = new List<baseHandler>();
                    ContextMenuStrip cm = new ContextMenuStrip();
                    sel.GetContextMenuItems(cm.Items);
                    int idx = 0;
                    foreach (ToolStripItem item in cm.Items) {
                        var mii = item as ToolStripMenuItem;
                        if (item.Text == "-" || item is ToolStripSeparator) continue;
                        if (item.Text != "") 
                            res.Add(new contextMenuClick(sel, idx, item.Text));
                        if (mii == null || mii.DropDownItems.Count <= 0) {
                            idx++;
                            continue;
                        }
                        foreach (ToolStripItem mi in mii.DropDownItems) {
                            if (mi.Text != "") res.Add(new submenuClick(mi));
                        }
                        idx++;
                    }
                    return res;
                }
                int idx;
                ENMSelectable sel;
                public contextMenuClick(ENMSelectable sel,int idx,string name) {
                    this.sel = sel;
                    this.idx = idx;
                    this._name = name.ToLower();
                }
                string _name;
                public override string name {
                    get { return _name; }
                }
                /// <summary>
                /// Parameters are ignored; the stored index is passed to the object's context-menu
                /// command.
                /// </summary>
                public override runResults run(string[] extra) {
                    sel.OnContextMenuCommand(idx);
                    return runResults.OK;
                }
                class submenuClick : baseHandler {
                    ToolStripItem itm;
                    public submenuClick(ToolStripItem vv) {
                        itm = vv;
                    }
                    public override string name {
                        get { return itm.Text.ToLower(); }
                    }
                    public override runResults run(string[] extra) {
                        itm.PerformClick();
                        return runResults.OK;
                    }
                }
            }
            /// <summary>
            /// One editable property from the object's dynamic grid; run assigns the single string
            /// parameter to the entry's val.
            /// </summary>
            class propertyValue : baseHandler {
                dynamicEntry dynamicEntry;
                public override string name {
                    get { return dynamicEntry.Name.ToLower();  }
                }
                public override runResults run(string[] extra) {
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    dynamicEntry.val = extra[0];
                    return runResults.OK;
                }
                /// <summary>
                /// Private; instances come only from getPropertyValues.
                /// </summary>
                propertyValue(SelroNor.dynamicEntry dynamicEntry) {
                    this.dynamicEntry = dynamicEntry;
                }
                /// <summary>
                /// Fills a new grid content for the object and wraps each of its entries, so the
                /// names are those shown in the property grid.
                /// </summary>
                static public List<baseHandler> getPropertyValues(ENMSelectable sel) {
                    dynamicGridContent dgc = new dynamicGridContent();
                    dgc.currentClientObject = sel;
                    sel.GetDynamicGrid(dgc);
                    List<baseHandler> res = new List<baseHandler>();
                    for (int i = 0; i < dgc.Count; i++) {
                        res.Add(new propertyValue(dgc[i]));
                    }
                    return res;
                }
            }
        }
        /// <summary>
        /// Fixed commands under "system". The handler list is static and shared, so per-instance
        /// state such as failReason and waitHandler's running flag carries over between lines and
        /// between macros.
        /// </summary>
        class systemHandler : baseHandler {
            public override string name {
                get { return "system"; }
            }
            static List<baseHandler> handlers = _init();
            static List<baseHandler> _init() {
                return new List<baseHandler>(new baseHandler[] {
                    new prepareDir(),
                    new compareDirs(),
                    new loadGeodesy(),
                    new waitHandler(),
                    new waitJobs(),
                    new dropFile(),
                    new ensureTemplate(),
                    new messageboxHandler(),
                    new propertyHandler()
                });
            }
            public override List<baseHandler> getSubNamespaces() {
                return handlers;
            }
            class propertyHandler : baseHandler {
                public override string name {
                    get { return "property"; }
                }
                /// <summary>
                /// Expects type name, property name and value. The type is found by
                /// case-insensitive simple name in this assembly, with the last match winning; the
                /// property name is case-sensitive. The value goes through the property type's
                /// static Parse(string) when one exists, e.g. "true" for bool, and is set with a
                /// null target, so only static properties can be set; errors become the failure
                /// text.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length != 3) return runResults.Failed;
                    Type tt = null;
                    extra[0] = extra[0].ToLower();
                    foreach (var type in Assembly.GetAssembly(typeof(NMMacro)).GetTypesSafe()) {
                        if (type.Name.ToLower() == extra[0]) tt = type;
                    }
                    if (tt == null) {
                        failReason = "Type " + extra[0] + " not found";
                        return runResults.Failed;
                    }
                    PropertyInfo pi = tt.GetProperty(extra[1]);
                    if (pi == null) {
                        failReason = "Property " + extra[1] + " not found";
                        return runResults.Failed;
                    }
                    try {
                        tt = pi.PropertyType;
                        MethodInfo mi = tt.GetMethod("Parse", new Type[] { typeof(string) });
                        object val = extra[2];
                        if (mi != null) val = mi.Invoke(null, new object[] { val });
                        pi.SetValue(null, val);
                    } catch (Exception e)  {
                        failReason = "EXCEPTION: " + e.ToString();
                        return runResults.Failed;
                    }
                    return runResults.OK;
                }
            }
            class waitHandler : baseHandler {
                DateTime startTime = DateTime.MinValue;
                bool running;
                public override string name {
                    get { return "wait"; }
                }
                /// <summary>
                /// The first call records the start time and returns Retry; later calls keep
                /// returning Retry until the given number of seconds has passed, then clear the
                /// flag. "system-&gt;wait: 2" therefore holds the macro on that line for about two
                /// seconds.
                /// </summary>
                public override runResults run(string[] extra) {
                    double time = 0;
                    if (extra[0].Parse(ref time, 1) == false) return runResults.Failed;
                    if (running == false) {
                        startTime = DateTime.Now;
                        running = true;
                        return runResults.Retry;
                    }
                    if ((DateTime.Now - startTime).TotalSeconds < time) return runResults.Retry;
                    running = false;
                    return runResults.OK;
                }

            }
            class messageboxHandler : baseHandler {
                public override string name {
                    get { return "messagebox"; }
                }
                public override runResults run(string[] extra) {
                    // Shows the first parameter in a message box.
                    EMessageBox.Show(extra[0]);
                    return runResults.OK;
                }
            }
            class compareDirs : baseHandler {
                public override string name {
                    get { return "comparedir"; }
                }
                /// <summary>
                /// Both directories must exist and hold the same set of relevant top-level files,
                /// compared by lowercased name after sorting. Each pair is then compared, and the
                /// first non-null comparison result or exception becomes the failure reason.
                /// </summary>
                public override runResults run(string[] extra) {
                    string[] pars = extra;
                    if (pars.Length != 2) {
                        failReason = "Need 2 dirs";
                        return runResults.Failed;
                    }
                    for (int i = 0; i < 2; i++) {
                        if (Directory.Exists(pars[i]) == false) {
                            failReason = pars[i] + " does not exist";
                            return runResults.Failed;
                        }
                    }

                    string[] res0 = Alvetro.Utils.TestRobotTasks.Task.removeIrrelevantFiles(Directory.GetFiles(pars[0]));
                    string[] res1 = Alvetro.Utils.TestRobotTasks.Task.removeIrrelevantFiles(Directory.GetFiles(pars[1]));
                    res0 = removePathLowerAndSort(res0);
                    res1 = removePathLowerAndSort(res1);
                    if (res0.Length != res1.Length) {
                        failReason = "File count in dirs not the same";
                        return runResults.Failed;
                    }
                    for (int i = 0; i < res0.Length; i++) {
                        if (res0[i] != res1[i]) {
                            failReason = "File names missmatch";
                            return runResults.Failed;
                        }
                    }
                    for (int i = 0; i < res0.Length; i++) {
                        try {
                            string result = Alvetro.Utils.TestRobotTasks.CompareFile.compareFiles(pars[0] + @"\" + res0[i], pars[1] + @"\" + res0[i]);
                            if (result != null) {
                                failReason = result;
                                return runResults.Failed;
                            }
                        } catch (Exception e) {
                            failReason = e.ToString();
                            return runResults.Failed;
                        }
                    }

                    return runResults.OK;
                }
                /// <summary>
                /// Reduces full paths to lowercase file names and sorts them; paths with no
                /// backslash, or ending in one, are dropped.
                /// </summary>
                string[] removePathLowerAndSort(string[] files) {
                    List<string> names = new List<string>();
                    for (int i = 0; i < files.Length; i++) {
                        int idx = files[i].LastIndexOf('\\');
                        if (idx < 0) continue;
                        if (idx >= files[i].Length - 1) continue;
                        names.Add(files[i].Substring(idx + 1).ToLower());
                    }
                    names.Sort();
                    return names.ToArray();
                }
            }
            class prepareDir : baseHandler {
                public override string name {
                    get { return "preparedir"; }
                }
                /// <summary>
                /// Creates the directory if needed and deletes its top-level files; subdirectories
                /// and their contents are left alone.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    if (Directory.Exists(extra[0]) == false) Directory.CreateDirectory(extra[0]);
                    foreach (string file in Directory.EnumerateFiles(extra[0])) File.Delete(file);
                    return runResults.OK;
                }
            }
            class loadGeodesy : baseHandler {
                public override string name {
                    get { return "loadgeodesy"; }
                }
                /// <summary>
                /// Only the two-parameter form works: datum name, then projection name. The first
                /// reference system found for that pair is used to create the geodesy.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length == 1) {
                        failReason = "1 parameter should be ini file";
                        return runResults.Failed;
                    }
                    if (extra.Length == 2) {
                        Datum datum = Datum.find(extra[0]);
                        if (datum == null) {
                            failReason = "Unable to find datum " + extra[0];
                            return runResults.Failed;
                        }

                        Projection prj = Projection.find(extra[1]);
                        if (prj == null) {
                            failReason = "Unable to find projection " + extra[1];
                            return runResults.Failed;
                        }
                        List<ReferenceSystem> refSys = ReferenceSystem.find(prj, datum);
                        if (refSys.Count == 0) {
                            failReason = "Unable to find reference system";
                            return runResults.Failed;
                        }
                        Geodesy.create(refSys[0]);
                        return runResults.OK;
                    }

                    failReason = "1 or 2 parameters";
                    return runResults.Failed;
                }
            }
            class waitJobs : baseHandler {
                public override string name {
                    get { return "waitjobs"; }
                }
                /// <summary>
                /// Returns Retry while the command manager's queue is non-empty, so the macro waits
                /// for queued jobs before going on.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (GlobalSingleton.CmdManager.queueSize() != 0) return runResults.Retry;
                    return runResults.OK;
                }
            }
            class dropFile : baseHandler {
                public override string name {
                    get { return "dropfiles"; }
                }
                /// <summary>
                /// Hands the single path to the data model as if it had been dropped on the window.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    GlobalSingleton.DataModel.OnDragDrop(extra, false);
                    return runResults.OK;
                }
            }
            class ensureTemplate : baseHandler {
                public override string name {
                    get { return "ensureexporttemplate"; }
                }
                /// <summary>
                /// Appends the parameter to ExportTypes.txt in the install folder unless an
                /// identical line is already there, compared case-sensitively. The append writer
                /// creates the file when it is missing.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    string fn = EUtil.combinePaths(EUtil.GetInstallFolder(), "ExportTypes.txt");
                    bool found = false;
                    if (File.Exists(fn)) {
                        StreamReader sr = new StreamReader(fn);
                        string line = sr.ReadLine();
                        while (line != null) {
                            if (line == extra[0]) {
                                found = true;
                                break;
                            }
                            line = sr.ReadLine();
                        }
                        sr.Close();
                    }
                    if (found == false) {
                        StreamWriter sw = new StreamWriter(fn, true);
                        sw.WriteLine(extra[0]);
                        sw.Close();
                    }
                    return runResults.OK;
                }
            }
        }
        /// <summary>
        /// Exposes the active form: a "close" command first, then its visible, named controls other
        /// than labels and group boxes.
        /// </summary>
        class FormHandler : baseHandler {
            public override string name {
                get { return "form"; }
            }
            /// <summary>
            /// Depth-first and pre-order, so a parent always comes before its children in the list.
            /// </summary>
            static public void collectControls(List<Control> res,Control src) {
                if (src.Controls == null) return;
                foreach (Control item in src.Controls) {
                    res.Add(item);
                    collectControls(res, item);
                }
            }
            public override List<baseHandler> getSubNamespaces() {
                List<baseHandler> res = new List<baseHandler>();
                Form frm = findForm();
                res.Add(new closeFrm(frm));
                List<Control> cts = new List<Control>();
                collectControls(cts, frm);
                foreach (Control item in cts) {
                    if (item.Visible == false) continue;
                    if (item as Label != null) continue;  //usually not something we want to click
                    if (item as GroupBox != null) continue; //usually not something we want to click
                    if (item.Name == "") continue;
                    res.Add(new controlHandler(item));
                }
                return res;
            }

            /// <summary>
            /// Skips forms whose title contains "Robot". It prefers the last AutoForm or
            /// EditBoxDialog in open-form order, and otherwise takes the last remaining form.
            /// </summary>
            private Form findForm() {
                Form window = null, window1 = null;
                foreach (Form frm in Application.OpenForms) {
                    if (frm.Text.Contains("Robot")) continue; //Robot menu. Mainwind(m_MainFormMenu) is used directly
                    window1 = frm;
                    if (frm as AutoForm != null) window = frm; //main properties show up this wa from model tree
                    if (frm as EditBoxDialog != null) window = frm; //main properties show up this wa from model tree
                }
                if (window == null) {
                    window = window1;
                }
                return window;
            }
            class controlHandler : baseHandler {
                Control c;
                public controlHandler(Control c) {
                    this.c = c;
                }
                /// <summary>
                /// Buttons are addressed by their caption, other controls by their Name.
                /// </summary>
                public override string name {
                    get {
                        if (c as Button != null) return c.Text.ToLower();
                        return c.Name.ToLower();
                    }
                }
                /// <summary>
                /// Buttons are clicked and expanders expanded without needing parameters. Other
                /// controls need exactly one: text boxes get their text replaced, combo boxes get a
                /// matching item selected, and check boxes are unchecked by "false", "no" or "0"
                /// and checked by anything else.
                /// </summary>
                public override runResults run(string[] extra) {
                    if (c as Button != null) {
                        (c as Button).PerformClick();
                        return runResults.OK;
                    }
                    if (c as Expander != null) {
                        (c as Expander).Expanded = true;
                        return runResults.OK;
                    }
                    if (extra.Length != 1) {
                        failReason = "Expected 1 parameter";
                        return runResults.Failed;
                    }
                    if (c as TextBoxBase != null) {
                        TextBoxBase tt = c as TextBoxBase;
                        tt.Clear();
                        tt.AppendText(extra[0]);
                        return runResults.OK;
                    }
                    if (c as ComboBox != null) return handleComboBox(extra[0]);
                    if (c as CheckBox != null) {
                        bool val = true;
                        if (extra[0].ToLower() == "false") val = false;
                        if (extra[0].ToLower() == "no") val = false;
                        if (extra[0].ToLower() == "0") val = false;
                        (c as CheckBox).Checked = val;
                        return runResults.OK;
                    }
                    failReason = "Unknown control type : " + c.GetType();
                    return runResults.Failed;
                }
                /// <summary>
                /// Tries an exact case-insensitive match first and then the first item containing
                /// the text. With items [Metric, Imperial] and "imp", the second pass selects index
                /// 1; with no match it fails.
                /// </summary>
                runResults handleComboBox(string txt) {
                    txt = txt.ToLower();
                    ComboBox cb = c as ComboBox;
                    if (cb == null) return runResults.Failed;
                    int i = 0;
                    foreach (object item in cb.Items) {
                        if (item.ToString().ToLower() == txt) {
                            cb.SelectedIndex = i;
                            return runResults.OK;
                        }
                        i++;
                    }
                    i = 0;
                    foreach (object item in cb.Items) { //if we can't find the exact one, we search by contains
                        if (item.ToString().ToLower().Contains(txt)) {
                            cb.SelectedIndex = i;
                            return runResults.OK;
                        }
                        i++;
                    }
                    return runResults.Failed;
                }
            }
            class closeFrm : baseHandler {
                Form f;
                public closeFrm(Form f) {
                    this.f = f;
                }
                public override string name {
                    get { return "close"; }
                }
                public override runResults run(string[] extra) {
                    f.Close();
                    return runResults.OK;
                }
            }
        }

        /// <summary>
        /// Menu item node. Its name is the text lowercased with '&amp;' mnemonic markers removed,
        /// so "&amp;File" matches "file".
        /// </summary>
        class toolstripHandler : baseHandler {
            ToolStripItem c;
            public override string name {
                get { return c.Text.ToLower().Replace("&", ""); }
            }
            /// <summary>
            /// Children are the drop-down items other than separators, rebuilt on each lookup;
            /// items with no drop-down have no children.
            /// </summary>
            public override List<baseHandler> getSubNamespaces() {
                List<baseHandler> res = new List<baseHandler>();
                ToolStripDropDownItem dc = c as ToolStripDropDownItem;
                if (dc != null) {
                    foreach (ToolStripItem item in dc.DropDownItems) {
                        if (item is ToolStripSeparator) continue;
                        res.Add(new toolstripHandler(item));
                    }
                }
                return res;
            }
            /// <summary>
            /// Parameters are ignored; the item is clicked as if chosen by the user.
            /// </summary>
            public override runResults run(string[] extra) {
                c.PerformClick();
                return runResults.OK;
            }

            public toolstripHandler(ToolStripItem start) {
                c = start;
            }
        }
    }
}
