/*
 * Parses one fixed-width row of a data frame table into device ID, line number, statistic ID,
 * label, format, width and notes. It then looks up that statistic's decimal count in a second,
 * space-separated table. All the work runs from the constructor through ParseRow, and any
 * exception there is rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvira.Devices
{
    public class DataFrameEntry
    {
        public string DeviceID { get; private set; }
        public int LineNumber { get; private set; }
        public int StatID { get; private set; }
        public string StatLabel { get; private set; }
        public string FormatType { get; private set; }
        public string Width { get; private set; }
        public string Notes { get; private set; }
        public int Decimals { get; private set; }
        /// <summary>
        /// Start offsets of the seven fields. Each field runs to the next offset and the last runs
        /// to the end of the row, so a row shorter than 55 characters makes Substring throw.
        /// </summary>
        static readonly int[] columnStarts = new int[] { 0, 2, 6, 10, 37, 49, 55 };


        public DataFrameEntry(string tableRow, string decimalTable)
        {
            try
            {
                ParseRow(tableRow.Trim(new char[] { '\r' }), decimalTable);    
            }
            catch (Exception ex)
            {

                throw new Exception($"Failed to parse dataframe.", ex);
            }
        }

        void ParseRow(string row, string decimalTable)
        {
            if (columnStarts.Length != 7)
                return;

            var fields = columnStarts.Select((start, i) => (i + 1 < columnStarts.Length) ? row.Substring(start, columnStarts[i + 1] - start) : row.Substring(start)).ToList();
            if (fields == null)
                return;

            DeviceID = fields[0].Trim();

            // The first character of this field is dropped before parsing. A failed parse leaves
            // LineNumber at 0, and StatID below behaves the same way.
            if (int.TryParse(fields[1].Remove(0, 1).Trim(), out int line_number))
                LineNumber = line_number;

            if (int.TryParse(fields[2].Trim(), out int statID))
                StatID = statID;

            StatLabel = fields[3].Trim();
            FormatType = fields[4].Trim();
            Width = fields[5].Trim();
            Notes = fields[6].Trim();

            // Takes the first decimal-table line whose second token is 4 and whose fifth token
            // equals StatID. Tokens come from single-space splits, so runs of spaces count as
            // empty tokens. Lines that fail to parse are skipped, and if no line matches, First
            // throws.
            var decimalRow = decimalTable.Split(new char[] { '\r' }).First(x =>
            {
                try
                {
                    var frags = x.Split(new char[] { ' ' });
                    return int.Parse(frags[1]) == 4 && int.Parse(frags[4]) == StatID;
                }
                catch
                {
                    return false;
                }
            });

            // The eighth token of the matched line is taken as the decimal count.
            Decimals = int.Parse(decimalRow.Split(new char[] { ' ' })[7]);
        }
    }
}
