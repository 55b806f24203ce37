using System.Text.Json;
using System.Text.Json.Serialization;

namespace Intel.IntelConnect.IPC.CommonTypes
{
    /// <summary>
    /// JSON form of the request, response and event messages that cross the channel.
    /// </summary>
    public static class MessageSerializer
    {
        /// <summary>
        /// Shared by both directions: fields are serialized, names match in any case, and enums are
        /// written and read as their names.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }
}
