// Stand-in for the host SDK's SerializationHelper (see Engine.cs): XML through XmlSerializer.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Genetec.Sdk.Entities.Utilities
{
    public static class SerializationHelper
    {
        public static string SerializeToString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>Null for text that is not a serialized T.</summary>
        public static T DeserializeFromString<T>(this string text)
        {
            try
            {
                using (var reader = new StringReader(text))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return default(T);
            }
        }
    }
}
