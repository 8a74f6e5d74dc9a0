/*
 * Registers the GT SQL data layer in a dependency injection container. It builds one
 * GtConnectionSettings from the analysis and write connection strings, then adds singleton
 * implementations of the session factory, backup guard, dictionary source, and counterparty query
 * and write services.
 */
using Priretia.MigrationAssistant.Core.Execution;
using Priretia.MigrationAssistant.Core.Parameters;
using Priretia.MigrationAssistant.Data.GtCommands;
using Priretia.MigrationAssistant.Data.GtQueries;
using Microsoft.Extensions.DependencyInjection;

namespace Priretia.MigrationAssistant.Data
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddGtSql(
            this IServiceCollection services, string analiza, string zapis)
        {
            if (services is null)
            {
                throw new System.ArgumentNullException(nameof(services));
            }
            // Built once here, so every registered service that takes settings in its constructor
            // shares this instance.
            GtConnectionSettings ustawienia = new(analiza, zapis);
            services.AddSingleton(ustawienia);
            services.AddSingleton<ISqlSessionFactory, SqlSessionFactory>();
            services.AddSingleton<IKopiaBazyGuard, KopiaBazyGuard>();
            services.AddSingleton<ISlownikSource, GtQueries.SlownikSource>();
            services.AddSingleton<IKontrahenciQueries, KontrahenciQueries>();
            services.AddSingleton<IKontrahenciZapis, KontrahenciZapis>();
            return services;
        }
    }
}
