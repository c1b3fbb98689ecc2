namespace Cyvira.Devices
{
	/// <summary>
	/// Cyvira product families supported by the library
	/// </summary>
	public enum ProductFamily
	{
		/// <summary>
		/// Pressure Controller
		/// </summary>
		P,
		/// <summary>
		/// Pressure Controller
		/// </summary>
		PC,
		/// <summary>
		/// Temperature Controller
		/// </summary>
		T,
		/// <summary>
		/// Temperature Controller
		/// </summary>
		TC,
		/// <summary>
		/// Volumetric Flow Controller
		/// </summary>
		V,
		/// <summary>
		/// Volumetric Flow Controller
		/// </summary>
		VC,
		/// <summary>
		/// Mass Flow Controller
		/// </summary>
		M,
		/// <summary>
		/// Mass Flow Controller
		/// </summary>
		MC,
		/// <summary>
		/// Liquid Mass Flow Controller
		/// </summary>
		L,
		/// <summary>
		/// Liquid Mass Flow Controller
		/// </summary>
		LC,
		/// <summary>
		/// Unknown device type
		/// </summary>
		Unknown
	}
}
