/*
 * Defines the abstract destination for polled device data and the column names a concrete sink
 * writes each reading into. The data contract lists three subtypes, so a serialized log restores
 * whichever sink it held.
 */
using Cyvira.Devices;
using Cyvira.Logging.Sinks;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Cyvira.Logging
{
    [DataContract(), KnownType(typeof(MSSQLDataSink)), KnownType(typeof(MySQLDataSink)), KnownType(typeof(AccessDataSink))]
    public abstract class DataSink
    {
        /// <summary>
        /// Called once per completed device poll with the frame, the wall-clock time and the
        /// milliseconds since logging started.
        /// </summary>
        public abstract void LogData(DataFrame data, DateTime date, double ellapsedMilliseconds);

        /// <summary>
        /// These properties hold destination column names, not reading values.
        /// </summary>
        [DataMember()]
        public string TableName { get; set; }
        [DataMember()]
        public string DeviceNameField { get; set; }
        [DataMember()]
        public string PressureField { get; set; }
        [DataMember()]
        public string TemperatureField { get; set; }
        [DataMember()]
        public string VolumetricFlowField { get; set; }
        [DataMember()]
        public string MassFlowField { get; set; }
        [DataMember()]
        public string SetPointField { get; set; }
        [DataMember()]
        public string TotalField { get; set; }
        [DataMember()]
        public string GasField { get; set; }
        [DataMember()]
        public string DateField { get; set; }
        [DataMember()]
        public string TimeField { get; set; }
        [DataMember()]
        public string ElapsedTimeField { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Runs body until it returns without throwing, at most attempts times. For example, with 3
        /// attempts and two failures then a success, body runs three times and nothing is thrown.
        /// With zero or fewer attempts, body never runs and no error is raised.
        /// </summary>
        protected void Retry(int attempts, Action body)
        {
            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    body();
                    break; // Success.  No need to retry.
                }
                catch (Exception ex)
                {
                    // Only the last failure escapes, wrapped with the attempt count, and earlier
                    // exceptions are discarded.
                    if (i == attempts) // After all attempts have been tried, throw the error.
                        throw new Exception($"Failed after {i} total attempts.", ex);
                    continue;
                }
            }
        }



    }


}
