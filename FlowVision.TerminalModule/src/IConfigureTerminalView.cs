namespace FlowVision.TerminalModule
{
	/// <summary>
	/// The terminal settings view; the presenter only closes it.
	/// </summary>
	public interface IConfigureTerminalView
	{
	}
}
