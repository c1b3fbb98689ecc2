using System;
using System.Configuration;
using System.Net.Mail;
using Cyvira.Infrastructure;

namespace Cyvira.Devices.Common.Exceptions
{
    /// <summary>
    /// Mails an exception to an address. The SMTP host is the "SmtpServer" application setting when
    /// one is given, else the host the caller names. Never throws.
    /// </summary>
    public class EmailExceptionHandler
    {
        private readonly string emailAddress;
        private readonly string smtpServer;

        public EmailExceptionHandler(string emailAddress, string smtpServer)
        {
            this.emailAddress = emailAddress;
            this.smtpServer = ConfigurationManager.AppSettings["SmtpServer"] ?? smtpServer;
        }

        public void HandleException(Exception exception)
        {
            try
            {
                using (var client = new SmtpClient(smtpServer) { Timeout = 5000 })
                    client.Send(emailAddress, emailAddress, exception.Message, exception.ToString());
            }
            catch (Exception ex)
            {
                DebugLogger.Log("Failed to mail an exception.", ex);
            }
        }
    }
}
