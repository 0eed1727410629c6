/*
 * Adds a WebApplication extension that rejects a null app, passes the setup action to CoreWCF's
 * UseServiceModel and returns the same app as an IHost for chaining.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using System;
using CoreWCF.Configuration;

namespace App.Caching
{
    internal static class ServiceHostingExtensions
    {
        public static IHost UseServiceModelWithApp(this WebApplication app, Action<IServiceBuilder> setupAction)
        {
            if (app is null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            app.UseServiceModel(setupAction);
            return app;
        }
    }
}
