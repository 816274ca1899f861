/*
 * Contract for receivers of keyed messages with an optional parameter.
 */
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IMessageSubscriber
    {
        string SubscriberId { get; }
        Task OnMessageReceived(string messageKey, object parameter = null);
    }
}
