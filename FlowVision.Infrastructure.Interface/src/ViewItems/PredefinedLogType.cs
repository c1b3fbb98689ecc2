namespace FlowVision.Infrastructure.Interface.ViewItems
{
    /// <summary>
    /// The kinds of log the Logs module builds: one text file, text files split by size or time,
    /// or rows sent to an Access, SQL Server or MySQL sink.
    /// </summary>
    public enum PredefinedLogType
    {
        SingleFileSystem,
        MultiFileSystem,
        Access,
        MSSQL,
        MySQL
    }
}
