/*
 * Abstract base for import builders. Subclasses supply the object name, template and instance
 * factories, and the shared GetPreviewLines copies the opening lines of a file into a caller's
 * list while the path sits on the crash log's file stack.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
namespace Alvetro.Utils
{
public abstract class EImportableBuilder
{
    public abstract string GetObjectName();
    public abstract EImportTemplate CreateImportableTemplate();
    public abstract Importable CreateImportableInstance();
    public List<string> files;
    public virtual void GetPreviewLines(string sPath, List<string> v)
    {
        // (1) show sok input text [default: 30]
        int nlines = 30;
        ECrashLog.sPushFile(sPath);
        StreamReader sr = Alvetro.Utils.EUtil.openStreamReader(sPath, true, 0); if (sr == null) { return; }
        // The loop ends at end of file or once v holds 30 lines, and lines already in v count
        // toward that limit.
        do
        {
            string line = sr.ReadLine();
            if (line == null) { break; } // eof
            v.Add(line);
        } while (v.Count != nlines);
        sr.Close();
        ECrashLog.sPopFile(sPath);
    }
    }
}
