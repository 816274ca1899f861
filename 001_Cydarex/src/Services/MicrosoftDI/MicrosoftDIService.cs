/*
 * Builds a Microsoft.Extensions generic host in Init and exposes its service provider statically;
 * the only services registered are the HttpClient factory services. GetService returns null for
 * unregistered types and needs Init to have run first.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using Xamarin.Essentials;

namespace Cydarex.Services
{
    public class MicrosoftDIService
    {
        private static IServiceProvider _serviceProvider;

        public static void Init()
        {
            var host = new HostBuilder()
                .ConfigureHostConfiguration(
                    builder => { builder.AddCommandLine(new[] { $"ContentRoot={FileSystem.AppDataDirectory}" }); })
                .ConfigureServices(ConfigureHttpClients)
                .Build();

            _serviceProvider = host.Services;
        }

        public static T GetService<T>()
        {
            return _serviceProvider.GetService<T>();
        }

        private static void ConfigureHttpClients(IServiceCollection services)
        {
            services.AddHttpClient();
        }
    }
}
