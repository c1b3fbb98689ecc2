/*
 * Saves and loads objects as XML with DataContractSerializer, using an IFileStore for their
 * location. Serialize writes indented XML to a path built from the store's working directory.
 * Deserialize reads through the store's own stream and returns a new default T when the file is
 * missing or empty.
 */
using System.Xml;
using System.Runtime.Serialization;
using System.IO;

namespace Cyvira.Infrastructure.Storage
{
    public static class StorageExtensions
    {
        public static void Serialize<T>(this IFileStore store, string fileName, T toSave)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));

            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true
            };
            
            // The path is joined with a backslash, and XmlWriter.Create creates the file or
            // overwrites an existing one.
            using (XmlWriter writer = XmlWriter.Create(
                store.GetWorkingDirectory() + @"\" + fileName, settings))
            {
                //Write object to file
                serializer.WriteObject(writer, toSave);
            }
        }

        public static T Deserialize<T>(this IFileStore store, string fileName) where T : new()
        {
            // A missing or empty file gives new T(), which is why T needs the new() constraint. A
            // caller cannot tell this fresh default from a saved object.
            if (!store.FileExistsAndIsNotEmpty(fileName))
                return new T();

            // Declared outside the try so that finally can dispose it even when building the
            // serializer or reading fails.
            FileStream fileHandle = null;
            try
            {
                //Open specified file
                fileHandle = store.GetFileStream(fileName, FileMode.Open);

                //Setup a DataContractSerializer to read the object back
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                //Create an XmlReader to deserialize the object from file
                using (XmlReader reader = XmlDictionaryReader.CreateTextReader(fileHandle, new XmlDictionaryReaderQuotas()))
                {
                    //Returned the serialized object
                    return (T)serializer.ReadObject(reader, true);
                }
            }
            finally
            {
                // fileHandle is still null if GetFileStream itself threw.
                if (fileHandle != null)
                    fileHandle.Dispose();
            }
        }
    }
}
