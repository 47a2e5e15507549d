/*
 * Resolves and lists the properties that can be bound by a string id: live-data states, workspace
 * commands and properties of objects in the data model. getProjectProperties gathers all
 * candidates into one index and sorts it. The two selection dialogs show that index as a table
 * whose row order matches the index, so the chosen row numbers map straight back to entries.
 * getProperty turns a stored id string back into a live adapter object. The adapters at the end
 * wrap a live-data snapshot or a workspace function behind the same interfaces used for dialog
 * properties.
 */
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using static NaviModel.Workspace.Functions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public class PropertyManager
    {
        // Property is a string of form "Type;field1;field2;.."
        public static IProjectProperty getProperty(string id)
        {
            // An empty id splits into one empty field, matches no type and also returns null.
            if (id == null)
                return null;
            string[] fields = id.Split(';');
            string type = fields[0];
            // Each branch needs an exact field count. For example, "Command;Save" has two fields
            // and resolves function "Save", while "Command;Save;x" falls through to null. The
            // second field of the four-field forms is not read here.
            if (type == "LiveData" && fields.Length == 4)
            {
                string selectableGuid = fields[2];
                string dataName = fields[3];
                ENMSelectable owner = GlobalSingleton.DataModel.GetSelectableByGUIDFast(selectableGuid);
                // If the owner is not found, control falls through the remaining checks, which
                // cannot match, and ends at null.
                if (owner != null)
                    return new LiveDataState(owner, dataName);
            }
            if (type == "Command" && fields.Length == 2)
            {
                var func = NaviModel.Workspace.Functions.GetFunction(fields[1]);
                if (func != null)
                {
                    // A command with an IsChecked delegate becomes a toggle and any other becomes
                    // a plain button. addGlobalCommands makes the same choice, so a listed type
                    // matches the object returned here.
                    if (func.IsChecked != null)
                        return new WorkspaceBool(func);
                    return new WorkspaceButton(func);
                }
            }
            if (type == "ObjectProperty" && fields.Length == 4)
            {
                string guid = fields[2];
                string propName = fields[3];
                // The selectable must also implement IProjectPropertyOwner; otherwise the as-cast
                // yields null and nothing is returned.
                IProjectPropertyOwner owner = GlobalSingleton.DataModel.GetSelectableByGUIDFast(guid) as IProjectPropertyOwner;
                if (owner != null)
                    return owner.getProperty(propName);
            }
            return null;
        }

        public static List<ProjectPropertyInfo> getProjectPropertiesFromUser(string[] types = null)
        {
            ProjectPropertyIndex v = getProjectProperties(types);
            List<string> cols;
            List<List<string>> rows;
            buildPropertyTableForListSelect(v, out cols, out rows);
            // Rows were built in the same order as v.v, so each returned index can be used
            // directly as a position in v.v.
            List<int> indices = Alvetro.Utils.EUtil.listSelectMultiple(cols, rows, "Select properties", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, null, "");
            if (indices == null)
                return null;
            // The result follows the order of the returned indices, not the order of the list.
            List<ProjectPropertyInfo> ret = new List<ProjectPropertyInfo>(indices.Count);
            foreach (int i in indices)
                ret.Add(v.v[i]);
            return ret;
        }

        public static ProjectPropertyInfo getProjectPropertyFromUser(string[] types)
        {
            ProjectPropertyIndex v = getProjectProperties(types);
            List<string> cols;
            List<List<string>> rows;
            buildPropertyTableForListSelect(v, out cols, out rows);
            int i = Alvetro.Utils.EUtil.listSelect(cols, rows, "Select property", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, null, "");
            // A negative index from listSelect maps to null.
            if (i >= 0)
                return v.v[i];
            return null;
        }

        /// <summary>The project's properties of the given types, sorted as the selection lists show them.</summary>
        public static List<ProjectPropertyInfo> getProjectPropertyList(string[] types)
        {
            return getProjectProperties(types).v;
        }

        private static ProjectPropertyIndex getProjectProperties(string[] types)
        {
            // The types array is handed to the index. Sorting runs only after all three sources
            // are added, so the final order does not depend on the order of collection.
            ProjectPropertyIndex v = new ProjectPropertyIndex(types);
            collectProjectProperties(GlobalSingleton.DataModel, v);
            addGlobalCommands(v);
            addLiveData(v);
            v.sort();
            return v;
        }

        private static void addLiveData(ProjectPropertyIndex v)
        {
            // Only keys whose data provider is an ENMSelectable are listed, and every one of them
            // is offered as a "State".
            foreach (TimeSeriesKey tsk in GlobalSingleton.LiveDataHandler.GetLiveDataTypes())
            {
                ENMSelectable owner = tsk.DataProvider as ENMSelectable;
                if (owner != null)
                {
                    string name = tsk.DataName;
                    string category = GlobalSingleton.LiveDataHandler.getCategory(tsk.DataProvider, tsk.DataName);
                    v.add(new PPLiveData(owner, name, category, "State"));
                }
            }
        }

        private static void addGlobalCommands(ProjectPropertyIndex v)
        {
            // The keys are copied into a list before the loop. Separators and containers are not
            // commands and are left out.
            var keys = NaviModel.Workspace.Functions.getFunctions().Keys.ToList();
            foreach (var key in keys)
            {
                WorkspaceFunction q = NaviModel.Workspace.Functions.GetFunction(key);
                if (q is WorkSpaceSeparator || q is WorkSpaceContainer)
                    continue;
                if (q.IsChecked != null)
                    v.add(new PPCommand(q.Text, q.category, key, "Bool"));
                else
                    v.add(new PPCommand(q.Text, q.category, key, "Button"));
            }
        }

        /// <summary>
        /// Depth-first: a child's descendants are collected before the child's own properties. The
        /// node passed in is not queried itself, only its children.
        /// </summary>
        private static void collectProjectProperties(ENMSelectable k, ProjectPropertyIndex v)
        {
            foreach (ENMSelectable c in k.m_Children)
            {
                collectProjectProperties(c, v);
                IProjectPropertyOwner o = c as IProjectPropertyOwner;
                if (o != null)
                    o.getProjectProperties(v);
            }
        }

        private static void buildPropertyTableForListSelect(ProjectPropertyIndex v, out List<string> cols, out List<List<string>> rows)
        {
            rows = new List<List<string>>();
            // The four columns line up with the four values added for each row below.
            cols = new List<string> { "Owner", "Category", "Name", "Type" };
            foreach (ProjectPropertyInfo i in v.v)
            {
                List<string> c = new List<string>();
                c.Add(i.getOwnerName());
                c.Add(i.category);
                c.Add(i.name);
                c.Add(i.type);
                rows.Add(c);
            }
        }

        /// <summary>
        /// Captures a snapshot of the latest live-data record when it is constructed. Later calls
        /// return the stored strings and do not refresh them.
        /// </summary>
        public class LiveDataState : IProjectState
        {
            bool valid;
            bool enabled;
            string val;
            string att;
            string type;

            public LiveDataState(ENMSelectable owner, string name)
            {
                // Validity and enabled state both depend only on whether an owner was given.
                enabled = (owner != null);
                valid = (owner != null);
                val = string.Empty;
                att = string.Empty;
                LiveDataHandler l = GlobalSingleton.LiveDataHandler;
                TimeSeriesKey tsk = l.getTimeSeriesKey(owner, name);
                if (tsk != null)
                {
                    if (tsk.DataType == typeof(double))
                    {
                        Record<double> r = l.Last<double>(owner, name);
                        if (r != null)
                        {
                            // Numeric data is formatted with the series unit and carries no
                            // attributes.
                            val = new UnitFormatter(tsk.Unit).asString(r.Data);
                            att = string.Empty;
                        }
                    }
                    if (tsk.DataType == typeof(string))
                    {
                        Record<string> r = l.Last<string>(owner, name);
                        if (r != null)
                        {
                            // String data is split into a display value and an attribute part by
                            // RemoteAttributes.
                            val = SelroNor.RemoteAttributes.getValueString(r.Data);
                            att = SelroNor.RemoteAttributes.getAttributesOfRawString(r.Data);
                        }
                    }
                }
                // With no key, no record or another data type, value and attributes stay empty.
                // The type is "Double", "String" or empty.
                type = getType(tsk);
            }

            public string getValue()
            {
                return val;
            }

            public string getAttributes()
            {
                return att;
            }

            public bool isEnabled()
            {
                return enabled;
            }

            public bool isValid()
            {
                return valid;
            }

            public string getType()
            {
                return type;
            }

            string getType(TimeSeriesKey tsk)
            {
                if (tsk != null)
                {
                    if (tsk.DataType == typeof(double))
                        return "Double";
                    if (tsk.DataType == typeof(string))
                        return "String";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Command button. Workspace commands are always reported valid, and they count as enabled
        /// when they have no IsEnabled delegate.
        /// </summary>
        public class WorkspaceButton : IProjectButton
        {
            WorkspaceFunction ff;
            public WorkspaceButton(WorkspaceFunction ff)
            {
                this.ff = ff;
            }

            public void execute()
            {
                ff.Functionality(null);
            }

            public Bitmap Icon()
            {
                return ff.Icon;
            }

            public bool isEnabled()
            {
                if (ff.IsEnabled == null)
                    return true;
                return ff.IsEnabled(null);
            }

            public bool isValid()
            {
                return true;
            }
        }

        /// <summary>
        /// Toggling runs the same Functionality delegate a button would. isChecked calls IsChecked
        /// directly, which getProperty guarantees is non-null by creating this class only in that
        /// case.
        /// </summary>
        public class WorkspaceBool : IProjectBool
        {
            WorkspaceFunction ff;
            public WorkspaceBool(WorkspaceFunction kk)
            {
                ff = kk;
            }
            public bool isValid()
            {
                return true;
            }

            public Bitmap Icon()
            {
                return ff.Icon;
            }

            public bool isChecked()
            {
                return ff.IsChecked(null);
            }

            public bool isEnabled()
            {
                if (ff.IsEnabled == null)
                    return true;
                return ff.IsEnabled(null);
            }

            public void toggle()
            {
                ff.Functionality(null);
            }
        }
    }
}
