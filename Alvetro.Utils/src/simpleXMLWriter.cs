/*
 * Root tag that saves its tree to a file through the inherited write, optionally preceded by an
 * XML 1.0 declaration; the one-argument overload leaves the declaration out.
 */
using System.IO;

namespace Alvetro.Utils
{
    public class simpleXMLWriter : simpleXMLTag
    {
        public simpleXMLWriter()
            : base(null)
        {
        }

        public void write(string fileName)
        {
            write(fileName, false);
        }

        public void write(string fileName, bool xmlhdr)
        {
            StreamWriter fs = EFile.writeFile(fileName);
            if (xmlhdr)
                fs.WriteLine("<?xml version=\"1.0\"?>");
            base.write(fs);
            fs.Close();
            fs.Dispose();
        }
    }
}
