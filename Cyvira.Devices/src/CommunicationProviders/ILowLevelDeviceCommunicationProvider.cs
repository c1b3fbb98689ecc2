using Cyvira.Devices.Common.Events;
using System;
using System.IO.Ports;

namespace Cyvira.Devices.CommunicationProviders
{
	/// <summary>
	/// Contract for a low level serial communication provider
	/// </summary>
	public interface ILowLevelDeviceCommunicationProvider : ICommunicationProvider
	{
		/// <summary>
		/// Id for the low level device communication provider
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Name for the low level device communication provider
		/// </summary>
		string Name { get; }

		/// <summary>
		/// SerialPort
		/// </summary>
		SerialPort SerialPort { get; set; }

		/// <summary>
		/// On query complete event
		/// </summary>
		event EventHandler<EventArgs<string>> OnQueryComplete;

		/// <summary>
		/// Query for the specified device type and identifier types.
		/// </summary>
		/// <param name="deviceIdentifier">The device identifier.</param>
		/// <returns>Cyvira Flow Controller device type as defined in the Cyvira serial protocol</returns>
		string Query(string deviceIdentifier);

		/// <summary>
		/// Change the Baud rate of the serial port.
		/// </summary>
		/// <param name="baudRate">Serial port baud.</param>
		void ChangeBaudRate(int baudRate);

		/// <summary>
		/// Query for the specified device address.
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier.</param>
		/// <param name="address">The device register address to read.</param>
		/// <returns>The response as an integer</returns>
		int ReadAddress(string deviceIdentifier, int address);

		/// <summary>
		/// Query for the specified device address.
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier.</param>
		/// <param name="address">The device register address to read.</param>
		/// <param name="delay">The time to wait from sending to reading in milliseconds.</param>
		/// <returns>The response as an integer</returns>
		int ReadAddress(string deviceIdentifier, int address, int delay);

		/// <summary>
		/// Query for the specified device address and get the result as a decimal.
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier.</param>
		/// <param name="address">The device register address to read.</param>
		/// <returns>The response as a decimal</returns>
		decimal ReadAddressAsDecimal(string deviceIdentifier, int address);

		/// <summary>
		/// Read an address and try to decode the response as an integer and return
		/// value indicating whether the conversion succeeded
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier for the query.</param>
		/// <param name="address">The address to query.</param>
		/// <param name="valueResponse">The result of the query as an integer or default.</param>
		/// <param name="numberOfAttempts">The number of times to try to query the device.</param>
		/// <returns>Returns true if the operation succeeded.</returns>
		bool TryReadAddress(string deviceIdentifier, int address, out int valueResponse, int numberOfAttempts = 2);

		/// <summary>
		/// Read the gas list from the device
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier for the query.</param>
		/// <returns>Returns the response from the gas list on the device.</returns>
		string ReadGasList(string deviceIdentifier);

		/// <summary>
		/// Read the gas menu list from the device
		/// </summary>
		/// <param name="deviceIdentifier">Device identifier for the query.</param>
		/// <returns>Returns the response from device gas menu list on the device.</returns>
		string ReadGasMenuList(string deviceIdentifier);
	}
}
