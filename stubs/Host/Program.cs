// The console host: plays Android (AndroidHost) and is the phone's screen — it prints the text screen whenever it
// changes and reads a person's commands from standard input. Usage: Cydarex.Host [--link <uri>]
using System;
using System.Threading;
using Cydarex.Stubs;
using Xamarin.Forms.Platform.Android;

namespace Cydarex.Host
{
    public static class Program
    {
        const string Help = "commands: tap <text or x:Name> | hold <text or x:Name> | type <x:Name or placeholder>: <text> | refresh [name] | swipe [left|right] [name] | network <none|internet> | back | screen | quit";

        static readonly object output = new object();
        static string shown;

        public static int Main(string[] args)
        {
            string link = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--link" && i + 1 < args.Length)
                    link = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Cydarex.Host [--link <uri>]");
                    return 2;
                }
            }
            Console.WriteLine(Help);
            try
            {
                AndroidHost.Start(link);
            }
            catch (ArgumentException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
            new Thread(Watch) { IsBackground = true, Name = "screen" }.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                try
                {
                    switch (command.ToLowerInvariant())
                    {
                        case "":
                            continue;
                        case "quit":
                            AndroidHost.Stop();
                            return 0;
                        case "back":
                            AndroidHost.Back();
                            if (!AndroidHost.Activity.IsFinishing)
                                Show(TextScreen.Render(), true);
                            break;
                        case "screen":
                            Show(TextScreen.Render(), true);
                            break;
                        case "network none":
                        case "network internet":
                            // Xamarin.Essentials has no public way to set network access, because
                            // its Connectivity only reports the device's state. This stub takes
                            // the value from the "network" command instead.
                            Xamarin.Essentials.Connectivity.SetNetworkAccess(command.EndsWith("none") ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet);
                            break;
                        default:
                            lock (output)
                            {
                                Console.WriteLine(TextScreen.Execute(command));
                                shown = TextScreen.Render();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            AndroidHost.Stop();
            return 0;
        }

        /// <summary>Every 200 ms: prints the screen when it has changed; ends the program when the activity has finished.</summary>
        static void Watch()
        {
            while (true)
            {
                Thread.Sleep(200);
                var activity = AndroidHost.Activity;
                if (activity.IsFinishing)
                {
                    while (!activity.IsDestroyed)
                        Thread.Sleep(50);
                    Console.WriteLine("(the activity finished)");
                    Environment.Exit(0);
                }
                try
                {
                    Show(TextScreen.Render(), false);
                }
                catch (Exception ex)
                {
                    Show("error: " + ex.Message, false);
                }
            }
        }

        static void Show(string screen, bool always)
        {
            lock (output)
            {
                if (!always && screen == shown)
                    return;
                shown = screen;
                Console.WriteLine(screen);
            }
        }
    }
}
