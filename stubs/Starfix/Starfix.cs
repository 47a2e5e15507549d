// Stand-in for the Starfix library, the vendor's access to Starfix survey project databases, through which
// NaviModel writes its beam rejection flags back. The library and its database format can't be had, so no
// writer can be made: createWriter refuses every project with a NotSupportedException, which the program's
// write-back reports as an error.
using System;
using System.Collections.Generic;
using System.IO;

public static class Starfix
{
    /// <summary>One beam's new rejection state, addressed by scan and beam.</summary>
    public class UpdatePoint
    {
        public int scanID;
        public int beamID;
        public bool deleted;
    }

    /// <summary>Writes rejection flags into a Starfix project.</summary>
    public interface IStarfixWriter
    {
        /// <summary>True when all beams were written.</summary>
        bool updateBeams(List<UpdatePoint> points);
    }

    /// <summary>A writer for the Starfix project at the path.</summary>
    public static IStarfixWriter createWriter(string path)
    {
        if (!File.Exists(path) && !Directory.Exists(path))
            throw new FileNotFoundException("Starfix project not found", path);
        throw new NotSupportedException("The Starfix database library is not available: " + path);
    }
}
