using System.IO;
using System.Xml.Serialization;

namespace Loft.Tools.General
{
    /// <summary>
    /// XML text of an object, by XmlSerializer, so the types' Xml attributes decide the shape.
    /// </summary>
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string text)
        {
            using (var reader = new StringReader(text))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
