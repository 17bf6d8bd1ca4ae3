using System;
using System.Net;
using Newtonsoft.Json;

namespace Evvovik.Json
{
    /// <summary>
    /// Writes and reads an <see cref="IPAddress" /> as a string such as "127.0.0.1".
    /// </summary>
    public class IpAddressConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType) => typeof(IPAddress).IsAssignableFrom(objectType);

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : IPAddress.Parse((string)reader.Value);
    }
}
