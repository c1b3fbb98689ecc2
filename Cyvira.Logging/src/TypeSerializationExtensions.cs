using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Cyvira.Logging
{
    public static class TypeSerializationExtensions
    {
        /// <summary>
        /// Reads a DataContract XML file at path as T. The file is opened for reading only and
        /// may be open for writing elsewhere.
        /// </summary>
        public static T Deserialize<T>(this string path)
        {

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {

                var quotas = new XmlDictionaryReaderQuotas();
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, quotas))
                {
                    DataContractSerializer ser = new DataContractSerializer(typeof(T));
                    return (T)ser.ReadObject(reader, true);
                }
            }
        }
    }
}
