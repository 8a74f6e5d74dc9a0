/*
 * Registers the given settings instance, SferaSessionProvider and four repository interfaces as
 * singletons. Every consumer resolving ISferaSessionProvider or SferaSettings from the container
 * therefore gets the same provider and the same settings object. Null arguments are rejected
 * before anything is registered.
 */
namespace Priretia.MigrationAssistant.Sfera
{
    using Microsoft.Extensions.DependencyInjection;
    using System;

    using Priretia.MigrationAssistant.Sfera.Repositories;

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddSfera(this IServiceCollection services, SferaSettings ustawienia)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            if (ustawienia is null)
                throw new ArgumentNullException(nameof(ustawienia));

            services.AddSingleton(ustawienia);
            services.AddSingleton<ISferaSessionProvider, SferaSessionProvider>();

            services.AddSingleton<IKontrahenciSfera, KontrahenciSfera>();
            services.AddSingleton<ITowarySfera, TowarySfera>();
            services.AddSingleton<IDokumentySfera, DokumentySfera>();
            services.AddSingleton<IRozrachunkiSfera, RozrachunkiSfera>();

            return services;
        }
    }
}
