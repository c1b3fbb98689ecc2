/*
 * Implements IFileStore over an ordinary directory, joining each file name to the root given to
 * the constructor. The constructor creates the directory if it is missing, so later calls can
 * assume it exists.
 */
using System.IO;
using System.Text;

namespace Cyvira.Infrastructure.Storage
{
    public class StandardFileStore : IFileStore
    {
        private string FileRoot { get; set; }

        public StandardFileStore(string fileRoot)
        {
            FileRoot = fileRoot;
            if (!Directory.Exists(FileRoot))
                Directory.CreateDirectory(FileRoot);
        }

        public bool HasReadWritePermissionsOnStore()
        {
            try
            {
                // A random name keeps the probe from clashing with real files in the root.
                string testFileName = Path.GetRandomFileName();
                //Check write permissions
                using(var fs = File.Create(Path.Combine(FileRoot, testFileName), 1, FileOptions.None))
                    fs.WriteByte(0x1);
                // The probe checks that a file can be created, appended to and then deleted. An
                // exception at any step returns false, and a failed delete leaves the probe file
                // behind.
                using(StreamWriter sw = File.AppendText(Path.Combine(FileRoot, testFileName)))
                    sw.WriteLine("test");
                //Clean up just to be sure
                File.Delete(Path.Combine(FileRoot, testFileName));
            }
            catch
            {
                //If all attempts failed return false
                return false;
            }
            return true;
        }

        public string GetWorkingDirectory()
        {
            return FileRoot;
        }

        public bool FileExistsAndIsNotEmpty(string fileName)
        {
            var file = new FileInfo(Path.Combine(FileRoot, fileName));
            // FileInfo reports a missing file through Exists without throwing. Missing and
            // zero-length files both give false.
            return file.Exists && file.Length > 0;
        }

        public FileStream GetFileStream(string fileName, FileMode mode)
        {
            // The caller owns the returned stream and must dispose it.
            return new FileStream(Path.Combine(FileRoot, fileName), mode);
        }

        public void DeleteFiles(string searchPattern)
        {
            // GetFiles returns full paths, so File.Delete needs no further joining. Only the top
            // level of the root is searched.
            string[] fNames = Directory.GetFiles(FileRoot, searchPattern);
            foreach (var fName in fNames)
                File.Delete(fName);
        }

        public void WriteTextToFile(string fileName, string contents, Encoding encoding)
        {
            // Overwrites any existing file of that name.
            File.WriteAllText(Path.Combine(FileRoot, fileName), contents, encoding);
        }

        public string ReadTextFromFile(string fileName, Encoding encoding)
        {
            // A missing file and an empty file both return an empty string.
            if (!FileExistsAndIsNotEmpty(fileName))
                return "";
            return File.ReadAllText(Path.Combine(FileRoot, fileName), encoding);
        }
    }
}
