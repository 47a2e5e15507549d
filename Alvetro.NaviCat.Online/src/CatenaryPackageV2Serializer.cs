/*
 * Reads and writes CatenaryPackageV2 as BSON through JSON.NET with type names kept, and declares
 * the three downgrade interfaces that the V2 classes implement to convert back to base types.
 * Deserializing first loads the whole document as a token and checks every $type in it before
 * binding.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Alvetro.NaviCat.Online
{
    public class CatenaryPackageSerializerV2 : ICatenaryPackageSerializer
    {
        /// <summary>
        /// An empty stream gives null. Otherwise the root is bound as CatenaryPackageV2 whatever
        /// wrote the stream, with items and segment typed by their $type names.
        /// </summary>
        public CatenaryPackage Deserialize(ref MemoryStream memStream)
        {
            var serializer = new JsonSerializer();
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            var reader = new BsonDataReader(memStream);
            var token = ReadPackageToken(reader);
            return token == null ? null : serializer.Deserialize<CatenaryPackageV2>(token.CreateReader());
        }

        /// <summary>
        /// Each $type must name a type that resolves in this assembly, given by its simple assembly
        /// name; otherwise a JsonSerializationException stops the read.
        /// </summary>
        private static JToken ReadPackageToken(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.None && !reader.Read())
            {
                return null;
            }
            var token = JToken.ReadFrom(reader);
            var container = token as JContainer;
            if (container == null)
            {
                return token;
            }
            var assembly = typeof(CatenaryPackage).Assembly;
            foreach (var property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                {
                    continue;
                }
                var name = property.Value.Type == JTokenType.String ? (string)property.Value : string.Empty;
                int comma = name.IndexOf(',');
                if (comma < 0
                    || string.Compare(name.Substring(comma + 1).Split(',')[0].Trim(), assembly.GetName().Name, StringComparison.Ordinal) != 0
                    || assembly.GetType(name.Substring(0, comma).Trim()) == null)
                {
                    throw new JsonSerializationException("Type specified in JSON '" + name + "' is not supported.");
                }
            }
            return token;
        }

        public void Serialize(ref MemoryStream memStream, ref CatenaryPackage pck)
        {
            // Throws InvalidCastException unless pck is a CatenaryPackageV2, e.g. one from
            // CatenaryFactoryV2.CreatePackage.
            var pckt = (CatenaryPackageV2)pck;

            var serializer = new JsonSerializer();
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            var writer = new BsonDataWriter(memStream);
            serializer.Serialize(writer, pckt);
        }
    }

    public interface ICatenaryPackageDowngradable
    {
        CatenaryPackage ToCatenaryPackage();
    }
    public interface ICatenaryLineItemDowngradable
    {
        CatenaryLineItem ToCatenaryLineItem();
    }
    public interface ICatenaryLineSegmentDowngradable
    {
        CatenaryLineSegment ToCatenaryCatenaryLineSegment();
    }
}
