using Cyvira.Devices.Common.Events;
using System;
using System.Diagnostics;
using System.IO.Ports;

namespace Cyvira.Devices.CommunicationProviders
{
    /// <summary>
    /// Line-oriented serial transport: each command is written out and the reply is read up to a
    /// carriage return. All port access goes through LockObject.
    /// </summary>
    public class SerialCommunicationProvider : ICommunicationProvider
    {
        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object LockObject = new object();

        /// <summary>
        /// The initialize new instance of ComPort.
        /// </summary>
        /// <param name="portName">
        ///     The port name.
        /// </param>
        /// <param name="baudRate">
        /// The baud rate.
        /// </param>
        /// <param name="useMonitor">A value indicating whether or not to use communication monitoring</param>
        public SerialCommunicationProvider(string portName, int baudRate, bool useMonitor = false)
        {
            this.Port = new SerialPort
            {
                PortName = portName,
                BaudRate = baudRate,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                NewLine = "\r",
                DtrEnable = true,
                RtsEnable = true,
            };

            // Sets both the read and write timeouts, through the property below.
            this.TransactionTimeoutMS = 500;

            // An open failure is ignored here, because every send or transaction reopens the port
            // when it is closed.
            try
            {
                // This locks on the port object, not LockObject. No other code is running on the
                // instance during the constructor.
                lock (this.Port)
                {
                    this.Port.Open();

                    //write four carriage returns in order to clear the device buffer
                    for (int i = 0; i < 4; i++)
                    {
                        this.Port.Write("\r");
                    }
                }
            }
            catch
            {
                //attempted to clear buffer, but port did not open
            }

            this.UseMonitor = useMonitor;
            this.MonitorWatch = new Stopwatch();
        }

        /// <summary>
        /// Event raised when the SerialCommunicationProvider receives data.
        /// </summary>
        public event EventHandler<EventArgs<string>> OnDataReceived;

        public event Action<Tuple<string, string>> Monitor;

        /// <summary>
        /// Gets an id that can be used to find this or to check to see if other objects have the same underlying COM port.
        /// </summary>
        public string Id => this.Port.PortName + "-" + this.Port.BaudRate;

        public string Name => this.Port.PortName;

        /// <summary>
        /// Gets or sets the physical serial port instance.
        /// </summary>
        public SerialPort Port { get; set; }

        /// <summary>
        /// Gets the baud rate of the port.
        /// </summary>
        public int BaudRate => this.Port?.BaudRate ?? 19200;

        /// <summary>
        /// Gets or sets a value indicating whether to check for corrupt data.
        /// </summary>
        public bool CheckForCorruptData { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the COM port settings match the standard Cyvira settings.
        /// </summary>
        public bool HasStandardSettings
        {
            get
            {
                return this.Port.BaudRate == 19200 && this.Port.DataBits == 8 && this.Port.Parity == Parity.None &&
                       this.Port.StopBits == StopBits.One && this.Port.Handshake == Handshake.None;
            }
        }

        /// <summary>
        /// Gets the port number of this COM port.
        /// </summary>
        public int PortNumber
        {
            get
            {
                // Assumes a name of the form "COM<n>". Any other name throws FormatException.
                return int.Parse(this.Port.PortName.Replace("COM", ""));
            }
        }

        /// <summary>
        /// Gets or sets the transaction timeout ms.
        /// </summary>
        public int TransactionTimeoutMS
        {
            get
            {
                return this.Port.ReadTimeout;
            }

            set
            {
                this.Port.ReadTimeout = this.Port.WriteTimeout = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not to use communication monitoring
        /// </summary>
        private bool UseMonitor { get; }

        private Stopwatch MonitorWatch { get; }

        /// <summary>
        /// Discards pending bytes so that nothing received at the old rate is read as a reply.
        /// </summary>
        public void ChangeBaudRate(int baudRate)
        {
            lock (LockObject)
            {
                this.Port.BaudRate = baudRate;
                this.DiscardBuffers();
            }
        }

        /// <summary>
        /// The discard buffers.
        /// </summary>
        private void DiscardBuffers()
        {
            lock (LockObject)
            {
                this.Port.DiscardInBuffer();
                this.Port.DiscardOutBuffer();
            }
        }

        private void InvokeMonitorWithTime(string sent, string received)
        {
            this.Monitor?.Invoke(Tuple.Create(sent, $"{received} @ {MonitorWatch.ElapsedMilliseconds}ms"));
        }

        /// <summary>
        /// Writes a command and reads one reply line only to consume it. A missing reply or a
        /// timeout is ignored.
        /// </summary>
        public void SendData(string toSend)
        {
            lock (LockObject)
            {
                // Measures the time from send to reply for the monitor text "reply @ Nms".
                MonitorWatch.Restart();
                if (!this.Port.IsOpen)
                {
                    this.Port.Open();
                }

                // Clears stale bytes first so that the line read next is the reply to this
                // command.
                this.DiscardBuffers();
                this.Port.Write(toSend);

                try
                {
                    this.Port.ReadLine();
                }
                catch (Exception)
                {
                }
            }

            if (this.UseMonitor)
            {
                this.InvokeMonitorWithTime(toSend.Trim(), "<SEND_ONLY>");
            }
        }

        public string TransactData(string toSend)
        {
            string response;
            try
            {
                lock (LockObject)
                {
                    MonitorWatch.Restart();
                    if (!this.Port.IsOpen)
                    {
                        this.Port.Open();
                    }

                    this.DiscardBuffers();
                    this.Port.Write(toSend);

                    // ReadLine strips the carriage return, and it is added back here.
                    // SplitAtEquals depends on that trailing character.
                    response = this.Port.ReadLine() + this.Port.NewLine;
                }
            }
            catch (Exception ex)
            {
                // Reports the failure to the monitor, then rethrows it unchanged.
                if (this.UseMonitor)
                {
                    this.InvokeMonitorWithTime(toSend.Trim(), $"<EXCEPTION: {ex.Message}>");
                }
                throw;
            }

            if (this.UseMonitor)
            {
                this.InvokeMonitorWithTime(toSend.Trim(), response.Trim());
            }

            return response;
        }

        /// <summary>
        /// A method for reading a multiline response from a device, such as querying it's list of gasses.  Continues to read
        /// from the device until it has a timeout.  This can cause transaction timeouts.
        /// </summary>
        /// <param name="toSend">The command to send</param>
        /// <returns>The response from the device</returns>
        public string TransactDataAll(string toSend)
        {
            string response = "";
            try
            {
                lock (LockObject)
                {
                    MonitorWatch.Restart();
                    if (!this.Port.IsOpen)
                    {
                        this.Port.Open();
                    }

                    this.DiscardBuffers();
                    this.Port.Write(toSend);
                    // Reads lines until an empty line or a read timeout. A timeout is the normal
                    // way this ends, so each call waits at least TransactionTimeoutMS.
                    while (true)
                    {
                        try
                        {
                            var input = this.Port.ReadLine();
                            if (string.IsNullOrEmpty(input))
                            {
                                break;
                            }

                            response += input + this.Port.NewLine;
                        }
                        catch (TimeoutException)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.UseMonitor)
                {
                    this.InvokeMonitorWithTime(toSend.Trim(), $"<EXCEPTION: {ex.Message}>");
                }
                throw;
            }

            if (this.UseMonitor)
            {
                this.InvokeMonitorWithTime(toSend.Trim(), response.Trim());
            }

            return response;
        }

        /// <summary>
        /// Closes the port but does not dispose the SerialPort object, so a later send can reopen
        /// it.
        /// </summary>
        public void Dispose()
        {
            lock (LockObject)
            {
                if (this.Port.IsOpen)
                {
                    this.Port.Close();
                }
            }
        }

        public override string ToString()
        {
            return $"{this.Port?.PortName}";
        }

        private void FireDataRecievedAsync(string data)
        {
            this.OnDataReceived?.Invoke(this, new EventArgs<string>(data));
        }
    }
}
