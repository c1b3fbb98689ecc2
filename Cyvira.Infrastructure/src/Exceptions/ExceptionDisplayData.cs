/*
 * Turns an exception chain into two strings for display. The first is a single line of every
 * message, outermost first. The second has each message followed by its stack trace.
 */
using System;
using System.Linq;
using System.Text;

namespace Cyvira.Infrastructure.Exceptions
{
    public class ExceptionDisplayData
    {
        public string SimpleMessage { get; set; }
        public string AdvancedMessage { get; set; }

        public ExceptionDisplayData(Exception exception)
        {
            SimpleMessage = FlattenSimple(exception);
            AdvancedMessage = FlattenComplex(exception);
        }

        private string FlattenSimple(Exception exception)
        {
            StringBuilder sb = new StringBuilder();

            while (exception != null)
            {
                // Each message gets a two-space prefix, so a chain "Load failed" wrapping "File
                // missing" gives "  Load failed  File missing".
                sb.Append("  ");
                sb.Append(exception.Message);
                exception = exception.InnerException;
            }

            return sb.ToString();
        }

        private string FlattenComplex(Exception exception)
        {
            StringBuilder sb = new StringBuilder();

            while (exception != null)
            {
                sb.AppendLine(exception.Message);
                // If the exception was never thrown, its StackTrace is null and AppendLine adds
                // only an empty line.
                sb.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
            }

            return sb.ToString();
        }
    }
}
