/*
 * Holds the current license in memory and stores it as license.fvl in a file store. Saving
 * serializes the License with BinaryFormatter, passes it through the IEncryptor and writes the
 * result as a whole, and loading undoes those steps. The constructor loads any stored license and
 * logs it. A missing or empty file leaves LoadedLicense null, and all three status flags then read
 * false. RegisterNewLicense builds a License from the name and key, which throws on a bad key
 * before anything changes, and then saves it over the old file.
 */
using Cyvira.Infrastructure.Encryption;
using Cyvira.Infrastructure.Storage;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Cyvira.Infrastructure.Licensing
{
    public class LicenseService
    {
        private static readonly string LicenseFile = "license.fvl";

        public string ProductCode { get; private set; }
        
        private IEncryptor Encryptor { get; set; }
        private IFileStore FileStore { get; set; }

        public License LoadedLicense { get; private set; }
        
        public bool IsLicenseValid
        {
            get
            {
                if (LoadedLicense == null)
                    return false;
                return LoadedLicense.IsValidForUse;
            }
        }
        public bool IsLicenseExpired
        {
            get
            {
                // With no license this reads false, and IsLicenseValid reads false too. Callers
                // must check IsLicenseValid rather than infer validity from this flag.
                if (LoadedLicense == null)
                    return false;
                return LoadedLicense.IsExpired;
            }
        }
        public bool IsDemo
        {
            get
            {
                if (LoadedLicense == null)
                    return false;
                return LoadedLicense.Type == LicenseType.Demo;
            }
        }

        public LicenseService(string productCode, IEncryptor encryptor, IFileStore fileStore)
        {
            ProductCode = productCode;
            Encryptor = encryptor;
            FileStore = fileStore;
            // Errors from reading, decrypting or deserializing are not caught and propagate out of
            // the constructor.
            LoadedLicense = LoadLicenseFromStore(LicenseFile);
            DebugLogger.Log("Loaded license...");
            DebugLogger.Log(LoadedLicense?.ToString() ?? "<no existing license>");
        }

        public License RegisterNewLicense(string name, string licenseKey)
        {
            LoadedLicense = new License(ProductCode, name, licenseKey);
            SaveLicense();
            return LoadedLicense;
        }

        public void SaveLicense()
        {
            SaveLicenseToStore(LicenseFile, LoadedLicense);
        }

        private void SaveLicenseToStore(string fileName, License toSave)
        {
            // Without an encryptor or a store the save is skipped silently, and the license exists
            // only in memory.
            if (Encryptor == null || FileStore == null)
                return;
            BinaryFormatter bFormatter = new BinaryFormatter();
            using (var mOutput = new MemoryStream())
            {
                bFormatter.Serialize(mOutput, toSave);
                // Encryption runs before the file is opened, so a failure here leaves the previous
                // file unchanged.
                byte[] eOutput = Encryptor.Encrypt(mOutput.GetBuffer());
                // FileMode.Create truncates any existing file, so each save replaces the previous
                // license completely.
                using (BinaryWriter binWriter = new BinaryWriter(FileStore.GetFileStream(fileName, FileMode.Create)))
                {
                    binWriter.Write(eOutput, 0, eOutput.Length);
                }
            }
        }

        private License LoadLicenseFromStore(string fileName)
        {
            if (FileStore == null || Encryptor == null || string.IsNullOrEmpty(fileName))
                return null;
            if (!FileStore.FileExistsAndIsNotEmpty(fileName))
                return null;

            var fStream = FileStore.GetFileStream(fileName, FileMode.Open);
            byte[] inBuf = new byte[fStream.Length];
            // Reads the whole file into a buffer sized by its length, and the stream is closed
            // before decryption.
            fStream.Read(inBuf, 0, (int)fStream.Length);
            fStream.Close();
            using (var mInput = new MemoryStream(Encryptor.Decrypt(inBuf)))
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                // The decrypted bytes must hold a serialized License; anything else makes
                // Deserialize or the cast throw.
                return (License) bFormatter.Deserialize(mInput);
            }
        }
    }
}
