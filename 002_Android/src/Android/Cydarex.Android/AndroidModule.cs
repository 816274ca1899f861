/*
 * Registers the Android implementations of six platform services with Ninject as singletons, so
 * each kernel built with this module hands out one shared Android instance per interface.
 */
using Ninject.Modules;
using Cydarex.Services;

namespace Cydarex.Droid
{
    public class AndroidModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ILocalNotificationService>().To<Droid.Services.AndroidLocalNotificationService>().InSingletonScope();
            Bind<IKeyboardService>().To<Droid.Services.KeyboardService>().InSingletonScope();
            Bind<IKeyboardHelper>().To<Droid.Services.KeyboardHelperDroid>().InSingletonScope();
            Bind<IOrientationHandler>().To<Droid.Services.AndroidOrientationHandler>().InSingletonScope();
            Bind<IAudioService>().To<Droid.Services.AndroidAudioService>().InSingletonScope();
            Bind<IUploadImageProcessor>().To<Droid.Services.AndroidUploadImageProcessor>().InSingletonScope();
        }
    }
}
