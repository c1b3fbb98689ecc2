/*
 * Exercises four infrastructure pieces in isolation: licence registration, the exception viewer
 * with its logger, the file store's XML round trip, and the enum description helpers. Each test
 * that touches disk gets a fresh store in its own temp folder, so the tests share no files or
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvira.Devices;
using Cyvira.Infrastructure.Encryption;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Infrastructure.Extensions;
using Cyvira.Infrastructure.Licensing;
using Cyvira.Infrastructure.Storage;
using Cyvira.Scripting;
using Xunit;

namespace FlowVision.Tests
{
    public class InfrastructureTests
    {
        /// <summary>
        /// The GUID in "N" form has no dashes, so every call gets a new, unique folder. The folder
        /// is created before the store is built so the store starts on an existing directory.
        /// </summary>
        private static StandardFileStore NewStore()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return new StandardFileStore(dir);
        }

        [Fact]
        public void Licence_WrongKeyGivesNoValidLicence_ShortKeyThrows_NoStoredLicenceReportsNone()
        {
            var store = NewStore();
            var service = new LicenseService("FV", new SHA1Encryptor("@1B2c3D4e5F6g7H8", "FlowVisionTests"), store);
            Assert.Null(service.LoadedLicense);
            Assert.False(service.IsLicenseValid);

            // A key of the accepted length that doesn't validate leaves IsLicenseValid false
            // without throwing. Only the shorter key below raises ArgumentException.
            service.RegisterNewLicense("Some User", "ABCDE-FGHIJ-KLMNO-PQRST");
            Assert.False(service.IsLicenseValid);
            Assert.Throws<ArgumentException>(() => service.RegisterNewLicense("Some User", "SHORT-KEY"));
        }

        [Fact]
        public void ExceptionViewer_ShowWritesTheErrorFileWithTheInnerException_AndDisplaysIt()
        {
            var store = NewStore();
            ExceptionDisplayData shown = null;
            var viewer = new ExceptionViewer(new ExceptionLogger("errors.txt", "1.0", store), d => shown = d);

            // The callback given to the viewer captures the display data. The logger writes
            // errors.txt inside the store's working directory, and the asserts find the outer
            // message, the inner-exception marker and the inner message there.
            viewer.Show("Saving failed.", new InvalidOperationException("disk full"));

            var text = File.ReadAllText(Path.Combine(store.GetWorkingDirectory(), "errors.txt"));
            Assert.Contains("Message: Saving failed.", text);
            Assert.Contains("*** Inner Exception ***", text);
            Assert.Contains("Message: disk full", text);
            Assert.NotNull(shown);
        }

        [Fact]
        public void FileStore_ListRoundTrips_AndAMissingFileGivesANewObject()
        {
            var store = NewStore();
            store.Serialize("list.xml", new List<string> { "A", "B" });
            Assert.Equal(new[] { "A", "B" }, store.Deserialize<List<string>>("list.xml"));
            // A file that doesn't exist deserializes to a new, empty list rather than null or an
            // exception.
            Assert.Empty(store.Deserialize<List<string>>("missing.xml"));
        }

        [Fact]
        public void EnumDescriptions_RoundTrip()
        {
            // The description must map back to the same value and appear among the descriptions of
            // a set that holds that value. A description no value has throws ArgumentException.
            var description = ActionType.ChangeGas.GetEnumDescription();
            Assert.Equal(ActionType.ChangeGas, description.GetEnumFromDescription<ActionType>());
            Assert.Contains(description, new[] { ActionType.ChangeGas, ActionType.Tare }.GetEnumDescriptions());
            Assert.Throws<ArgumentException>(() => "no such action".GetEnumFromDescription<ActionType>());
        }
    }
}
