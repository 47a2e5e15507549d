/*
 * Computes a hash, returned as a string, from a stream's content.
 */
using System.IO;

namespace ObvoRix.Interfaces
{
    public interface IFileHelper
    {
        string CalculateHash(Stream stream);
    }
}
