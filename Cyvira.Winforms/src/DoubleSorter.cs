using System.Collections;
using System.Windows.Forms;

namespace Cyvira.Winforms
{
    /// <summary>
    /// Double sorter
    /// </summary>
    public class DoubleSorter : IComparer
    {
        /// <summary>
        /// Column being sorted
        /// </summary>
        private int Column { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="column"></param>
        public DoubleSorter(int column)
        {
            Column = column;
        }

        /// <summary>
        /// Compare members
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            // Every item needs a parsable number in this column; empty or non-numeric text throws
            // from Parse, and parsing follows the current culture.
            var valueX = double.Parse((x as ListViewItem).SubItems[Column].Text);
            var valueY = double.Parse((y as ListViewItem).SubItems[Column].Text);
            return valueX.CompareTo(valueY);
        }
    }
}
