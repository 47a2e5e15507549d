/*
 * Writes report items to a text file. Each ISvtReportItem supplies its own text through
 * GetReportItem, GSTReportWriter writes that text as a line, and Close releases the file.
 */
using Alvetro.Utils;
using System.IO;

namespace Alvetro.SVToolbox.GST
{
    public interface ISvtReportItem
    {
        string GetReportItem();
    }
    

    public interface ISvtReportWriter
    {
        void AppendReportItem(ISvtReportItem item);
        void Close();
    }



    public class GSTReportWriter:ISvtReportWriter
    {
        private  TextWriter writer;

        public GSTReportWriter(string fileName)
        {
            // The StreamWriter creates the file or overwrites an existing one.
            writer = new StreamWriter(fileName);
        }

        public void AppendReportItem(ISvtReportItem item)
        {
            // A null item is skipped without writing anything.
            if (item == null)
                return;

            writer.WriteLine(item.GetReportItem());
        }


        public void Close()
        {
            writer.Close();
        }
    }
}
