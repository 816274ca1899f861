using System.Threading.Tasks;
using Xamarin.Forms;

namespace Cydarex.Infrastructure
{
    /// <summary>
    /// Bootstrapper interface for app lifecycle
    /// </summary>
    public interface IAppBootstrap
    {
        /// <summary>
        /// Init function call in App class to resume data or setup launch pages
        /// </summary>
        Task Init();

        /// <summary>
        /// Function called during OnResume
        /// </summary>
        Task Resume();

        /// <summary>
        /// Function called during OnSleep
        /// </summary>
        Task Sleep();

        /// <summary>
        /// Loads resource dictionaries based on phone screen size. Sample styles and tokens are defined in:
        /// Styles\Sizing\SampleStyleTokensSmall.xaml
        /// Styles\Sizing\SampleStyleTokensMedium.xaml
        /// Styles\Sizing\SampleStyleTokensLarge.xaml
        /// Styles\Sizing\SampleStyleTokensExtraLarge.xaml
        /// </summary>
        void LoadResponsiveResourceDictionaries(Application application);
    }
}
