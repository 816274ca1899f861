/*
 * Contract to switch analytics on or off and track page visits.
 */
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IAppCenterAnalyticsService
    {
        Task EnableAnalytics(bool enable);
        void TrackPageVisit(string pageLabel);
    }
}
