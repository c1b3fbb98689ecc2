using Cyvira.Devices.Common.Events;
using System;

namespace Cyvira.Devices.CommunicationProviders
{
	/// <summary>
	/// Contract for a serial communication provider
	/// </summary>
	public interface ICommunicationProvider : IDisposable
	{
		/// <summary>
		/// On data received event
		/// </summary>
		event EventHandler<EventArgs<string>> OnDataReceived;

		/// <summary>
		/// Transaction timeout in milli seconds
		/// </summary>
		int TransactionTimeoutMS { get; set; }

		/// <summary>
		/// Send data
		/// </summary>
		/// <param name="toSend">Data to be sent</param>
		void SendData(string toSend);

		/// <summary>
		/// Transact with the device.
		/// </summary>
		/// <param name="toSend">Data to transact</param>
		/// <returns>Response received from serial port</returns>
		string TransactData(string toSend);

		/// <summary>
		/// Transact with the device and get all of its responses.
		/// </summary>
		/// <param name="toSend">Data to transact</param>
		/// <returns>All available responses from serial port</returns>
		string TransactDataAll(string toSend);
	}
}
