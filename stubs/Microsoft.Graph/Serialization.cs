// Stand-in for the Microsoft Graph v4 client library: the JSON of the requests and answers, as Graph's
// (camelCase names, enums as camelCase strings, no nulls, "@odata.type" choosing the derived type of a
// directory object or chat member, the other unknown properties kept in AdditionalData as JSON tokens).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.Graph
{
    internal static class GraphJson
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false, OverrideSpecifiedNames = false }
            },
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()), new DerivedTypeConverter() }
        });

        internal static JObject ToJson(object value)
        {
            return value == null ? null : JObject.FromObject(value, Serializer);
        }

        internal static T FromJson<T>(JToken json)
        {
            return json == null || json.Type == JTokenType.Null ? default(T) : json.ToObject<T>(Serializer);
        }

        /// <summary>
        /// Reads a directory object or a conversation member as the type its "@odata.type" names.
        /// </summary>
        private sealed class DerivedTypeConverter : JsonConverter
        {
            private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
            {
                { "#microsoft.graph.user", typeof(User) },
                { "#microsoft.graph.group", typeof(Group) },
                { "#microsoft.graph.application", typeof(Application) },
                { "#microsoft.graph.directoryObject", typeof(DirectoryObject) },
                { "#microsoft.graph.aadUserConversationMember", typeof(AadUserConversationMember) },
                { "#microsoft.graph.conversationMember", typeof(ConversationMember) }
            };

            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(DirectoryObject) || objectType == typeof(ConversationMember);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var json = JObject.Load(reader);
                Type type;
                if (!Types.TryGetValue((string)json["@odata.type"] ?? string.Empty, out type) || !objectType.IsAssignableFrom(type))
                {
                    type = objectType;
                }
                var value = Activator.CreateInstance(type);
                using (var jsonReader = json.CreateReader())
                {
                    serializer.Populate(jsonReader, value);
                }
                return value;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
