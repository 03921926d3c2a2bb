using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    /// <summary>
    /// Names a subtype of the class and the discriminator value it is written with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class JsonInheritanceAttribute : Attribute
    {
        public JsonInheritanceAttribute(string key, Type type)
        {
            Key = key;
            Type = type;
        }

        public string Key { get; }

        public Type Type { get; }
    }

    /// <summary>
    /// Writes an object of a class hierarchy with a discriminator property naming its type, and reads it
    /// back as the type the discriminator names. The names come from the JsonInheritance attributes of
    /// the class and its bases (a type listed at several levels counts once).
    /// </summary>
    public class JsonInheritanceConverter : JsonConverter
    {
        private readonly string _discriminatorName;

        [ThreadStatic]
        private static bool _isWriting;

        public JsonInheritanceConverter(string discriminatorName)
        {
            _discriminatorName = discriminatorName;
        }

        /// <summary>
        /// False once while the object's own properties are written, so the converter does not call itself.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                if (_isWriting)
                {
                    _isWriting = false;
                    return false;
                }

                return true;
            }
        }

        public override bool CanConvert(Type objectType) => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jObject;
            _isWriting = true;
            try
            {
                jObject = JObject.FromObject(value, serializer);
            }
            finally
            {
                _isWriting = false;
            }

            jObject.Remove(_discriminatorName);
            jObject.AddFirst(new JProperty(_discriminatorName, GetDiscriminatorValue(value.GetType())));
            jObject.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jObject = JObject.Load(reader);
            var discriminator = jObject[_discriminatorName]?.Value<string>();
            var type = GetSubtype(objectType, discriminator);
            var instance = Activator.CreateInstance(type);
            jObject.Remove(_discriminatorName);
            serializer.Populate(jObject.CreateReader(), instance);
            return instance;
        }

        private static string GetDiscriminatorValue(Type type) =>
            type.GetCustomAttributes<JsonInheritanceAttribute>(true).FirstOrDefault(a => a.Type == type)?.Key ?? type.Name;

        /// <summary>
        /// The type the discriminator names; without a discriminator, the requested type itself.
        /// </summary>
        private static Type GetSubtype(Type objectType, string discriminator)
        {
            if (discriminator == null && !objectType.IsAbstract)
            {
                return objectType;
            }

            var type = objectType.GetCustomAttributes<JsonInheritanceAttribute>(true).FirstOrDefault(a => a.Key == discriminator)?.Type
                       ?? (objectType.Name == discriminator ? objectType : null);
            if (type == null || !objectType.IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new JsonSerializationException($"Discriminator '{discriminator}' names no type of {objectType.Name}.");
            }

            return type;
        }
    }
}
