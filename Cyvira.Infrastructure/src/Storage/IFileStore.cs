/*
 * Describes a place where the program keeps its files, with files named relative to the store; it
 * is implemented over isolated storage and over a plain directory.
 */
using System.Text;
using System.IO;

namespace Cyvira.Infrastructure.Storage
{
    public interface IFileStore
    {
        bool HasReadWritePermissionsOnStore();
        string GetWorkingDirectory();
        bool FileExistsAndIsNotEmpty(string fileName);
        FileStream GetFileStream(string fileName, FileMode mode);
        void DeleteFiles(string searchPattern);
        void WriteTextToFile(string fileName, string contents, Encoding encoding);
        string ReadTextFromFile(string fileName, Encoding encoding);
    }
}
