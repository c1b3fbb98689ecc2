namespace Cyvira.Devices
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Statistics over readings; unit labels are assumed to match the first element's.
    /// </summary>
    public class MeasurementCollection : List<Measurement>
    {
        /// <summary>
        /// Gets the maximum value in the collection.
        /// </summary>
        public decimal Max()
        {
            // These helpers throw on an empty collection.
            return this.Max(r => r.Reading);
        }

        /// <summary>
        /// Gets the minimum value in the collection.
        /// </summary>
        public decimal Min()
        {
            return this.Min(r => r.Reading);
        }

        /// <summary>
        /// Gets the minimum value as a measurement from the collection.
        /// </summary>
        public Measurement MinMeasurement()
        {
            // The unit label comes from the first element only; no conversion is done on mixed
            // units.
            return new Measurement(this.Min(), this.ElementAt(0).Units);
        }

        /// <summary>
        /// Gets the maximum value as a measurement from the collection. 
        /// </summary>
        public Measurement MaxMeasurement()
        {
            return new Measurement(this.Max(), this.ElementAt(0).Units);
        }

        /// <summary>
        /// Gets the average of the collection.
        /// </summary>
        public decimal Average()
        {
            return this.Average(r => r.Reading);
        }

        /// <summary>
        /// Gets the average of the collection as a measurement.
        /// </summary>
        public Measurement AverageMeasurement()
        {
            return new Measurement(this.Average(), this.ElementAt(0).Units);
        }
    }
}
