// Stand-in for Xamarin.Essentials Browser, Email and PhoneDialer: there is no browser, mail app or dialer,
// so each request is recorded in a public list (Browser.Opened, Email.Composed, PhoneDialer.Dialed) and
// shown as one line on the host's console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Stubs;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0
    }

    [Flags]
    public enum BrowserLaunchFlags
    {
        None = 0,
        PresentAsFormSheet = 4
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }

        public BrowserLaunchFlags Flags { get; set; }
    }

    public static class Browser
    {
        /// <summary>The addresses the app opened, oldest first.</summary>
        public static List<string> Opened { get; } = new List<string>();

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode) =>
            OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = launchMode });

        public static Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            var address = new Uri(uri).AbsoluteUri;
            lock (Opened)
                Opened.Add(address);
            StandInConsole.Print("Browser: open " + address);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        /// <summary>The messages the app asked the mail app to compose, oldest first.</summary>
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (Composed)
                Composed.Add(message);
            StandInConsole.Print($"Email: compose to {string.Join(", ", message.To ?? new List<string>())} subject \"{message.Subject}\"");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>The numbers the app asked the dialer to show, oldest first.</summary>
        public static List<string> Dialed { get; } = new List<string>();

        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            lock (Dialed)
                Dialed.Add(number);
            StandInConsole.Print("PhoneDialer: open " + number);
        }
    }
}
