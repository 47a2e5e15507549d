/*
 * Turns a List<T> into a Base64 string and back by passing it through BinaryFormatter over a
 * MemoryStream. Both methods catch every exception and return null, so callers must treat null as
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Alvetro.Common.ESerializer
{
  public static class ListConverter
  {
    public static string ToBase64String<T>(List<T> list)
    {
      try
      {
        using (var memoryStream = new MemoryStream())
        {
          BinaryFormatter binaryFormatter = new BinaryFormatter();
          binaryFormatter.Serialize(memoryStream, list);
          string base64String = Convert.ToBase64String(memoryStream.ToArray());
          return base64String;
        }

      }
      catch
      { }

      return null;
    }

    public static List<T> FromBase64String<T>(string listAsBase64)
    {
      try
      {
        using (var memoryStream = new MemoryStream(Convert.FromBase64String(listAsBase64)))
        {
          BinaryFormatter binaryFormatter = new BinaryFormatter();          
          // If the stream holds anything but a List<T>, this cast throws, and the caller gets
          // null.
          return (List<T>)binaryFormatter.Deserialize(memoryStream);
        }
      }
      catch
      { }

      return null;
    }
  }
}
