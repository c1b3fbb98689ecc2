/*
 * Asks a device which unit each data frame statistic uses and returns a map from statistic ID to
 * Scale. GetDataFrameUnits sends the device ID plus "??D+" and reads every carriage-return
 * separated line of the reply. For each line it calls GetCurrentScale, which sends an "fpf"
 * command for that statistic and unit, and then labels the unit through
 * FeatureProperties.UnitsByStatID. Any failure, including a scale reply that can't be parsed,
 * reaches the caller wrapped in an outer exception.
 */
using Cyvira.Devices.CommunicationProviders;
using NorriLin.DeviceManagement.Communication.State;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cyvira.Devices
{
    public class Commands6V
    {
        public static Dictionary<int, Scale> GetDataFrameUnits(ILowLevelDeviceCommunicationProvider com, string deviceID)
        {
            try
            {
                var retValue = new Dictionary<int, Scale>();
                var lines = com.TransactDataAll(deviceID + "??D+\r").Split(new char[] { '\r' });
                foreach (var line in lines)
                {
                    var row = new List<string>(line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
                    // Lines with fewer than two tokens, or whose first two tokens are not
                    // integers, are skipped.
                    if (row.Count >= 2 && int.TryParse(row[0], out int statID) && int.TryParse(row[1], out int unitID))
                    {
                        var scale = GetCurrentScale(com, deviceID, statID, unitID);

                        var unitDescription = FeatureProperties.UnitsByStatID(statID)
                                                               .Find(unit => unit.Item1 == unitID)?.Item2 ?? $"unit[{unitID}]";

                        // Add throws on a repeated statistic ID, and the catch below wraps that
                        // error.
                        retValue.Add(statID, new Scale(Convert.ToDecimal(scale), unitDescription, 2));
                    }
                }

                return retValue;
            }
            catch (Exception ex)
            {

                throw new Exception($"Failed to get data frame units.", ex);
            }
        }

        static double GetCurrentScale(ILowLevelDeviceCommunicationProvider com, string deviceID, int statID, int unitID)
        {
            try
            {
                var row = com.TransactData(deviceID + $"fpf {statID} {unitID}\r").Split(new char[] { ' ' });
                // The second space-separated token is parsed with the invariant culture, so a
                // decimal point is always '.'.
                if (row.Length > 1 && double.TryParse(row[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double scale))
                    return scale;
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to get current set-point unit scale with statistic ID: {statID}", ex);
            }

            // Reached when the reply has fewer than two tokens or its second token is not a
            // number.
            throw new Exception($"Failed to get current set-point unit scale with statistic ID: {statID}");
        }
    }
}
