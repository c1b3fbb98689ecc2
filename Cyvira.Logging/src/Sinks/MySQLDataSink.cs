/*
 * Writes device data frames as rows into a MySQL table, and can also create that table and test
 * the connection. Column names come from inherited field properties that Default fills in, so the
 * INSERT in LogData and the CREATE TABLE in CreateTable match only while both read the same names.
 * Each database operation opens a connection built from the five connection settings.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Cyvira.Devices;
using MySql.Data.MySqlClient;

namespace Cyvira.Logging.Sinks
{
    /// <summary>
    /// Of the members declared here, only the five connection settings are serialized;
    /// ConnectionString is derived from them.
    /// </summary>
    [DataContract]
    public class MySQLDataSink : DataSink
    {
        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public string Port { get; set; }

        [DataMember]
        public string SchemaName { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Rebuilt on every read, so changes to Host, Port, SchemaName, User or Password apply to
        /// the next connection opened.
        /// </summary>
        private string ConnectionString
        {
            get { return String.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};", Host, Port, SchemaName, User, Password); }
        }

        public override void LogData(DataFrame data, DateTime date, double ellapsedMilliseconds)
        {
            string insert = "INSERT INTO " + TableName + " (" +

                DeviceNameField + ", " +
                PressureField + ", " +
                TemperatureField + ", " +
                VolumetricFlowField + ", " +
                MassFlowField + ", " +
                SetPointField + ", " +
                TotalField + ", " +
                GasField + ", " +
                DateField + ", " +
                TimeField + ", " +
                ElapsedTimeField + ") VALUES(@DeviceName, @Pressure, @Temperature, @VolumetricFlow, @MassFlow, @SetPoint, @Total, @Gas, @Date, @Time, @MS)";

            // Each attempt opens its own connection, so a retry after a failed attempt starts from
            // a fresh connection rather than reusing a broken one.
            Retry(3, () => {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    MySqlCommand command = new MySqlCommand(insert, conn) { CommandTimeout = 30 };
                    // DeviceName is NOT NULL in CreateTable, so a null Identifier is sent as an
                    // empty string instead of DBNull.
                    command.Parameters.AddWithValue("@DeviceName", data.Identifier ?? "");
                    // Missing readings are sent as DBNull so the NULL-able FLOAT columns stay
                    // empty; present ones go as invariant-culture text so a period is the decimal
                    // separator.
                    command.Parameters.AddWithValue("@Pressure", data.Pressure != null ? (object)data.Pressure.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@Temperature", data.Temperature != null ? (object)data.Temperature.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@VolumetricFlow", data.VolumetricFlow != null ? (object)data.VolumetricFlow.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@MassFlow", data.MassFlow != null ? (object)data.MassFlow.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@SetPoint", data.SetPoint != null ? (object)data.SetPoint.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@Total", data.Total != null ? (object)data.Total.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    command.Parameters.AddWithValue("@Gas", data.Gas != null ? (object)data.Gas.Trim() : DBNull.Value);
                    // Uses the current culture's short date pattern, stored as text in a VARCHAR
                    // column; the time that follows is 24-hour with milliseconds, e.g.
                    // 14:05:09.123.
                    command.Parameters.AddWithValue("@Date", date.ToString("d"));
                    command.Parameters.AddWithValue("@Time", date.ToString("HH:mm:ss.fff"));
                    // Formatted with the invariant culture, so a comma decimal separator cannot reach
                    // the FLOAT column.
                    command.Parameters.AddWithValue("@MS", ellapsedMilliseconds.ToString(CultureInfo.InvariantCulture));
                    command.Connection.Open();
                    command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Opens and immediately closes a connection. Any exception is caught and its Message is
        /// returned with false, while success returns true with an empty message.
        /// </summary>
        public bool TestConnection(out string message)
        {
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                }

                message = "";
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The table name comes from the caller rather than TableName, so LogData only writes to
        /// this table when the two match.
        /// </summary>
        public void CreateTable(string tableName)
        {

            string insert = "";
            insert += "CREATE TABLE " + tableName + "(";
            insert += DeviceNameField + " VARCHAR(255) NOT NULL,";
            // FLOAT(10,6) allows 10 digits with 6 after the point, so readings up to 9999.999999
            // fit.
            insert += PressureField + " FLOAT(10,6) NULL,";
            insert += TemperatureField + " FLOAT(10,6) NULL,";
            insert += VolumetricFlowField + " FLOAT(10,6) NULL,";
            insert += MassFlowField + " FLOAT(10,6) NULL,";
            insert += SetPointField + " FLOAT(10,6) NULL,";
            insert += TotalField + " FLOAT(10,6) NULL,";
            insert += GasField + " VARCHAR(255) NULL,";
            insert += DateField + " VARCHAR(50)  NOT NULL,";
            insert += TimeField + " VARCHAR(50)  NOT NULL,";
            insert += ElapsedTimeField + " FLOAT(20,6) NOT NULL";
            insert += ")";


            Retry(3, () => {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    MySqlCommand command = new MySqlCommand(insert, conn) { CommandTimeout = 30 };
                    command.Connection.Open();
                    command.ExecuteNonQuery();
                }
            });
        }


        /// <summary>
        /// Returns a new instance on each read, so callers can change it freely. Only table and
        /// column names are set, so connection settings must be filled in before use.
        /// </summary>
        public static MySQLDataSink Default =>
            new MySQLDataSink()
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
