// The host's console, shared by the stand-ins: what they print (toasts, local notifications, what the
// Browser, Email or PhoneDialer stand-ins were asked) and the dialogs that wait for the person's answer.
// The text screen shows the newest dialog above the page; tests read the same lines and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydarex.Stubs
{
    public static class StandInConsole
    {
        static readonly List<string> lines = new List<string>();
        static readonly List<PendingDialog> dialogs = new List<PendingDialog>();

        /// <summary>Whether printed lines also go to standard output (the host's screen).</summary>
        public static bool Echo { get; set; } = true;

        public static event Action<string> Printed;

        public static event Action DialogsChanged;

        public static void Print(string text)
        {
            lock (lines)
                lines.Add(text);
            if (Echo)
                Console.WriteLine(text);
            Printed?.Invoke(text);
        }

        public static IReadOnlyList<string> Lines
        {
            get { lock (lines) return lines.ToList(); }
        }

        public static PendingDialog TopDialog
        {
            get { lock (dialogs) return dialogs.LastOrDefault(); }
        }

        /// <summary>Shows the dialog and waits for the person to choose one of its options.</summary>
        public static Task<PendingDialog> Ask(PendingDialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
            DialogsChanged?.Invoke();
            return dialog.Answered;
        }

        internal static void Close(PendingDialog dialog)
        {
            lock (dialogs)
                dialogs.Remove(dialog);
            DialogsChanged?.Invoke();
        }

        /// <summary>The app's process ends (between test runs): forgets the printed lines and the open dialogs, unanswered.</summary>
        public static void Reset()
        {
            lock (lines)
                lines.Clear();
            lock (dialogs)
                dialogs.Clear();
            DialogsChanged?.Invoke();
        }
    }

    public class PendingDialog
    {
        readonly TaskCompletionSource<PendingDialog> answered = new TaskCompletionSource<PendingDialog>(TaskCreationOptions.RunContinuationsAsynchronously);

        public PendingDialog(string title, string message, params string[] options)
        {
            Title = title;
            Message = message;
            Options = options.Where(o => !string.IsNullOrEmpty(o)).ToList();
        }

        public string Title { get; }

        public string Message { get; }

        /// <summary>The buttons, in the order shown.</summary>
        public IReadOnlyList<string> Options { get; }

        /// <summary>Set for a prompt: the input field's placeholder (or "input").</summary>
        public string InputPlaceholder { get; set; }

        public bool TakesInput => InputPlaceholder != null;

        /// <summary>The text typed into a prompt.</summary>
        public string Text { get; set; }

        /// <summary>The option chosen; null when dismissed.</summary>
        public string Choice { get; private set; }

        public Task<PendingDialog> Answered => answered.Task;

        public void Choose(string option)
        {
            Choice = option;
            StandInConsole.Close(this);
            answered.TrySetResult(this);
        }
    }
}
