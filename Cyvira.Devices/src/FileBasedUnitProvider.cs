/*
 * Loads a unit list and a gas density list from two XML files written by DataContractSerializer,
 * and hands them out through IUnitProvider. Both files are read in the constructor, so a missing
 * or unreadable file fails construction rather than a later lookup. A StaticUnitProvider supplies
 * either list whenever its deserialized value is null.
 */
namespace Cyvira.Devices
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    public class FileBasedUnitProvider : IUnitProvider
    {
        public FileBasedUnitProvider(string unitFilePath, string densityFilePath)
        {
            // Created before either file is read, so both getters have a fallback however the
            // reads go.
            StaticProvider = new StaticUnitProvider();
            try
            {
                var unitSerializer = new DataContractSerializer(typeof(UnitList));
                using (var sr = new StreamReader(unitFilePath))
                {
                    this.Units = (UnitList)unitSerializer.ReadObject(sr.BaseStream);
                }
            }
            catch (Exception ex)
            {
                // Any open, read or deserialization error becomes an InvalidOperationException
                // that names the path and keeps the cause as InnerException.
                throw new InvalidOperationException(
                    "Unable to open/read " + unitFilePath + ". The file may not exist or you may not have permission to read it.",
                    ex);
            }

            try
            {
                var densitySerializer = new DataContractSerializer(typeof(DensityUnitList));
                using (var sr = new StreamReader(densityFilePath))
                {
                    this.DensityUnits = (DensityUnitList)densitySerializer.ReadObject(sr.BaseStream);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Unable to open/read " + densityFilePath + ". The file may not exist or you may not have permission to read it.",
                    ex);
            }
        }

        private UnitList Units { get; set; }

        private DensityUnitList DensityUnits { get; set; }

        private StaticUnitProvider StaticProvider { get; set; }

        public UnitList GetUnits()
        {
            return Units ?? StaticProvider.GetUnits();
        }

        public DensityUnitList GetGasDesities()
        {
            return DensityUnits ?? StaticProvider.GetGasDesities();
        }
    }
}
