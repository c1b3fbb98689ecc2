using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Cyvira.Logging
{
    public static class TypeSerializationExtensions
    {
        /// <summary>
        /// Reads a DataContract XML file at path and casts it to T. The serializer is always built
        /// for TextFileLog, so any T other than a type that root converts to fails the cast.
        /// </summary>
        public static T Deserialize<T>(this string path)
        {

            using (var stream = new FileStream(path, FileMode.Open))
            {

                var quotas = new XmlDictionaryReaderQuotas();
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, quotas))
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(TextFileLog));
                    return (T)ser.ReadObject(reader, true);
                }
            }
        }
    }
}
