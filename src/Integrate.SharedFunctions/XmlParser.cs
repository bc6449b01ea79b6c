/*
 * Deserializes an XML string into T with XmlSerializer, creating a new serializer on each call.
 * Malformed XML or a mismatched root makes Deserialize throw InvalidOperationException.
 */
using System.IO;
using System.Xml.Serialization;

namespace Integrate.SharedFunctions
{
    public static class XmlParser<T>
    {
        public static T ParseFromString(string xmlString)
        {
            var deserializationInstance = new XmlSerializer(typeof(T));
            T instanceOfType;
            using (var sr = new StringReader(xmlString))
            {
                instanceOfType = (T) deserializationInstance.Deserialize(sr);
            }
            return instanceOfType;
        }
    }
}
