/*
 * Writes device readings as rows into a Microsoft Access database file through the ACE OLE DB
 * provider, using the table and column names held by the DataSink base. CreateTable builds the
 * table and TestConnection checks that the file can be opened. LogData then adds one row per call.
 * Every database action opens its own short-lived connection inside the base Retry helper and
 * disposes it when done, so no connection is kept open between calls. Default returns a sink
 * preset with standard table and column names.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Runtime.Serialization;
using Cyvira.Devices;

namespace Cyvira.Logging
{
    [DataContract]
    public class AccessDataSink : DataSink
    {
        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// Rebuilt from FilePath on every read, so changing FilePath takes effect on the next
        /// connection that is opened.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                return
                    $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={FilePath};User Id=admin;Password =;";
            }
        }

        /// <summary>
        /// Date and time columns are TEXT because LogData sends them as formatted strings; the
        /// reading columns are float and accept null.
        /// </summary>
        public void CreateTable(string tableName)
        {
            string createQuery = @"CREATE TABLE  " + TableName + @"
                                (" + DeviceNameField + @" TEXT(255) NOT NULL,
                                " + PressureField + @" float,
                                " + TemperatureField + @" float,
                                " + VolumetricFlowField + @" float,
                                " + MassFlowField + @" float,
                                " + SetPointField + @" float,
                                " + TotalField + @" float,
                                " + GasField + @" TEXT(255),
                                " + DateField + @" TEXT(50),
                                " + TimeField + @" TEXT(50),
                                " + ElapsedTimeField + @" float )";

            try
            {
                // The lambda creates a new connection and command each time Retry runs it, so no
                // attempt reuses a failed connection.
                Retry(3, () =>
                {
                    using (var cn = new OleDbConnection(ConnectionString))
                    {
                        OleDbCommand cmd = new OleDbCommand(createQuery, cn) { CommandTimeout = 30 };

                        cmd.Connection.Open();

                        cmd.ExecuteNonQuery();
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure, whatever its cause, is rethrown with an install hint and keeps the
                // original exception as the inner exception.
                throw new Exception(
                    "Failed to connect to Microsoft Access database file.\n" +
                    "This feature requires 'Microsoft Access Database Engine 2010 Redistributable'.\n" +
                    "Please install this dependency and restart Flow Vision\n", ex);
            }
        }

        /// <summary>
        /// Returns true with an empty message if a connection opens and closes cleanly. Otherwise
        /// it returns false, and the message contains the exception text and an install hint.
        /// </summary>
        public bool TestConnection(out string message)
        {
            try
            {
                using (var cn = new OleDbConnection(ConnectionString))
                {
                    cn.Open();
                }

                message = "";
                return true;
            }
            catch (Exception ex)
            {
                message = "Failed to connect to Microsoft Access database file.\n" +
                          ex.Message + "\n" +
                          "This feature requires 'Microsoft Access Database Engine 2010 Redistributable'.\n" +
                          "Please install this dependency and restart Flow Vision\n";
                return false;
            }
        }

        public override void LogData(DataFrame data, DateTime date, double ellapsedMilliseconds)
        {
            // Checked before any connect attempt, so a missing file fails at once with the path in
            // the message instead of inside Retry.
            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException($"The database file '{FilePath}' cannot be found.");
            }

            string insertCommand =
                @"INSERT INTO " + TableName + @" (" + DeviceNameField + @", " + PressureField + @", " + TemperatureField +
                @", " + VolumetricFlowField + @", " + MassFlowField + @", " + SetPointField + @", " + TotalField + @", " +
                GasField + @", " + DateField + @", " + TimeField + @", " + ElapsedTimeField +
                @") VALUES(@DeviceName, @Pressure, @Temperature, @VolumetricFlow, @MassFlow, @SetPoint, @Total, @Gas, @Date, @Time, @MS)";

            Retry(3, () =>
            {
                using (var cn = new OleDbConnection(ConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(insertCommand, cn) { CommandTimeout = 30 };

                    // OLE DB binds parameters by position, not by name, so these AddWithValue
                    // calls must stay in the same order as the VALUES list.
                    cmd.Parameters.AddWithValue("@DeviceName", $"{data.Identifier}");
                    // Each missing reading is sent as DBNull and stored as NULL; present readings
                    // are sent as formatted strings for the float columns.
                    cmd.Parameters.AddWithValue("@Pressure",
                        data.Pressure != null ? (object)data.Pressure.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Temperature",
                        data.Temperature != null ? (object)data.Temperature.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@VolumetricFlow",
                        data.VolumetricFlow != null ? (object)data.VolumetricFlow.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@MassFlow",
                        data.MassFlow != null ? (object)data.MassFlow.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@SetPoint",
                        data.SetPoint != null ? (object)data.SetPoint.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Total",
                        data.Total != null ? (object)data.Total.GetFormattedReading() : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Gas",
                        data.Gas != null ? (object)data.Gas.Trim() : DBNull.Value);
                    // "d" is the current culture's short date pattern; the time always has
                    // millisecond precision, for example 14:05:09.123.
                    cmd.Parameters.AddWithValue("@Date", date.ToString("d"));
                    cmd.Parameters.AddWithValue("@Time", date.ToString("HH:mm:ss.fff"));
                    // Formatted with the current culture, so 1234.5 becomes "1234,5" on a machine
                    // that uses a decimal comma.
                    cmd.Parameters.AddWithValue("@MS", ellapsedMilliseconds.ToString());

                    cmd.Connection.Open();

                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Each read builds a new instance, so changing the returned sink never affects later
        /// callers.
        /// </summary>
        public static AccessDataSink Default => new AccessDataSink()
        {
            TableName = "FlowVisionLog",
            DeviceNameField = "DeviceName",
            PressureField = "Pressure",
            TemperatureField = "Temperature",
            VolumetricFlowField = "VolumetricFlow",
            MassFlowField = "MassFlow",
            SetPointField = "SetPoint",
            TotalField = "Total",
            GasField = "Gas",
            DateField = "LogDate",
            TimeField = "LogTime",
            ElapsedTimeField = "ElapsedTime"
        };
    }
}
