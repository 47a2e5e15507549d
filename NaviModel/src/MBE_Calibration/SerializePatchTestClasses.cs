/*
 * Saves and restores a window layout: the tab control's size, each tab page's dock layout bytes
 * and name, each docked window, and each control placed on a control panel. When saving, each
 * wrapper is built from a live object and writes its own fields before calling base.Serialize.
 * After loading, GetNewObject builds a fresh object from the read fields.
 * DockWindowSerialize.GetChildren wraps a control panel's children as WrapperCtrlSerialize
 * entries.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.MBE_Calibration
{
    public class SerializePatchTestClasses
    {


        public class TabSerialize : NaviModel.ENMSelectable
        {
            private readonly TabControl m_TabControl1;
            public Size Size;

            public TabSerialize()
            {
            }

            public TabSerialize(TabControl tabControl1)
            {
                m_TabControl1 = tabControl1;
            }

            public override void Serialize(ESerializer ser)
            {
                // The size falls back to 200 by 200 when no value is stored.
                ser.SerializeSize(ref Size, "WindowSize", new Size(200, 200));
                base.Serialize(ser);
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "TabControl";
            }
        }

        public class TabPageSerialize : NaviModel.ENMSelectable
        {
            /// <summary>
            /// Saved as decimal byte values separated by spaces. On load, an entry that does not
            /// parse becomes 0, because TryParse sets its out value to 0 on failure.
            /// </summary>
            public byte[] DockLayout;


            public TabPageSerialize()
            {
            }

            /// <summary>
            /// The name lives on EModel, which the tabName field reads and writes.
            /// </summary>
            public TabPageSerialize(string name)
            {
                EModel.Name = name;
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeArray(ref DockLayout, "DockLayout", b => b.ToString(), str =>
                {
                    byte v;
                    byte.TryParse(str, out v);
                    return v;
                }, ' ');

                ser.SerializeString(() => EModel.Name, n => EModel.Name = n, "tabName", String.Empty);

                base.Serialize(ser);
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "TabPage";
            }

            /// <summary>
            /// Builds a tab page titled with the loaded name, holding a DockPanel that fills it.
            /// </summary>
            public TabPage GetNewObject()
            {
                DockPanel dp = new DockPanel() { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.DockingWindow, Theme = new PlainTheme() };
                TabPage t = new TabPage(EModel.Name) { Controls = { dp } };


                return t;
            }
        }

        public class DockWindowSerialize : NaviModel.ENMSelectable
        {
            bool isControl;
            NaviModel.MBE.MBECalibrationProfileControl.ProfileTypeEnum profileType;
            private readonly IDockContent m_Content;
            string text;

            public DockWindowSerialize()
            {
            }

            /// <summary>
            /// The content must be an MBEControlPanel or an MBECalibrationProfileControl; any other
            /// type makes the cast throw InvalidCastException. A panel records its tab text, and a
            /// profile records its type and text.
            /// </summary>
            public DockWindowSerialize(IDockContent content)
            {
                m_Content = content;
                if (content is MBEControlPanel)
                {
                    isControl = true;
                    text = (content as MBEControlPanel).TabText;
                }
                else
                {
                    profileType = ((NaviModel.MBE.MBECalibrationProfileControl)content).ProfileType;
                    text = ((NaviModel.MBE.MBECalibrationProfileControl)content).m_sText;
                }

            }

            public override void Serialize(ESerializer ser)
            {
                // The own fields are written first. Content that implements ESerializable then
                // writes into the same serializer, and base.Serialize runs last. After the
                // parameterless constructor m_Content is null, so only the fields take part.
                ser.SerializeBool(ref isControl, "IsControl", false);

                ser.SerializeEnum(ref profileType, "ProfileType", NaviModel.MBE.MBECalibrationProfileControl.ProfileTypeEnum.CrossProfile);
                ser.SerializeString(ref text, "Text", String.Empty);
                ESerializable eserializable = m_Content as ESerializable;
                if (eserializable != null)
                    eserializable.Serialize(ser);

                base.Serialize(ser);
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "DockWindow";
            }

            /// <summary>
            /// Only a control panel has children, each wrapped for saving; any other content gives
            /// an empty list.
            /// </summary>
            public IEnumerable<ESelectable> GetChildren()
            {
                if (m_Content is MBEControlPanel)
                    return (m_Content as MBEControlPanel).GetChildren().Select(x => new SerializePatchTestClasses.WrapperCtrlSerialize(x));

                return new List<ESelectable>();
            }

            /// <summary>
            /// Rebuilds the window from the loaded fields: a control panel with the saved tab text,
            /// or else a profile of the saved type made by the main form.
            /// </summary>
            public EDockForm GetNewObject(MBE_Calibration_MainWindow mainForm)
            {
                if (isControl)
                    return new MBEControlPanel(mainForm) { TabText = text };

                return mainForm.CreateProfile(profileType, text, false);
            }

        }

        public class WrapperCtrlSerialize : NaviModel.ENMSelectable
        {
            MBE_Calibration_MainWindow.ControlsToUse type;
            MBEControlDesignWrapper m_Ctrl;
            string text;
            Point loc;
            Size size;
            List<string> vMeta = new List<string>();
            public AnchorStyles anchor;

            public WrapperCtrlSerialize()
            {
            }

            /// <summary>
            /// Records the wrapped control's kind, which GetNewObject later passes to the main form
            /// to recreate it.
            /// </summary>
            public WrapperCtrlSerialize(MBEControlDesignWrapper ctrl)
            {
                type = MBEControlDesignWrapper.GetTypeFromCtrl(ctrl.GetWrappedControl());
                m_Ctrl = ctrl;
            }

            public override void Serialize(ESerializer ser)
            {
                ser.SerializeEnum(ref type, "Type", MBE_Calibration_MainWindow.ControlsToUse.CheckBox);

                // The live control's values are copied only when saving. After the parameterless
                // constructor m_Ctrl is null, and the fields are filled from the serializer
                // instead.
                if (ser.IsSaving())
                {
                    text = m_Ctrl.Text;
                    loc = m_Ctrl.Location;
                    size = m_Ctrl.Size;
                    vMeta = m_Ctrl.vMeta;
                    anchor = m_Ctrl.Anchor;
                }
                ser.SerializeString(ref text, "Text", String.Empty);
                ser.SerializeSize(ref size, "Size", new Size(1, 1));
                ser.SerializePoint(ref loc, "Location", new Point(0, 0));
                ser.SerializeList(ref vMeta, "MetaData", x => x, x => x, '|');
                ser.SerializeEnum(ref anchor, "Anchor", AnchorStyles.Left | AnchorStyles.Top);
                base.Serialize(ser);
            }

            public override string GetTypeName()
            {
                return s_GetTypeName();
            }

            public static string s_GetTypeName()
            {
                return "WrapperCtrl";
            }

            /// <summary>
            /// Returns null when the main form makes no control for the saved type and metadata. A
            /// GroupBox keeps the size it was created with, and every other control gets the saved
            /// size.
            /// </summary>
            public MBEControlDesignWrapper GetNewObject(MBE_Calibration_MainWindow mainForm, MBEControlPanel parent, bool silence = false)
            {
                Control ctrl = mainForm.GetControl(type, silence, vMeta);
                if (ctrl == null) return null;

                MBEControlDesignWrapper w = new MBEControlDesignWrapper(ctrl, parent) { Location = loc, Text = text };

                if (!(ctrl is GroupBox))
                    w.Size = size;

                return w;
            }
        }
    }
}
