using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DalnoTro.ClientApiSdk.Extensions.Serialization
{
    /// <summary>
    /// Reads and writes enums as strings named by the given naming strategy; a value the enum does
    /// not name is read as the enum's Unknown member.
    /// </summary>
    public class ClientApiStringEnumConverter : StringEnumConverter
    {
        private const string UnknownName = "Unknown";

        public ClientApiStringEnumConverter(Type namingStrategyType) : base(namingStrategyType)
        {
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (JsonSerializationException)
            {
                var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
                if (!Enum.IsDefined(enumType, UnknownName))
                    throw;
                return Enum.Parse(enumType, UnknownName);
            }
        }
    }
}
