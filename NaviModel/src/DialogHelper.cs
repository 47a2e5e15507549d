/*
 * Maps a remote Dialog's property list onto the project's property model: it renders the
 * properties into an info window, registers them in a ProjectPropertyIndex under an owner, and
 * wraps a single property, looked up by id, in a project-property adapter. Each adapter holds only
 * a reference to its remote property and forwards every call to it. Values are read from the
 * remote object on each call, so they reflect its state at that moment. A null dialog is accepted
 * by every entry point and leads to no output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using SelroNor;
using static SelroNor.InfoWindow;

namespace NaviModel
{
    public class DialogHelper
    {
        /// <summary>
        /// Always opens a "Controls" heading first, then walks the properties in order. A
        /// RemoteCategory becomes a new heading, and each other property becomes a name/value row
        /// under the latest heading.
        /// </summary>
        public static void populateInfoWindow(InfoWindowItems q, Dialog dialog)
        {
            if (dialog == null)
                return;
            q.addCategory("Controls");
            foreach (Dialog.RemoteProperty prop in dialog.properties)
            {
                Dialog.RemoteCategory cat = prop as Dialog.RemoteCategory;
                if (cat != null)
                {
                    q.addCategory(cat.getName());
                    continue;
                }
                q.addString(prop.getName(), prop.getValueForUI());
            }
        }

        /// <summary>
        /// Tests each non-category property against the listed kinds in order and registers it
        /// under the first one it matches, passing its name, category and id. Properties matching
        /// none of the kinds are skipped silently.
        /// </summary>
        public static void getRemoteProperties(ENMSelectable owner, Dialog dialog, ProjectPropertyIndex v)
        {
            if (dialog == null)
                return;
            foreach (var p in dialog.properties)
            {
                if (p is Dialog.RemoteCategory)
                    continue;
                else if (p is Dialog.RemoteBool)
                    v.addBool(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteButton)
                    v.addButton(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteEnum)
                    v.addEnum(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteNumeric)
                    v.addNumeric(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteTextCommand)
                    v.addTextCommand(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteState)
                    v.addState(owner, p.getName(), p.cat, p.id);
                else if (p is Dialog.RemoteString)
                    v.addString(owner, p.getName(), p.cat, p.id);
            }
        }
        /// <summary>
        /// Returns an adapter for the first property whose id equals the given id. With no match, p
        /// is null, every cast fails and the result is null. Any exception, including
        /// FirstOrDefault throwing on a null property list, is swallowed and also yields null.
        /// </summary>
        public static IProjectProperty getProperty(Dialog dialog, string id)
        {
            try
            {
                if (dialog == null)
                    return null;
                Dialog.RemoteProperty p = dialog.properties.FirstOrDefault(k => k.id == id);
                Dialog.RemoteBool pb = p as Dialog.RemoteBool;
                if (pb != null)
                    return new BoolProp(pb);

                Dialog.RemoteButton pbutton = p as Dialog.RemoteButton;
                if (pbutton != null)
                    return new BottonProp(pbutton);

                Dialog.RemoteEnum penum = p as Dialog.RemoteEnum;
                if (penum != null)
                    return new EnumProp(penum);

                Dialog.RemoteNumeric pnum = p as Dialog.RemoteNumeric;
                if (pnum != null)
                    return new NumericProp(pnum);

                Dialog.RemoteTextCommand ptext = p as Dialog.RemoteTextCommand;
                if (ptext != null)
                    return new TextCommandProp(ptext);

                Dialog.RemoteState pstate = p as Dialog.RemoteState;
                if (pstate != null)
                    return new StateProp(pstate);

                Dialog.RemoteString pstr = p as Dialog.RemoteString;
                if (pstr != null)
                    return new StringProp(pstr);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Button adapter. isValid reports the remote connection state, and execute forwards
        /// straight to the remote button.
        /// </summary>
        private class BottonProp : IProjectButton
        {
            Dialog.RemoteButton pp;
            public BottonProp(Dialog.RemoteButton gg)
            {
                pp = gg;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            /// <summary>
            /// No icon is offered for dialog-backed properties; the other adapters here return null
            /// the same way.
            /// </summary>
            public Bitmap Icon()
            {
                return null;
            }
            
            public void execute()
            {
                pp.execute();
            }
        }

        /// <summary>
        /// Like the button adapter, but execute passes the given text through to the remote
        /// command.
        /// </summary>
        private class TextCommandProp : IProjectTextCommand
        {
            Dialog.RemoteTextCommand pp;
            public TextCommandProp(Dialog.RemoteTextCommand pp)
            {
                this.pp = pp;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public Bitmap Icon()
            {
                return null;
            }
            
            public void execute(string s)
            {
                pp.execute(s);
            }
        }

        /// <summary>
        /// isChecked reads the remote value on each call. toggle leaves the flip to the remote side
        /// rather than writing a value itself.
        /// </summary>
        private class BoolProp : IProjectBool
        {
            Dialog.RemoteBool pp;
            public BoolProp(Dialog.RemoteBool pp)
            {
                this.pp = pp;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public Bitmap Icon()
            {
                return null;
            }

            public bool isChecked()
            {
                return pp.getValue();
            }

            public void toggle()
            {
                pp.toggle();
            }
        }

        /// <summary>
        /// Selection is by index. getSelectedItem and setSelectedItem pass the integer straight to
        /// the remote enum without any range check here.
        /// </summary>
        private class EnumProp : IProjectEnum
        {
            Dialog.RemoteEnum pp;
            public EnumProp(Dialog.RemoteEnum pp)
            {
                this.pp = pp;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public List<string> getChoices()
            {
                return pp.GetChoices();
            }
            
            public int getSelectedItem()
            {
                return pp.getSelectedIndex();
            }

            public void setSelectedItem(int index)
            {
                pp.setSelectedIndex(index);
            }
        }

        /// <summary>
        /// getMin and getMax expose the remote range. setValue forwards the number unchanged, with
        /// no clamping to that range in this class.
        /// </summary>
        private class NumericProp : IProjectNumeric
        {
            Dialog.RemoteNumeric pp;
            public NumericProp(Dialog.RemoteNumeric pp)
            {
                this.pp = pp;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public double getValue()
            {
                return pp.getValue();
            }

            public string getUnit()
            {
                return pp.unit;
            }

            public void setValue(double d)
            {
                pp.setValue(d);
            }

            public double getMin()
            {
                return pp.min;
            }

            public double getMax()
            {
                return pp.max;
            }
        }

        /// <summary>
        /// getValue returns the UI form of the remote value, not a raw value.
        /// </summary>
        private class StringProp : IProjectString
        {
            Dialog.RemoteString pp;
            public StringProp(Dialog.RemoteString pp)
            {
                this.pp = pp;
            }

            public bool isValid()
            {
                return pp.connected;
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public string getValue()
            {
                return pp.getValueForUI();
            }

            public void setValue(string val)
            {
                pp.setValue(val);
            }
        }

        /// <summary>
        /// State adapter. Besides the UI value it exposes the remote attribute string and the
        /// remote type name, both read live from the remote state.
        /// </summary>
        public class StateProp : IProjectState
        {
            Dialog.RemoteState pp;
            public StateProp(Dialog.RemoteState pp)
            {
                this.pp = pp;
            }
            public string getValue()
            {
                return pp.getValueForUI();
            }

            public string getAttributes()
            {
                return pp.getAttributes();
            }

            public bool isEnabled()
            {
                return pp.enabled;
            }

            public bool isValid()
            {
                return pp.enabled;
            }

            public string getType()
            {
                return pp.type;
            }
        }
    }
}
