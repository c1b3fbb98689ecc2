/*
 * Writes device readings as rows into a SQL Server table, using the table and column names held by
 * the DataSink base. The connection settings are serialized members. CreateTable adds the table
 * under dbo only if it does not exist yet, and TestConnection checks that a connection can be
 * opened. LogData inserts one row per call. Each database action opens its own connection inside
 * the base Retry helper and disposes it when done.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.Serialization;
using Cyvira.Devices;

namespace Cyvira.Logging
{
    [DataContract]
    public class MSSQLDataSink : DataSink
    {
        [DataMember]
        public string Host { get; set; }
        [DataMember]
        public string SchemaName { get; set; }
        [DataMember]
        public bool WindowsAuthentication { get; set; }
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// With WindowsAuthentication set, User and Password are ignored; for Host "srv" and
        /// SchemaName "logs" this yields "Integrated Security=SSPI;server=srv;database=logs".
        /// </summary>
        private string ConnectionString
        {
            get
            {
                return (WindowsAuthentication ? "Integrated Security=SSPI;" : $"user id={User};Password={Password};") +
                       $"server={Host};database={SchemaName}";
            }
        }

        public override void LogData(DataFrame data, DateTime date, double ellapsedMilliseconds)
        {
            // Every identifier is wrapped in square brackets, so names with spaces or reserved
            // words still parse.
            string insertCommand =
             @"INSERT INTO [" + TableName + @"] ([" + DeviceNameField + @"], [" + PressureField + @"], [" + TemperatureField + @"], [" + VolumetricFlowField + @"], [" + MassFlowField + @"], [" + SetPointField + @"], [" + TotalField + @"], [" + GasField + @"], [" + DateField + @"], [" + TimeField + @"], [" + ElapsedTimeField + @"]) VALUES(@DeviceName, @Pressure, @Temperature, @VolumetricFlow, @MassFlow, @SetPoint, @Total, @Gas, @Date, @Time, @MS)";

            // The lambda builds a new connection and command each time Retry runs it.
            Retry(3, () =>
            {
                using (var cn = new SqlConnection(ConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(insertCommand, cn) { CommandTimeout = 30 };

                    // SqlClient binds these parameters by name, so their order does not have to
                    // match the VALUES list.
                    cmd.Parameters.AddWithValue("@DeviceName", $"{data.Identifier}");
                    // Readings go in as invariant-culture strings, for example "12.5", so the
                    // server's conversion into float columns works whatever the client's decimal
                    // separator is.
                    cmd.Parameters.AddWithValue("@Pressure",
                        data.Pressure != null ? (object)data.Pressure.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Temperature",
                        data.Temperature != null ? (object)data.Temperature.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@VolumetricFlow",
                        data.VolumetricFlow != null ? (object)data.VolumetricFlow.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@MassFlow",
                        data.MassFlow != null ? (object)data.MassFlow.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@SetPoint",
                        data.SetPoint != null ? (object)data.SetPoint.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Total",
                        data.Total != null ? (object)data.Total.GetFormattedReading(CultureInfo.InvariantCulture) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@Gas",
                        data.Gas != null ? (object)data.Gas.Trim() : DBNull.Value);
                    // Date and time are stored as text; "d" follows the current culture's short
                    // date pattern, while the time always has millisecond precision.
                    cmd.Parameters.AddWithValue("@Date", date.ToString("d"));
                    cmd.Parameters.AddWithValue("@Time", date.ToString("HH:mm:ss.fff"));
                    cmd.Parameters.AddWithValue("@MS", ellapsedMilliseconds.ToString(CultureInfo.InvariantCulture));

                    cmd.Connection.Open();

                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// The message is empty on success and holds only the exception text on failure.
        /// </summary>
        public bool TestConnection(out string message)
        {
            try
            {
                using (var cn = new SqlConnection(ConnectionString))
                {
                    cn.Open();
                }

                message = "";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Because of the existence guard, calling this again for a table that already exists does
        /// nothing and raises no error.
        /// </summary>
        public void CreateTable(string tableName)
        {
            // The existence check looks in dbo, the schema the table is created in.
            string sqlCmd =
                "if not exists (select * from sys.tables t join sys.schemas s on (t.schema_id = s.schema_id) where s.name = 'dbo' and t.name = @TableName)";
            // The table name is placed into the statement text, while the existence check receives
            // it as the @TableName parameter.
            sqlCmd = sqlCmd + @"CREATE TABLE [dbo].[" + tableName + @"](";
            sqlCmd = sqlCmd + @"[" + DeviceNameField + @"] [nvarchar](max) NOT NULL,";
            sqlCmd = sqlCmd + @"[" + PressureField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + TemperatureField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + VolumetricFlowField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + MassFlowField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + SetPointField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + TotalField + @"] [float] NULL,";
            sqlCmd = sqlCmd + @"[" + GasField + @"] [nchar](255) NULL,";
            sqlCmd = sqlCmd + @"[" + DateField + @"] [nvarchar](50) NOT NULL,";
            sqlCmd = sqlCmd + @"[" + TimeField + @"] [nvarchar](50) NOT NULL,";
            sqlCmd = sqlCmd + @"[" + ElapsedTimeField + @"] [float] NOT NULL";
            // TEXTIMAGE_ON is needed because the device name column is nvarchar(max); it keeps
            // that large data in the PRIMARY filegroup as well.
            sqlCmd = sqlCmd + @") ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]";

            Retry(3, () =>
            {
                using (var cn = new SqlConnection(ConnectionString))
                {
                    SqlCommand cmd = new SqlCommand(sqlCmd, cn) { CommandTimeout = 30 };

                    // A null name is sent as DBNull, because a parameter whose value is a plain
                    // null would not be sent at all.
                    cmd.Parameters.AddWithValue("@TableName", (object)tableName ?? DBNull.Value);

                    cmd.Connection.Open();

                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Each read builds a new instance, preset with the same names as the Access sink.
        /// </summary>
        public static MSSQLDataSink Default => new MSSQLDataSink()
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
