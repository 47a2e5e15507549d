// Stands for SkinSoft.VisualStyler, the WinForms skinning component (a renderer of skin files, .vssf):
// a plain stand-in. It keeps the settings and reads the style it is given but paints nothing, so every
// control keeps the system look and GetSkinnedColor answers the system colour.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SkinSoft.VisualStyler
{
    public enum ShadowStyle { }

    public enum ToolStripRenderStyle { }

    public class VisualStyler : Component, ISupportInitialize
    {
        public VisualStyler(IContainer container)
        {
            container?.Add(this);
        }

        public Form HostForm { get; set; }
        public Licensing.VisualStylerLicense License { get; set; }
        public ShadowStyle ShadowStyle { get; set; }
        public bool SkinCommonDialogs { get; set; }
        public bool SkinFlatStyles { get; set; }
        public ToolStripRenderStyle ToolStripStyle { get; set; }
        public bool EnableAeroOptimizations { get; set; }
        public bool DoubleBufferForms { get; set; }

        /// <summary>The style last loaded (the bytes of the .vssf).</summary>
        byte[] loadedStyle;

        public void BeginInit() { }
        public void EndInit() { }

        public void LoadVisualStyle(string fileName)
        {
            loadedStyle = File.ReadAllBytes(fileName);
        }

        public void LoadVisualStyle(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                loadedStyle = ms.ToArray();
            }
        }

        /// <summary>Lets the user pick a skin file (.vssf) in the folder.</summary>
        public DialogResult ShowStyleBrowserDialog(string caption, string folder, out string fileName)
        {
            using (var dlg = new OpenFileDialog { Title = caption, InitialDirectory = folder, Filter = "Visual styles (*.vssf)|*.vssf" })
            {
                DialogResult result = dlg.ShowDialog(HostForm);
                fileName = result == DialogResult.OK ? dlg.FileName : null;
                return result;
            }
        }

        public void Shutdown()
        {
            loadedStyle = null;
        }

        /// <summary>Nothing is skinned, so there is nothing to exclude, remove or restore.</summary>
        public static void ExcludeControlType(Type controlType) { }

        public static void RemoveApplicationSkin(bool removeFromOpenForms) { }

        public static void RestoreApplicationSkin() { }

        /// <summary>Nothing is skinned here, so the skinned colour is the system colour.</summary>
        public static Color GetSkinnedColor(KnownColor color)
        {
            return Color.FromKnownColor(color);
        }
    }
}

namespace SkinSoft.VisualStyler.Licensing
{
    /// <summary>The component's licence object (set from the form's resources).</summary>
    [Serializable]
    public class VisualStylerLicense
    {
    }
}
