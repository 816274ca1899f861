// Stand-in for Acr.UserDialogs: the dialogs the app shows go to the host's console. Alerts, confirms, prompts
// and action sheets are PendingDialogs (StandInConsole.Ask) that wait for the person's (or a test's) answer;
// their callbacks run on the UI thread. Toasts and loading messages are printed ("Toast: ...", "Loading: ...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Stubs;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable Confirm(ConfirmConfig config);

        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        IDisposable ActionSheet(ActionSheetConfig config);

        IDisposable Toast(string message);

        IDisposable Toast(ToastConfig config);

        void ShowLoading(string title = null);

        void HideLoading();
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        /// <summary>
        /// This works without Init because the console dialogs are made on first use;
        /// Acr.UserDialogs on Android throws here until Init has been given the activity.
        /// </summary>
        public static IUserDialogs Instance
        {
            get => instance ??= new ConsoleUserDialogs();
            set => instance = value;
        }

        /// <summary>The activity the dialogs belong to (MainActivity calls this from OnCreate).</summary>
        public static object Activity { get; private set; }

        /// <summary>The loading message shown now; null when none is.</summary>
        public static string LoadingTitle { get; internal set; }

        public static void Init(object activity) => Activity = activity;
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public Action<bool> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }

        public string Value => Text;
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }

        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public ActionSheetOption Cancel { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    public enum ToastPosition
    {
        Bottom = 0,
        Top = 1
    }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }

        public ToastPosition Position { get; set; }

        public System.Drawing.Color? BackgroundColor { get; set; }

        public System.Drawing.Color? MessageTextColor { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }

    /// <summary>IUserDialogs over the host's console.</summary>
    sealed class ConsoleUserDialogs : IUserDialogs
    {
        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            await Ask(new PendingDialog(title, message, okText ?? "Ok"), cancelToken);
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = new PendingDialog(config.Title, config.Message, config.OkText, config.CancelText);
            Show(dialog, () => config.OnAction?.Invoke(dialog.Choice != null && dialog.Choice == config.OkText));
            return new Dismisser(dialog);
        }

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null)
        {
            okText ??= "Ok";
            var dialog = await Ask(new PendingDialog(title, message, okText, cancelText ?? "Cancel")
            {
                InputPlaceholder = string.IsNullOrEmpty(placeholder) ? "input" : placeholder
            }, cancelToken);
            return new PromptResult(dialog.Choice == okText, dialog.Text ?? string.Empty);
        }

        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var dialog = await Ask(new PendingDialog(title, null, (buttons ?? new string[0]).Append(destructive).Append(cancel).ToArray()), cancelToken);
            return dialog.Choice ?? cancel;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var options = config.Options.ToList();
            if (config.Cancel != null)
                options.Add(config.Cancel);
            var dialog = new PendingDialog(config.Title, null, options.Select(o => o.Text).ToArray());
            Show(dialog, () => options.FirstOrDefault(o => o.Text == (dialog.Choice ?? config.Cancel?.Text))?.Action?.Invoke());
            return new Dismisser(dialog);
        }

        public IDisposable Toast(string message) => Toast(new ToastConfig(message));

        /// <summary>
        /// Position, colours and Duration are ignored and only the message is printed, and
        /// disposing the result does nothing; Acr.UserDialogs shows a styled toast for Duration.
        /// </summary>
        public IDisposable Toast(ToastConfig config)
        {
            StandInConsole.Print("Toast: " + config.Message);
            return new Dismisser(null);
        }

        /// <summary>
        /// This only records and prints the title, and no progress dialog is shown; Acr.UserDialogs
        /// displays a loading dialog until HideLoading.
        /// </summary>
        public void ShowLoading(string title = null)
        {
            UserDialogs.LoadingTitle = title ?? "Loading";
            StandInConsole.Print("Loading: " + UserDialogs.LoadingTitle);
        }

        public void HideLoading() => UserDialogs.LoadingTitle = null;

        static Task<PendingDialog> Ask(PendingDialog dialog, CancellationToken? cancelToken)
        {
            cancelToken?.Register(() => dialog.Choose(null));
            return StandInConsole.Ask(dialog);
        }

        /// <summary>Shows the dialog; when it is answered the callback runs on the UI thread.</summary>
        static void Show(PendingDialog dialog, Action answered) =>
            StandInConsole.Ask(dialog).ContinueWith(_ => UiThread.Post(answered), TaskScheduler.Default);

        sealed class Dismisser : IDisposable
        {
            readonly PendingDialog dialog;

            public Dismisser(PendingDialog dialog) => this.dialog = dialog;

            public void Dispose()
            {
                if (dialog != null && !dialog.Answered.IsCompleted)
                    dialog.Choose(null);
            }
        }
    }
}
