namespace Cyvira.Devices
{
	/// <summary>
	/// PID algorithm type as described by an Cyvira serial communication protocol document
	/// </summary>
	public enum PIDType
	{
		/// <summary>
		/// PDF
		/// </summary>
		PDF,
		/// <summary>
		/// PD2I
		/// </summary>
		PD2I
	}
}
