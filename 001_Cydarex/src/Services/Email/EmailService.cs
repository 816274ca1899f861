/*
 * Opens the device's email composer through Xamarin.Essentials, with a shortcut that prefills a
 * message to the helpdesk address about an app error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Constants;
using Xamarin.Essentials;

namespace Cydarex.Services
{
    public class EmailService : IEmailService
    {
        private readonly IErrorLogger _errorLogger;

        public EmailService(IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
        }

        public async Task SendEmailToHelpdeskAboutError()
        {
            string subject = "Error encountered in Location Connect app";
            var recipients = new List<string> { HelpdeskInfoConstants.Email };
            // The body is left empty for the user to write.
            await ComposeEmail(subject, "", recipients);
        }

        /// <summary>
        /// Failures, including devices without email support, are logged rather than thrown, so the
        /// returned task completes either way.
        /// </summary>
        public async Task ComposeEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                _errorLogger.Log(fbsEx);
            }
            catch (Exception ex)
            {
                _errorLogger.Log(ex);
            }
        }
    }
}
