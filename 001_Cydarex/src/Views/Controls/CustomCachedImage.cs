/*
 * Cached image that fires a bound command after a load: the constructor subscribes to the image's
 * Finish event. The handler reads the command and its parameter from their bindable properties
 * and, when there is a command that accepts the parameter, posts its execution to the main thread.
 */
using System.Windows.Input;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// A cached image that runs <see cref="ImageLoadedCommand"/> with <see cref="ImageLoadedCommandParameter"/>
    /// once its image has finished loading.
    /// </summary>
    public class CustomCachedImage : CachedImage
    {
        public static readonly BindableProperty ImageLoadedCommandProperty =
            BindableProperty.Create(nameof(ImageLoadedCommand), typeof(ICommand), typeof(CustomCachedImage));

        public static readonly BindableProperty ImageLoadedCommandParameterProperty =
            BindableProperty.Create(nameof(ImageLoadedCommandParameter), typeof(object), typeof(CustomCachedImage));

        public CustomCachedImage()
        {
            // The handler stays subscribed for the control's lifetime, so each time Finish is
            // raised, as when a new source loads, the command can run again.
            Finish += OnImageFinish;
        }

        public ICommand ImageLoadedCommand
        {
            get => (ICommand)GetValue(ImageLoadedCommandProperty);
            set => SetValue(ImageLoadedCommandProperty, value);
        }

        public object ImageLoadedCommandParameter
        {
            get => GetValue(ImageLoadedCommandParameterProperty);
            set => SetValue(ImageLoadedCommandParameterProperty, value);
        }

        private void OnImageFinish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            var command = ImageLoadedCommand;
            var parameter = ImageLoadedCommandParameter;

            if (command != null && command.CanExecute(parameter))
            {
                // Execution is queued on the main thread rather than run inline; CanExecute was
                // checked before queuing and is not checked again when the command actually runs.
                Device.BeginInvokeOnMainThread(() => command.Execute(parameter));
            }
        }
    }
}
