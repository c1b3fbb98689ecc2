namespace FlowVision.ScriptingModule
{
    /// <summary>
    /// The script editor as its presenter sees it.
    /// </summary>
    public interface INewScriptView
    {
    }
}
