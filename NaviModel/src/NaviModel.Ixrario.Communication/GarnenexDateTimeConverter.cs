using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NaviModel.Ixrario.Communication
{
    /// <summary>
    /// Dates in Garnenex request bodies: ISO 8601 date and time without fraction or zone
    /// ("2024-03-01T12:30:00"), culture-independent both ways.
    /// </summary>
    public class GarnenexDateTimeConverter : JsonConverter<DateTime>
    {
        private const string Format = "yyyy-MM-dd'T'HH:mm:ss";

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString(Format, CultureInfo.InvariantCulture));
        }
    }
}
