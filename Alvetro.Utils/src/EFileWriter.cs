using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Alvetro.Utils
{
    /// <summary>
    /// Writes text lines whose elements are joined by one separator character; numbers are written
    /// with the invariant culture (a '.' decimal point in every locale).
    /// </summary>
    public partial class EFileWriter : IDisposable
    {
        private readonly StreamWriter writer;
        private readonly char separator;

        public EFileWriter(Stream stream, char separator)
        {
            writer = new StreamWriter(stream);
            this.separator = separator;
        }

        public void WriteOneLineWithTheseElements(params object[] elements)
        {
            writer.Write(string.Join(separator.ToString(), elements.Select(e => Convert.ToString(e, CultureInfo.InvariantCulture))));
            writer.Write("\n");
        }

        public void WriteEmptyLine()
        {
            writer.Write("\n");
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
