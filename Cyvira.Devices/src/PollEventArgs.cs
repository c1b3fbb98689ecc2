namespace Cyvira.Devices
{
    using System;

    /// <summary>
    ///     Event arguments containing the current readings.
    /// </summary>
    public class PollEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PollEventArgs" /> class.
        /// </summary>
        /// <param name="pressure">Pressure value.</param>
        /// <param name="temperature">Temperature value.</param>
        /// <param name="mass">Mass value.</param>
        /// <param name="volume">Volume value.</param>
        /// <param name="setPoint">Set Point value.</param>
        /// <param name="total">Total value.</param>
        /// <param name="gas">Gas value.</param>
        public PollEventArgs(Measurement pressure, Measurement temperature, Measurement mass, Measurement volume, Measurement setPoint, Measurement total, string gas)
        {
            Pressure = pressure;
            Temperature = temperature;
            Mass = mass;
            Volume = volume;
            SetPoint = setPoint;
            Total = total;
            Gas = gas;
        }

        /// <summary>
        ///     Gets pressure value.
        /// </summary>
        public Measurement Pressure { get; private set; }

        /// <summary>
        ///     Gets temperature value.
        /// </summary>
        public Measurement Temperature { get; private set; }

        /// <summary>
        ///     Gets mass value.
        /// </summary>
        public Measurement Mass { get; private set; }

        /// <summary>
        ///     Gets volume value.
        /// </summary>
        public Measurement Volume { get; private set; }

        /// <summary>
        ///     Gets set point value.
        /// </summary>
        public Measurement SetPoint { get; private set; }

        /// <summary>
        ///     Gets total value.
        /// </summary>
        public Measurement Total { get; private set; }

        /// <summary>
        ///     Gets gas value.
        /// </summary>
        public string Gas { get; private set; }
    }
}
