/*
 * Implements IFileStore on .NET isolated storage scoped to the current user and assembly, so each
 * user gets a separate store and file names are relative to it. Every operation goes through the
 * single store opened in the constructor.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;

namespace Cyvira.Infrastructure.Storage
{
    public class IsolatedFileStore : IFileStore
    {
        private IsolatedStorageFile Store { get; set; }

        public IsolatedFileStore()
        {
            Store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        }

        public bool HasReadWritePermissionsOnStore()
        {
            // Always reports true without testing the store.
            return true;
        }

        public string GetWorkingDirectory()
        {
            // Reads the store's root folder from a private field named m_RootDir by reflection. If
            // the runtime has no such field, GetField returns null and this call throws.
            return Store.GetType().GetField("m_RootDir", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Store).ToString();
        }

        public bool FileExistsAndIsNotEmpty(string fileName)
        {
            if (!Store.FileExists(fileName))
                return false;
            long numBytes = 0;
            // Opens the file only to read its length; the using block closes it straight away.
            using (var file = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, Store))
                numBytes = file.Length;
            return numBytes > 0;
        }
        
        public FileStream GetFileStream(string fileName, FileMode mode)
        {
            // IsolatedStorageFileStream derives from FileStream, so it fits the interface's return
            // type. The caller owns the stream and must dispose it.
            return new IsolatedStorageFileStream(fileName, mode, Store);
        }

        public void DeleteFiles(string searchPattern)
        {
            // GetFileNames returns names relative to the store that match the wildcard pattern,
            // and DeleteFile accepts them as they are.
            string[] fNames = Store.GetFileNames(searchPattern);
            foreach (var fName in fNames)
                Store.DeleteFile(fName);
        }

        public void WriteTextToFile(string fileName, string contents, System.Text.Encoding encoding)
        {
            // FileMode.Create replaces any existing file of that name.
            using (var file = new IsolatedStorageFileStream(fileName, FileMode.Create, Store))
            using (TextWriter writer = new StreamWriter(file, encoding))
                writer.Write(contents);
        }

        public string ReadTextFromFile(string fileName, System.Text.Encoding encoding)
        {
            // A missing file and an empty file both give an empty string.
            if (!FileExistsAndIsNotEmpty(fileName))
                return "";
            using (var file = new IsolatedStorageFileStream(fileName, FileMode.Open, Store))
            using (TextReader reader = new StreamReader(file, encoding))
                return reader.ReadToEnd();
        }
    }
}
