/*
 * Sends exceptions to an optional logger and an optional display callback. Each is skipped when it
 * is null, so an instance built with no arguments does nothing. A process-wide instance is reached
 * through GlobalExceptionViewer, which creates one on first read if none was set.
 */
using Cyvira.Infrastructure.Storage;
using System;

namespace Cyvira.Infrastructure.Exceptions
{
    public class ExceptionViewer
    {
        private static ExceptionViewer _GlobalExceptionViewer;
        public static ExceptionViewer GlobalExceptionViewer
        {
            get
            {
                // The viewer created here has no logger and no display function, so the global
                // instance must be replaced through the setter before global reports go anywhere.
                if (_GlobalExceptionViewer == null)
                    _GlobalExceptionViewer = new ExceptionViewer();
                return _GlobalExceptionViewer;
            }
            set
            {
                _GlobalExceptionViewer = value;
            }
        }

        private ExceptionLogger Logger { get; set; }
        private readonly Action<ExceptionDisplayData> DisplayFunction;

        public ExceptionViewer() { }
        public ExceptionViewer(ExceptionLogger logger, Action<ExceptionDisplayData> displayFunction)
        {
            Logger = logger;
            DisplayFunction = displayFunction;
        }

        public void Log(string message, Exception error)
        {
            if (Logger != null)
                Logger.LogException(new Exception(message, error));
        }

        public void Show(string message, Exception error)
        {
            // Logs first, then displays. Wrapping the error under message makes the display
            // summary begin with that message; from Show(Exception) the message is empty, so the
            // summary starts with the two-space prefix.
            Log(message, error);
            if (DisplayFunction != null)
                DisplayFunction(new ExceptionDisplayData(new Exception(message, error)));
        }

        public void Show(Exception error)
        {
            Show(string.Empty, error);
        }
    }
}
