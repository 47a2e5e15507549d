using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvetro.Utils
{
    public partial class EFileWriter
    {
        /// <summary>
        /// Rewrites what was written (the stream from its start) with each column padded to its widest entry,
        /// so the columns line up, then closes the file.
        /// </summary>
        public void AlignDataInFileAndClose()
        {
            writer.Flush();
            Stream s = writer.BaseStream;
            s.Position = 0;
            string[][] rows = new StreamReader(s, Encoding.UTF8, true, 4096, true).ReadToEnd()
                .Split('\n').Select(l => l.Split(separator)).ToArray();
            int n = rows.Max(r => r.Length);
            var width = Enumerable.Range(0, n).Select(c => rows.Where(r => c < r.Length).Max(r => r[c].Length)).ToArray();
            s.Position = 0;
            s.SetLength(0);
            for (int i = 0; i < rows.Length; i++)
            {
                if (i == rows.Length - 1 && rows[i].Length == 1 && rows[i][0].Length == 0) break;
                var r = rows[i];
                writer.Write(string.Join(separator.ToString(), r.Select((e, c) => c < r.Length - 1 ? e.PadRight(width[c]) : e)));
                writer.Write("\n");
            }
            Dispose();
        }
    }
}
