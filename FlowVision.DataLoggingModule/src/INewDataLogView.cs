namespace FlowVision.DataLoggingModule
{
    /// <summary>
    /// The log editor: name, type, devices, the text file or sink settings and the schedule; Save
    /// hands the edited log to the presenter's SaveLog.
    /// </summary>
    public interface INewDataLogView
    {
        void Save();
    }
}
