/*
 * Contract for composing an email to recipients and emailing the helpdesk about errors.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IEmailService
    {
        Task ComposeEmail(string subject, string body, List<string> recipients);
        Task SendEmailToHelpdeskAboutError();
    }
}
