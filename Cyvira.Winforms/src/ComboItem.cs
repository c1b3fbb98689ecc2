using System;

namespace Cyvira.Winforms
{
    /// <summary>
    /// Backing class for a combo item
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ComboItem<T>
    {
        /// <summary>
        /// The display text
        /// </summary>
        public String Text { get; set; }

        /// <summary>
        /// The value
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public ComboItem(T value)
        {
            // A null value becomes a selectable "<None>" entry whose Value is the default of T,
            // so callers can offer an empty choice.
            if (value == null)
            {
                Value = default(T);
                Text = "<None>";
                return;
            }

            Value = value;
            Text = value.ToString();
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // An item whose ToString gave null or empty still shows "?" in the drop-down rather
            // than a blank row.
            return string.IsNullOrEmpty(Text) ? "?" : Text;
        }
    }
    
}
