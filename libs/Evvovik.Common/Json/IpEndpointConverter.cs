using System;
using System.Net;
using Newtonsoft.Json;

namespace Evvovik.Json
{
    /// <summary>
    /// Writes and reads an <see cref="IPEndPoint" /> as a string such as "127.0.0.1:80" or "[::1]:80".
    /// </summary>
    public class IpEndpointConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(Type objectType) => objectType == typeof(IPEndPoint);

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : IPEndPoint.Parse((string)reader.Value);
    }
}
